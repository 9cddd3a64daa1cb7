/*
 * These tests point KNmPlidu at a loopback port where nothing is listening and check how each
 * operation reports the lost link. ProgramLogin and Procesar return 0, put 0 in dataOut and put a
 * message naming the host in error. Generic and BuscarFechaServidor throw a COMException carrying
 * the inactivity text, while AS_Execute throws one that names the host instead.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using KNmPliduBD;
using Midas;
using Xunit;

namespace KNmPliduBD.Tests
{
    /// <summary>
    /// KNmPlidu pointed at a loopback port where nothing listens.
    /// </summary>
    public class LostLinkTests
    {
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// The port is taken from the operating system and then freed by Stop, so the client's
        /// connection is refused.
        /// </summary>
        static KNmPlidu Unreachable()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            KNmPlidu client = new KNmPlidu();
            client.Set_Appserver("127.0.0.1", port.ToString());
            return client;
        }

        [Fact]
        public void LoginAndProcesarReturnZeroWithTheLinksMessage()
        {
            object dataOut;
            string error;
            // The failure comes through error and dataOut rather than through the return code 1
            // that a refused login gives.
            Assert.Equal(0, Unreachable().ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.Contains("127.0.0.1", error);

            Assert.Equal(0, Unreachable().Procesar(new object[] { 1 }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.Contains("127.0.0.1", error);
        }

        [Fact]
        public void OtherCallsThrowComException()
        {
            object dataOut;
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => Unreachable().Generic(new object[] { 1 }, out dataOut)).Message);
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => Unreachable().BuscarFechaServidor()).Message);

            IAppServer appServer = Unreachable();
            object parameters = null;
            object ownerData = null;
            COMException ex = Assert.Throws<COMException>(() => appServer.AS_Execute("P", "", ref parameters, ref ownerData));
            Assert.Contains("127.0.0.1", ex.Message);
            Assert.DoesNotContain(Inactivity, ex.Message);
        }
    }
}
