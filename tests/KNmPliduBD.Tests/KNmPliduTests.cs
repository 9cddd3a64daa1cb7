/*
 * These tests run KNmPlidu against two in-process stub servers on free loopback ports. Plain never
 * drops a quiet connection, while Idle drops one after a second, which is how the reconnect test
 * forces a new session. The stub's provider tables are static, so every server and test shares
 * them, and each test writes to its own provider name. Server.ReplyDelay is also static.
 * RepliesLate sets it, and the same test resets it to zero before its next call, which relies on
 * xUnit running the tests of one class one after another.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using AppServer;
using KNmPliduBD;
using Midas;
using Xunit;

namespace KNmPliduBD.Tests
{
    /// <summary>
    /// KNmPlidu's operations as a desktop client calls them, against the stand-in server of stubs/AppServer.
    /// </summary>
    public class KNmPliduTests
    {
        /// <summary>
        /// Port 0 lets the listener take a free port, which the tests read back through Port. An
        /// idle time of 0 sets ReceiveTimeout to 0, which a socket treats as no timeout.
        /// </summary>
        static readonly Server Plain = new Server(0, 0);
        static readonly Server Idle = new Server(0, 1);

        /// <summary>
        /// The stub server faults every operation but ProgramLogin until its session has logged in,
        /// so each test starts with this helper.
        /// </summary>
        static KNmPlidu LoggedIn(Server server)
        {
            KNmPlidu client = new KNmPlidu();
            client.Set_Appserver("127.0.0.1", server.Port.ToString());
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            return client;
        }

        static object[] Rows(IAppServer appServer, string provider, out int recsOut)
        {
            object parameters = DBNull.Value;
            object ownerData = null;
            return (object[])appServer.AS_GetRecords(provider, -1, out recsOut, 0, "", ref parameters, ref ownerData);
        }

        /// <summary>
        /// Makes the server's next replies come after the client's operation timeout, which is cut
        /// to a second on the client's channel.
        /// </summary>
        static void RepliesLate(KNmPlidu client)
        {
            // This reflects on a private field named com, so the helper breaks if that field is
            // renamed. A one-second operation timeout against a two-second reply delay makes the
            // call time out on the client.
            object channel = typeof(KNmPlidu).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            ((IContextChannel)channel).OperationTimeout = TimeSpan.FromSeconds(1);
            Server.ReplyDelay = TimeSpan.FromSeconds(2);
        }

        [Fact]
        public void Login()
        {
            KNmPlidu client = new KNmPlidu();
            client.Set_Appserver("127.0.0.1", Plain.Port.ToString());
            object dataOut;
            string error;
            Assert.Equal(1, client.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
            Assert.Equal("Usuario requerido", error);
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
        }

        [Fact]
        public void ProviderData()
        {
            IAppServer appServer = LoggedIn(Plain);
            object ownerData = null;
            int errorCount;
            object[] delta = { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
            // The stub returns null here, and the test expects the client to hand it back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("Clientes", delta, 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);

            int recsOut;
            Assert.Equal(delta, Rows(appServer, "Clientes", out recsOut));
            Assert.Equal(2, recsOut);
            // The stub matches AS_RowRequest rows on their first element, so the key {2} finds {2,
            // "Luis"}.
            Assert.Equal(delta[1], appServer.AS_RowRequest("Clientes", new object[] { 2 }, 0, ref ownerData));
            Assert.Equal(new object[] { "x" }, appServer.AS_DataRequest("Clientes", new object[] { "x" }));
            Assert.Contains("Clientes", ((string)appServer.AS_GetProviderNames()).Split(','));

            // The stub's fault text "Proveedor desconocido: Nadie" must come back as a
            // COMException whose message names the provider.
            Assert.Contains("Nadie", Assert.Throws<COMException>(() => Rows(appServer, "Nadie", out recsOut)).Message);

            RepliesLate((KNmPlidu)appServer);
            // The stub sleeps only after the operation has run, so these rows are stored even
            // though the reply comes too late.
            Assert.Throws<COMException>(() => appServer.AS_ApplyUpdates("Tarde", delta, 0, out errorCount, ref ownerData));
            Server.ReplyDelay = TimeSpan.Zero;
            // The same client must work again after a timed-out call.
            Assert.Equal(delta, Rows(appServer, "Tarde", out recsOut));
        }

        [Fact]
        public void ParamsAsComPassesThem()
        {
            IAppServer appServer = LoggedIn(Plain);
            object ownerData = null;
            int errorCount;
            int recsOut;
            appServer.AS_ApplyUpdates("Params", new object[] { new object[] { 1 } }, 0, out errorCount, ref ownerData);

            object parameters = 5;
            appServer.AS_GetRecords("Params", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            // The stub stores the Params it receives. A lone 5 therefore arrives as {5}, while the
            // ref argument comes back to the caller as an empty string.
            Assert.Equal("", parameters);
            Assert.Equal(new object[] { 5 }, appServer.AS_GetParams("Params", ref ownerData));

            parameters = DBNull.Value;
            appServer.AS_GetRecords("Params", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(new object[] { "" }, appServer.AS_GetParams("Params", ref ownerData));

            parameters = new object[] { "a", 7 };
            appServer.AS_Execute("Params", "UPDATE", ref parameters, ref ownerData);
            // An array is passed through as it stands.
            Assert.Equal(new object[] { "a", 7 }, appServer.AS_GetParams("Params", ref ownerData));
        }

        [Fact]
        public void ServiceOperations()
        {
            KNmPlidu client = LoggedIn(Plain);
            // The stub answers with its own clock on the same machine, so a one-minute window is
            // enough.
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            object[] data = { "a", 2 };
            object dataOut;
            string error;
            // The stub's Generic returns the length of pDataIN, 2 here, and echoes the array back.
            Assert.Equal(2, client.Generic(data, out dataOut));
            Assert.Equal(data, dataOut);
            Assert.Equal(0, client.EjecutarSQL(data, out dataOut, out error));
            Assert.Equal(data, dataOut);
            Assert.Equal(0, client.Procesar(data, out dataOut, out error));
            Assert.Equal(data, dataOut);
            Assert.Equal(0, client.Progreso(data, out dataOut, out error));
            Assert.Equal(data, dataOut);
            Assert.Equal("", error);

            client.BuscarPathProgramaArreglo(new object[] { "nomina", "caja" }, "-x", "A", "ana", out dataOut);
            // The stub joins each program with ".exe " and the parameters, so "nomina" with "-x"
            // gives "nomina.exe -x".
            Assert.Equal(new object[] { "nomina.exe -x", "caja.exe -x" }, dataOut);
            Assert.Equal(2, client.GenerarRMT(data));
            client.AsignaEmpresa(new object[] { "E1" });
            client.ActualizarSalidas("PRG");

            RepliesLate(client);
            Assert.Throws<COMException>(() => client.EjecutarSQL(data, out dataOut, out error));
            Server.ReplyDelay = TimeSpan.Zero;
            Assert.Equal(0, client.EjecutarSQL(data, out dataOut, out error));
        }

        [Fact]
        public void ReconnectReplaysTheLogin()
        {
            KNmPlidu client = LoggedIn(Idle);
            object ownerData = null;
            int errorCount;
            client.AS_ApplyUpdates("Reconexion", new object[] { new object[] { 1 } }, 0, out errorCount, ref ownerData);

            // Two seconds of silence make Idle close the session. The new session starts logged
            // out, so this call only succeeds if the client logs in again with the saved
            // arguments. The row is still there because the tables outlive sessions.
            Thread.Sleep(2000);
            int recsOut;
            Assert.Single(Rows(client, "Reconexion", out recsOut));

            Thread.Sleep(2000);
            object dataOut;
            string error;
            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);

            // A refused login leaves the stub's current session logged in, so calls would still
            // succeed until the session drops. After the drop, the client replays this latest,
            // empty login, and the refusal text becomes the COMException's message.
            Assert.Equal(1, client.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Thread.Sleep(2000);
            Assert.Equal("Usuario requerido", Assert.Throws<COMException>(() => Rows(client, "Reconexion", out recsOut)).Message);
        }

        [Fact]
        public void CallsFailAfterDispose()
        {
            KNmPlidu client = LoggedIn(Plain);
            client.Dispose();
            // After Dispose, every call is expected to throw a COMException.
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        }
    }
}
