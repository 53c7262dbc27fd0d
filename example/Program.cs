/*
 * Runs the COM caller's sequence against KSlExpsl from the command line. It points the client at
 * the host and port, logs in, runs each argument after the password as SQL, then prints the
 * records of every provider the server names. A COMException from any step ends the run with its
 * message, and the client is disposed in every case.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using KSlExpslBD;

namespace Example
{
    /// <summary>
    /// Does the COM caller's part: Example.exe host port user password [sql ...]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KSlExpsl server = new KSlExpsl();
            try
            {
                server.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                int result = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + result + " " + error);
                Console.WriteLine(Show(dataOut));
                // ProgramLogin returns 1 when it refuses the login, as the tests expect for an
                // empty password, so nothing else is sent.
                if (result == 1)
                    return;
                foreach (string sql in args.Skip(4))
                {
                    result = server.EjecutarSQL(new object[] { sql }, out dataOut, out error);
                    Console.WriteLine("EjecutarSQL " + sql + ": " + result + " " + error);
                    Console.WriteLine(Show(dataOut));
                }
                string names = (string)server.AS_GetProviderNames();
                Console.WriteLine("Providers: " + names);
                // With no tables the names text is empty; RemoveEmptyEntries then gives no names
                // instead of one empty name.
                foreach (string name in names.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int recsOut;
                    object parameters = DBNull.Value;
                    object ownerData = null;
                    Console.WriteLine(name + ":\n" + server.AS_GetRecords(name, -1, out recsOut, 0, null, ref parameters, ref ownerData));
                }
            }
            catch (COMException e)
            {
                Console.WriteLine("COMException: " + e.Message);
            }
            finally
            {
                server.Dispose();
            }
        }

        private static string Show(object value)
        {
            object[] items = value as object[];
            // Row results come back as an array of packet lines, header first, and print one per
            // line. A count or null prints as its text.
            return items == null ? Convert.ToString(value) : string.Join("\n", items);
        }
    }
}
