using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Creates a session channel of contract T to the application server given by its host name
    /// and port, at net.tcp://{server}:{port}/{contract name}. The proxy also implements
    /// IClientChannel.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string server, string port)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + server + ":" + port + "/" + typeof(T).Name));
            Channel = factory.CreateChannel();
        }
    }
}
