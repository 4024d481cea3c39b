/*
 * Runs remote subroutine calls against a server over CombinedSocketIO. Construction connects at
 * once: a port is taken from the registry or discovered, SendLogin logs in on a controller
 * connection, receives a session port, moves onto it and confirms with a Login call, and then the
 * configured SubName is invoked. Every call goes through InvokeSubroutine(Dictionary), which packs
 * eight OUT* fields in a fixed order, sends them as one framed message and unpacks eight IN*
 * fields from the reply. A lost connection triggers ReEstablishConnection, which repeats the whole
 * Connect sequence before the request is sent again. lastWriteTime feeds the keep-alive in
 * CheckLastWrite.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using ZALLAFEN.UV.Engine;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;


namespace Ellano.Core.Engine
{
    /// <summary>
    /// Subclasses can add request fields by overriding GetSendParameters.
    /// </summary>
    public class EllanoRPCBase
    {
        /// <summary>
        /// Replaced by a new instance on every Connect, so the event handlers are attached afresh
        /// each time.
        /// </summary>
        CombinedSocketIO socket;
        /// <summary>
        /// Used only inside ReEstablishConnection; reset to 0 on entry and after a success.
        /// </summary>
        int connectAttempts = 0;
        /// <summary>
        /// Updated whenever WriteLength returns, even when the reply then turns out to be unusable.
        /// </summary>
        DateTime lastWriteTime = DateTime.Now;

        /// <summary>
        /// User and password are upper-cased before use, and the constructor throws if Connect
        /// cannot log in.
        /// </summary>
        public EllanoRPCBase(string host, string user, string password, string account, string subName)
        {
            this.Host = host;
            this.User = user.ToUpper();
            this.Password = password.ToUpper();
            this.Account = account;            
            this.SubName = subName;
            this.Connect();
        }

        public string Host { get; set; }

        public string User { get; set; }

        public string Password { get; set; }

        public string Account { get; set; }

        public bool DebugOn { get; set; }

        public string SubName { get; set; }
        
        /// <summary>
        /// Makes up to six attempts, waiting two seconds between them. Each attempt connects
        /// through GetConnectionPort and logs in, and only a non-null result other than "reconnect"
        /// ends the loop. Setting Port to 0 makes the next attempt ask the controller for ports
        /// instead of reusing the stored one. Exceptions are kept in error and the loop continues.
        /// </summary>
        public void Connect()
        {
            // GetConnectPort returns 0 when no port is registered, which makes GetConnectionPort
            // discover one.
            this.socket = new CombinedSocketIO(Host, this.GetConnectPort(Host));
            this.socket.ProcessOccured += new CombinedSocketIO.ProgressHandler(socket_ProcessOccured);
            this.socket.ConnectingOccured += new EventHandler(socket_ConnectingOccured);
            this.socket.DisconnectingOccured += new EventHandler(socket_DisconnectingOccured);
            this.socket.ConnectOccured += new EventHandler(socket_ConnectOccured);
            this.socket.DisconnectOccured += new EventHandler(socket_DisconnectOccured);
            int i = 0;
            string result = null;            
            Exception error = null;
            while (i <= 5)
            {
                i++;
                if (i > 1)
                {
                    Thread.Sleep(2000);
                }
                try
                {
                    this.socket.GetConnectionPort("ARCSL");
                    result = this.SendLogin();
                    
                    if (result != null && result.Equals("reconnect") == false)
                    {
                        break;
                    }
                    socket.Port = 0;
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            }
            // Of the values SendLogin returns, only "Login.Success" gets past this test. Null,
            // "reconnect", "break" and any "Login Error" text throw, with the last caught
            // exception attached as the inner exception.
            if ((result != null && (result.Equals("reconnect") || result.Equals("break"))) || (result == null || result.StartsWith("Login Error")))
            {
                socket.Disconnect();
                throw new Exception("Unable to Establish UniRPC Connection\n" + result, error);
            }

            // Every successful Connect, including those made by ReEstablishConnection, ends by
            // calling the configured subroutine with no arguments.
            this.InvokeSubroutine(SubName, new List<string>());
        }

        public bool IsConnected()
        {
            if (socket == null)
            {
                return false;
            }
            return socket.IsConnected();
        }

        /// <summary>
        /// Logs in in two stages. The first exchange goes to the controller port and should return
        /// a session port number, and the controller connection is closed straight after;
        /// non-numeric replies are sorted by their text into "reconnect", "break" or an exception.
        /// The second stage moves to the session port and invokes Login, whose INFLAG must read
        /// "Login.Success".
        /// </summary>
        private string SendLogin()
        {
            string result;
            try
            {
                socket.SetTimeOut(20000);
                // Fields are joined with '~' in a fixed order, ending with '~': local address,
                // user, two fixed values, debug flag 1 or 0, password, a fixed value, an empty
                // field and the account.
                string loginString = socket.LocalAddress + "~" + User + "~o3~Mach~";
                loginString += DebugOn == true ? "1" : "0";
                loginString += "~" + Password + "~N~~" + Account + "~";

                string returnString = socket.WriteLength(loginString);
                socket.Disconnect();
                if (string.IsNullOrEmpty(returnString) == true)
                {
                    return "reconnect";
                }

                try
                {
                    // Used only as a test: a numeric reply is the port passed to ConnectSubPort
                    // below.
                    System.Convert.ToInt32(returnString);
                }
                catch (Exception ex)
                {
                    // Text containing Expired or available asks for another attempt, and Invalid
                    // Login ends the attempts without a retry. Anything else is thrown with
                    // DynamicArrayExtract.am characters turned into newlines, and Connect records
                    // it as the error.
                    string reformattedText = returnString.Replace(DynamicArrayExtract.am, '\n');
                    if (returnString.Contains("Expired") || returnString.Contains("available"))
                    {
                        return "reconnect";
                    }
                    else if (returnString.Contains("Invalid Login"))
                    {
                        return "break";
                    }
                    else
                    {
                        throw new Exception(reformattedText);
                    }
                }

                System.Threading.Thread.Sleep(500);
                try
                {
                    // A "reconnect" failure is rethrown so Connect counts it as a failed attempt;
                    // any other failure becomes a Login Error result.
                    socket.ConnectSubPort(System.Convert.ToInt32(returnString));
                }
                catch (Exception ex)
                {
                    if (ex.Message.Equals("reconnect"))
                    {
                        throw;
                    }
                    return "Login Error - " + ex.Message;
                }
                 

                // Login gets a 5 second timeout, and the finally block sets the timeout to 0 on
                // any exit while still connected.
                socket.SetTimeOut(5000);
                Dictionary<string, string> dictionaryReply = this.InvokeSubroutine("Login", null);
                if (dictionaryReply["INFLAG"] == null)
                {
                    return "reconnect";
                }
                else if (dictionaryReply["INFLAG"].Equals("Login.Success") == false)
                {
                    return "Login Error - " + dictionaryReply["INFLAG"];
                }

                result = "Login.Success";
            }
            finally
            {
                if (socket != null && socket.IsConnected())
                {
                    socket.SetTimeOut(0);
                }
            }
            return result;
        }

        /// <summary>
        /// Sends Logoff before closing, and only when a connection is open; InvokeSubroutine
        /// accepts an empty reply to Logoff.
        /// </summary>
        public void Disconnect()
        {
            if (socket != null && socket.IsConnected())
            {
                InvokeSubroutine("Logoff", new List<string>());
                socket.Disconnect();
            }
        }

        /// <summary>
        /// Keep-alive meant to be called periodically. If more than an hour has passed since the
        /// last exchange, SY.TIMECHK is sent, which in turn refreshes lastWriteTime; nothing
        /// happens while disconnected.
        /// </summary>
        public void CheckLastWrite()
        {
            if (IsConnected() == false)
            {
                return;
            }

            // lets keep this open indefinitely no matter what
            if (DateTime.Now.Subtract(lastWriteTime).TotalHours > 1)
            {
                InvokeSubroutine("SY.TIMECHK", new List<string>());
            }
        }

        /// <summary>
        /// Reads a port for this host from a registry value named after the host, under a key of
        /// HKEY_LOCAL_MACHINE opened for writing. Any failure, including a missing key (rKey is
        /// then null), is written to the console and yields 0, the same as a missing value.
        /// </summary>
        public int GetConnectPort(string hostName)
        {
            RegistryKey rKey = null;
            try
            {
                rKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Ellano Solutions\\UniSIM\\EllanoRPCPorts\\", true);
                object value = rKey.GetValue(hostName);
                
                if (value == null)
                {
                    return 0;
                }
                return System.Convert.ToInt32(value);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                System.Console.WriteLine(ex.StackTrace);
                return 0;
            }
            finally
            {
                if (rKey != null)
                {
                    rKey.Close();
                }
            }
        }

        /// <summary>
        /// Builds, sends and decodes one call. For a READREC of record "123" in file "CUST" with
        /// lock 0, the eight fields sent are READREC, empty, CUST, empty, 0, 123, empty, empty,
        /// joined by DynamicArrayExtract.am and then length-framed by WriteLength. Any
        /// DynamicArrayExtract.am inside a value is replaced by a space so the field count stays
        /// eight.
        /// </summary>
        public Dictionary<string, string> InvokeSubroutine(Dictionary<string, string> parameters)
        {
            //pickup from basic InvokeFunction Routine building the send string - OUT*
                string requestData = string.Empty;

                string[] sendOrder = new string[] { "OUTFLAG", "OUTACC", "OUTFILE", "OUTPASS", "OUTOVS", "OUTID", "OUTREC", "OUTERR"};
                for (int i = 0; i < sendOrder.Length; i++)
                {
                    if (i > 0)
                    {
                        requestData += DynamicArrayExtract.am;
                    }
                    if(parameters.ContainsKey(sendOrder[i]))
                    {
                        requestData += parameters[sendOrder[i]].Replace(DynamicArrayExtract.am, ' ');
                    }
                    else
                    {
                        requestData += string.Empty;
                    }
                }

                string replyData;
                int resends = 0;
                while (true)
                {
                    try
                    {
                        replyData = socket.WriteLength(requestData);
                        this.lastWriteTime = DateTime.Now;

                        // Only Logoff and SY.TIMECH requests may get an empty reply, judged by the
                        // start of the request, which is OUTFLAG. A null reply, from any failure
                        // inside WriteLength, becomes a Connect Failure so the catch below
                        // reconnects.
                        if (replyData == null || (replyData.Equals(string.Empty) && requestData.StartsWith("Logoff") == false && requestData.StartsWith("SY.TIMECH") == false))
                        {
                            Console.WriteLine("return value is unknown");
                            throw new Exception("Connect Failure");
                        }
                    }
                    catch (Exception ex)
                    {
                        // A request is sent again after a reconnect, at most ten times
                        if (ex.Message.Equals("Connect Failure") && ++resends <= 10)
                        {
                            Console.WriteLine("Failed to Invoke - " + requestData);
                            this.ReEstablishConnection();
                        }
                        else
                        {
                            // Other errors, and a Connect Failure after the tenth resend, reach
                            // the caller.
                            throw;
                        }
                        continue;
                    }
                    break;
                }

                Dictionary<string, string> returnData = new Dictionary<string, string>();
                string[] names = new string[] { "INFLAG", "INACC", "INFILE", "INPASS", "INOVS", "INID", "INREC", "INERR" };
                // A reply with fewer than eight fields is padded with empty strings, so every IN*
                // key is present; extra fields are ignored.
                string[] values = CombinedSocketIO.FormulateArray(replyData, DynamicArrayExtract.am, 8);
                for (int i = 0; i < names.Length; i++)
                {
                    returnData.Add(names[i], values[i]);
                }

                // A non-empty INERR becomes an exception carrying the server's text, and it is not
                // retried.
                if (returnData.ContainsKey("INERR") && !returnData["INERR"].Equals(string.Empty))
                {
                    Console.WriteLine("Error Encountered from server " + returnData["INERR"]);
                    //there is an error quit here
                    throw new Exception(returnData["INERR"]);
                }

                return returnData;
        }

        /// <summary>
        /// Closes the old connection, ignoring errors, then calls Connect up to ten times. Each
        /// Connect makes up to six attempts with two-second pauses, so the pauses alone add up to
        /// 100 seconds before this throws.
        /// </summary>
        public void ReEstablishConnection()
        {
            if (socket != null)
            {
                try
                {
                    socket.Disconnect();
                }
                catch (Exception ex)
                {
                }
            }

            connectAttempts = 0;
            while (true)
            {
                Console.WriteLine("Re-Establishing Connection..." + connectAttempts);
                connectAttempts++;
                if (connectAttempts > 10)
                {
                    throw new Exception("Unable to Re-establish connection");
                }

                try
                {
                    this.Connect();
                    connectAttempts = 0;
                }
                catch (Exception ex)
                {
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Parameters are passed by position (id, file, then lock number) to match the READREC case
        /// in InvokeSubroutine(string, List); the INREC field is returned.
        /// </summary>
        public string ReadRecord(string fileName, string recordId, int lockNo)
        {
            List<string> parameters = new List<string>();
            parameters.Add(recordId);
            parameters.Add(fileName);
            parameters.Add(Convert.ToString(lockNo));

            Dictionary<string, string> returnData = this.InvokeSubroutine("READREC", parameters);

            if (returnData.ContainsKey("INREC"))
            {
                return returnData["INREC"];
            }
            throw new Exception("Unable to read Record");
        }

        /// <summary>
        /// Like ReadRecord, but no lock number is sent, so OUTOVS stays empty.
        /// </summary>
        public string ReadPathRecord(string fileName, string recordId)
        {
            List<string> parameters = new List<string>();
            parameters.Add(recordId);
            parameters.Add(fileName);

            Dictionary<string, string> returnData = this.InvokeSubroutine("READPATHREC", parameters);

            if (returnData.ContainsKey("INREC"))
            {
                return returnData["INREC"];
            }
            throw new Exception("Unable to read Path Record");
        }

        /// <summary>
        /// The record text goes in OUTREC, and any DynamicArrayExtract.am in it is replaced by a
        /// space before sending.
        /// </summary>
        public void WriteRecord(string fileName, string recordId, int lockNo, string recordData)
        {
            List<string> parameters = new List<string>();
            parameters.Add(recordId);
            parameters.Add(fileName);
            parameters.Add(Convert.ToString(lockNo));
            parameters.Add(recordData);

            this.InvokeSubroutine("WRITEREC", parameters);
        }

        /// <summary>
        /// Sends the same three fields as ReadRecord under UNLOCKREC; the reply is checked only for
        /// INERR.
        /// </summary>
        public void UnlockRecord(string fileName, string recordId, int lockNo)
        {
            List<string> parameters = new List<string>();
            parameters.Add(recordId);
            parameters.Add(fileName);
            parameters.Add(Convert.ToString(lockNo));
            this.InvokeSubroutine("UNLOCKREC", parameters);
        }

        /// <summary>
        /// Maps a subroutine name and positional parameters to OUT* fields. Names outside the
        /// switch, such as Login or Logoff, send only OUTFLAG, so parameters may be null for them.
        /// When subName is the configured SubName, the request goes out with OUTFLAG "CALL
        /// FUNCTION" and the name in OUTID.
        /// </summary>
        public Dictionary<string, string> InvokeSubroutine(string subName, List<string> parameters)
        {
            Dictionary<string, string> sendParameters = new Dictionary<string, string>();
            sendParameters.Add("OUTFLAG", subName);

            switch (subName)
            {
                case "READREC":
                    sendParameters.Add("OUTID", parameters[0]);
                    sendParameters.Add("OUTFILE", parameters[1]);
                    sendParameters.Add("OUTOVS", parameters[2]);
                    break;
                case "WRITEREC":
                    sendParameters.Add("OUTID", parameters[0]);
                    sendParameters.Add("OUTFILE", parameters[1]);
                    sendParameters.Add("OUTOVS", parameters[2]);
                    sendParameters.Add("OUTREC", parameters[3]);
                    break;
                case "UNLOCKREC":
                    sendParameters.Add("OUTID", parameters[0]);
                    sendParameters.Add("OUTFILE", parameters[1]);
                    sendParameters.Add("OUTOVS", parameters[2]);
                    break;
                case "READPATHREC":
                    sendParameters.Add("OUTID", parameters[0]);
                    sendParameters.Add("OUTFILE", parameters[1]);
                    break;
            }

            if (subName.Equals(SubName))
            {
                sendParameters.Add("OUTID", SubName);
                sendParameters["OUTFLAG"] = "CALL FUNCTION";
            }

            if (sendParameters.Count > 0)
            {
                // Subclass hook for extra fields; at this point the dictionary always holds at
                // least OUTFLAG.
                GetSendParameters(sendParameters, subName, parameters);
            }
            return InvokeSubroutine(sendParameters);
        }

        /// <summary>
        /// Opens a second, temporary session to the host named by the ServerListHost setting, reads
        /// one record and maps server names to values. The temporary session is logged off in the
        /// finally block.
        /// </summary>
        public Dictionary<string, string> GetServerList()
        {
            Dictionary<string, string> serverList = new Dictionary<string, string>();
            
            EllanoRPCBase tempConnect = null;
            try
            {
                tempConnect = new EllanoRPCBase(ConfigurationManager.AppSettings["ServerListHost"] ?? "203.0.113.10", "listuser", "PASSWORD_PLACEHOLDER", "SYS", this.SubName);
                
                // Names come from field 1, split by DynamicArrayExtract.vm. The value for the i-th
                // name is taken from field 3 at position i+1, since positions count from 1.
                string servers = DynamicArrayExtract.raise(tempConnect.ReadRecord("SY.CONT", "SY.UNISIMSVM", 0));

                string[] serverNames = DynamicArrayExtract.getValueFromArray(servers, new int[] { 1 }).Split(DynamicArrayExtract.vm);
                for (int i = 0; i < serverNames.Length; i++)
                {
                    serverList.Add(serverNames[i], DynamicArrayExtract.getValueFromArray(servers, new int[] { 3, i + 1 }));

                    // A second name already in the list is set again rather than added twice
                    string serverName = DynamicArrayExtract.getValueFromArray(servers, new int[] { 2, i + 1 });
                    serverList[serverName] =
                        DynamicArrayExtract.getValueFromArray(servers, new int[] { 3, i + 1 });
                }
            }
            finally
            {
                if (tempConnect != null)
                {
                    tempConnect.Disconnect();
                }
            }
            return serverList;
        }

        /// <summary>
        /// Empty here; overrides may add or change OUT* entries. subParameters is null for calls
        /// such as Login.
        /// </summary>
        public virtual void GetSendParameters(Dictionary<string, string> sendParameters, string subName, List<string> subParameters)
        {            
        }

        /// <summary>
        /// Console logging only; Connect attaches it to each new CombinedSocketIO.
        /// </summary>
        static void socket_DisconnectOccured(object sender, EventArgs e)
        {
            Console.WriteLine("Disconnected");
        }

        static void socket_ConnectOccured(object sender, EventArgs e)
        {
            Console.WriteLine("Connect Occured");
        }

        static void socket_DisconnectingOccured(object sender, EventArgs e)
        {
            Console.WriteLine("Disconnecting Occured");
        } 

        static void socket_ConnectingOccured(object sender, EventArgs e)
        {
            Console.WriteLine("Connecting Occured");
        }        

        void socket_SendDataOccured(SocketDataEvent e)
        {
            Console.WriteLine("Send Occured " + e.Done);
        }

        void socket_ReceiveDataOccured(SocketDataEvent e)
        {
            Console.WriteLine("Receive Occured " + e.Done);
        }

        /// <summary>
        /// Prints the progress text but not the numeric value.
        /// </summary>
        static void socket_ProcessOccured(ZALLAFEN.Core.Engine.EventObjects.ProgressEventArgs e)
        {
            Console.WriteLine("Progress - " + e.ProgressDescription);
        }
    }
}
