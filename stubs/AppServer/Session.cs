// Stand-in for the back-end application server: one logged-in session. Wws4 sessions (the site's)
// answer commands with instructions; ARCSL sessions (the RPC client's) answer the eight-field requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IBMU2.UODOTNET;
using ZALLAFEN.UV.Engine;

namespace AppServer
{
    public class Session
    {
        private static readonly char AM = DynamicArrayExtract.am, VM = DynamicArrayExtract.vm, SM = DynamicArrayExtract.sm;
        private readonly Data data;
        private readonly User user;
        private readonly string account;
        private readonly UniSession uniSession;
        private readonly Dictionary<string, UniFile> files = new Dictionary<string, UniFile>();

        public Session(Data data, User user, string account)
        {
            this.data = data;
            this.user = user;
            this.account = account;
            uniSession = data.Open(account);
        }

        public bool Ended { get; private set; }

        public void Close()
        {
            foreach (UniFile file in files.Values)
            {
                file.Close();
            }
            UniObjects.CloseSession(uniSession);
        }

        /// <summary>ARCSL: OUTFLAG, OUTACC, OUTFILE, OUTPASS, OUTOVS, OUTID, OUTREC, OUTERR in; the IN* fields out.</summary>
        public string Invoke(string request)
        {
            string[] o = request.Split(AM).Concat(new string[8]).Take(8).Select(s => s ?? string.Empty).ToArray();
            string flag = o[0], file = o[2], lockNo = o[4], id = o[5];
            string[] reply = { flag, account, file, string.Empty, lockNo, id, string.Empty, string.Empty };
            try
            {
                switch (flag)
                {
                    case "Login":
                        reply[0] = "Login.Success";
                        break;
                    case "CALL FUNCTION":
                    case "Logoff":
                        break;
                    case "SY.TIMECHK":
                        reply[6] = DateTime.Now.ToString("s");
                        break;
                    case "READREC":
                        UniFile uniFile = OpenFile(file);
                        uniFile.UniFileLockStrategy = lockNo == "0" || lockNo == string.Empty ? 0 : 1;
                        reply[6] = DynamicArrayExtract.lower(uniFile.Read(id).ToString());
                        break;
                    case "READPATHREC":
                        reply[6] = DynamicArrayExtract.lower(data.Read(Path.GetDirectoryName(file), Path.GetFileName(file), id));
                        break;
                    case "WRITEREC":
                        OpenFile(file);
                        string record = DynamicArrayExtract.raise(o[6]).Replace(AM, '\n') + "\n";
                        File.WriteAllText(Path.Combine(data.Root, account, file, id), record, Program.Latin1);
                        goto case "UNLOCKREC";
                    case "UNLOCKREC":
                        if (files.ContainsKey(file))
                        {
                            files[file].UnlockRecord(id);
                        }
                        break;
                    default:
                        throw new Exception("Unknown request " + flag);
                }
            }
            catch (Exception e)
            {
                reply[7] = e.Message;
            }
            return string.Join(AM.ToString(), reply);
        }

        private UniFile OpenFile(string file)
        {
            if (!files.ContainsKey(file))
            {
                files[file] = uniSession.CreateUniFile(file);
            }
            return files[file];
        }

        /// <summary>Wws4: a command, or a command VM data, in; instructions separated by AM out.</summary>
        public string Command(string request)
        {
            string[] f = request.Split(VM);
            switch (f[0])
            {
                case "Login":
                    return Join(AM, Join(VM, new[] { "MenuLoad", string.Empty }.Concat(data.Menu(user)).ToArray()),
                        Join(VM, "SessAcc", string.Empty, account),
                        Join(VM, "SessDate", string.Empty, DateTime.Today.ToString("dd MMM yyyy")),
                        Join(VM, "SessHdg", string.Empty, user.Heading),
                        Join(VM, "Status", string.Empty, "Welcome " + user.FullName),
                        "Client.Info.Request");
                case "Client.Info":
                    string[] size = (f.Length > 1 ? f[1] : string.Empty).Split(SM);
                    return Join(VM, "Status", string.Empty, "Welcome " + user.FullName + ", screen " + size[0] + " x " + (size.Length > 1 ? size[1] : "?"));
                case "MenuRun":
                    return MenuRun(f);
                case "Question.Answer":
                    return Join(VM, "Message", string.Empty, "You answered: " + (f.Length > 1 ? f[1] : string.Empty));
                case "Logoff":
                    return "Logoff";
                case "Disconnect":
                    Ended = true;
                    return string.Empty;
                case "Message.Ack":
                    return string.Empty;
                default:
                    return Join(VM, "ErrStatus", "Unknown command " + f[0], string.Empty, string.Empty, string.Empty);
            }
        }

        /// <summary>The menu item's action: positions VM type VM command, its parents' actions after an SVM.</summary>
        private string MenuRun(string[] f)
        {
            string type = f.Length > 2 ? f[2].ToLower() : string.Empty;
            string command = f.Length > 3 ? f[3].Split(SM)[0] : string.Empty;
            string title = data.Menu(user).Select(item => item.Split(SM)).Where(item => item.Length > 2 && item[2] == command)
                .Select(item => item[0]).FirstOrDefault() ?? command;
            string verb = command.Split(' ')[0], rest = command.Substring(verb.Length).Trim();

            if (type == "s" || type == "l")
            {
                return Join(VM, "ScreenLoad", "[" + command + "] " + title);
            }
            switch (verb)
            {
                case "ASK":
                    return Join(VM, "Question", string.Empty, rest, string.Empty, string.Empty);
                case "ERR":
                    return Join(VM, "Err", string.Empty, rest);
                case "ERRSTATUS":
                    return Join(VM, "ErrStatus", rest, string.Empty, string.Empty, string.Empty);
                default:
                    return Join(AM, Join(VM, "Display", string.Empty, "Running " + title, "50"),
                        Join(VM, "Display", string.Empty, "Running " + title, "100"),
                        Join(VM, "Message", string.Empty, "Program " + command + " finished"));
            }
        }

        private static string Join(char mark, params string[] fields)
        {
            return string.Join(mark.ToString(), fields);
        }
    }
}
