/*
 * Exercises AppServerComBridge end to end against the AppServer process that AppServerFixture
 * starts once and shares across the whole class, so every test reaches it over net.tcp and can see
 * rows left by earlier tests. Conectar, Guardar and Leer hold the common steps: set the address,
 * log in, send rows through AS_ApplyUpdates and read them back with AS_GetRecords. Tests that
 * store rows each use their own provider name, so the shared server state does not mix their rows.
 * Faults raised by the server are expected to reach the caller as a COMException carrying the
 * server's message.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace AppServerBridge.Tests
{
    public class AppServerComBridgeTests : IClassFixture<AppServerFixture>
    {
        readonly AppServerFixture servidor;

        public AppServerComBridgeTests(AppServerFixture servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// Fails the test unless ProgramLogin returns 0, so every caller starts with a logged-in
        /// session.
        /// </summary>
        AppServerComBridge Conectar()
        {
            AppServerComBridge bridge = new AppServerComBridge();
            bridge.Set_Appserver("localhost", servidor.Puerto.ToString());
            object datos;
            string error;
            Assert.Equal(0, bridge.ProgramLogin(new object[] { AppServerFixture.Usuario, AppServerFixture.Clave }, out datos, out error));
            return bridge;
        }

        /// <summary>
        /// The rows are sent as one object[] whose items are the rows. The server adds each item
        /// that is an object[] and counts any other item in ErrorCount, so the zero check catches a
        /// row that did not arrive as an array.
        /// </summary>
        static object Guardar(AppServerComBridge bridge, string proveedor, params object[][] filas)
        {
            int errores;
            object ownerData = null;
            object resultado = bridge.AS_ApplyUpdates(proveedor, filas.ToArray<object>(), 0, out errores, ref ownerData);
            Assert.Equal(0, errores);
            return resultado;
        }

        /// <summary>
        /// A Count of -1 makes the server take tabla.Count rows, that is, all of them. RecsOut must
        /// then match the array length. parametros is ref because the bridge writes back what the
        /// server returned.
        /// </summary>
        static object[] Leer(AppServerComBridge bridge, string proveedor, ref object parametros)
        {
            int registros;
            object ownerData = null;
            object[] filas = (object[])bridge.AS_GetRecords(proveedor, -1, out registros, 0, null, ref parametros, ref ownerData);
            Assert.Equal(filas.Length, registros);
            return filas;
        }

        [Fact]
        public void Login_RightCredentialsGiveTheUser_WrongPasswordGivesTheError()
        {
            AppServerComBridge bridge = new AppServerComBridge();
            bridge.Set_Appserver("localhost", servidor.Puerto.ToString());
            object datos;
            string error;

            // The server accepts only a two-element array that matches the user and password it
            // was started with. Otherwise it returns 1 and this message.
            Assert.Equal(1, bridge.ProgramLogin(new object[] { AppServerFixture.Usuario, "mala" }, out datos, out error));
            Assert.Equal("Usuario o contraseña incorrectos", error);

            Assert.Equal(0, bridge.ProgramLogin(new object[] { AppServerFixture.Usuario, AppServerFixture.Clave }, out datos, out error));
            // On success the server returns an array that holds only the user name.
            Assert.Equal(new object[] { AppServerFixture.Usuario }, datos);
        }

        [Fact]
        public void ApplyUpdatesThenGetRecords_ReturnsTheSavedRows()
        {
            AppServerComBridge bridge = Conectar();

            // The server's AS_ApplyUpdates always returns null, and the bridge is expected to hand
            // DBNull.Value back instead.
            Assert.Equal(DBNull.Value, Guardar(bridge, "Ciudades", new object[] { 1, "Bogotá" }, new object[] { 2, "Cali" }));

            object parametros = DBNull.Value;
            object[] filas = Leer(bridge, "Ciudades", ref parametros);
            Assert.Equal(new object[] { new object[] { 1, "Bogotá" }, new object[] { 2, "Cali" } }, filas);
            // DBNull.Value was passed as the parameters and comes back as an empty string.
            Assert.Equal("", parametros);
        }

        [Fact]
        public void GetRecords_RecordSetOver64KBPasses()
        {
            AppServerComBridge bridge = Conectar();
            // 3000 rows of an int and a string make the reply larger than NetTcpBinding's default
            // MaxReceivedMessageSize of 65,536 bytes. This test passes only while the receiving
            // side raises that limit.
            object[][] filas = Enumerable.Range(0, 3000).Select(i => new object[] { i, "Empleado " + i }).ToArray();
            Guardar(bridge, "Empleados", filas);

            object parametros = DBNull.Value;
            Assert.Equal(filas.Length, Leer(bridge, "Empleados", ref parametros).Length);
        }

        [Fact]
        public void GetProviderNamesAndGetParams()
        {
            AppServerComBridge bridge = Conectar();
            Guardar(bridge, "PN_A", new object[] { 1 });
            Guardar(bridge, "PN_B", new object[] { 2 });
            object parametros = new object[] { "2026" };
            Leer(bridge, "PN_A", ref parametros);

            // The server lists every provider name in ordinal order, joined with commas. Other
            // tests' providers live on the same server, so only the adjacent pair is checked. No
            // provider name used here sorts between PN_A and PN_B.
            Assert.Contains("PN_A,PN_B", (string)bridge.AS_GetProviderNames());
            object ownerData = null;
            // AS_GetParams returns the parameters stored by the last AS_GetRecords on that
            // provider, here the ones Leer sent.
            Assert.Equal(new object[] { "2026" }, bridge.AS_GetParams("PN_A", ref ownerData));
        }

        [Fact]
        public void RowRequestAndDataRequest()
        {
            AppServerComBridge bridge = Conectar();
            Guardar(bridge, "Bancos", new object[] { 7, "Central" }, new object[] { 8, "Norte" });
            object ownerData = null;

            // The server compares only the first element of each stored row with the first element
            // of Row, so { 8 } finds { 8, "Norte" }.
            Assert.Equal(new object[] { 8, "Norte" }, bridge.AS_RowRequest("Bancos", new object[] { 8 }, 0, ref ownerData));
            // The server echoes Data unchanged. This therefore checks how the bridge sends
            // DBNull.Value: as an array holding one empty string.
            Assert.Equal(new object[] { "" }, bridge.AS_DataRequest("Bancos", DBNull.Value));
        }

        [Fact]
        public void Execute_DeleteRemovesTheRow_OtherCommandRaisesTheServersMessage()
        {
            AppServerComBridge bridge = Conectar();
            Guardar(bridge, "Cargos", new object[] { 1, "Gerente" }, new object[] { 2, "Analista" });
            object parametros = new object[] { 1 };
            object ownerData = null;

            // DELETE removes every row whose first element equals the first parameter, here 1.
            bridge.AS_Execute("Cargos", "DELETE", ref parametros, ref ownerData);
            object sinParametros = DBNull.Value;
            Assert.Equal(new object[] { new object[] { 2, "Analista" } }, Leer(bridge, "Cargos", ref sinParametros));

            // Any other command makes the server raise a fault, and the bridge must surface its
            // text as a COMException.
            COMException ex = Assert.Throws<COMException>(() => bridge.AS_Execute("Cargos", "UPDATE", ref parametros, ref ownerData));
            Assert.Equal("Comando no soportado: UPDATE", ex.Message);
        }

        [Fact]
        public void CallBeforeLogin_RaisesTheServersMessage()
        {
            AppServerComBridge bridge = new AppServerComBridge();
            bridge.Set_Appserver("localhost", servidor.Puerto.ToString());
            object datos;

            // Generic checks for a session first, and this bridge never logged in.
            COMException ex = Assert.Throws<COMException>(() => bridge.Generic(new object[] { 1 }, out datos));
            Assert.Equal("La sesión no ha iniciado: ejecute ProgramLogin primero", ex.Message);
        }

        [Fact]
        public void GenericAndBuscarFechaServidor()
        {
            AppServerComBridge bridge = Conectar();
            object datos;

            // The server returns the input's length. The count of 1 and the single empty string
            // both show that DBNull.Value went out as a one-element array.
            Assert.Equal(1, bridge.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
            // Client and server run on the same machine, so the server's clock must be within a
            // minute of the local one.
            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasAsignaEmpresaGenerarRMTAndBuscarPathProgramaArreglo()
        {
            AppServerComBridge bridge = Conectar();

            bridge.ActualizarSalidas("NM0101");
            // ActualizarSalidas and AsignaEmpresa return nothing. Their only visible effect is the
            // line the server prints, which the fixture waits for.
            servidor.EsperarLinea("ActualizarSalidas: NM0101");
            bridge.AsignaEmpresa(new object[] { "420", "Kactus SA" });
            servidor.EsperarLinea("AsignaEmpresa: 420,Kactus SA");

            // GenerarRMT returns the length of the input array.
            Assert.Equal(3, bridge.GenerarRMT(new object[] { 1, 2, 3 }));

            object rutas;
            bridge.BuscarPathProgramaArreglo(new object[] { "nomina", "personal" }, "/e", "A", "admin", out rutas);
            // Each program name gets ".exe " and then the parameter string appended.
            Assert.Equal(new object[] { "nomina.exe /e", "personal.exe /e" }, rutas);
        }

        [Fact]
        public void EjecutarSQL_AnswersTheStatement_EmptyStatementGivesTheError()
        {
            AppServerComBridge bridge = Conectar();
            object datos;
            string error;

            // A non-empty string as the first element returns 0 and echoes the input. An empty or
            // non-string first element returns 1 with the error text.
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal(new object[] { "SELECT 1" }, datos);

            Assert.Equal(1, bridge.EjecutarSQL(new object[] { "" }, out datos, out error));
            Assert.Equal("La sentencia SQL está vacía", error);
        }

        [Fact]
        public void ProcesarThenProgreso_UnknownIdGivesOne()
        {
            AppServerComBridge bridge = Conectar();
            object datos;
            string error;

            // Procesar hands out ids from a counter that gives 1 first on a fresh server. Progreso
            // accepts an int id from 1 up to the last id handed out and answers with the id and
            // 100. -1 is below 1, so it is rejected.
            Assert.Equal(0, bridge.Procesar(new object[] { "liquidar" }, out datos, out error));
            object id = ((object[])datos)[0];
            Assert.Equal(0, bridge.Progreso(new object[] { id }, out datos, out error));
            Assert.Equal(new object[] { id, 100 }, datos);

            Assert.Equal(1, bridge.Progreso(new object[] { -1 }, out datos, out error));
            Assert.Equal("Proceso desconocido: -1", error);
        }

        [Fact]
        public void AfterTheServerRestarts_CallsLogInAgainAndRetry()
        {
            AppServerComBridge bridge = Conectar();

            // The restart runs a new server process on the same port with no session and no rows.
            // The next call therefore fails on the server until the bridge logs in again. The read
            // shows only the row saved after the restart.
            servidor.Reiniciar();
            Guardar(bridge, "Sedes", new object[] { 1, "Medellín" });
            object parametros = DBNull.Value;
            Assert.Equal(new object[] { new object[] { 1, "Medellín" } }, Leer(bridge, "Sedes", ref parametros));

            // A second restart checks that recovery works again, this time through EjecutarSQL.
            servidor.Reiniciar();
            object datos;
            string error;
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            AppServerComBridge bridge = Conectar();
            bridge.Dispose();
            object datos;

            // After Dispose, any call must fail as a COMException.
            Assert.Throws<COMException>(() => bridge.Generic(new object[] { 1 }, out datos));
        }
    }
}
