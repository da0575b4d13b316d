using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Abre el canal WCF hacia el servicio pServicio del servidor de aplicaciones pServidor (host:puerto).
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string pServidor, string pServicio)
        {
            // SecurityMode.None must match the service's binding, or calls fail.
            NetTcpBinding lBinding = new NetTcpBinding(SecurityMode.None);
            ChannelFactory<T> lFactory = new ChannelFactory<T>(lBinding, new EndpointAddress("net.tcp://" + pServidor + "/" + pServicio));
            Channel = lFactory.CreateChannel();
        }
    }
}
