using System.ServiceModel;

namespace KactusDiscovery
{
    // Canal WCF con TLS hacia el servicio T en net.tcp://valueA:valueB/T (valueA el servidor, valueB su puerto);
    // el certificado del servidor debe ser de confianza y llevar el nombre valueA
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.Transport);
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            this.Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
