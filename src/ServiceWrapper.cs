using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Creates a channel of contract T to the application server at host and TCP port, over
    /// net.tcp, which gives the session that the contract requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(String host, String port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/"));
            Channel = factory.CreateChannel();
        }
    }
}
