using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel for the contract T to the application server at host valueA, port
    /// valueB, at net.tcp://valueA:valueB/ followed by T's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
