// Stand-in for the back-end application server, which can't be had here. It serves the
// generated IKactusService contract on net.tcp, one instance per session, and answers each call
// from its input over one in-memory SQLite database that all sessions share. Rows travel as a
// packet: a text whose first line holds the column names, then one line a row, fields tab-separated.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KSlExpslBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KactusService : IKactusService
    {
        private static readonly SqliteConnection Db = new SqliteConnection("Data Source=:memory:");
        private string user;
        private string company = "";
        private object[] process;

        public static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : "8090";
            Start(port);
            Console.WriteLine("Listening on net.tcp://localhost:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Start(string port)
        {
            lock (Db)
                if (Db.State != System.Data.ConnectionState.Open) Db.Open();
            ServiceHost host = new ServiceHost(typeof(KactusService));
            host.AddServiceEndpoint(typeof(IKactusService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/");
            host.Open();
            return host;
        }

        /// <summary>Prints the call and refuses it on a session that has not logged in.</summary>
        private void Log(string operation, params object[] args)
        {
            Console.WriteLine(operation + " [" + user + "] " + string.Join(", ", args.Select(a =>
                a is object[] ? "{" + string.Join(", ", (object[])a) + "}" : Convert.ToString(a))));
            if (user == null && operation != "ProgramLogin")
                throw new FaultException("The session has not logged in: call ProgramLogin first");
        }

        /// <summary>Runs sql with values bound in order; returns the packet's lines of a query
        /// (at most count rows, -1: all), else null with the rows affected.</summary>
        private static List<string> Run(string sql, IEnumerable<object> values, int count, out int affected)
        {
            lock (Db)
            using (SqliteCommand cmd = new SqliteCommand(sql, Db))
            {
                foreach (object value in values ?? new object[0])
                    cmd.Parameters.Add(new SqliteParameter { Value = value });
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    affected = reader.RecordsAffected;
                    if (reader.FieldCount == 0) return null;
                    List<string> lines = new List<string> { string.Join("\t", Enumerable.Range(0, reader.FieldCount).Select(reader.GetName)) };
                    while ((count < 0 || lines.Count <= count) && reader.Read())
                        lines.Add(string.Join("\t", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i)))));
                    return lines;
                }
            }
        }

        private static List<string> Query(string sql, IEnumerable<object> values, int count, out int affected)
        {
            try
            {
                return Run(sql, values, count, out affected);
            }
            catch (SqliteException e)
            {
                throw new FaultException(e.Message);
            }
        }

        /// <summary>The tab-separated column names of a table; a fault when it does not exist.</summary>
        private static string Columns(string table)
        {
            return Query("SELECT * FROM " + Quote(table) + " LIMIT 0", null, -1, out _)[0];
        }

        /// <summary>A table or column name as an SQL identifier.</summary>
        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            string[] lines = ((string)Delta).Split('\n');
            string[] columns = lines[0].Split('\t');
            string insert = "INSERT INTO " + Quote(ProviderName) + " (" + string.Join(", ", columns.Select(Quote)) +
                ") VALUES (" + string.Join(", ", columns.Select(c => "?")) + ")";
            List<string> errors = new List<string>();
            for (int i = 1; i < lines.Length && (MaxErrors < 0 || errors.Count <= MaxErrors); i++)
            {
                try
                {
                    Run(insert, lines[i].Split('\t'), -1, out _);
                }
                catch (SqliteException e)
                {
                    errors.Add(e.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : string.Join("\n", errors);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            List<string> lines = Query(CommandText == "" ? "SELECT * FROM " + Quote(ProviderName) : CommandText, Params, Count, out _);
            RecsOut = lines.Count - 1;
            return string.Join("\n", lines);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName, Data);
            return string.Join("\t", Data);
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            return string.Join(",", Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null, -1, out _).Skip(1));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName);
            return Columns(ProviderName).Replace('\t', ',');
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName, Row, RequestType);
            string first = Columns(ProviderName).Split('\t')[0];
            return string.Join("\n", Query("SELECT * FROM " + Quote(ProviderName) + " WHERE " + Quote(first) + " = ?", new[] { Row }, -1, out _));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText, Params);
            Query(CommandText, Params == null ? null : new[] { Params }, -1, out int affected);
            Params = affected;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin", pDataIN);
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "User and password are required";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user, OperationContext.Current.SessionId };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg);
            Query("CREATE TABLE IF NOT EXISTS SALIDAS (PROGRAMA, USUARIO, FECHA)", null, -1, out _);
            Query("INSERT INTO SALIDAS (PROGRAMA, USUARIO, FECHA) VALUES (?, ?, ?)", new object[] { pStCodProg, user, DateTime.Now }, -1, out _);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(code => (object)(company + "/" + code)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", pDataIN);
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("EjecutarSQL", pDataIN);
            pDataOUT = new object[0];
            pStError = "";
            try
            {
                List<string> lines = Run((string)pDataIN[0], pDataIN.Skip(1), -1, out int affected);
                if (lines == null) return affected;
                pDataOUT = lines.ToArray<object>();
                return lines.Count - 1;
            }
            catch (SqliteException e)
            {
                pStError = e.Message;
                return -1;
            }
        }

        public int procesar(object[] pDataIn, out object[] pDataOut, out string Param3)
        {
            Log("procesar", pDataIn);
            process = pDataIn;
            pDataOut = pDataIn;
            Param3 = "";
            return pDataIn.Length;
        }

        public int progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Log("progreso", pDataIn);
            pDataOut = process;
            pStError = process == null ? "No process has been started in this session" : "";
            return process == null ? 0 : 100;
        }
    }
}
