using System.Net;
using System.Net.Sockets;

namespace Ellano.Core.Engine
{
    /// <summary>
    /// Any type of socket connection between client/server
    /// uses this general Socket class to transfer data
    /// </summary>
    public class Socket : TcpClient
    {
        private string socketHost;
        private int socketPort;

        public Socket()
        {
        }

        /// <summary>
        /// Creates a connection to a host given the
        /// TCP port number
        /// </summary>
        /// <param name="hostName"></param>
        /// <param name="portNumber"></param>
        public Socket(string hostName, int portNumber)
        {
            // Connection errors from Connect propagate out of the constructor, so the object is
            // never returned half-open.
            OpenConnection(hostName, portNumber);
        }

        #region Properties

        /// <summary>
        /// Retrieves the TCP/IP network stream object which
        /// is used to send/receive data
        /// </summary>
        public NetworkStream TcpNetWorkStream
        {
            get
            {
                // GetStream throws when the client is not connected, so this property is only
                // usable after a successful OpenConnection.
                return GetStream();
            }
        }

        /// <summary>
        /// Traps the port used for this socket
        /// </summary>
        public int SocketPort
        {
            get
            {
                return socketPort;
            }
        }

        #endregion

        /// <summary>
        /// Retrieves the local IP address
        /// </summary>
        /// <returns></returns>
        public string GetClientIPAddress()
        {
            // LocalEndPoint is set only once connected; before that the cast result is null and
            // reading Address fails.
            return ((System.Net.IPEndPoint)Client.LocalEndPoint).Address.ToString();
        }

        /// <summary>
        /// Opens a connection to the last used host given a port number
        /// </summary>
        /// <param name="tcpPort"></param>
        private void OpenConnection(int tcpPort)
        {
            OpenConnection(socketHost, tcpPort);
        }

        /// <summary>
        /// Opens a connection to a host given the host name and the port
        /// </summary>
        /// <param name="Host"></param>
        /// <param name="tcpPort"></param>
        public void OpenConnection(string Host, int tcpPort)
        {
            // Reconnecting on a live client first ends its connection but keeps its socket, so that
            // Connect can reuse it on this same instance.
            if (Client.Connected)
            {
                Client.Disconnect(true);
                Active = false;
            }

            Connect(Host, tcpPort);
            // Host and port are stored only after Connect returns, so a failed connect leaves the
            // previous values in place for the port-only overload.
            socketHost = Host;
            socketPort = tcpPort;
        }

        /// <summary>
        /// Closes the Tcp/IP connection
        /// </summary>
        public void CloseConnection()
        {
            Close();
        }

        /// <summary>
        /// Returns true if the socket is currently connected
        /// </summary>
        /// <returns></returns>
        public bool IsConnected()
        {
            return Client.Connected;
        }
    }
}
