using System.ServiceModel;

namespace KactusDiscovery
{
    // Canal WCF hacia el servicio T en net.tcp://valueA:valueB/T (valueA el servidor, valueB su puerto)
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            this.Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
