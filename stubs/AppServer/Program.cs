// Stand-in for the back-end application server, which can't be had. It speaks what the clients in
// 003 and 004 send and read, all on 127.0.0.1: port discovery on 2300, a login port for each
// application, a session port per login, and the HTTP "NetBasic" endpoint. A message is its length in
// 10 digits, then its text (ISO-8859-1).
// Usage: mono AppServer.exe [data folder] (default stubs/data)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace AppServer
{
    public static class Program
    {
        public const int DiscoveryPort = 2300, Wws4LoginPort = 2310, ArcslLoginPort = 2311, HttpPort = 2380;
        public static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");
        private static readonly Dictionary<string, Session> httpSessions = new Dictionary<string, Session>();
        private static Data data;

        public static void Main(string[] args)
        {
            data = new Data(args.Length > 0 ? args[0] : Path.Combine("stubs", "data"));
            Listen(DiscoveryPort, Discover);
            Listen(Wws4LoginPort, client => Login(client, "Wws4"));
            Listen(ArcslLoginPort, client => Login(client, "ARCSL"));

            HttpListener http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + HttpPort + "/unique/");
            http.Start();
            Console.WriteLine("AppServer ready: discovery " + DiscoveryPort + ", HTTP " + HttpPort);
            while (true)
            {
                HttpListenerContext context = http.GetContext();
                new Thread(() =>
                {
                    try { Serve(context); }
                    catch (Exception e) { Console.WriteLine("AppServer: " + e.Message); }
                }) { IsBackground = true }.Start();
            }
        }

        private static void Listen(int port, Action<TcpClient> handle)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() =>
                    {
                        try { handle(client); }
                        catch (Exception e) { Console.WriteLine("AppServer: " + e.Message); }
                        finally { client.Close(); }
                    }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>The application name and a new line in; its login ports, VM-separated, and a new line out.</summary>
        private static void Discover(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            StringBuilder name = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) > 0 && b != '\n')
            {
                name.Append((char)b);
            }
            string ports = name.ToString() == "Wws4" ? Wws4LoginPort.ToString() : name.ToString() == "ARCSL" ? ArcslLoginPort.ToString() : "0";
            byte[] reply = Latin1.GetBytes(ports + "\n");
            stream.Write(reply, 0, reply.Length);
        }

        /// <summary>One login message in; the new session port, or the reason for refusing, out.</summary>
        private static void Login(TcpClient client, string app)
        {
            NetworkStream stream = client.GetStream();
            string[] fields = ReadMessage(stream).Split('~');
            bool arcsl = app == "ARCSL";
            User user = data.FindUser(fields.Length > 1 ? fields[1] : string.Empty);
            string password = arcsl ? (fields.Length > 5 ? fields[5] : null) : (fields.Length > 2 ? fields[2] : null);

            if (user == null || password == null || password != (arcsl ? user.Password.ToUpper() : user.Password))
            {
                WriteMessage(stream, "Invalid Login or Password");
                return;
            }

            Session session = new Session(data, user, arcsl ? fields[8] : user.Account);
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            new Thread(() => RunSession(listener, session, arcsl)) { IsBackground = true }.Start();
            WriteMessage(stream, arcsl ? port : "\x1B[P" + port + "]");
        }

        private static void RunSession(TcpListener listener, Session session, bool arcsl)
        {
            try
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    listener.Stop();
                    NetworkStream stream = client.GetStream();
                    string request;
                    while (!session.Ended && (request = ReadMessage(stream)) != null)
                    {
                        WriteMessage(stream, arcsl ? session.Invoke(request) : session.Command(request));
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("AppServer session: " + e.Message);
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>The "NetBasic" server: each POST body is one message, each reply one message with the Session header.</summary>
        private static void Serve(HttpListenerContext context)
        {
            try
            {
                string request = ReadMessage(context.Request.InputStream);
                string id = context.Request.QueryString["Session"];
                Session session;
                lock (httpSessions)
                {
                    httpSessions.TryGetValue(id ?? string.Empty, out session);
                }

                if (id == null)
                {
                    string[] fields = request.Split('~');
                    User user = fields.Length > 2 && fields[0] == "ADM" ? data.FindUser(fields[1]) : null;
                    if (user == null || user.Password != fields[2])
                    {
                        Refuse(context, "Invalid Login or Password");
                        return;
                    }
                    session = new Session(data, user, user.Account);
                    id = Guid.NewGuid().ToString();
                    lock (httpSessions)
                    {
                        httpSessions[id] = session;
                    }
                    request = "Login";
                }
                else if (session == null)
                {
                    Refuse(context, "Invalid Session Id - " + id);
                    return;
                }

                context.Response.AddHeader("Session", id);
                byte[] reply = Latin1.GetBytes(Frame(session.Command(request)));
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
            }
            catch (Exception e)
            {
                Refuse(context, e.Message);
            }
            finally
            {
                context.Response.Close();
            }
        }

        /// <summary>A refusal is plain text with no length prefix, as the site's UniqueHandler answers its errors.</summary>
        private static void Refuse(HttpListenerContext context, string message)
        {
            byte[] text = Latin1.GetBytes(message);
            context.Response.ContentType = "text/plain";
            context.Response.ContentLength64 = text.Length;
            context.Response.OutputStream.Write(text, 0, text.Length);
        }

        /// <summary>Reads a 10-digit length and that many bytes; null when the peer has closed.</summary>
        public static string ReadMessage(Stream stream)
        {
            byte[] header = ReadBytes(stream, 10);
            if (header == null)
            {
                return null;
            }
            byte[] payload = ReadBytes(stream, Convert.ToInt32(Latin1.GetString(header)));
            return payload == null ? null : Latin1.GetString(payload);
        }

        private static byte[] ReadBytes(Stream stream, int length)
        {
            byte[] buffer = new byte[length];
            for (int read = 0, n; read < length; read += n)
            {
                if ((n = stream.Read(buffer, read, length - read)) <= 0)
                {
                    return null;
                }
            }
            return buffer;
        }

        public static string Frame(string payload)
        {
            return payload.Length.ToString("0000000000") + payload;
        }

        private static void WriteMessage(Stream stream, string payload)
        {
            byte[] bytes = Latin1.GetBytes(Frame(payload));
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
