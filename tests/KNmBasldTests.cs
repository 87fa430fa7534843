using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using KNmBasldBD;
using Xunit;

/// <summary>The stand-in application server's service, hosted in the test process on a free localhost port.</summary>
public class ServerFixture
{
    /// <summary>
    /// Chosen once in the constructor; Restart reopens the host on this same port, so existing
    /// clients still address it.
    /// </summary>
    public readonly int Port;
    /// <summary>
    /// Not readonly because Restart replaces it with a new host.
    /// </summary>
    public ServiceHost Host;

    public ServerFixture()
    {
        // Port 0 lets the operating system pick a free port; the listener is stopped right after
        // the port is read so the service host can bind it.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Host = AppServer.Program.Start(Port);
    }
}

/// <summary>Each job through KNmBasld, as a COM client calls it. The tests share one server and its data.</summary>
public class KNmBasldTests : IClassFixture<ServerFixture>
{
    private readonly ServerFixture server;

    public KNmBasldTests(ServerFixture server)
    {
        this.server = server;
    }

    /// <summary>
    /// Returns the client even when login fails, so callers can check the result, data and error
    /// and still dispose it.
    /// </summary>
    private KNmBasld Connect(string user, string password, out int result, out object data, out string error)
    {
        KNmBasld basld = new KNmBasld();
        basld.Set_Appserver("localhost", server.Port.ToString());
        result = basld.ProgramLogin(new object[] { user, password }, out data, out error);
        return basld;
    }

    /// <summary>
    /// Asserts a successful login; ADMIN with clave belongs to company 01, as the login test shows.
    /// </summary>
    private KNmBasld Login(string user = "ADMIN", string password = "clave")
    {
        int result;
        object data;
        string error;
        KNmBasld basld = Connect(user, password, out result, out data, out error);
        Assert.Equal(0, result);
        return basld;
    }

    /// <summary>Drops every session: the host is closed and opened again on the same port.</summary>
    private void Restart()
    {
        // Closing the host drops every per-session instance, but the database is a static field of
        // AppServerService, so its contents survive the restart.
        server.Host.Close();
        server.Host = AppServer.Program.Start(server.Port);
    }

    /// <summary>
    /// Runs call on basld with a 200 ms timeout while another client keeps the database busy for
    /// longer, so the call times out and the server carries it out afterwards.
    /// </summary>
    private void TimesOut(KNmBasld basld, Action call)
    {
        // The busy client has its own session, so its query and the timed call reach the server
        // separately and contend only on the lock that Query takes.
        using (KNmBasld busy = Login())
        {
            // The recursive CTE counts to 5,000,000 inside one Query call, holding the database
            // lock for much longer than the 200 ms timeout.
            Task running = Task.Run(() => Sql(busy, "WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 5000000) SELECT COUNT(*) FROM c"));
            // Gives the busy query time to reach the server and take the lock before call is sent.
            Thread.Sleep(300);
            ((IContextChannel)typeof(KNmBasld).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(basld)).OperationTimeout = TimeSpan.FromMilliseconds(200);
            // Expects KNmBasld to surface the client-side timeout as a COMException.
            Assert.Throws<COMException>(call);
            // Waits for the busy query to finish, which releases the lock for the call that
            // already timed out on the client.
            running.Wait();
        }
    }

    /// <summary>
    /// Each row comes back as one string with its columns joined by tabs; a nonzero result fails
    /// the test, so an SQL error cannot pass silently.
    /// </summary>
    private static object[] Sql(KNmBasld basld, string sql)
    {
        object rows;
        string error;
        Assert.Equal(0, basld.EjecutarSQL(new object[] { sql }, out rows, out error));
        return (object[])rows;
    }

    /// <summary>
    /// Always reads the EMPLEADOS provider; count -1 returns all rows, and prms goes by ref so
    /// callers can inspect what comes back in it.
    /// </summary>
    private static object Records(Midas.IAppServer app, int count, string commandText, ref object prms, out int recsOut)
    {
        object ownerData = null;
        return app.AS_GetRecords("EMPLEADOS", count, out recsOut, 0, commandText, ref prms, ref ownerData);
    }

    private static object Nombre(Midas.IAppServer app, int codigo)
    {
        int recsOut;
        object prms = codigo;
        return Records(app, -1, "SELECT NOMBRE FROM EMPLEADOS WHERE CODIGO = @1", ref prms, out recsOut);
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

    [Fact]
    public void Generic_ReturnsTheValuesBehindUserAndCompany_AsAssignedByAsignaEmpresa()
    {
        using (KNmBasld basld = Login())
        {
            object data;
            Assert.Equal(0, basld.Generic(new object[] { "a", 5 }, out data));
            Assert.Equal(new object[] { "ADMIN", "01", "a", 5 }, data);
            basld.AsignaEmpresa(new object[] { "02" });
            // DBNull.Value as input is expected to come back as one empty string after user and
            // company, with the company now 02.
            basld.Generic(DBNull.Value, out data);
            Assert.Equal(new object[] { "ADMIN", "02", "" }, data);
        }
    }

    [Fact]
    public void BuscarFechaServidor_GivesTheServersClock()
    {
        using (KNmBasld basld = Login())
            Assert.InRange(basld.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void GenerarRMT_CountsTheValuesSent()
    {
        using (KNmBasld basld = Login())
            Assert.Equal(3, basld.GenerarRMT(new object[] { "a", "b", "c" }));
    }

    [Fact]
    public void ActualizarSalidas_AddsOneToTheProgramsSalidas()
    {
        using (KNmBasld basld = Login())
        {
            // Reads the current count instead of assuming one, so the check does not depend on the
            // seed data.
            int before = int.Parse((string)Sql(basld, "SELECT SALIDAS FROM PROGRAMAS WHERE CODIGO = 'NM002'")[0]);
            basld.ActualizarSalidas("NM002");
            Assert.Equal((before + 1).ToString(), Sql(basld, "SELECT SALIDAS FROM PROGRAMAS WHERE CODIGO = 'NM002'")[0]);
        }
    }

    [Fact]
    public void BuscarPathProgramaArreglo_GivesEachPathWithTheParams()
    {
        using (KNmBasld basld = Login())
        {
            object paths;
            // XX999 has no program, so its slot is an empty string, while NM001's path gets the
            // params appended after a space.
            basld.BuscarPathProgramaArreglo(new object[] { "NM001", "XX999" }, "/p 1", "A", "ADMIN", out paths);
            Assert.Equal(new object[] { @"C:\Programas\Nomina.exe /p 1", "" }, paths);
        }
    }

    [Fact]
    public void EjecutarSQL_GivesTheRowsOrTheSQLiteError()
    {
        using (KNmBasld basld = Login())
        {
            Assert.Equal(new object[] { "BD001\t2" }, Sql(basld, "SELECT CODIGO, SALIDAS FROM PROGRAMAS WHERE CODIGO LIKE 'BD%'"));
            object rows;
            string error;
            Assert.Equal(1, basld.EjecutarSQL(new object[] { "SELECT * FROM NOEXISTE" }, out rows, out error));
            Assert.Contains("no such table: NOEXISTE", error);
            // The update times out on the client but still runs on the server, so the salary check
            // below expects it applied.
            TimesOut(basld, () => basld.EjecutarSQL(new object[] { "UPDATE EMPLEADOS SET SALARIO = SALARIO + 1 WHERE CODIGO = 3" }, out rows, out error));
            Assert.Equal(new object[] { "3100001" }, Sql(basld, "SELECT SALARIO FROM EMPLEADOS WHERE CODIGO = 3"));
        }
    }

    [Fact]
    public void ProviderNames_Params_RowRequest_DataRequest()
    {
        using (KNmBasld basld = Login())
        {
            Midas.IAppServer app = basld;
            object ownerData = null;
            // Provider names are the database's tables in name order, joined by commas.
            Assert.Equal("EMPLEADOS,PROGRAMAS,USUARIOS", app.AS_GetProviderNames());
            Assert.Equal("CODIGO,NOMBRE,EMPRESA,SALARIO", app.AS_GetParams("EMPLEADOS", ref ownerData));
            Assert.Equal("1\tAna Perez\t01\t2500000", app.AS_RowRequest("EMPLEADOS", 1, 0, ref ownerData));
            // SQLite's COUNT arrives as a long, so the expected value is 3L.
            Assert.Equal(3L, app.AS_DataRequest("PROGRAMAS", DBNull.Value));
        }
    }

    [Fact]
    public void AS_GetRecords_LimitsTheRowsAndFiltersByParams()
    {
        using (KNmBasld basld = Login())
        {
            int recsOut;
            object prms = DBNull.Value;
            // A null command text with count 2 gives the first two EMPLEADOS rows, with rows
            // joined by newlines and columns by tabs.
            Assert.Equal("1\tAna Perez\t01\t2500000\n2\tLuis Gomez\t01\t1800000", Records(basld, 2, null, ref prms, out recsOut));
            Assert.Equal(2, recsOut);
            prms = "02";
            // CODIGO < 10 leaves out the rows that AS_ApplyUpdates_InsertsTheRow adds with codes
            // 10 and 11 (11 in company 02), whichever test runs first.
            Assert.Equal("3\n4", Records(basld, -1, "SELECT CODIGO FROM EMPLEADOS WHERE EMPRESA = @1 AND CODIGO < 10", ref prms, out recsOut));
            Assert.Equal(2, recsOut);
            // Expects the ref params to come back as an empty string after the call.
            Assert.Equal("", prms);
        }
    }

    [Fact]
    public void AS_ApplyUpdates_InsertsTheRow()
    {
        using (KNmBasld basld = Login())
        {
            int errorCount;
            object ownerData = null;
            // The tab-separated delta gives one value per column in table order; a successful
            // insert is expected to return DBNull.Value with no errors.
            Assert.Equal(DBNull.Value, basld.AS_ApplyUpdates("EMPLEADOS", "10\tNueva Persona\t01\t1000000", -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            Assert.Equal("Nueva Persona", Nombre(basld, 10));
            // The timed-out insert is still carried out on the server once the lock frees, as the
            // lookup below checks.
            TimesOut(basld, () => basld.AS_ApplyUpdates("EMPLEADOS", "11\tOtra Persona\t02\t900000", -1, out errorCount, ref ownerData));
            Assert.Equal("Otra Persona", Nombre(basld, 11));
        }
    }

    [Fact]
    public void AS_Execute_RunsTheCommandWithItsParams()
    {
        using (KNmBasld basld = Login())
        {
            object prms = "Jorge Diaz Rojas", ownerData = null;
            // The single params value is bound as @1.
            basld.AS_Execute("EMPLEADOS", "UPDATE EMPLEADOS SET NOMBRE = @1 WHERE CODIGO = 4", ref prms, ref ownerData);
            Assert.Equal("Jorge Diaz Rojas", Nombre(basld, 4));
        }
    }

    [Fact]
    public void Fault_IsRaisedAsCOMExceptionWithTheServersText()
    {
        using (KNmBasld basld = Login())
        {
            object ownerData = null;
            // The server's fault text for an unknown provider is expected as the COMException
            // message.
            Assert.Equal("Proveedor desconocido: NOEXISTE", Assert.Throws<COMException>(() => basld.AS_GetParams("NOEXISTE", ref ownerData)).Message);
        }
    }

    [Fact]
    public void Reconnect_AfterTheServerDroppedTheSessions()
    {
        using (KNmBasld retrying = Login())
        using (KNmBasld generic = Login())
        using (KNmBasld login = Login())
        using (KNmBasld changed = Login("CONSULTA", "consulta"))
        {
            // All four sessions are dropped here, and each client below checks a different
            // behaviour afterwards.
            Restart();
            // AS_GetRecords on a dropped session is expected to reconnect and answer.
            Assert.Equal("Luis Gomez", Nombre(retrying, 2));
            object data;
            string error;
            // Generic on a dropped session is expected to fail with a COMException about
            // inactivity rather than reconnect.
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => generic.Generic(DBNull.Value, out data)).Message);
            // ProgramLogin on a dropped session is expected to report the failure through its
            // result and error instead of throwing.
            Assert.Equal(1, login.ProgramLogin(new object[] { "ADMIN", "clave" }, out data, out error));
            Assert.Contains("timed out", error);
            // Changes CONSULTA's password, so the dropped client logged in as CONSULTA is expected
            // to fail on its next call with the server's login error as a COMException.
            Sql(retrying, "UPDATE USUARIOS SET CLAVE = 'nueva' WHERE USUARIO = 'CONSULTA'");
            Assert.Equal("Usuario o clave no validos", Assert.Throws<COMException>(() => Nombre(changed, 2)).Message);
        }
    }

    [Fact]
    public void Dispose_ClosesTheChannel_EvenAfterTheServerDroppedTheSession()
    {
        KNmBasld disposed = Login();
        disposed.Dispose();
        object data;
        // A call after Dispose is expected to fail with a COMException.
        Assert.Throws<COMException>(() => disposed.Generic(DBNull.Value, out data));
        KNmBasld dropped = Login();
        Restart();
        // Disposing a client whose session the server already dropped must not throw; the test
        // fails if it does.
        dropped.Dispose();
    }
}
