/*
 * Relays length-framed text between the browser and a back-end socket server. A request with no
 * Session query value logs in first: GetSession retries SendLogin, which reads the password from
 * application state, and stores the connected socket under a new GUID. Every request then looks up
 * its socket in a static dictionary shared by all requests, writes the body if there is one, reads
 * one reply, and returns it with a ten-digit length prefix and a Session header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Text;
using ZALLAFEN.Core.Engine.Utilities;
using Ellano.Core.Engine;
using TalreFen.Core.Classes;

namespace TalreFen
{
    public class UniqueHandler : IHttpHandler
    {
        /// <summary>
        /// This dictionary is shared by every request and every handler instance, so each access
        /// takes a lock on it. Its keys are GUID session ids.
        /// </summary>
        private static Dictionary<string, CombinedSocketIO> sockets = new Dictionary<string, CombinedSocketIO>();

        public void Dispose()
        {
            lock (sockets)
            {
                // Only sockets that are still connected are disconnected, and all entries stay in
                // the dictionary.
                foreach (KeyValuePair<string, CombinedSocketIO> kvp in sockets)
                {
                    CombinedSocketIO socket = kvp.Value;
                    if (socket.IsConnected()) socket.Disconnect();
                }
            }
        }

        public string GetSession(HttpContext context)
        {
            String server = context.Request.QueryString["server"];
            Functions.CheckServer(server);
            CombinedSocketIO socket = null;
            String connectionVal = null;
            Exception error = null;
            
            int attempt = 0;
            // Allows up to six attempts, with a 2000 ms wait before each attempt after the first.
            while(attempt <= 5)
            {
            	attempt++;
            	
            	if(attempt > 1)
            		Thread.Sleep(2000);
            		
        		try
        		{
		        	socket = new CombinedSocketIO(server, 0);
		            socket.GetConnectionPort("Wws4");
					connectionVal = SendLogin(context, socket);
					
					// A null or "reconnect" result resets the port and tries again. "break" and
					// "Login Error" results end the loop without storing the socket. Any other
					// result is a session GUID, and the socket is stored under it.
					if(connectionVal != null && !connectionVal.Equals("reconnect"))
					{
						if(!connectionVal.Equals("break") && !connectionVal.StartsWith("Login Error"))
							lock (sockets) sockets.Add(connectionVal, socket);
						break;
					}
					else
						socket.Port = 0;
        		}
        		catch(Exception ex)
        		{
        			// Only the most recent exception is kept, and it becomes the inner exception
        			// of the failure thrown below.
        			error = ex;
        			if(socket != null)
        				socket.Disconnect();
        		}
            }

			// Any outcome other than a stored session id ends in an exception that carries the
			// last result.
			if(connectionVal != null && (connectionVal.Equals("reconnect") || connectionVal.Equals("break")  || connectionVal.StartsWith("Login Error")) || connectionVal == null)
			{
				if(socket != null)
					socket.Disconnect();
				throw new Exception("Unable to Establish UniRPC Connection\n" + connectionVal, error);
			}

			return connectionVal;
        }
        
        private string SendLogin(HttpContext context, CombinedSocketIO socket)
		{
			socket.SetTimeOut(20000);
			string username = context.Request.QueryString["user"] ?? string.Empty;
            // The login page leaves the password in the application state under the key it names
            string password = Convert.ToString(context.Application[context.Request.QueryString["login"] ?? string.Empty]);
            string loginString = context.Request.UserHostAddress + "\x7E" + username.ToUpper() + "\x7E" + password + "\x7E" + Assembly.GetExecutingAssembly().GetName().Version.ToString();

			String result = socket.WriteLength(loginString);
            // The first connection closes once its reply is read; a successful session carries on
            // over the sub-port connected below.
            socket.Disconnect();

            if (string.IsNullOrEmpty(result))
            	return "reconnect";

            // A reply that starts with ESC carries a port number. The characters from index 3 up
            // to, but not including, the last one are parsed; a 10-character reply gives the 6
            // characters at indexes 3 to 8.
            if (result.StartsWith(Convert.ToString(Functions.ESC)))
            {
                string newPort = result.Substring(3, result.Length - 4);
                int port = Convert.ToInt32(newPort);

                Thread.Sleep(500);
                try
                {
                    socket.ConnectSubPort(port);
                    socket.SetTimeOut(0);
                }
                catch (Exception ex)
                {
                	// A "reconnect" failure is rethrown, so GetSession's catch records it and
                	// tries again. Any other failure becomes a Login Error result, which stops
                	// further attempts.
                	if (ex.Message.Equals("reconnect"))
                		throw;
                	else
                		return "Login Error - " + ex.Message;
                }

                return Guid.NewGuid().ToString();
            }
            else
            {
            	string resp = result.Replace(Functions.AM, '\n');
				// Messages containing "Expired" or "available" are retried, "Invalid Login" stops
				// without retrying, and anything else is thrown, with AM separators turned into
				// newlines.
				if(result.Contains("Expired") || result.Contains("available"))
					return "reconnect";
				else if(result.Contains("Invalid Login"))
					return "break";
				else    
	                throw new Exception(resp);
            }
		}

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                // The whole body is read with a single Read call sized by ContentLength, then
                // decoded as ISO-8859-1, which maps each byte to one character.
                byte[] data = new byte[context.Request.ContentLength];
                context.Request.InputStream.Read(data, 0, data.Length);
                string body = Encoding.GetEncoding("ISO-8859-1").GetString(data);

                string session = null;

                if (context.Request.QueryString["Session"] == null)
                {
                    session = GetSession(context);
                }
                else
                {
                    session = context.Request.QueryString["Session"];
                }

                CombinedSocketIO socket;
                lock (sockets)
                {
                    if (!sockets.ContainsKey(session))
                        throw new Exception("Invalid Session Id - " + session);

                    socket = sockets[session];
                }

                string result = String.Empty;

                // An empty body sends nothing and just reads the next pending reply.
                if (body.Equals(String.Empty))
                {
                    result = socket.ReadLength();
                }
                else
                {
                    socket.Write(body);
                    result = socket.ReadLength();
                }

                // The Disconnect command ends the session, and a failed read a dead one: its socket is closed and dropped
                if (result == null || body.Equals("0000000010Disconnect"))
                {
                    lock (sockets) sockets.Remove(session);
                    socket.Disconnect();
                }
				
				Stream stream = context.Response.OutputStream;
				// The reply is framed as a ten-digit, zero-padded length followed by the text, so
				// "abc" goes out as "0000000003abc". The Disconnect body above uses the same
				// framing: 10, then the ten letters.
				string length = result.Length.ToString("0000000000");

				byte[] lengthBytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(length);
                byte[] resultBytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(result);
                
                stream.Write(lengthBytes, 0, lengthBytes.Length);
                // An empty reply has no body to write: Mono's response stream refuses a write of nothing
                if (resultBytes.Length > 0)
                    stream.Write(resultBytes, 0, resultBytes.Length);
                stream.Close();
                context.Response.AddHeader("Session", session);
            }
            catch (Exception ex)
            {
                // On an error, the reply is plain text built by UI.GetError instead of the framed
                // reply.
                context.Response.ContentType = "text/plain";
                context.Response.Write(UI.GetError("Handler Error", ex));
                context.Response.End();
            }
        }

        public bool IsReusable
        {
            // Instances can be reused because all per-connection state lives in the static
            // dictionary and none in the instance.
            get { return true; }
        }
    }
}
