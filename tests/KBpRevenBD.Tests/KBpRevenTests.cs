using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace KBpRevenBD.Tests
{
    /// <summary>
    /// Each test uses KBpReven as the desktop client does, over a real channel to the stand-in
    /// server that these tests start on a free loopback port.
    /// </summary>
    public class KBpRevenTests
    {
        /// <summary>
        /// Port 0 lets the system choose the port. The idle port's 2-second limit is what the
        /// dropped-session test's 3-second sleep outruns.
        /// </summary>
        private static readonly int Port = KBpRevenServer.Server.Start(0, 600);
        private static readonly int IdlePort = KBpRevenServer.Server.Start(0, 2);
        /// <summary>
        /// xUnit makes a new instance for each test, so each test starts from DBNull parameters and
        /// null owner data.
        /// </summary>
        private object parameters = DBNull.Value;
        private object owner = null;

        /// <summary>
        /// A null user skips the login, for tests of ProgramLogin itself or of calls made before
        /// it.
        /// </summary>
        private static KBpReven Connect(int port, string user = "ana")
        {
            KBpReven server = new KBpReven();
            server.Set_Appserver("localhost", port.ToString());
            if (user != null) server.ProgramLogin(new object[] { user }, out _, out _);
            return server;
        }

        [Fact]
        public void Set_Appserver_and_ProgramLogin_log_in_or_answer_the_error()
        {
            using KBpReven server = Connect(Port, null);
            Assert.Equal(1, server.ProgramLogin(new object[] { "" }, out object dataOut, out string error));
            Assert.Equal("Usuario requerido", error);
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal("", error);

            // A server that accepts the connection and never answers: the login times out.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            using KBpReven stalled = Connect(((IPEndPoint)silent.LocalEndpoint).Port, null);
            // The 1-second timeout is set on the private field com by reflection, so this relies
            // on that field's name and type.
            IContextChannel channel = (IContextChannel)typeof(KBpReven).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(stalled);
            channel.OperationTimeout = TimeSpan.FromSeconds(1);
            Assert.NotEqual(0, stalled.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            Assert.NotEmpty(error);
            silent.Stop();
        }

        [Fact]
        public void AS_GetRecords_sends_params_as_an_array_and_resets_them()
        {
            using KBpReven server = Connect(Port);
            parameters = new object[] { "p1", 2 };
            Assert.Equal(new object[] { "ana", "dsp", "select", "p1", 2 },
                server.AS_GetRecords("dsp", -1, out int recsOut, 0, "select", ref parameters, ref owner));
            Assert.Equal(2, recsOut);
            // The ref parameters come back as an empty string, so reusing the variable needs a
            // reset, as the next line does.
            Assert.Equal("", parameters);
            parameters = DBNull.Value;
            // DBNull goes out as one empty string and a null command as an empty one, giving ana,
            // dsp, empty, empty.
            Assert.Equal(new object[] { "ana", "dsp", "", "" }, server.AS_GetRecords("dsp", -1, out recsOut, 0, null, ref parameters, ref owner));
            parameters = 7;
            Assert.Equal(new object[] { "ana", "dsp", "", 7 }, server.AS_GetRecords("dsp", -1, out recsOut, 0, null, ref parameters, ref owner));
        }

        [Fact]
        public void AS_ApplyUpdates_answers_a_null_as_DBNull()
        {
            using KBpReven server = Connect(Port);
            Assert.Equal("delta", server.AS_ApplyUpdates("dsp", "delta", 0, out int errors, ref owner));
            Assert.Equal(0, errors);
            Assert.Same(DBNull.Value, server.AS_ApplyUpdates("dsp", null, 0, out errors, ref owner));
        }

        [Fact]
        public void AS_DataRequest_and_Generic_send_DBNull_as_an_empty_string()
        {
            using KBpReven server = Connect(Port);
            Assert.Equal(new object[] { "a", 1 }, server.AS_DataRequest("dsp", new object[] { "a", 1 }));
            // DBNull is sent as one empty string, so Generic below counts 1.
            Assert.Equal(new object[] { "" }, server.AS_DataRequest("dsp", DBNull.Value));
            Assert.Equal(2, server.Generic(new object[] { "a", 1 }, out object dataOut));
            Assert.Equal(new object[] { "a", 1 }, dataOut);
            Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void AS_GetParams_AS_RowRequest_and_AS_GetProviderNames_answer_the_providers()
        {
            using KBpReven server = Connect(Port);
            // The session lists each provider once, in order of first use.
            Assert.Equal(new object[] { "ana", "p1" }, server.AS_GetParams("p1", ref owner));
            Assert.Equal("row", server.AS_RowRequest("p2", "row", 0, ref owner));
            Assert.Equal("p1,p2", server.AS_GetProviderNames());
        }

        [Fact]
        public void AS_Execute_passes_params_back_and_raises_a_fault_as_COMException()
        {
            using KBpReven server = Connect(Port);
            parameters = new object[] { "x" };
            owner = "o";
            server.AS_Execute("dsp", "update", ref parameters, ref owner);
            Assert.Equal(new object[] { "x" }, parameters);
            Assert.Equal("o", owner);
            Assert.Equal("Comando vacio", Assert.Throws<COMException>(() => server.AS_Execute("dsp", "", ref parameters, ref owner)).Message);
        }

        [Fact]
        public void BuscarFechaServidor_ActualizarSalidas_and_AsignaEmpresa_reach_the_session()
        {
            using KBpReven server = Connect(Port);
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                server.AsignaEmpresa(new object[] { "01" });
                server.ActualizarSalidas("P01");
                Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
            finally
            {
                Console.SetOut(console);
            }
            // The log line holds user@company, then the operation, then the string arguments.
            Assert.Contains("ana@01 ActualizarSalidas P01", output.ToString());
            Assert.Equal("Programa requerido", Assert.Throws<COMException>(() => server.ActualizarSalidas("")).Message);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_GenerarRMT_and_EjecutarSQL_answer_the_server_data()
        {
            using KBpReven server = Connect(Port);
            server.BuscarPathProgramaArreglo(new object[] { "P01" }, "params", "A", "ana", out object paths);
            Assert.Equal(new object[] { "P01", "params", "A", "ana" }, paths);
            Assert.Equal(2, server.GenerarRMT(new object[] { "rmt", 1 }));
            Assert.Equal(0, server.EjecutarSQL(new object[] { "select 1" }, out object dataOut, out string error));
            Assert.Equal(new object[] { "select 1" }, dataOut);
            // An empty SQL fails by code 1 and error text, not by a fault.
            Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("SQL vacio", error);
        }

        [Fact]
        public void A_service_fault_reaches_the_caller_with_its_text_and_is_not_retried()
        {
            using KBpReven server = Connect(Port, null);
            Assert.Equal("Sesion no iniciada",
                Assert.Throws<COMException>(() => server.AS_GetRecords("dsp", -1, out _, 0, "", ref parameters, ref owner)).Message);
        }

        [Fact]
        public void A_dropped_session_is_recovered_only_by_the_retrying_calls()
        {
            using KBpReven retrying = Connect(IdlePort, "luis"), dated = Connect(IdlePort), executing = Connect(IdlePort);
            Thread.Sleep(3000);
            // The answer names luis, so the retried call ran on a new session that was logged in
            // again as this client's own user.
            Assert.Equal(new object[] { "luis", "dsp", "", "" }, retrying.AS_GetRecords("dsp", -1, out _, 0, null, ref parameters, ref owner));
            // BuscarFechaServidor does not reconnect and fails with the inactivity text;
            // AS_Execute below fails too.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => dated.BuscarFechaServidor()).Message);
            Assert.Throws<COMException>(() => executing.AS_Execute("dsp", "update", ref parameters, ref owner));
        }

        [Fact]
        public void Dispose_closes_the_channel()
        {
            KBpReven server = Connect(Port);
            server.BuscarFechaServidor();
            server.Dispose();
            Assert.Throws<COMException>(() => server.BuscarFechaServidor());
        }
    }
}
