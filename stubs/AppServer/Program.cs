// Stand-in for the app server that KNmRrece calls: a WCF service of contract IAppServerService,
// one instance a session, doing its work on a SQLite database created from appserver.sql.
// Command line: [address host:port] [service name] [inactivity limit in seconds] [database file].
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmRreceBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    public static class Program
    {
        public static readonly string[] Tables = { "USUARIOS", "PROGRAMAS", "SALIDAS", "RMT", "EMPLEADOS" };
        public static double Limit;
        public static string ConnectionString;

        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "127.0.0.1:8523";
            string name = args.Length > 1 ? args[1] : "KNmRrece";
            Limit = args.Length > 2 ? double.Parse(args[2]) : 600;
            string database = Path.GetFullPath(args.Length > 3 ? args[3] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "appserver.db"));
            ConnectionString = "Data Source=" + database + ";Version=3";
            if (!File.Exists(database))
            {
                using (SqliteConnection connection = new SqliteConnection(ConnectionString))
                using (SqliteCommand command = new SqliteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "appserver.sql")), connection))
                {
                    connection.Open();
                    command.ExecuteNonQuery();
                }
            }
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            string url = "net.tcp://" + address + "/" + name;
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), url);
            host.Open();
            Console.WriteLine("App server stand-in listening at " + url + ", database " + database);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    // Mono's WCF sends the message of a FaultException to the client only with IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        string user;
        DateTime last = DateTime.Now;

        void Check()
        {
            if (user == null) throw new FaultException("La sesion no ha iniciado: llame primero a ProgramLogin");
            DateTime now = DateTime.Now;
            bool idle = (now - last).TotalSeconds > Program.Limit;
            last = now;
            if (idle)
            {
                OperationContext.Current.Channel.Abort();
                throw new FaultException("Sesion cerrada por inactividad");
            }
        }

        static string Table(string providerName)
        {
            if (!Program.Tables.Contains(providerName)) throw new FaultException("Proveedor desconocido: " + providerName);
            return providerName;
        }

        // Runs sql with values as its ? parameters: a query gives its rows, a statement an empty
        // table and the number of rows it changed.
        static DataTable Run(string sql, IEnumerable<object> values, out int changed)
        {
            using (SqliteConnection connection = new SqliteConnection(Program.ConnectionString))
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                foreach (object value in values) command.Parameters.Add(new SqliteParameter { Value = value });
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    DataTable table = new DataTable("RESULT");
                    changed = reader.RecordsAffected;
                    if (reader.FieldCount > 0) table.Load(reader);
                    return table;
                }
            }
        }

        static DataTable Query(string sql, params object[] values)
        {
            int changed;
            try { return Run(sql, values, out changed); }
            catch (SqliteException ex) { throw new FaultException(ex.Message); }
        }

        static object[] Values(DataRow row)
        {
            return row.ItemArray.Select(value => value is DBNull ? null : value).ToArray();
        }

        static string Packet(DataTable table, string providerName)
        {
            table.TableName = providerName;
            StringWriter writer = new StringWriter();
            table.WriteXml(writer, XmlWriteMode.WriteSchema);
            return writer.ToString();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            DataTable found = Query("SELECT USUARIO, NOMBRE, EMPRESA FROM USUARIOS WHERE USUARIO = ? AND CLAVE = ?", pDataIN[0], pDataIN[1]);
            if (found.Rows.Count == 0)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no validos";
                return 1;
            }
            user = (string)found.Rows[0]["USUARIO"];
            last = DateTime.Now;
            pDataOUT = Values(found.Rows[0]);
            pStError = "";
            return 0;
        }

        public object AS_GetProviderNames()
        {
            Check();
            return string.Join(",", Program.Tables);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Check();
            string table = Table(ProviderName);
            object[] values = Params.Where(value => !"".Equals(value)).ToArray();
            DataTable rows = Query(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + table : CommandText, values);
            while (Count >= 0 && rows.Rows.Count > Count) rows.Rows.RemoveAt(rows.Rows.Count - 1);
            RecsOut = rows.Rows.Count;
            return Packet(rows, table);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Check();
            string table = Table(ProviderName);
            using (SqliteConnection connection = new SqliteConnection(Program.ConnectionString))
            using (SqliteDataAdapter adapter = new SqliteDataAdapter("SELECT * FROM " + table, connection))
            using (SqliteCommandBuilder builder = new SqliteCommandBuilder(adapter))
            {
                DataTable changes = new DataTable(table);
                adapter.FillSchema(changes, SchemaType.Source);
                changes.ReadXml(new StringReader((string)Delta));
                adapter.ContinueUpdateOnError = true;
                adapter.Update(changes);
                DataRow[] failed = changes.GetErrors();
                ErrorCount = failed.Length;
                if (failed.Length == 0) return null;
                return string.Join(Environment.NewLine, failed.Select(row => row.RowError));
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Check();
            string table = Table(ProviderName);
            DataTable rows = Query("SELECT * FROM " + table);
            foreach (DataRow row in rows.Select())
                if (Convert.ToString(row[0]) != Convert.ToString(Row)) rows.Rows.Remove(row);
            return Packet(rows, table);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Check();
            return Convert.ToInt32(Query("SELECT COUNT(*) FROM " + Table(ProviderName)).Rows[0][0]);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Check();
            DataTable rows = Query("SELECT * FROM " + Table(ProviderName) + " LIMIT 0");
            return string.Join(",", rows.Columns.Cast<DataColumn>().Select(column => column.ColumnName));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Check();
            Query(CommandText, Params == null || "".Equals(Params) ? new object[0] : new[] { Params });
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Check();
            DataTable rows = Query((string)pDataIN[0], pDataIN.Skip(1).ToArray());
            pDataOUT = rows.Rows.Count > 0 ? Values(rows.Rows[0]) : new object[0];
            return rows.Rows.Count;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Check();
            pStError = "";
            try
            {
                int changed;
                DataTable rows = Run((string)pDataIN[0], pDataIN.Skip(1), out changed);
                pDataOUT = rows.Rows.Cast<DataRow>().SelectMany(Values).ToArray();
                return rows.Columns.Count > 0 ? rows.Rows.Count : changed;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return -1;
            }
        }

        public DateTime BuscarFechaServidor()
        {
            Check();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Check();
            Query("INSERT INTO SALIDAS (USUARIO, PROGRAMA, FECHA) VALUES (?, ?, ?)", user, pStCodProg, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Check();
            pDataOUT = pArrPrograma.Select(codigo =>
            {
                DataTable found = Query("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", codigo);
                if (found.Rows.Count == 0) return "";
                return (object)((string)found.Rows[0][0] + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams));
            }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Check();
            DataTable id = Query("INSERT INTO RMT (USUARIO, DATOS) VALUES (?, ?); SELECT last_insert_rowid()", user, string.Join("|", pDataIN));
            return Convert.ToInt32(id.Rows[0][0]);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Check();
            Query("UPDATE USUARIOS SET EMPRESA = ? WHERE USUARIO = ?", pDataIN[0], user);
        }
    }
}
