using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using KNmBasldBD;
using Xunit;

/// <summary>The stand-in application server's service, hosted in the test process on a free localhost port.</summary>
public class ServerFixture
{
    public readonly int Port;
    public ServiceHost Host;

    public ServerFixture()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Host = AppServer.Program.Start(Port);
    }
}

public class KNmBasldTests : IClassFixture<ServerFixture>
{
    private readonly ServerFixture server;

    public KNmBasldTests(ServerFixture server)
    {
        this.server = server;
    }

    private KNmBasld Connect(string user, string password, out int result, out object data, out string error)
    {
        KNmBasld basld = new KNmBasld();
        basld.Set_Appserver("localhost", server.Port.ToString());
        result = basld.ProgramLogin(new object[] { user, password }, out data, out error);
        return basld;
    }

    [Fact]
    public void ProgramLogin_GivesTheUsersDataOrTheServersError()
    {
        int result;
        object data;
        string error;
        using (Connect("ADMIN", "clave", out result, out data, out error))
        {
            Assert.Equal(0, result);
            Assert.Equal(new object[] { "ADMIN", "01" }, data);
        }
        using (Connect("ADMIN", "mala", out result, out data, out error))
        {
            Assert.Equal(1, result);
            Assert.Equal("Usuario o clave no validos", error);
        }
    }
}
