// Does a COM client's part: creates KNmBasld, logs in, asks for the server's date, the provider
// names and the records of one provider. Usage: mono Example.exe HOST PORT USER PASSWORD
using System;
using KNmBasldBD;

class Program
{
    static int Main(string[] args)
    {
        using (KNmBasld basld = new KNmBasld())
        {
            basld.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            if (basld.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) != 0)
            {
                Console.WriteLine("Login failed: " + error);
                return 1;
            }
            Console.WriteLine("Logged in: " + string.Join(", ", (object[])datos));
            Console.WriteLine("Server date: " + basld.BuscarFechaServidor());
            Midas.IAppServer appServer = basld;
            string providers = (string)appServer.AS_GetProviderNames();
            Console.WriteLine("Providers: " + providers);
            string provider = providers.Split(',')[0];
            int recsOut;
            object prms = DBNull.Value, ownerData = null;
            object records = appServer.AS_GetRecords(provider, -1, out recsOut, 0, null, ref prms, ref ownerData);
            Console.WriteLine(recsOut + " records of " + provider + ":");
            Console.WriteLine(records);
        }
        return 0;
    }
}
