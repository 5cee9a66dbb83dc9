using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel of contract T to the application server at
    /// net.tcp://host:port/{contract name}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(String servidor, String puerto)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name);
            ChannelFactory<T> factory = new ChannelFactory<T>(binding, address);
            Channel = factory.CreateChannel();
        }
    }
}
