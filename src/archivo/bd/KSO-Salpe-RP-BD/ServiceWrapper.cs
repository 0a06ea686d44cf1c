using System.ServiceModel;

namespace KactusDiscovery
{
    // Canal WCF con TLS hacia el servicio T en net.tcp://servidor:puerto/T;
    // el certificado del servidor debe ser de confianza y llevar el nombre del servidor
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string puerto)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.Transport);
            // Only the server authenticates. Its certificate must be trusted and carry the
            // server's name, because the client sends none.
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            EndpointAddress address = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name);
            this.Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
