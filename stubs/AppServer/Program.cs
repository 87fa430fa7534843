// Stand-in for the real application server: serves IKNmBasldWCF (AppServerService) at
// net.tcp://localhost:PORT/IKNmBasldWCF until Enter is pressed. Usage: mono AppServer.exe PORT
using System;
using System.ServiceModel;
using KNmBasldBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        public static ServiceHost Start(int port)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IKNmBasldWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKNmBasldWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            ServiceHost host = Start(int.Parse(args[0]));
            Console.WriteLine("Serving IKNmBasldWCF at net.tcp://localhost:" + args[0] + "/IKNmBasldWCF. Press Enter to stop.");
            Console.ReadLine();
            host.Close();
        }
    }
}
