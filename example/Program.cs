// Does the COM client's part: logs in through KNmRrece, reads and updates EMPLEADOS, asks the
// server's date and runs a query. Command line: [address host:port] [service name] [user] [password].
using System;
using System.Data;
using System.IO;
using KNmRreceBD;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "127.0.0.1:8523";
            string name = args.Length > 1 ? args[1] : "KNmRrece";
            string user = args.Length > 2 ? args[2] : "ADMIN";
            string password = args.Length > 3 ? args[3] : "admin123";
            KNmRrece server = new KNmRrece();
            // Set_Appserver has to come before any other call; the tests show that a call made
            // before it fails with a COMException naming a NullReferenceException.
            server.Set_Appserver(address, name);
            object login;
            string error;
            // A return of 1 means the login was refused, with the reason in error; 0 means login
            // holds the user's row as an object array.
            if (server.ProgramLogin(new object[] { user, password }, out login, out error) == 1)
            {
                Console.WriteLine("Login refused: " + error);
                return;
            }
            Console.WriteLine("Login: " + string.Join(", ", (object[])login));
            Console.WriteLine("Providers: " + server.AS_GetProviderNames());

            DataTable employees = Employees(server);
            Print("Employees before the update", employees);

            // This throws if EMPLEADOS comes back empty. Because Employees accepted the rows, this
            // edit is the table's only change, so GetChanges gives just this row, and the DiffGram
            // carries both its original and its current values.
            employees.Rows[0]["CARGO"] = "Jefe de nomina";
            StringWriter delta = new StringWriter();
            employees.GetChanges().WriteXml(delta, XmlWriteMode.DiffGram);
            int errorCount;
            object ownerData = null;
            object result = server.AS_ApplyUpdates("EMPLEADOS", delta.ToString(), 0, out errorCount, ref ownerData);
            // DBNull means every row was applied; otherwise result carries the errors of the rows
            // that failed.
            Console.WriteLine("AS_ApplyUpdates: " + errorCount + " errors, result " + (result is DBNull ? "DBNull" : result));

            Print("Employees after the update", Employees(server));

            Console.WriteLine("Server date: " + server.BuscarFechaServidor());
            object values;
            // The ? is filled by user; values comes back flat, cell after cell and row after row,
            // so the join prints every cell of every row.
            int count = server.EjecutarSQL(new object[] { "SELECT USUARIO, PROGRAMA, FECHA FROM SALIDAS WHERE USUARIO = ?", user }, out values, out error);
            Console.WriteLine("EjecutarSQL: " + count + " rows: " + string.Join(" | ", (object[])values) + error);
            // Once disposed, any further call on server throws a COMException.
            server.Dispose();
        }

        // The packet of AS_GetRecords read into a table whose rows count as unchanged, as the client's dataset holds them.
        static DataTable Employees(KNmRrece server)
        {
            int recsOut;
            // A DBNull Params with an empty CommandText asks for every row of the provider, and a
            // Count of -1 sets no row limit.
            object parameters = DBNull.Value, ownerData = null;
            DataTable employees = new DataTable();
            employees.ReadXml(new StringReader((string)server.AS_GetRecords("EMPLEADOS", -1, out recsOut, 0, "", ref parameters, ref ownerData)));
            // Without this every row would count as Added, and GetChanges in Main would send them
            // all as inserts.
            employees.AcceptChanges();
            return employees;
        }

        static void Print(string title, DataTable table)
        {
            Console.WriteLine(title + ":");
            foreach (DataRow row in table.Rows) Console.WriteLine("  " + string.Join(" | ", row.ItemArray));
        }
    }
}
