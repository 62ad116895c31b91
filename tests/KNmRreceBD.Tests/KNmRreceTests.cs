using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace KNmRreceBD.Tests
{
    public class KNmRreceTests : IClassFixture<AppServerProcess>
    {
        readonly AppServerProcess server;

        public KNmRreceTests(AppServerProcess server)
        {
            this.server = server;
        }

        /// <summary>
        /// Accepting the rows marks them unchanged, so a later GetChanges holds only the edits the
        /// test makes afterwards.
        /// </summary>
        static DataTable Read(object packet)
        {
            DataTable table = new DataTable();
            table.ReadXml(new StringReader((string)packet));
            table.AcceptChanges();
            return table;
        }

        /// <summary>
        /// The assertion on error makes a failing statement fail the test here instead of giving
        /// back an empty array.
        /// </summary>
        static object[] Sql(KNmRrece com, params object[] dataIN)
        {
            object dataOUT;
            string error;
            com.EjecutarSQL(dataIN, out dataOUT, out error);
            Assert.Equal("", error);
            return (object[])dataOUT;
        }

        [Fact]
        public void CallBeforeSetAppserverIsACOMExceptionNamingTheNullReference()
        {
            // This KNmRrece never had Set_Appserver called on it.
            COMException ex = Assert.Throws<COMException>(() => new KNmRrece().AS_GetProviderNames());
            Assert.StartsWith(typeof(NullReferenceException).FullName, ex.Message);
        }

        [Fact]
        public void ProgramLoginAcceptsTheUserAndRefusesAWrongPassword()
        {
            using (KNmRrece com = server.Connect())
            {
                object data;
                string error;
                // A wrong password gives 1, an empty data array and the server's refusal text.
                Assert.Equal(1, com.ProgramLogin(new object[] { "ADMIN", "wrong" }, out data, out error));
                Assert.Equal("Usuario o clave no validos", error);
                Assert.Empty((object[])data);
                Assert.Equal(0, com.ProgramLogin(new object[] { "CONSULTA", "consulta123" }, out data, out error));
                // data is the USUARIO, NOMBRE and EMPRESA of the user who logged in, in that
                // order.
                Assert.Equal(new object[] { "CONSULTA", "Usuario de consulta", "002" }, (object[])data);
            }
        }

        [Fact]
        public void AS_GetProviderNamesListsTheTables()
        {
            using (KNmRrece com = server.Login())
                Assert.Equal("USUARIOS,PROGRAMAS,SALIDAS,RMT,EMPLEADOS", com.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetRecordsRunsTheCommandWithTheParamsAndHandsParamsBackEmpty()
        {
            int recsOut;
            // The two values fill the two ? of the command in order: CARGO first, then ID.
            object parameters = new object[] { "Contador", 2 }, owner = null;
            using (KNmRrece com = server.Login())
            {
                object packet = com.AS_GetRecords("EMPLEADOS", -1, out recsOut, 0, "SELECT NOMBRE FROM EMPLEADOS WHERE CARGO = ? AND ID = ?", ref parameters, ref owner);
                Assert.Equal(1, recsOut);
                // After the call, Params comes back as an empty string instead of the array that
                // was sent.
                Assert.Equal("", parameters);
                Assert.Equal("Luis Gomez", Read(packet).Rows[0]["NOMBRE"]);
            }
        }

        [Fact]
        public void AS_ApplyUpdatesGivesDBNullWhenAllRowsApplyAndTheErrorsOtherwise()
        {
            int recsOut, errors;
            object parameters = DBNull.Value, owner = null;
            using (KNmRrece com = server.Login())
            {
                DataTable employees = Read(com.AS_GetRecords("EMPLEADOS", -1, out recsOut, 0, "", ref parameters, ref owner));
                // Rows[2] is the employee with ID 3, as the check that follows confirms.
                employees.Rows[2]["CARGO"] = "Directora";
                StringWriter delta = new StringWriter();
                employees.GetChanges().WriteXml(delta, XmlWriteMode.DiffGram);
                // Full success is DBNull.Value itself, not null.
                Assert.Same(DBNull.Value, com.AS_ApplyUpdates("EMPLEADOS", delta.ToString(), 0, out errors, ref owner));
                Assert.Equal(0, errors);
                Assert.Equal(new object[] { "Directora" }, Sql(com, "SELECT CARGO FROM EMPLEADOS WHERE ID = 3"));

                employees.AcceptChanges();
                // Clearing the constraints lets the duplicate ID 1 be added on the client, so the
                // clash is left for the server to report.
                employees.Constraints.Clear();
                employees.Rows.Add(1L, "Otra Ana", "Analista");
                delta = new StringWriter();
                employees.GetChanges().WriteXml(delta, XmlWriteMode.DiffGram);
                // The returned text is the failed row's error, which contains UNIQUE; errors
                // counts one failed row.
                Assert.Contains("UNIQUE", (string)com.AS_ApplyUpdates("EMPLEADOS", delta.ToString(), 0, out errors, ref owner));
                Assert.Equal(1, errors);
            }
        }

        [Fact]
        public void AS_RowRequestReturnsTheRowOfThatKey()
        {
            object owner = null;
            using (KNmRrece com = server.Login())
                Assert.Equal("Luis Gomez", ((DataRow)Assert.Single(Read(com.AS_RowRequest("EMPLEADOS", 2, 0, ref owner)).Rows))["NOMBRE"]);
        }

        [Fact]
        public void AS_DataRequestCountsTheRows()
        {
            using (KNmRrece com = server.Login())
                Assert.Equal(3, com.AS_DataRequest("PROGRAMAS", new object[] { "" }));
        }

        [Fact]
        public void AS_GetParamsListsTheColumns()
        {
            object owner = null;
            using (KNmRrece com = server.Login())
                Assert.Equal("ID,NOMBRE,CARGO", com.AS_GetParams("EMPLEADOS", ref owner));
        }

        [Fact]
        public void AS_ExecuteRunsTheCommandWithItsParam()
        {
            object parameters = "Pedro Diaz", owner = null;
            using (KNmRrece com = server.Login())
            {
                // The row with ID 10 stays in the class's shared database after this test.
                com.AS_Execute("EMPLEADOS", "INSERT INTO EMPLEADOS (ID, NOMBRE, CARGO) VALUES (10, ?, 'Auxiliar')", ref parameters, ref owner);
                Assert.Equal(new object[] { "Pedro Diaz" }, Sql(com, "SELECT NOMBRE FROM EMPLEADOS WHERE ID = 10"));
            }
        }

        [Fact]
        public void GenericReturnsTheFirstRowAndTheCount()
        {
            object data;
            using (KNmRrece com = server.Login())
                Assert.Equal(2, com.Generic(new object[] { "SELECT NOMBRE, CARGO FROM EMPLEADOS WHERE ID < ? ORDER BY ID", 3 }, out data));
            Assert.Equal(new object[] { "Ana Torres", "Analista" }, (object[])data);
        }

        [Fact]
        public void EjecutarSQLReturnsTheValuesRowAfterRow()
        {
            object data;
            string error;
            using (KNmRrece com = server.Login())
                Assert.Equal(2, com.EjecutarSQL(new object[] { "SELECT CODIGO FROM PROGRAMAS WHERE CODIGO <> ? ORDER BY CODIGO", "NMRLIQU" }, out data, out error));
            Assert.Equal(new object[] { "NMREMPL", "NMRRECE" }, (object[])data);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServersDate()
        {
            using (KNmRrece com = server.Login())
                Assert.InRange(com.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasRecordsTheExitOfTheUser()
        {
            // Logging in as NOMINA keeps the SALIDAS row apart from those written by other users.
            using (KNmRrece com = server.Login("NOMINA", "nomina123"))
            {
                com.ActualizarSalidas("NMRLIQU");
                Assert.Equal(new object[] { "NMRLIQU" }, Sql(com, "SELECT PROGRAMA FROM SALIDAS WHERE USUARIO = 'NOMINA'"));
            }
        }

        [Fact]
        public void BuscarPathProgramaArregloGivesEachPathWithTheParams()
        {
            object paths;
            using (KNmRrece com = server.Login())
                com.BuscarPathProgramaArreglo(new object[] { "NMREMPL", "NADA" }, "/u ADMIN", "A", "ADMIN", out paths);
            // A code with no program gives an empty string; a found path gets the params appended
            // after one space.
            Assert.Equal(new object[] { @"C:\Kactus\NmRempl.exe /u ADMIN", "" }, (object[])paths);
        }

        [Fact]
        public void GenerarRMTStoresTheDataOfTheUser()
        {
            using (KNmRrece com = server.Login())
            {
                int id = com.GenerarRMT(new object[] { "NMRRECE", "2026", "12" });
                // The returned id is the new RMT row, and its DATOS is the input joined with "|".
                Assert.Equal(new object[] { "ADMIN", "NMRRECE|2026|12" }, Sql(com, "SELECT USUARIO, DATOS FROM RMT WHERE ID = ?", id));
            }
        }

        [Fact]
        public void AsignaEmpresaSetsTheCompanyOfTheUser()
        {
            using (KNmRrece com = server.Login("NOMINA", "nomina123"))
            {
                com.AsignaEmpresa(new object[] { "003" });
                Assert.Equal(new object[] { "003" }, Sql(com, "SELECT EMPRESA FROM USUARIOS WHERE USUARIO = 'NOMINA'"));
            }
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            KNmRrece com = server.Login();
            com.Dispose();
            // Any call made after Dispose fails with an ObjectDisposedException wrapped in a
            // COMException.
            COMException ex = Assert.Throws<COMException>(() => com.BuscarFechaServidor());
            Assert.StartsWith(typeof(ObjectDisposedException).FullName, ex.Message);
        }

        [Fact]
        public void DBNullParamsDataAndDataINAreSentAsOneEmptyString()
        {
            int recsOut;
            object parameters = DBNull.Value, owner = null, data;
            using (KNmRrece com = server.Login())
            {
                // A DBNull Params still returns all three PROGRAMAS rows.
                Assert.Equal(3, Read(com.AS_GetRecords("PROGRAMAS", -1, out recsOut, 0, "", ref parameters, ref owner)).Rows.Count);
                Assert.Equal(3, com.AS_DataRequest("PROGRAMAS", DBNull.Value));
                // The server runs the "" it gets as pDataIN[0].
                Assert.Equal("Empty SQL statement", Assert.Throws<COMException>(() => com.Generic(DBNull.Value, out data)).Message);
            }
        }

        [Fact]
        public void ServerFaultsReachTheCallerAsCOMExceptionsWithTheServersMessage()
        {
            int recsOut;
            object parameters = DBNull.Value, owner = null;
            using (KNmRrece com = server.Login())
                Assert.Equal("Proveedor desconocido: NADA", Assert.Throws<COMException>(() => com.AS_GetRecords("NADA", -1, out recsOut, 0, "", ref parameters, ref owner)).Message);
        }
    }

    /// <summary>
    /// Has a server of its own, since sessions that Set_Appserver left open would keep the stand-in
    /// from taking any further session: under Mono it takes no more after about 18 open ones.
    /// </summary>
    public class SetAppserverTests : IClassFixture<AppServerProcess>
    {
        readonly AppServerProcess server;

        public SetAppserverTests(AppServerProcess server)
        {
            this.server = server;
        }

        [Fact]
        public void Set_AppserverAgainClosesTheSessionItReplaces()
        {
            object data;
            string error;
            using (KNmRrece com = server.Connect())
            {
                // Running the loop on a task lets the Wait below bound it, so a server that stops
                // taking sessions fails the test after 30 seconds instead of hanging it.
                Task<bool> logins = Task.Run(() =>
                {
                    for (int i = 0; i < 30; i++)
                    {
                        if (com.ProgramLogin(new object[] { "ADMIN", "admin123" }, out data, out error) != 0) return false;
                        com.Set_Appserver(server.Address, AppServerProcess.Name);
                    }
                    return true;
                });
                // Wait returns false on timeout, and the && then keeps Result from being read.
                Assert.True(logins.Wait(30000) && logins.Result);
            }
        }
    }

    public class InactivityTests : IClassFixture<IdleAppServerProcess>
    {
        readonly IdleAppServerProcess server;

        public InactivityTests(IdleAppServerProcess server)
        {
            this.server = server;
        }

        [Fact]
        public void AS_GetRecordsLogsInAgainAndReturnsTheRows()
        {
            int recsOut;
            object parameters = DBNull.Value, owner = null;
            using (KNmRrece com = server.Login())
            {
                // 1.5 seconds is past the one-second idle limit of this server.
                Thread.Sleep(1500);
                com.AS_GetRecords("EMPLEADOS", -1, out recsOut, 0, "", ref parameters, ref owner);
                // The call succeeds after the idle time and returns all three rows of this class's
                // fresh database.
                Assert.Equal(3, recsOut);
            }
        }

        [Fact]
        public void AS_GetProviderNamesReportsTheInactivity()
        {
            using (KNmRrece com = server.Login())
            {
                Thread.Sleep(1500);
                COMException ex = Assert.Throws<COMException>(() => com.AS_GetProviderNames());
                // The message is the TimeoutException type name followed directly by the server's
                // text, with no separator.
                Assert.Equal(typeof(TimeoutException).FullName + "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
            }
        }

        [Fact]
        public void ARefusedReloginReachesTheCallerWithTheLoginError()
        {
            int recsOut;
            object parameters = DBNull.Value, owner = null, data;
            string error;
            using (KNmRrece com = server.Login("CONSULTA", "consulta123"))
            {
                // Changing this user's password on the server makes the later automatic login
                // fail.
                com.EjecutarSQL(new object[] { "UPDATE USUARIOS SET CLAVE = 'otra' WHERE USUARIO = 'CONSULTA'" }, out data, out error);
                Thread.Sleep(1500);
                COMException ex = Assert.Throws<COMException>(() => com.AS_GetRecords("EMPLEADOS", -1, out recsOut, 0, "", ref parameters, ref owner));
                // The refused login's error text becomes the message of the exception thrown from
                // the original call.
                Assert.Equal("Usuario o clave no validos", ex.Message);
            }
        }
    }
}
