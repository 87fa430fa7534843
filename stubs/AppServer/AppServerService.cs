// Stand-in for the real application server's IKNmBasldWCF service: one instance per session, which
// keeps the session's user and company, over one in-memory SQLite database filled from datos.sql.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Mono.Data.Sqlite;
using KNmBasldBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IKNmBasldWCF
    {
        private static readonly SqliteConnection db = Open();
        private string usuario;
        private string empresa;

        private static SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            using (SqliteCommand command = new SqliteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datos.sql")), connection))
                command.ExecuteNonQuery();
            return connection;
        }

        /// <summary>
        /// Runs sql with prms bound as @1, @2... and returns its rows. An SQLite error becomes a fault
        /// with its text.
        /// </summary>
        private static List<object[]> Query(string sql, params object[] prms)
        {
            lock (db)
            {
                try
                {
                    using (SqliteCommand command = new SqliteCommand(sql, db))
                    {
                        for (int i = 0; i < prms.Length; i++)
                            command.Parameters.AddWithValue("@" + (i + 1), prms[i]);
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            List<object[]> rows = new List<object[]>();
                            while (reader.Read())
                            {
                                object[] row = new object[reader.FieldCount];
                                reader.GetValues(row);
                                rows.Add(row);
                            }
                            return rows;
                        }
                    }
                }
                catch (SqliteException ex)
                {
                    throw new FaultException(ex.Message);
                }
            }
        }

        private static string Line(object[] row)
        {
            return string.Join("\t", row);
        }

        private static string Text(List<object[]> rows)
        {
            return string.Join("\n", rows.Select(Line));
        }

        /// <summary>The provider table's column names; an unknown provider is a fault.</summary>
        private static List<object> Columns(string provider)
        {
            List<object> columns = Query("SELECT name FROM pragma_table_info(@1)", provider).Select(row => row[0]).ToList();
            if (columns.Count == 0)
                throw new FaultException("Proveedor desconocido: " + provider);
            return columns;
        }

        /// <summary>The provider's table name, quoted for SQL, once Columns has found it.</summary>
        private static string Table(string provider)
        {
            Columns(provider);
            return "\"" + provider + "\"";
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            List<object[]> rows = Query("SELECT USUARIO, EMPRESA FROM USUARIOS WHERE USUARIO = @1 AND CLAVE = @2", pDataIN[0], pDataIN[1]);
            if (rows.Count == 0)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no validos";
                return 1;
            }
            usuario = (string)rows[0][0];
            empresa = (string)rows[0][1];
            pDataOUT = new object[] { usuario, empresa };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Query("UPDATE PROGRAMAS SET SALIDAS = SALIDAS + 1 WHERE CODIGO = @1", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                List<object[]> rows = Query("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = @1", pArrPrograma[i]);
                pDataOUT[i] = rows.Count == 0 ? "" : rows[0][0] + " " + pStParams;
            }
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Query((string)pDataIN[0]).Select(Line).ToArray<object>();
                pStError = "";
                return 0;
            }
            catch (FaultException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Select(row => row[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<object[]> rows = Query(CommandText == "" ? "SELECT * FROM " + Table(ProviderName) : CommandText, Params);
            if (Count >= 0)
                rows = rows.Take(Count).ToList();
            RecsOut = rows.Count;
            return Text(rows);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            string[] values = ((string)Delta).Split('\t');
            string sql = "INSERT INTO " + Table(ProviderName) + " VALUES (" + string.Join(", ", values.Select((value, i) => "@" + (i + 1))) + ")";
            try
            {
                Query(sql, values);
                ErrorCount = 0;
                return null;
            }
            catch (FaultException ex)
            {
                ErrorCount = 1;
                return ex.Message;
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Query(CommandText, Params == null ? new object[0] : new[] { Params });
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return string.Join(",", Columns(ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Text(Query("SELECT * FROM " + Table(ProviderName) + " WHERE \"" + Columns(ProviderName)[0] + "\" = @1", Row));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Query("SELECT COUNT(*) FROM " + Table(ProviderName))[0][0];
        }
    }
}
