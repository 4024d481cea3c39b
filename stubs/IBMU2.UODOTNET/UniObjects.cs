// Stand-in for UniObjects for .NET (client library and database server together), which no registry
// serves. The host names the data folder: an account is a folder in it, a file a folder in the account.
using System;
using System.IO;

namespace IBMU2.UODOTNET
{
    public static class UniObjects
    {
        public static UniSession OpenSession(string host, int port, string user, string password, string account, string service)
        {
            return OpenSession(host, user, password, account, service);
        }

        public static UniSession OpenSession(string host, string user, string password, string account, string service)
        {
            string path = Path.Combine(host, account);
            if (!Directory.Exists(path))
            {
                throw new Exception("Account " + account + " does not exist on " + host);
            }
            return new UniSession(path);
        }

        public static void CloseSession(UniSession session)
        {
            session.IsActive = false;
        }
    }
}
