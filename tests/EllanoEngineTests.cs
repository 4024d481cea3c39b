using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Ellano.Core.Engine;
using Microsoft.Win32;
using Xunit;
using ZALLAFEN.UV.Engine;

namespace Tests
{
    /// <summary>Against the back-end server stand-in on 127.0.0.1 (scripts/test.sh starts it).</summary>
    public class EllanoEngineTests
    {
        private const string Host = "127.0.0.1", Password = "PASSWORD_PLACEHOLDER";
        private static readonly string Customers = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/data/DEMO/CUSTOMERS");

        [Fact]
        public void SocketDiscoveryLoginAndSession()
        {
            var socket = new CombinedSocketIO(Host, 0);
            Assert.Equal("2310", socket.GetConnectPorts("Wws4"));

            socket.GetConnectionPort("Wws4");
            string reply = socket.WriteLength("127.0.0.1~DEMOUSER~" + Password + "~1.0");
            Assert.StartsWith("\x1B", reply);
            socket.ConnectSubPort(Convert.ToInt32(reply.Substring(3, reply.Length - 4)));

            Assert.Contains("SessAccýýDEMO", socket.WriteLength("Login"));
            Assert.Equal("StatusýýWelcome Demo User, screen 800 x 600", socket.WriteLength("Client.Infoý800ü600"));
            Assert.Equal(string.Empty, socket.WriteLength("Disconnect"));
            socket.Disconnect();

            Assert.Equal(new[] { "a", "b", "", "" }, CombinedSocketIO.FormulateArray("aþb", 'þ', 4));
            Assert.Equal(new[] { "a", "b" }, CombinedSocketIO.FormulateArray("aþb", 'þ', 1));

            // A server that closes in the middle of a reply ends the read
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(() =>
            {
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    peer.GetStream().Read(new byte[15], 0, 15);
                    peer.GetStream().Write(Encoding.ASCII.GetBytes("0000000100abc"), 0, 13);
                }
            });
            var cut = new CombinedSocketIO(Host, port);
            cut.Connect();
            var cutReply = Task.Run(() => cut.WriteLength("Login"));
            Assert.True(cutReply.Wait(5000), "the read did not end");
            Assert.Null(cutReply.Result);
            listener.Stop();

            // The session port opens only when the tenth attempt starts: that attempt connects
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int subPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var late = new CombinedSocketIO(Host, 0);
            late.ProcessOccured += e =>
            {
                if (e.ProgressDescription.StartsWith("Attempt 10"))
                {
                    (listener = new TcpListener(IPAddress.Loopback, subPort)).Start();
                }
            };
            late.ConnectSubPort(subPort);
            Assert.True(late.IsConnected());
            late.Disconnect();
            listener.Stop();
        }

        [Fact]
        public void RpcReadsWritesAndUnlocksRecords()
        {
            var rpc = new EllanoRPCBase(Host, "demouser", Password, "DEMO", "SY.START");
            Assert.True(rpc.IsConnected());
            Assert.Equal("Ann SmithþLondon", Pick(DynamicArrayExtract.raise(rpc.ReadRecord("CUSTOMERS", "C100", 0))));

            string id = "T" + Guid.NewGuid().ToString("N");
            try
            {
                rpc.WriteRecord("CUSTOMERS", id, 0, DynamicArrayExtract.lower("NewþOneýTwo"));
                Assert.Equal("NewþOneýTwo", DynamicArrayExtract.raise(rpc.ReadRecord("CUSTOMERS", id, 1)));

                var other = new EllanoRPCBase(Host, "demouser", Password, "DEMO", "SY.START");
                var locked = Assert.Throws<Exception>(() => other.ReadRecord("CUSTOMERS", id, 1));
                Assert.Contains("locked", locked.Message);
                rpc.UnlockRecord("CUSTOMERS", id, 1);
                Assert.Equal("New", DynamicArrayExtract.raise(other.ReadRecord("CUSTOMERS", id, 1)).Split('þ')[0]);
                other.Disconnect();
            }
            finally
            {
                File.Delete(Path.Combine(Customers, id));
            }

            Assert.StartsWith("LIVEü", rpc.ReadPathRecord("SYS/SY.CONT", "SY.UNISIMSVM"));
            Assert.Contains("not found", Assert.Throws<Exception>(() => rpc.ReadRecord("CUSTOMERS", "NONE", 0)).Message);
            rpc.Disconnect();
            Assert.False(rpc.IsConnected());
        }

        private static string Pick(string record)
        {
            return DynamicArrayExtract.getValueFromArray(record, new[] { 1 }) + "þ" + DynamicArrayExtract.getValueFromArray(record, new[] { 2, 2 });
        }

        [Fact]
        public void RpcWrongPasswordIsRefused()
        {
            var error = Assert.Throws<Exception>(() => new EllanoRPCBase(Host, "demouser", "wrong", "DEMO", "SY.START"));
            Assert.StartsWith("Unable to Establish UniRPC Connection", error.Message);
        }

        [Fact]
        public void ServerListFromTheSettingAndPortFromTheRegistry()
        {
            const string key = "SOFTWARE\\Ellano Solutions\\UniSIM\\EllanoRPCPorts";
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
            var rpc = new EllanoRPCBase(Host, "demouser", Password, "DEMO", "SY.START");
            Assert.Equal(0, rpc.GetConnectPort(Host));

            // Never let the list dial its default address: the setting must point at the stand-in.
            Assert.Equal(Host, ConfigurationManager.AppSettings["ServerListHost"]);
            var servers = rpc.GetServerList();
            Assert.Equal(4, servers.Count);
            Assert.Equal("127.0.0.1", servers["LIVE"]);
            Assert.Equal("127.0.0.2", servers["TRAINING"]);
            rpc.Disconnect();

            using (RegistryKey ports = Registry.LocalMachine.CreateSubKey(key))
            {
                ports.SetValue(Host, "2311");
            }
            try
            {
                var direct = new EllanoRPCBase(Host, "demouser", Password, "DEMO", "SY.START");
                Assert.Equal(2311, direct.GetConnectPort(Host));
                Assert.True(direct.IsConnected());
                direct.Disconnect();
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
        }

        [Fact]
        public void WebSocketLoginAndSessionOverHttp()
        {
            var web = new WebSocketIO();
            web.Connect("http://127.0.0.1:2380/unique/ADM.uni");
            Assert.StartsWith("MenuLoadýý", web.WriteLength("ADM~DEMOUSER~" + Password + "~127.0.0.1~Unix"));
            Assert.False(string.IsNullOrEmpty(web.SessionId));
            web.Disconnect();

            web.Connect("http://127.0.0.1:2380/unique/ADM.uni?ReadOnly=1&Session=" + web.SessionId);
            Assert.Equal("StatusýýWelcome Demo User, screen 640 x 480", web.WriteLength("Client.Infoý640ü480"));
            web.Disconnect();

            web.Connect("http://127.0.0.1:2380/unique/ADM.uni");
            Assert.Null(web.WriteLength("ADM~DEMOUSER~wrong~127.0.0.1~Unix"));
        }

        [Fact]
        public void SocketDataEventPercentage()
        {
            Assert.Equal(33m, new SocketDataEvent(1, 3).Percentage);
            Assert.Equal(100m, new SocketDataEvent(8192, 8192).Percentage);
        }
    }
}
