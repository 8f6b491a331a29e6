using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KBpModalBD.Tests
{
    /// <summary>
    /// xUnit creates one Server for all tests in this class and disposes it after them; the
    /// reconnect test starts its own servers.
    /// </summary>
    public class KBpModalTests : IClassFixture<Server>
    {
        private readonly Server server;

        public KBpModalTests(Server server) => this.server = server;

        [Fact]
        public void ProgramLoginReturnsTheServersCodeAndOutputs()
        {
            var modal = server.Connect();
            Assert.Equal(0, modal.ProgramLogin(new object[] { "ana" }, out object dataOut, out string error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            Assert.Equal("", error);
            Assert.Equal(1, modal.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Empty((object[])dataOut);
            Assert.Equal("Usuario requerido", error);
        }

        [Fact]
        public void GenericSendsArraysAndDBNull()
        {
            using var modal = server.Login();
            Assert.Equal(3, modal.Generic(new object[] { "A", 2, "C" }, out object dataOut));
            Assert.Equal(new object[] { "C", 2, "A" }, (object[])dataOut);
            Assert.Equal(1, modal.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
            // The test expects a non-array argument to fail as an InvalidCastException, not as a
            // COMException as with EjecutarSQL.
            Assert.Throws<InvalidCastException>(() => modal.Generic("A", out dataOut));
        }

        [Fact]
        public void BuscarFechaServidorReturnsTheServersDate()
        {
            using var modal = server.Login();
            Assert.InRange(modal.BuscarFechaServidor(), DateTime.Now.AddSeconds(-10), DateTime.Now.AddSeconds(10));
        }

        [Fact]
        public void ActualizarSalidasAndAsignaEmpresaReachTheServer()
        {
            using var modal = server.Login();
            modal.ActualizarSalidas("P01");
            modal.AsignaEmpresa(new object[] { "E1", 2 });
            server.WaitFor("ActualizarSalidas(P01)");
            server.WaitFor("AsignaEmpresa({E1, 2})");
        }

        [Fact]
        public void ProgramPathRmtAndSqlReturnTheServersOutputs()
        {
            using var modal = server.Login();
            modal.BuscarPathProgramaArreglo(new object[] { "prog" }, "par", "tip", "cod", out object dataOut);
            Assert.Equal(new object[] { "prog", "par", "tip", "cod" }, (object[])dataOut);
            Assert.Equal(2, modal.GenerarRMT(new object[] { 1, 2 }));
            Assert.Equal(1, modal.EjecutarSQL(new object[] { "select 1" }, out dataOut, out string error));
            Assert.Equal(new object[] { "select 1" }, (object[])dataOut);
            Assert.Equal("", error);
            // Here the test expects the cast error wrapped in a COMException whose message starts
            // with the exception type.
            var e = Assert.Throws<COMException>(() => modal.EjecutarSQL("select 1", out dataOut, out error));
            Assert.StartsWith("System.InvalidCastException", e.Message);
        }

        [Fact]
        public void AppServerMembersForwardToTheServer()
        {
            using var modal = server.Login();
            object owner = null, parameters = 5;
            Assert.Equal("P1:", modal.AS_GetRecords("P1", 0, out int recsOut, 0, null, ref parameters, ref owner));
            Assert.Equal(1, recsOut);
            Assert.Equal("", parameters);
            // The logged line shows the null command text arriving as an empty string, which also
            // gives "P1:" above, and the 5 arriving as the array {5}, whose length gives recsOut
            // 1.
            server.WaitFor("AS_GetRecords(P1, 0, 0, , {5}, null)");
            parameters = DBNull.Value;
            modal.AS_GetRecords("P1", 0, out recsOut, 0, "c", ref parameters, ref owner);
            // Show prints {""} as {}, so DBNull again arrives as a one-element array holding an
            // empty string, which gives recsOut 1.
            server.WaitFor("AS_GetRecords(P1, 0, 0, c, {}, null)");
            Assert.Equal(1, recsOut);
            Assert.Equal("P2", modal.AS_GetParams("P2", ref owner));
            Assert.Equal(DBNull.Value, modal.AS_ApplyUpdates("P3", new byte[] { 1 }, 0, out int errors, ref owner));
            Assert.Equal(0, errors);
            Assert.Equal(2, modal.AS_DataRequest("P1", new object[] { 1, 2 }));
            Assert.Equal(1, modal.AS_DataRequest("P1", DBNull.Value));
            Assert.Throws<InvalidCastException>(() => modal.AS_DataRequest("P1", "x"));
            Assert.Equal("row", modal.AS_RowRequest("P1", "row", 0, ref owner));
            parameters = null;
            modal.AS_Execute("P1", "cmd", ref parameters, ref owner);
            Assert.Equal("cmd", parameters);
            // The names are listed in the order this session first used them: P1, P2, then P3.
            Assert.Equal("P1,P2,P3", modal.AS_GetProviderNames());
        }

        [Fact]
        public void ServerFaultBecomesCOMException()
        {
            var modal = server.Connect();
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => modal.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void CallAfterDisposeBecomesCOMException()
        {
            var modal = server.Login();
            modal.Dispose();
            Assert.StartsWith("System.ObjectDisposedException", Assert.Throws<COMException>(() => modal.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void LostConnectionReconnectsLogsInAndRetries()
        {
            KBpModal modal;
            int port;
            using (var first = new Server())
            {
                modal = first.Login("luis");
                port = first.Port;
            }
            // The first server has been killed, and a new one listens on the same port before the
            // next call.
            using var second = new Server(port);
            Assert.Equal(2, modal.Generic(new object[] { 1, 2 }, out object dataOut));
            Assert.Equal(new object[] { 2, 1 }, (object[])dataOut);
            // WaitFor returns the index of the first matching line, so this checks that the
            // replayed login of "luis" was printed before the retried call.
            Assert.True(second.WaitFor("ProgramLogin({luis})") < second.WaitFor("Generic({1, 2})"));
        }
    }
}
