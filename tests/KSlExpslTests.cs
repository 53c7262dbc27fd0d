/*
 * Drives KSlExpsl as the COM caller does, against KactusService hosted on a free loopback port in
 * this process. The tests check how arguments and results are converted: DBNull arguments, null
 * results, server faults that become COMException, and rows that come back as tab-separated packet
 * lines. The host and its SQLite database are static, so all tests share them, and each test that
 * needs rows creates its own table through Login. The DroppedSession tests close and reopen the
 * host to end every open session, then check which calls KSlExpsl repeats after it logs in again.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KSlExpslBD.Tests
{
    /// <summary>
    /// Calls KSlExpsl as the COM caller does, against the stand-in server hosted in this process.
    /// The tests of one class run one at a time, so the dropped-session tests may restart the host.
    /// </summary>
    public class KSlExpslTests
    {
        /// <summary>
        /// Port must be initialized before host, because static field initializers run in text
        /// order; swapped, the host would start on a null port. The port stays fixed so RestartHost
        /// reopens the endpoint that open clients still point at.
        /// </summary>
        private static readonly string Port = FreePort();
        private static ServiceHost host = AppServer.KactusService.Start(Port);

        /// <summary>
        /// Binding to port 0 lets the OS choose an unused loopback port. The listener stops at once
        /// so the service host can take that port.
        /// </summary>
        private static string FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            return port;
        }

        private static void RestartHost()
        {
            // Closing the host ends every session opened on it. Rows survive because Start only
            // opens the static connection when it is not already open.
            host.Close();
            host = AppServer.KactusService.Start(Port);
        }

        private static KSlExpsl Connect()
        {
            KSlExpsl server = new KSlExpsl();
            server.Set_Appserver("localhost", Port);
            return server;
        }

        /// <summary>
        /// Table names differ per test because all sessions share one database, and a CREATE TABLE
        /// on a name already used would fail the Sql assertion. A new table holds ID 1 'Ana' and ID
        /// 2 'Luis'.
        /// </summary>
        private static KSlExpsl Login(string table = null)
        {
            KSlExpsl server = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, server.ProgramLogin(new object[] { "tester", "secret" }, out dataOut, out error));
            if (table != null)
            {
                Sql(server, "CREATE TABLE " + table + " (ID INTEGER PRIMARY KEY, NOMBRE TEXT)");
                Sql(server, "INSERT INTO " + table + " (NOMBRE) VALUES ('Ana'), ('Luis')");
            }
            return server;
        }

        /// <summary>
        /// The first element is the SQL, and the rest are values bound in order to its ? marks. An
        /// SQL error fails the test. A query returns the header line and then the rows, for example
        /// {"NOMBRE", "Ana"}; other statements return an empty array.
        /// </summary>
        private static object[] Sql(KSlExpsl server, params object[] sqlAndValues)
        {
            object dataOut;
            string error;
            server.EjecutarSQL(sqlAndValues, out dataOut, out error);
            Assert.Equal("", error);
            return (object[])dataOut;
        }

        private static object GetRecords(KSlExpsl server, string provider, string commandText, ref object parameters)
        {
            int recsOut;
            object ownerData = null;
            // Count -1 asks for every row. An empty commandText makes the server read the whole
            // provider table.
            return server.AS_GetRecords(provider, -1, out recsOut, 0, commandText, ref parameters, ref ownerData);
        }

        [Fact]
        public void ProgramLogin_ReturnsUserAndSession()
        {
            using (KSlExpsl server = Connect())
            {
                object dataOut;
                string error;
                Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
                Assert.Equal("ana", ((object[])dataOut)[0]);
                // The second element is the server's session id, so it is never empty on a
                // successful login.
                Assert.NotEmpty((string)((object[])dataOut)[1]);
            }
        }

        [Fact]
        public void ProgramLogin_RefusedOrNotAnArray()
        {
            using (KSlExpsl server = Connect())
            {
                object dataOut;
                string error;
                Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
                Assert.Equal("User and password are required", error);
                // The first parameter takes any object, so a bare string compiles, but the test
                // expects KSlExpsl to reject it with a COMException.
                Assert.Throws<COMException>(() => server.ProgramLogin("ana", out dataOut, out error));
            }
        }

        [Fact]
        public void AS_GetRecords_BindsParamsAndHandsBackEmptyString()
        {
            using (KSlExpsl server = Login("T_RECORDS"))
            {
                int recsOut;
                object parameters = new object[] { 1 };
                object ownerData = null;
                // The parameter 1 binds to the ?, so only ID 2 passes ID > 1. RecsOut is the line
                // count minus the header: 2 - 1 = 1.
                Assert.Equal("ID\tNOMBRE\n2\tLuis", server.AS_GetRecords("T_RECORDS", -1, out recsOut, 0, "SELECT * FROM T_RECORDS WHERE ID > ?", ref parameters, ref ownerData));
                Assert.Equal(1, recsOut);
                // Params is expected back as an empty string after the call.
                Assert.Equal("", parameters);

                parameters = DBNull.Value;
                // With DBNull as Params the single row's field is empty, so the packet is the
                // header P followed by a newline and nothing more.
                Assert.Equal("P\n", GetRecords(server, "", "SELECT ? AS P", ref parameters));
                Assert.Equal("", parameters);
            }
        }

        [Fact]
        public void AS_ApplyUpdates_NullResultBecomesDBNull()
        {
            using (KSlExpsl server = Login("T_UPDATES"))
            {
                int errorCount;
                object ownerData = null;
                // Delta is a packet: a header of column names, then one row per insert. With no
                // failed row the server returns null, which KSlExpsl is expected to hand back as
                // DBNull.
                Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("T_UPDATES", "ID\tNOMBRE\n7\tEva", -1, out errorCount, ref ownerData));
                Assert.Equal(0, errorCount);
                Assert.Equal(new object[] { "NOMBRE", "Eva" }, Sql(server, "SELECT NOMBRE FROM T_UPDATES WHERE ID = 7"));
            }
        }

        [Fact]
        public void AS_DataRequest_And_Generic_TakeArraysAndDBNull()
        {
            using (KSlExpsl server = Login())
            {
                Assert.Equal("a\tb", server.AS_DataRequest("P", new object[] { "a", "b" }));
                // DBNull is expected to reach the server as {""} (Generic below shows it). A bare
                // string is expected to fail with InvalidCastException rather than the
                // COMException a server fault gives.
                Assert.Equal("", server.AS_DataRequest("P", DBNull.Value));
                Assert.Throws<InvalidCastException>(() => server.AS_DataRequest("P", "a"));

                object dataOut;
                Assert.Equal(2, server.Generic(new object[] { "a", "b" }, out dataOut));
                Assert.Equal(new object[] { "a", "b" }, dataOut);
                Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
                // DBNull becomes a one-element array holding an empty string, hence the count of
                // 1.
                Assert.Equal(new object[] { "" }, dataOut);
                Assert.Throws<InvalidCastException>(() => server.Generic("a", out dataOut));
            }
        }

        [Fact]
        public void AS_GetProviderNames_And_AS_GetParams()
        {
            using (KSlExpsl server = Login("T_PARAMS"))
            {
                object ownerData = null;
                // The test uses Contains rather than Equal, because tables from other tests share
                // the database and appear in the comma-separated list.
                Assert.Contains("T_PARAMS", ((string)server.AS_GetProviderNames()).Split(','));
                // The parameters are the table's column names, joined with commas.
                Assert.Equal("ID,NOMBRE", server.AS_GetParams("T_PARAMS", ref ownerData));
            }
        }

        [Fact]
        public void ServiceFault_BecomesCOMException()
        {
            using (KSlExpsl server = Login())
            {
                object ownerData = null;
                // The server's SQLite error on the missing table travels as a fault, and KSlExpsl
                // rethrows it as a COMException carrying that text.
                COMException e = Assert.Throws<COMException>(() => server.AS_GetParams("T_MISSING", ref ownerData));
                Assert.Contains("no such table: T_MISSING", e.Message);
            }
        }

        [Fact]
        public void AS_RowRequest_ReturnsRowOfKey()
        {
            using (KSlExpsl server = Login("T_ROWS"))
            {
                object ownerData = null;
                // Row 2 is matched against the first column, ID, so Luis's row comes back under
                // the header.
                Assert.Equal("ID\tNOMBRE\n2\tLuis", server.AS_RowRequest("T_ROWS", 2, 0, ref ownerData));
            }
        }

        [Fact]
        public void AS_Execute_HandsBackRowsAffected()
        {
            using (KSlExpsl server = Login("T_EXECUTE"))
            {
                object parameters = "Eva";
                object ownerData = null;
                server.AS_Execute("T_EXECUTE", "UPDATE T_EXECUTE SET NOMBRE = ?", ref parameters, ref ownerData);
                // "Eva" binds to the ? and updates both rows. The server writes the affected
                // count, 2, back into Params.
                Assert.Equal(2, parameters);
            }
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerTime()
        {
            using (KSlExpsl server = Login())
            {
                // The server runs in this process and shares its clock; a minute either way allows
                // for slow runs.
                Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void ActualizarSalidas_RecordsProgramAndUser()
        {
            using (KSlExpsl server = Login())
            {
                server.ActualizarSalidas("PRG9");
                // The recorded user is the one from Login. SALIDAS is created on first use and
                // shared, so filtering on PRG9 isolates this call.
                Assert.Equal(new object[] { "USUARIO", "tester" }, Sql(server, "SELECT USUARIO FROM SALIDAS WHERE PROGRAMA = ?", "PRG9"));
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_UsesCompanyOfAsignaEmpresa()
        {
            using (KSlExpsl server = Login())
            {
                object dataOut;
                server.BuscarPathProgramaArreglo(new object[] { "P1" }, "", "", "", out dataOut);
                // Before AsignaEmpresa the session's company is empty, so each path is "/" plus
                // the code.
                Assert.Equal(new object[] { "/P1" }, dataOut);
                server.AsignaEmpresa(new object[] { "ACME" });
                server.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "", "", "", out dataOut);
                // The company that AsignaEmpresa set belongs to this session and prefixes every
                // code.
                Assert.Equal(new object[] { "ACME/P1", "ACME/P2" }, dataOut);
            }
        }

        [Fact]
        public void GenerarRMT_CountsItems()
        {
            using (KSlExpsl server = Login())
            {
                Assert.Equal(3, server.GenerarRMT(new object[] { "a", "b", "c" }));
            }
        }

        [Fact]
        public void EjecutarSQL_BindsValuesAndReturnsRows()
        {
            using (KSlExpsl server = Login("T_SQL"))
            {
                object dataOut;
                string error;
                // The value after the SQL binds to ?. The return is the row count, lines minus
                // header, and dataOut holds the header and the row.
                Assert.Equal(1, server.EjecutarSQL(new object[] { "SELECT NOMBRE FROM T_SQL WHERE ID = ?", 1 }, out dataOut, out error));
                Assert.Equal(new object[] { "NOMBRE", "Ana" }, dataOut);
            }
        }

        [Fact]
        public void Procesar_And_Progreso()
        {
            using (KSlExpsl server = Login())
            {
                object dataOut;
                string error;
                // No procesar has run in this session yet, so progreso returns 0 with an error
                // text.
                Assert.Equal(0, server.progreso(new object[] { "" }, out dataOut, out error));
                Assert.NotEmpty(error);
                Assert.Equal(2, server.procesar(new object[] { "job", "7" }, out dataOut, out error));
                Assert.Equal(new object[] { "job", "7" }, dataOut);
                // procesar stored its input on the session, so progreso now returns 100 and the
                // same array.
                Assert.Equal(100, server.progreso(new object[] { "" }, out dataOut, out error));
                Assert.Equal(new object[] { "job", "7" }, dataOut);
            }
        }

        [Fact]
        public void Dispose_ClosesChannel()
        {
            KSlExpsl server = Login();
            server.Dispose();
            object dataOut;
            // Once disposed, the client is expected to fail every call with a COMException.
            Assert.Throws<COMException>(() => server.Generic(new object[] { "a" }, out dataOut));
        }

        [Fact]
        public void DroppedSession_RetriesReadsButNotGeneric()
        {
            using (KSlExpsl records = Login("T_DROPPED"))
            using (KSlExpsl generic = Login())
            {
                // Both sessions end here. The new host refuses every call but ProgramLogin on a
                // fresh session, so the read succeeding shows KSlExpsl logs in again and repeats
                // the read. Generic is expected to fail instead.
                RestartHost();
                object parameters = DBNull.Value;
                Assert.Equal("ID\tNOMBRE\n1\tAna\n2\tLuis", GetRecords(records, "T_DROPPED", "", ref parameters));
                object dataOut;
                COMException e = Assert.Throws<COMException>(() => generic.Generic(new object[] { "a" }, out dataOut));
                Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
            }
        }

        [Fact]
        public void DroppedSession_UpdatesAndSqlAreNotSentAgain()
        {
            using (KSlExpsl server = Login("T_ONCE"))
            {
                int errorCount;
                object ownerData = null;
                object dataOut;
                string error;
                RestartHost();
                Assert.Throws<COMException>(() => server.AS_ApplyUpdates("T_ONCE", "NOMBRE\nEva", -1, out errorCount, ref ownerData));
                RestartHost();
                Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "INSERT INTO T_ONCE (NOMBRE) VALUES ('Eva')" }, out dataOut, out error));
                // Each restart drops the session just before a write. A count of 2 (Ana, Luis)
                // shows that neither INSERT reached the database, whether first sent or repeated.
                Assert.Equal(new object[] { "N", "2" }, Sql(server, "SELECT count(*) AS N FROM T_ONCE"));
            }
        }

        [Fact]
        public void DroppedSession_RefusedReloginBecomesCOMException()
        {
            using (KSlExpsl server = Login())
            {
                object dataOut;
                string error;
                // This refused login is the one KSlExpsl is expected to repeat after the restart,
                // so the read fails with the refusal text as a COMException.
                Assert.Equal(1, server.ProgramLogin(new object[] { "tester", "" }, out dataOut, out error));
                RestartHost();
                object parameters = DBNull.Value;
                COMException e = Assert.Throws<COMException>(() => GetRecords(server, "SALIDAS", "", ref parameters));
                Assert.Equal("User and password are required", e.Message);
            }
        }
    }
}
