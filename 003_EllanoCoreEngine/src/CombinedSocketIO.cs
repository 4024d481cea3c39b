/*
 * Carries a text request/reply protocol over a TCP connection: each message is ISO-8859-1 text
 * prefixed by its length as ten decimal digits. WriteLength sends such a message and ReadLength
 * reads one back through Read and ReadBytes, in blocks of at most 16 KB. Before a session can be
 * used, GetConnectionPort finds a port, either directly or by asking a controller for a list of
 * ports via GetConnectPorts, and ConnectSubPort later moves the same object onto another port.
 * Connect must succeed before any read or write, because Write, WriteBytes and ReadBytes do
 * nothing or return -1 while no socket exists. Connection changes and transfer progress are
 * reported through events, and isCommunicating is true only while a length-framed exchange is in
 * flight.
 */
using System;
using System.Text;
using ZALLAFEN.Core.Engine;
using ZALLAFEN.Core.Engine.EventObjects;
using ZALLAFEN.UV.Engine;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using System.Net;
using System.Windows.Forms;
using System.Data;

namespace Ellano.Core.Engine
{
    /// <summary>
    /// One instance wraps at most one live connection at a time. Connect replaces the inner socket
    /// and Initialize clears it, so the same object can be pointed at successive ports.
    /// </summary>
    public class CombinedSocketIO
    {
        /// <summary>
        /// Null until Connect runs and again after Initialize; every I/O method checks it first.
        /// </summary>
        private Socket socket;
        /// <summary>
        /// Set by WriteLength and ReadLength and cleared in their finally blocks, so it also resets
        /// when they fail.
        /// </summary>
        public bool isCommunicating;
        /// <summary>
        /// Running byte count that ReadBytes adds to; ReadLength zeroes it before each Read to
        /// learn how many bytes that one call consumed.
        /// </summary>
        private long BytesRead;

        #region events

        public delegate void ProgressHandler(ProgressEventArgs e);
        public event ProgressHandler ProcessOccured;

        public delegate void WriteHandler(string data);
        public event WriteHandler WriteOccured;

        public delegate void ReceiveDataHandler(SocketDataEvent e);
        public event ReceiveDataHandler ReceiveDataOccured;

        public delegate void SendDataHandler(SocketDataEvent e);
        public event SendDataHandler SendDataOccured;

        public event EventHandler DisconnectOccured;

        public event EventHandler ConnectOccured;

        public event EventHandler DisconnectingOccured;

        public event EventHandler ConnectingOccured;

        #endregion

        /// <summary>
        /// ISO-8859-1 maps each character to exactly one byte, so string lengths here equal byte
        /// counts on the wire, which the ten-digit length prefix relies on.
        /// </summary>
        private static readonly string SERVER_ENCODING = "ISO-8859-1";

        /// <summary>
        /// Upper bound on a single Read call; longer messages are read in several passes by
        /// ReadLength.
        /// </summary>
        private const int READ_BLOCK_SIZE = 16384; //16k blocksize

        public string Host { get; set; }

        public int Port { get; set; }

        public int ControllerPort { get; set; }

        /// <summary>
        /// False only when the port is 23; Connect then sends an extra three-byte sequence right
        /// after opening.
        /// </summary>
        public bool SocketConn { get; set; }

        /// <summary>
        /// Depends on the inner socket's own state; Disconnect closes but does not clear the
        /// socket, so after a disconnect this turns false only through that state.
        /// </summary>
        public bool IsConnected()
        {
            return socket != null && socket.IsConnected();
        }

        /// <summary>
        /// When connected, this is the address of the local end of the connection; otherwise it is
        /// the first address DNS lists for this machine, or null when it lists none. SendLogin puts
        /// this value at the start of the login string.
        /// </summary>
        public string LocalAddress
        {
            get
            {
                if (IsConnected() == true)
                {
                    return socket.GetClientIPAddress();
                }
                else
                {
                    IPAddress[] addr_list = Dns.GetHostAddresses(Dns.GetHostName());

                    if (addr_list.Length >= 1)
                    {
                        return addr_list[0].ToString();
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Only records host and port; no connection is made until Connect or GetConnectionPort
        /// runs.
        /// </summary>
        public CombinedSocketIO(string host, int port)
        {
            Initialize(host, port);
        }

        /// <summary>
        /// Resets the object for a new port: Port and ControllerPort both take the new value and
        /// the socket reference is dropped, so IsConnected is false until Connect runs again.
        /// </summary>
        private void Initialize(string host, int port)
        {
            Host = host;
            Port = port;
            ControllerPort = port;
            socket = null;

            SocketConn = port != 23;
        }

        /// <summary>
        /// Has no effect before Connect, since the socket is created there; Connect applies 5000
        /// right after creating it, and callers raise or reset the value around their exchanges.
        /// </summary>
        public void SetTimeOut(int timeout)
        {
            if (socket != null)
            {
                socket.ReceiveTimeout = timeout;
                socket.SendTimeout = timeout;
            }
        }

        /// <summary>
        /// ConnectingOccured fires before any work, but ConnectOccured fires only when host lookup,
        /// opening and the optional initial write all succeed. Any failure propagates to the
        /// caller; GetConnectionPort and ConnectSubPort catch it to try again.
        /// </summary>
        public void Connect()
        {
            if (ConnectingOccured != null)
            {
                ConnectingOccured(this, new EventArgs());
            }
            // need to reinstantiate since a closed socket can't reopen
            socket = new Socket();

            SetTimeOut(5000);

            // The host name is resolved through DNS before opening, so an unknown host throws
            // here.
            socket.OpenConnection(Dns.GetHostEntry(Host).HostName, Port);

            if (!SocketConn)
            {
                //setup ArcSL controler parameters            
                Byte[] outBytes = { 255, 253, 0 };       //telnet string
                // Written raw before any framed exchange; if this write fails, WriteBytes throws
                // and Connect ends before ConnectOccured.
                this.WriteBytes(outBytes);
            }

            if (ConnectOccured != null)
            {
                ConnectOccured(this, new EventArgs());
            }
           
        }

        /// <summary>
        /// Can be called before Connect or more than once: with no socket only the two events fire,
        /// and the socket reference is kept.
        /// </summary>
        public void Disconnect()
        {
            if (DisconnectingOccured != null)
            {
                DisconnectingOccured(this, new EventArgs());
            }

            if (socket != null)
            {
                socket.CloseConnection();
            }

            if (DisconnectOccured != null)
            {
                this.DisconnectOccured(this, new EventArgs());
            }
        }

        /// <summary>
        /// Frames and sends one request, then blocks for the reply. The length is the character
        /// count padded to ten digits, so "HELLO" becomes "0000000005HELLO". Any exception from
        /// writing or reading is swallowed and null is returned, which
        /// EllanoRPCBase.InvokeSubroutine treats as a lost connection.
        /// </summary>
        public string WriteLength(string requestData)
        {
            try
            {
                isCommunicating = true;

                int iRequestLength;
                iRequestLength = requestData.Length;
                string requestLength = iRequestLength.ToString("0000000000");
                string requestString = requestLength + requestData;
                if (SendDataOccured != null)
                {
                    // Reports the payload length and the framed length, which is ten more.
                    this.SendDataOccured(new SocketDataEvent(iRequestLength, requestString.Length));
                }
                this.Write(requestString);

                return ReadLength();
            }
            catch (Exception ex)
            {
                return null;
            }
            finally
            {
                isCommunicating = false;
            }
        }

        /// <summary>
        /// Reads one framed reply, a ten-digit length followed by that many bytes. Returns null
        /// when a body read fails or the header cannot be completed.
        /// </summary>
        public string ReadLength()
        {
            try
            {
                isCommunicating = true;
                string readData = string.Empty;

                string nbytesString = Read(10);

                //sometimes it is asking to read data faster than it is being sent, or the length comes in pieces
                int i = 0;
                // Up to ten extra reads top up a short header, each asking only for the digits
                // still missing. A null from Read adds nothing, because string concatenation
                // treats null as empty.
                while (nbytesString == null || nbytesString.Length < 10)
                {
                    i++;
                    if (i > 10)
                    {
                        break;
                    }
                    nbytesString += Read(10 - (nbytesString ?? string.Empty).Length);
                }

                if (nbytesString == null || nbytesString.Length < 10)
                {
                    return null;
                }

                // A header of ten characters that is not numeric makes Convert.ToInt64 throw; only
                // the finally block runs here, and WriteLength turns the exception into null.
                long nbytes = Convert.ToInt64(nbytesString);

                long totalRead = 0;
                // The body is gathered in passes of at most 16384 bytes. A 40000-byte body needs
                // at least three reads (16384, 16384, 7232), and more if the network delivers less
                // per read. totalRead advances by the bytes actually read, taken from BytesRead,
                // not by the amount requested.
                while (totalRead < nbytes)
                {
                    this.BytesRead = 0;
                    long remaining = nbytes - totalRead;
                    string reply = Read(remaining);
                    totalRead += this.BytesRead;

                    if (this.ReceiveDataOccured != null)
                    {
                        this.ReceiveDataOccured(new SocketDataEvent(totalRead, nbytes));
                    }

                    // A failed read returns null for the whole reply and discards any partial
                    // data.
                    if (reply == null)
                    {
                        SetTimeOut(0);
                        return reply;
                    }

                    readData += reply;
                }

                //not sure where this happens, but it is either the server or
                //the .net code - this fixes it for now
                if (readData.EndsWith(DynamicArrayExtract.tm +""))
                {
                    readData = readData.Substring(0, readData.Length - 1);
                }

                SetTimeOut(0);
                return readData;
            }
            finally
            {
                isCommunicating = false;
            }
        }

        /// <summary>
        /// Does nothing without a socket, and WriteOccured then does not fire. A failure in
        /// WriteBytes surfaces as an exception with the message "Connect Failure".
        /// </summary>
        public void Write(string data)
        {
            if (socket == null)
            {
                return;
            }

            byte[] toWrite = Encoding.GetEncoding(SERVER_ENCODING).GetBytes(data);
            WriteBytes(toWrite);

            if (WriteOccured != null)
            {
                this.WriteOccured(data);
            }
        }

        /// <summary>
        /// Reads From a socket and uses Latic encoding to translate into string.
        /// Returns a string representing the result until exhaustion or expection of the pipe
        /// </summary>
        /// <returns></returns>
        public string Read(long bytelen)
        {
            // Every failure ends in the catch below, so callers get null rather than an exception.
            // This covers end of stream, a missing socket (ReadBytes returns -1) and a read
            // exception.
            try
            {
                // Never asks for more than 16384 bytes, so a request for 40000 returns at most
                // 16384 characters and the caller must loop.
                byte[] b = new byte[Math.Min(bytelen, READ_BLOCK_SIZE)];
                int readLen = ReadBytes(b);

                // Zero means the peer closed the stream. The connection is closed, raising the
                // disconnect events, before the exception is thrown and caught.
                if (readLen <= 0)
                {
                    try
                    {
                        if (socket != null)
                        {
                            this.Disconnect();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    throw new Exception("Connect Failure");
                }


                return Encoding.GetEncoding(SERVER_ENCODING).GetString(b, 0, readLen);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the whole buffer to the underlying stream; any stream error is replaced by an
        /// exception whose message is "Connect Failure".
        /// </summary>
        public void WriteBytes(byte[] buffer)
        {
            if (socket == null)
            {
                return;
            }

            try
            {
                socket.TcpNetWorkStream.Write(buffer, 0, buffer.Length);
            }
            catch (Exception ex)
            {
                throw new Exception("Connect Failure");
            }
        }

        //reads into a buffer and returnds length read
        public int ReadBytes(byte[] returnBuffer)
        {
            if (socket == null)
            {
                return -1;
            }

            try
            {
                byte[] buffer = new byte[returnBuffer.Length];
                int readLen = socket.TcpNetWorkStream.Read(buffer, 0, buffer.Length);
                if (buffer != null)
                {
                    Array.Copy(buffer, returnBuffer, readLen);
                }
                // BytesRead keeps growing across calls until ReadLength resets it.
                BytesRead += readLen; //keep track of bytes read
                return readLen;
            }
            catch (Exception ex)
            {
                throw new Exception("Socket Read Failed");
            }
        }

        /// <summary>
        /// Uses a separate temporary instance, not this one's socket. It tries ports 2300 to 2309
        /// in order, sends the application name and a newline on the first that connects, and
        /// returns the reply up to its first newline. If no port connects it throws, and the
        /// finally block always closes the temporary connection.
        /// </summary>
        public string GetConnectPorts(string appName)
        {
            int[] availablePorts = new int[] { 2300, 2301, 2302, 2303, 2304, 2305, 2306, 2307, 2308, 2309 };

            // This local shadows the field of the same name.
            CombinedSocketIO socket = null;
            try
            {
                //find the first available port and connect it
                for (int i = 0; i < availablePorts.Length; i++)
                {
                    int port = availablePorts[i];
                    try
                    {
                        socket = new CombinedSocketIO(Host, port);
                        socket.Connect();
                        string requestString = appName + System.Convert.ToString('\n'); //chr(10) new line chr
                        socket.Write(requestString);
                        break;
                    }
                    catch (Exception e)
                    {
                        if (socket != null)
                        {
                            socket.Disconnect();
                        }
                        socket = null;
                        continue;
                    }
                }

                if (socket == null)
                {
                    throw new Exception("Unable to determine available ports");
                }

                string validPorts = string.Empty;
                string readPortString = string.Empty;

                int timeout = 0;
                int itemP;
                while (true)
                {
                    // A null from Read appends nothing, so the loop keeps polling. It stops once a
                    // newline appears after at least one character, or after 202 reads.
                    readPortString += socket.Read(READ_BLOCK_SIZE);

                    itemP = readPortString.IndexOf('\n');
                    // IndexOf must be above zero, so a newline as the very first character does
                    // not end the loop.
                    if (itemP > 0)
                    {
                        break;
                    }

                    if (timeout > 200)
                    {
                        break;
                    }

                    timeout++;
                }

                // Copies characters up to the first newline; if none arrived, the whole
                // accumulated text is returned.
                char[] chars = readPortString.ToCharArray();

                for (int i = 0; i < chars.Length; i++)
                {
                    if (chars[i] == '\n')
                    {
                        break;
                    }
                    validPorts += System.Convert.ToString(chars[i]);

                }

                return validPorts;
            }
            finally
            {
                //cleanup a bit
                if (socket != null)
                {
                    socket.Disconnect();
                }
            }
        }

        /// <summary>
        /// Leaves this instance connected or throws. A nonzero Port is tried first; if that fails,
        /// Port is set to 0, which switches to asking the controller for a list of ports. For a
        /// reply of 2401 and 2402 joined by DynamicArrayExtract.vm, 2401 is tried first and 2402
        /// only if that connect or number conversion fails; entries equal to 0 are skipped.
        /// </summary>
        public void GetConnectionPort(string appName)
        {
            if (Port != 0)
            {
                try
                {
                    this.UpdateProgress(30, "Attempting Connection\non Port " + Port + "...");
                    this.Connect();
                }
                catch (Exception ex)
                {
                    Port = 0;
                }
            }

            if (Port == 0)
            {
                this.UpdateProgress(10, "Attempting to retrieve\navailable connection ports...");
                string portStrings = this.GetConnectPorts(appName);
                // A reply of exactly "0" is treated as no ports; any other text goes on to the
                // loop.
                if (portStrings.Equals("0"))
                {
                    throw new Exception("Unable to determine connection ports - Please try again later");
                }

                string[] ports = portStrings.Split(DynamicArrayExtract.vm);
                for (int i = 0; i < ports.Length; i++)
                {
                    try
                    {
                        Port = Convert.ToInt32(ports[i]);
                        if (Port == 0)
                        {
                            continue;
                        }
                        this.UpdateProgress(20, "Attempting connection \non port "+Port+"...");
                        // Initialize drops the socket of any earlier attempt before connecting to
                        // the new port.
                        this.Initialize(this.Host, Port);
                        this.Connect();
                        
                        break;
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }

            if (!this.IsConnected())
            {
                throw new Exception("Unable to establish a connection - please try again later.");
            }
        }

        /// <summary>
        /// Moves this instance to newPort with up to ten attempts; each closes the current
        /// connection first, and a failed attempt is followed by a 500 ms pause. If none succeeds
        /// it throws an exception whose message is exactly "reconnect", which SendLogin recognises
        /// and rethrows.
        /// </summary>
        public void ConnectSubPort(int newPort)
        {
            int i = 0;
            while (i < 10)
            {
                this.UpdateProgress(10, "Attempt " + (i+1) + "\n on port " + newPort + "...");
                i++;
                try
                {
                    this.Disconnect();
                    this.Initialize(this.Host, newPort);
                    this.Connect();
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(500);
                    continue;
                }
            }
            if (!this.IsConnected())
            {
                this.UpdateProgress(10, "Attempt Timeout...");
                throw new Exception("reconnect");
            }
            Port = newPort;
        }

        /// <summary>
        /// Progress is reported only once a socket exists, so calls made before the first Connect
        /// are dropped without notice.
        /// </summary>
        private void UpdateProgress(int value, string data)
        {
            //only progress if a connection is established
            if (socket == null)
            {
                return;
            }

            if (this.ProcessOccured == null)
            {
                return;
            }

             this.ProcessOccured(new ProgressEventArgs(value, data));
        }

        /// <summary>
        /// Splits processString on delimiter and pads with empty strings to at least length
        /// entries, never truncating. "A|B" with delimiter '|' and length 4 gives A, B, empty,
        /// empty, while five parts with length 4 gives all five. EllanoRPCBase relies on this to
        /// index eight entries.
        /// </summary>
        public static string[] FormulateArray(string processString, char delimiter, int length)
        {
            string[] parameters = processString.Split(delimiter);

            if (parameters.Length > length)
            {
                length = parameters.Length;
            }

            string[] returnParameters = new string[length];

            Array.Copy(parameters, 0, returnParameters, 0, parameters.Length);

            for (int i = parameters.Length; i < returnParameters.Length; i++)
            {
                if (returnParameters[i] == null)
                {
                    returnParameters[i] = "";
                }
            }

            return returnParameters;
        }
    }
}
