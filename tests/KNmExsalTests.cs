/*
 * Drives the KNmExsal client end to end against the in-memory Servidor over net.tcp on loopback.
 * Each test instance picks a free port, opens a host there and aborts it on dispose. Conectar
 * gives a client already logged in as ana, and Reiniciar aborts and reopens the host on the same
 * port, which drops every session. Provider records and parameters live in static dictionaries of
 * Servidor, so they survive a restart and are shared by all tests in the process. User and company
 * belong to one session only. Server faults, timeouts and closed channels are all expected to
 * reach the caller as COMException.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KNmExsalBD;
using KNmExsalWCF;
using Xunit;

namespace KNmExsalBD.Tests
{
    // Cada prueba abre el servidor sustituto en un puerto libre y hace la parte del cliente Delphi.
    public class KNmExsalTests : IDisposable
    {
        /// <summary>
        /// This is the text the tests expect inside the COMException message when a call times out
        /// or its session has dropped.
        /// </summary>
        private const string Inactividad = "El tiempo de inactividad ha sido superado";
        private readonly int port;
        private ServiceHost host;

        public KNmExsalTests()
        {
            // Binding to port 0 makes the operating system choose a free port. The listener is
            // stopped right away so that the host can take that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            port = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = Servidor.Abrir(port, "KNmExsal");
        }

        public void Dispose()
        {
            // Abort tears the host down without waiting for open sessions to end gracefully.
            host.Abort();
        }

        private KNmExsal Conectar()
        {
            KNmExsal server = new KNmExsal();
            server.Set_Appserver("localhost:" + port, "KNmExsal");
            object dataOut;
            string error;
            // Servidor answers 0 and echoes the user name as the only item of dataOut.
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            return server;
        }

        private void Reiniciar()
        {
            // Aborting drops every session, so the next call on an existing client meets a dead
            // channel. Records kept in the static dictionaries survive, because the new host runs
            // in the same process.
            host.Abort();
            host = Servidor.Abrir(port, "KNmExsal");
        }

        private static string Registros(KNmExsal server, string proveedor, int count, out int recs)
        {
            // DBNull.Value stands for no parameters. Servidor returns the provider's rows joined
            // by newlines, hence the cast to string.
            object param = DBNull.Value, ownerData = "";
            return (string)server.AS_GetRecords(proveedor, count, out recs, 0, null, ref param, ref ownerData);
        }

        [Fact]
        public void ProgramLogin_AceptaUsuarioYRechazaVacio()
        {
            Conectar();
            KNmExsal server = new KNmExsal();
            server.Set_Appserver("localhost:" + port, "KNmExsal");
            object dataOut;
            string error;
            // An empty user gets 1 and this error text, and the session is left without a login.
            Assert.Equal(1, server.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
            Assert.Equal("Usuario vacio, login rechazado", error);
            // Sin la sesion con el servidor el login no se da por bueno
            Reiniciar();
            Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
        }

        [Fact]
        public void AS_ApplyUpdates_GuardaElDelta()
        {
            KNmExsal server = Conectar();
            int errores, recs;
            object ownerData = "";
            // Servidor returns null here, and the test expects the client to pass it on as
            // DBNull.Value. Texto decodes the byte array as UTF-8, so the stored row reads 1;Ana.
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("Aplicar", Encoding.UTF8.GetBytes("1;Ana"), -1, out errores, ref ownerData));
            Assert.Equal(0, errores);
            Assert.Equal("1;Ana", Registros(server, "Aplicar", -1, out recs));
            // El servidor tarda mas que el tiempo de espera del cliente y aplica el delta despues: no se envia otra vez
            ((IContextChannel)typeof(KNmExsal).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server)).OperationTimeout = TimeSpan.FromSeconds(1);
            // The helper thread holds the same static dictionary that AS_ApplyUpdates locks, for 3
            // seconds. That keeps the server call blocked well past the 1-second OperationTimeout
            // set on the client's private com channel above.
            Thread ocupado = new Thread(() => { lock (typeof(Servidor).GetField("registros", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)) Thread.Sleep(3000); });
            ocupado.Start();
            // The 200 ms head start lets the helper take the lock before the call is sent.
            Thread.Sleep(200);
            // The client gives up after 1 second and is expected to report the inactivity text. A
            // plain string delta is stored as is.
            Assert.Contains(Inactividad, Assert.Throws<COMException>(() => server.AS_ApplyUpdates("Aplicar", "2;Luis", -1, out errores, ref ownerData)).Message);
            ocupado.Join();
            // This pause gives the blocked server call time to finish its append once the lock is
            // released. The second row must then appear exactly once.
            Thread.Sleep(500);
            Assert.Equal("1;Ana\n2;Luis", Registros(server, "Aplicar", -1, out recs));
        }

        [Fact]
        public void AS_GetProviderNames_y_AS_GetRecords()
        {
            KNmExsal server = Conectar();
            int errores, recs;
            object ownerData = "";
            server.AS_ApplyUpdates("Leer", "a", -1, out errores, ref ownerData);
            server.AS_ApplyUpdates("Leer", "b", -1, out errores, ref ownerData);
            // Contains is used instead of equality because the static provider list also holds
            // providers added by other tests in the process.
            Assert.Contains("Leer", ((string)server.AS_GetProviderNames()).Split(','));
            Assert.Equal("a\nb", Registros(server, "Leer", -1, out recs));
            Assert.Equal(2, recs);
            // Count 1 gives GetRange(0, Min(1, 2)): only the first row, and recs is 1. Count -1
            // returns every row.
            Assert.Equal("a", Registros(server, "Leer", 1, out recs));
            Assert.Equal(1, recs);
        }

        [Fact]
        public void AS_Execute_y_AS_GetParams()
        {
            KNmExsal server = Conectar();
            object param = "p1", ownerData = "";
            server.AS_Execute("Parametros", "UPDATE", ref param, ref ownerData);
            Assert.Equal("p1", server.AS_GetParams("Parametros", ref ownerData));
            int recs;
            param = new object[] { "x", 2 };
            server.AS_GetRecords("Parametros", -1, out recs, 0, "SELECT", ref param, ref ownerData);
            // The ref Params is expected back as an empty string. Servidor meanwhile keeps the
            // list joined by commas, so x and 2 become x,2.
            Assert.Equal("", param);
            Assert.Equal("x,2", server.AS_GetParams("Parametros", ref ownerData));
            param = "solo";
            // A lone string, not an array, is expected to be stored as solo, the same as a
            // one-item list would give.
            server.AS_GetRecords("Parametros", -1, out recs, 0, "SELECT", ref param, ref ownerData);
            Assert.Equal("solo", server.AS_GetParams("Parametros", ref ownerData));
        }

        [Fact]
        public void AS_RowRequest_y_AS_DataRequest()
        {
            KNmExsal server = Conectar();
            int errores;
            object ownerData = "";
            server.AS_ApplyUpdates("Filas", "fila1", -1, out errores, ref ownerData);
            Assert.Equal("fila1", server.AS_RowRequest("Filas", "fila1", 0, ref ownerData));
            // Find gives null when no stored row equals the requested text.
            Assert.Null(server.AS_RowRequest("Filas", "otra", 0, ref ownerData));
            Assert.Equal("a,1", server.AS_DataRequest("Filas", new object[] { "a", 1 }));
            // DBNull.Value is expected to give an empty string, which is what Lista returns for a
            // null array.
            Assert.Equal("", server.AS_DataRequest("Filas", DBNull.Value));
        }

        [Fact]
        public void Generic_DevuelveSesionYDatos()
        {
            KNmExsal server = Conectar();
            server.AsignaEmpresa(new object[] { "E1" });
            object dataOut;
            Assert.Equal(1, server.Generic(new object[] { "x" }, out dataOut));
            // Servidor puts the session's user and company first, then the input items, and
            // returns the input count.
            Assert.Equal(new object[] { "ana", "E1", "x" }, (object[])dataOut);
            // DBNull.Value is expected to arrive as a one-item array holding an empty string, so
            // the count is still 1.
            Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "ana", "E1", "" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFecha()
        {
            // Client and server run on the same machine, so one minute either way covers the
            // transport delay.
            Assert.InRange(Conectar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_y_FallosDelServidorComoCOMException()
        {
            KNmExsal server = Conectar();
            server.ActualizarSalidas("NM001");
            // Servidor raises a FaultException, and the client is expected to rethrow it as
            // COMException with the same message.
            Assert.Equal("Codigo de programa vacio", Assert.Throws<COMException>(() => server.ActualizarSalidas("")).Message);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_UnPathPorPrograma()
        {
            object dataOut;
            Conectar().BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "/p", "ADMIN", "ana", out dataOut);
            // Each path is the user type, a backslash, the program code, .exe, a space and the
            // parameters. Servidor ignores the user code.
            Assert.Equal(new object[] { "ADMIN\\NM001.exe /p", "ADMIN\\NM002.exe /p" }, (object[])dataOut);
        }

        [Fact]
        public void GenerarRMT_CuentaLosDatos()
        {
            Assert.Equal(3, Conectar().GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void AsignaEmpresa_SeVeEnEjecutarSQL()
        {
            KNmExsal server = Conectar();
            server.AsignaEmpresa(new object[] { "E1" });
            object dataOut;
            string error;
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1", "" }, out dataOut, out error));
            Assert.Equal("Empresa E1: SELECT 1", ((object[])dataOut)[0]);
            // A one-item array with an empty statement gives 1 and the Sql vacio error.
            Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Sql vacio", error);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KNmExsal server = Conectar();
            server.Dispose();
            // Any call after Dispose is expected to fail as COMException.
            Assert.Throws<COMException>(() => server.GenerarRMT(new object[0]));
        }

        [Fact]
        public void SesionCaida_SeReconectaOAvisaInactividad()
        {
            KNmExsal server = Conectar();
            int errores, recs;
            object ownerData = "";
            server.AS_ApplyUpdates("Caida", "r1", -1, out errores, ref ownerData);
            Reiniciar();
            // The old session died with the restart. The read still works only if the client
            // reconnects and logs in again, and r1 is there because the records are static.
            Assert.Equal("r1", Registros(server, "Caida", -1, out recs));
            Reiniciar();
            object dataOut;
            string error;
            // En Mono la sesion caida llega como TimeoutException: la sentencia no se repite, y la siguiente va por la nueva sesion
            Assert.Contains(Inactividad, Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error)).Message);
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Reiniciar();
            // After another restart, Generic is expected to report inactivity as well, like
            // EjecutarSQL.
            Assert.Contains(Inactividad, Assert.Throws<COMException>(() => server.Generic(new object[0], out dataOut)).Message);
        }

        [Fact]
        public void SesionCaida_LoginRechazadoAlReconectar()
        {
            KNmExsal server = Conectar();
            object dataOut;
            string error;
            // The empty user is rejected, but the session keeps ana from Conectar, because
            // Servidor sets the user only when the login succeeds.
            server.ProgramLogin(new object[] { "", "" }, out dataOut, out error);
            Reiniciar();
            int recs;
            // The new session has no user. The test expects the client to replay the last login it
            // sent, the empty one, so the rejection text becomes the exception message.
            Assert.Equal("Usuario vacio, login rechazado", Assert.Throws<COMException>(() => Registros(server, "Caida", -1, out recs)).Message);
        }
    }
}
