/*
 * Tests ServerComm against the stub HTTP server, which is started once on a free loopback port
 * over a temporary folder holding game.zip. Each test points the address settings at that server,
 * builds a ServerComm on the MessageBoxes thread and checks the boxes shown; on success it also
 * checks the posted value and the file dir.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Teacher_On_Demand.Properties;
using Teacher_On_Demand.Stubs;
using Xunit;

namespace Teacher_On_Demand.Tests
{
    public class ServerCommTests
    {
        /// <summary>
        /// Declared above address because static initializers run in text order, so startServer
        /// finds game already set.
        /// </summary>
        private static readonly byte[] game = { 7, 0, 255, 42 };
        private static readonly string address = startServer();

        [Fact]
        public void fetchesTheGamesListPostsAndDownloads()
        {
            point(address, address + "game.zip");
            // Clears any dir from an earlier run so the byte check proves a fresh download.
            File.Delete("dir");
            // Server.values keeps every post of the run, so only entries past this count are
            // compared.
            int posted = Server.values.Count;

            List<string> shown = MessageBoxes.answer(() => new ServerComm(), box => box.Contains("Download Complete") && Server.values.Count > posted);

            Assert.Equal(new[] { "Download Complete" }, shown);
            Assert.Equal(new[] { "string" }, Server.values.Skip(posted));
            Assert.Equal(game, File.ReadAllBytes("dir"));
        }

        [Fact]
        public void serverFailuresAreShown()
        {
            // freePort has already released this port, so nothing is expected to listen there and
            // each connection fails.
            string closed = "http://127.0.0.1:" + freePort() + "/";
            point(closed, closed + "game.zip");
            List<string> shown = MessageBoxes.answer(() => new ServerComm(), box => box.Count == 3);
            Assert.Equal(2, shown.Count(text => text.StartsWith("Server connection failed\nError: ")));
            Assert.Single(shown, text => text.StartsWith("Error getting from server\nError: "));

            // The stub serves the list and takes values only at its root paths, so requests under
            // nothing/ should get its 404.
            point(address + "nothing/", address + "game.zip");
            shown = MessageBoxes.answer(() => new ServerComm(), box => box.Count == 3);
            Assert.Contains("Error getting from server", shown);
            Assert.Contains("Error posting from server", shown);
        }

        private static void point(string serverAddress, string downloadAddress)
        {
            Settings.Default["ServerAddress"] = serverAddress;
            Settings.Default["DownloadAddress"] = downloadAddress;
        }

        private static string startServer()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "game.zip"), game);
            string serverAddress = "http://127.0.0.1:" + freePort() + "/";
            new Thread(() => Server.Main(new[] { serverAddress, folder })) { IsBackground = true }.Start();
            using (WebClient client = new WebClient())
            {
                // Tries 0 to 49 sleep 100 ms after a failure; the failure at try 50 escapes the
                // filter and fails the static initializer.
                for (int tries = 0; ; tries++)
                {
                    try
                    {
                        client.DownloadData(serverAddress + "game.zip");
                        return serverAddress;
                    }
                    catch (WebException) when (tries < 50)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
        }

        private static int freePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
