// Plays the desktop client that creates KNmPlidu through COM: dotnet run --project example -- HOST PORT USER
using System;
using KNmPliduBD;
using Midas;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            KNmPlidu client = new KNmPlidu();
            client.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            // ProgramLogin gives 1 for a refused login, with the reason in error; the stub server
            // refuses an empty user. LostLinkTests expects 0 for an unreachable server, with the
            // link's message in error, so only a refusal stops here.
            int login = client.ProgramLogin(new object[] { args[2], "" }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login);
            if (login == 1)
            {
                Console.WriteLine(error);
                return;
            }

            // The provider calls go through the Midas IAppServer interface, which KNmPlidu
            // implements.
            IAppServer appServer = client;
            object ownerData = null;
            int errorCount;
            appServer.AS_ApplyUpdates("Clientes", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, 0, out errorCount, ref ownerData);
            // KNmPliduTests expects DBNull.Value to reach the server as a one-element array
            // holding an empty string.
            object parameters = DBNull.Value;
            int recsOut;
            // A Count of -1 asks for every row of the provider. Each row comes back as the
            // object[] that AS_ApplyUpdates sent.
            object[] rows = (object[])appServer.AS_GetRecords("Clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            foreach (object[] row in rows)
                Console.WriteLine(string.Join(" | ", row));

            Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());
            Console.WriteLine("EjecutarSQL: " + client.EjecutarSQL(new object[] { "SELECT * FROM Clientes" }, out dataOut, out error) + " " + error);
            client.ActualizarSalidas("EJEMPLO");
            client.Dispose();
        }
    }
}
