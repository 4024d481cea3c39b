/*
 * Runs length-prefixed messages over an HTTP POST made with WebRequest. Connect builds the
 * request, and nothing is sent until data is written. WriteLength puts a ten-digit length header
 * in front of the text, and Write turns it into bytes that WriteBytes posts as the request body.
 * ReadLength reads a ten-character header from the response, then reads the body in chunks through
 * Read and ReadBytes, which share the BytesRead counter. Connect must come first: until it has
 * run, Write does nothing and ReadBytes returns -1.
 */
using System;
using System.Net;
using System.IO;
using System.Data;
using System.Text;
using ZALLAFEN.UV.Engine;
using ZALLAFEN.Core.Engine.EventObjects;

namespace Ellano.Core.Engine
{
    /// <summary>
    /// Custom Web Socket Object to communicate between client
    /// and server.
    /// </summary>
    public class WebSocketIO
    {
        #region WEB SESSION MEMBERS

        /// <summary>
        /// ISO-8859-1 encodes every character as exactly one byte, so the character count in the
        /// header matches the number of bytes sent.
        /// </summary>
        private static readonly string SERVER_ENCODING = "ISO-8859-1";
        /// <summary>
        /// Largest chunk ReadLength asks for in one Read call.
        /// </summary>
        private const long READ_BUFFER_SIZE = 8192;

        private WebRequest socket;
        /// <summary>
        /// ReadLength sets this to zero before each chunk and ReadBytes adds to it, so afterwards
        /// it holds the bytes that chunk actually received.
        /// </summary>
        private long BytesRead;
        /// <summary>
        /// True while WriteLength or ReadLength runs; the ReadLength nested inside WriteLength
        /// already clears it in its own finally.
        /// </summary>
        public bool isCommunicating;

        public string SessionId { get; set; }

        public string LocalAddress
        {
            get
            {
                // Uses the first address the DNS lookup of the local host name returns, or null if
                // the list is empty.
                IPAddress[] myHost = Dns.GetHostAddresses(Dns.GetHostName());
                if (myHost.Length >= 1)
                    return myHost[0].ToString();

                return null;
            }
        }

        #endregion

        #region EVENT HANDLERS

        public event EventHandler DisconnectOccured;
        public event EventHandler ConnectOccured;
        public event EventHandler DisconnectingOccured;
        public event EventHandler ConnectingOccured;
        public event ReceiveDataHandler ReceiveDataOccured;
        public event SendDataHandler SendDataOccured;
        public event WriteHandler WriteOccured;
        public event ProgressHandler ProcessOccured;

        public delegate void ProgressHandler(ProgressEventArgs e);
        public delegate void ReceiveDataHandler(SocketDataEvent e);
        public delegate void SendDataHandler(SocketDataEvent e);
        public delegate void WriteHandler(string data);

        /// <summary>
        /// Before Connect has created a request, the value is dropped rather than stored.
        /// </summary>
        public void SetTimeOut(int timeout)
        {
            if (socket != null)
                socket.Timeout = timeout;
        }

        #endregion

        #region WEB SOCKET CONNECTION

        /// <summary>
        /// Creates a web connection to a URL
        /// </summary>
        /// <param name="connectUrl"></param>
        public void Connect(string connectUrl)
        {
            if (ConnectingOccured != null)
                ConnectingOccured(this, new EventArgs());

            // Each Connect replaces any earlier request, so the events bracket only building a new
            // request object.
            socket = WebRequest.Create(connectUrl);
            socket.ContentType = "application/x-www-form-urlencoded";
            socket.Method = "POST";
            socket.Headers.Set("Cache-Control", "max-age=0,no-cache");
            socket.Headers.Set("Pragma", "no-cache");

            if (ConnectOccured != null)
                ConnectOccured(this, new EventArgs());
        }

        /// <summary>
        /// Web Session Disconnection
        /// </summary>
        public void Disconnect()
        {
            if (DisconnectingOccured != null)
                DisconnectingOccured(this, new EventArgs());

            if (DisconnectOccured != null)
                DisconnectOccured(this, new EventArgs());

            // Both disconnect events have already fired before the response is fetched and closed
            // here.
            WebResponse response = socket.GetResponse();
            if (response != null)
            {
                Stream responseStream = response.GetResponseStream();
                if (responseStream != null)
                {
                    responseStream.Close();
                    responseStream.Dispose();
                }
                response.Close();
            }
        }

        #endregion

        #region Read/Write

        /// <summary>
        /// Sends a message to the server, then receives a response (type semi-transactional)
        /// </summary>
        /// <param name="requestData"></param>
        /// <returns>Returns the data received from the server</returns>
        public string WriteLength(string requestData)
        {
            try
            {
                isCommunicating = true;
                // Example: "abc" has length 3, so the text sent is "0000000003abc".
                int length = requestData.Length;

                //get the length of the data string based on length
                string messageLength = length.ToString("0000000000");

                //concat socket header length with data
                string data = messageLength + requestData;

                if (SendDataOccured != null)
                    SendDataOccured(new SocketDataEvent(length, data.Length));

                //send the request data to the server
                this.Write(data);

                //read the data returned from the server
                return ReadLength();
            }
            catch (Exception)
            {
                // Any failure in sending or receiving reaches the caller as null rather than as an
                // exception.
                return null;
            }
            finally
            {
                isCommunicating = false;
            }
        }

        /// <summary>
        /// Reads data from the server while searching for the message length
        /// </summary>
        /// <returns></returns>
        public string ReadLength()
        {
            try
            {
                isCommunicating = true;
                string data = string.Empty;
                
                // The header is exactly ten characters of zero-padded decimal length.
                string response = this.Read(10);

                int c = 0;

                // Retries a missing or short header read up to 10 more times, 11 attempts in all,
                // before giving up; a header that comes in pieces is put together.
                while (response == null || response.Length < 10)
                {
                    c++;
                    if (c > 10)
                        break;

                    // Example: if the first read returns "0000", the next call asks for the 6
                    // characters still missing.
                    response += this.Read(10 - (response ?? string.Empty).Length);
                }

                if (response == null || response.Length < 10)
                    return null;

                // A header that is not a decimal number throws here, and ReadLength has no catch,
                // so the exception reaches its caller.
                long responseLen = Convert.ToInt64(response);

                //read the whole data
                long actualReadBytes = 0;
                long len;
                string res;
                while (actualReadBytes < responseLen)
                {
                    BytesRead = 0;
                    // Example: for a body of 20000 bytes the chunks requested are 8192, 8192 and
                    // 3616.
                    len = Math.Min(responseLen - actualReadBytes, READ_BUFFER_SIZE);
                    res = Read(len);

                    // Progress counts the bytes ReadBytes really returned, which may be fewer than
                    // len.
                    actualReadBytes += BytesRead;

                    if (ReceiveDataOccured != null)
                        ReceiveDataOccured(new SocketDataEvent(actualReadBytes, responseLen));

                    // Read returns null on any failure, so a broken body read ends the whole read
                    // with null and throws away the partial data.
                    if (res == null)
                    {
                        // The timeout is reset to zero before leaving, on this path and on the
                        // normal one below.
                        this.SetTimeOut(0);
                        return res;
                    }

                    data += res;
                }

                this.SetTimeOut(0);

                // Only one trailing character is dropped, and only when the data ends with
                // DynamicArrayExtract.tm.
                if (data.EndsWith(DynamicArrayExtract.tm.ToString()))
                    data = data.Substring(0, data.Length - 1);

                // A response without a Session header throws here, after the body has already been
                // read.
                this.SessionId = socket.GetResponse().Headers["Session"].ToString();

                return data;
            }
            finally
            {
                isCommunicating = false;
            }
        }

        /// <summary>
        /// Write Encapsulated Data to Socket
        /// </summary>
        /// <param name="data"></param>
        public void Write(string data)
        {
            if (socket == null)
                return;

            // Same encoding as Read, so the bytes sent match the characters counted in the header.
            byte[] dataBuffer = Encoding.GetEncoding(SERVER_ENCODING).GetBytes(data);
            this.WriteBytes(dataBuffer);

            if (WriteOccured != null)
                WriteOccured(data);
        }

        /// <summary>
        /// Read Encapsulated Data from Socket
        /// </summary>
        /// <param name="bytelen"></param>
        /// <returns></returns>
        public string Read(long bytelen)
        {
            try
            {
                byte[] dataBuffer = new byte[bytelen];
                // ReadBytes may fill less than bytelen; only the bytes it reports are decoded
                // below.
                int bytesRead = this.ReadBytes(dataBuffer);

                // A count of zero or less is treated as a lost connection. Disconnect is tried and
                // its errors are ignored, then the thrown exception is caught below and turned
                // into null.
                if (bytesRead <= 0)
                {
                    try
                    {
                        if (socket != null)
                            this.Disconnect();
                    }
                    catch (Exception) { }
                    throw new Exception("Connect Failure");
                }

                return Encoding.GetEncoding(SERVER_ENCODING).GetString(dataBuffer, 0, bytesRead);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes a buffer array to the socket
        /// </summary>
        /// <param name="buffer"></param>
        public void WriteBytes(byte[] buffer)
        {
            if (socket == null)
                return;

            try
            {
                // ContentLength is set before the request stream is opened, to the exact size of
                // the one buffer written.
                socket.ContentLength = buffer.Length;
                Stream requestStream = socket.GetRequestStream();
                requestStream.Write(buffer, 0, buffer.Length);
                requestStream.Close();
            }
            catch (Exception)
            {
                // Any failure is thrown again as a plain "Connect Failure", and the original
                // exception is not kept.
                throw new Exception("Connect Failure");
            }
        }

        /// <summary>
        /// Reads bytes from the socket into a return buffer array
        /// </summary>
        /// <param name="returnBuffer"></param>
        /// <returns></returns>
        public int ReadBytes(byte[] returnBuffer)
        {
            if (socket == null)
                return -1;

            try
            {
                WebResponse response = socket.GetResponse();

                Stream resStream = response.GetResponseStream();
                // One Read call may return fewer bytes than the buffer holds.
                int read = resStream.Read(returnBuffer, 0, returnBuffer.Length);
                // The count is added to the shared counter that ReadLength uses for progress.
                BytesRead += read;

                return read;
            }
            catch (Exception)
            {
                throw new Exception("Socket Read Failed");
            }
        }

        #endregion

        #region OTHER

        private void UpdateProgress(int value, string data)
        {
            // Raises ProcessOccured only when a request exists and a handler is attached.
            if (socket == null)
                return;

            if (ProcessOccured == null)
                return;

            ProcessOccured(new ProgressEventArgs(value, data));
        }

        #endregion
    }
}
