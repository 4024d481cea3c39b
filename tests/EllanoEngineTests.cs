/*
 * Exercises the Ellano engine against a running back-end server and throwaway local listeners.
 * EllanoRPCBase is driven through connect, read, write, unlock and disconnect. The
 * DynamicArrayExtract helpers are checked on the records it returns. CombinedSocketIO is pushed
 * through a cut-off reply, delayed sub-port connects and a length prefix split across two writes.
 * Other tests cover the port lookup from the registry, the server list and SocketDataEvent's
 * percentage.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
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
        /// <summary>
        /// Climbs four folders from the build output to the stub data, where each CUSTOMERS record
        /// is a file named by its key. This lets the test delete the record it writes.
        /// </summary>
        private static readonly string Customers = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/data/DEMO/CUSTOMERS");

        [Fact]
        public void RpcReadsWritesAndUnlocksRecords()
        {
            var rpc = new EllanoRPCBase(Host, "demouser", Password, "DEMO", "SY.START");
            Assert.True(rpc.IsConnected());
            // Pick keeps field 1 and value 2 of field 2 of the raised record, joined again with þ.
            Assert.Equal("Ann SmithþLondon", Pick(DynamicArrayExtract.raise(rpc.ReadRecord("CUSTOMERS", "C100", 0))));

            // A fresh GUID key keeps repeated or parallel runs from meeting an old record. The
            // finally block removes the file even when an assert fails.
            string id = "T" + Guid.NewGuid().ToString("N");
            try
            {
                // Writing the lowered text and raising what is read back must return it exactly,
                // separators included.
                rpc.WriteRecord("CUSTOMERS", id, 0, DynamicArrayExtract.lower("NewþOneýTwo"));
                Assert.Equal("NewþOneýTwo", DynamicArrayExtract.raise(rpc.ReadRecord("CUSTOMERS", id, 1)));
                // The record was read with 1 as its last argument, and the same value is passed
                // here before the file is deleted.
                rpc.UnlockRecord("CUSTOMERS", id, 1);
            }
            finally
            {
                File.Delete(Path.Combine(Customers, id));
            }

            Assert.StartsWith("LIVEü", rpc.ReadPathRecord("SYS/SY.CONT", "SY.UNISIMSVM"));
            // A missing key surfaces as a plain Exception whose message contains "not found".
            Assert.Contains("not found", Assert.Throws<Exception>(() => rpc.ReadRecord("CUSTOMERS", "NONE", 0)).Message);
            rpc.Disconnect();
            Assert.False(rpc.IsConnected());

            // FormulateArray pads the split with empty strings up to the requested count: 4 gives
            // "a", "b" and two blanks. It never drops parts, so a count of 1 still yields both.
            Assert.Equal(new[] { "a", "b", "", "" }, CombinedSocketIO.FormulateArray("aþb", 'þ', 4));
            Assert.Equal(new[] { "a", "b" }, CombinedSocketIO.FormulateArray("aþb", 'þ', 1));

            // A server that closes in the middle of a reply ends the read
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The peer reads the request, then announces a 10-digit length of 100 but sends only
            // "abc" before closing. WriteLength must give up and return null rather than wait for
            // the missing 97 bytes.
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
            // Running the read on another task with a 5-second limit turns a hang into a failure
            // instead of a stuck test run.
            Assert.True(cutReply.Wait(5000), "the read did not end");
            Assert.Null(cutReply.Result);
            listener.Stop();

            // The session port opens only when the tenth attempt starts: that attempt connects
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int subPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Port 0 is given because only the sub-port passed to ConnectSubPort is dialled.
            var late = new CombinedSocketIO(Host, 0);
            // ProcessOccured reports each attempt. The listener opens only when an attempt's
            // description starts with "Attempt 10". Passing therefore shows that at least ten
            // attempts are made and that the tenth succeeds.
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

            // A length that comes in two pieces is put together; the local address is there before a connection
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(() =>
            {
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    // The length arrives as "00000" and then "00003abc" 200 ms later. Together
                    // these give "0000000003", so exactly three bytes, "abc", are returned.
                    peer.GetStream().Read(new byte[15], 0, 15);
                    peer.GetStream().Write(Encoding.ASCII.GetBytes("00000"), 0, 5);
                    Thread.Sleep(200);
                    peer.GetStream().Write(Encoding.ASCII.GetBytes("00003abc"), 0, 8);
                }
            });
            var split = new CombinedSocketIO(Host, port);
            // LocalAddress must already be set right after construction, before Connect.
            Assert.NotNull(split.LocalAddress);
            split.Connect();
            Assert.Equal("abc", split.WriteLength("Login"));
            listener.Stop();

            // A connected socket opens a connection to another port
            var first = new TcpListener(IPAddress.Loopback, 0);
            var second = new TcpListener(IPAddress.Loopback, 0);
            first.Start();
            second.Start();
            // The socket is built for the first listener's port. OpenConnection then points it at
            // the second, and a byte written on its stream must reach the client that the second
            // listener accepts.
            var moving = new Ellano.Core.Engine.Socket(Host, ((IPEndPoint)first.LocalEndpoint).Port);
            moving.OpenConnection(Host, ((IPEndPoint)second.LocalEndpoint).Port);
            moving.TcpNetWorkStream.WriteByte(66);
            Assert.Equal(66, second.AcceptTcpClient().GetStream().ReadByte());
            moving.CloseConnection();
            first.Stop();
            second.Stop();
        }

        private static string Pick(string record)
        {
            return DynamicArrayExtract.getValueFromArray(record, new[] { 1 }) + "þ" + DynamicArrayExtract.getValueFromArray(record, new[] { 2, 2 });
        }

        [Fact]
        public void RpcWrongPasswordIsRefused()
        {
            // The constructor itself connects, so a refused login throws from new rather than from
            // a later call.
            var error = Assert.Throws<Exception>(() => new EllanoRPCBase(Host, "demouser", "wrong", "DEMO", "SY.START"));
            Assert.StartsWith("Unable to Establish UniRPC Connection", error.Message);
        }

        [Fact]
        public void ServerListFromTheSettingAndPortFromTheRegistry()
        {
            const string key = "SOFTWARE\\Ellano Solutions\\UniSIM\\EllanoRPCPorts";
            // Passing false lets the delete succeed when the key is absent. With no entry,
            // GetConnectPort reports 0 for the host.
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
            var rpc = new EllanoRPCBase(Host, "demouser", Password, "DEMO", "SY.START");
            Assert.Equal(0, rpc.GetConnectPort(Host));

            // Never let the list dial its default address: the setting must point at the stand-in.
            Assert.Equal(Host, ConfigurationManager.AppSettings["ServerListHost"]);
            var servers = rpc.GetServerList();
            // The server list comes from the host named in the ServerListHost setting. It holds
            // four names, two of which are checked with their addresses.
            Assert.Equal(4, servers.Count);
            Assert.Equal("127.0.0.1", servers["LIVE"]);
            Assert.Equal("127.0.0.2", servers["TRAINING"]);
            rpc.Disconnect();

            using (RegistryKey ports = Registry.LocalMachine.CreateSubKey(key))
            {
                // The port is stored as the string "2311". GetConnectPort returns it as the
                // integer 2311, and the connection made through it still succeeds.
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
                // Removing the key afterwards restores the 0 result the first half of this test
                // relies on.
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
        }

        [Fact]
        public void SocketDataEventPercentage()
        {
            // One of three comes out as the whole number 33, not 33.33; a full 8192 of 8192 gives
            // exactly 100.
            Assert.Equal(33m, new SocketDataEvent(1, 3).Percentage);
            Assert.Equal(100m, new SocketDataEvent(8192, 8192).Percentage);
        }
    }
}
