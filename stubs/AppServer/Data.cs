// Stand-in for the back-end application server: its data folder, in the layout of the UniObjects
// replacement (account folder / file folder / record file, one attribute a line). Users are records of
// SYS/SY.USERS (password, account, full name, heading), menus records of SYS/SY.MENUS (one item a line).
using System;
using IBMU2.UODOTNET;
using ZALLAFEN.UV.Engine;

namespace AppServer
{
    public class User
    {
        public string Name, Password, Account, FullName, Heading;
    }

    public class Data
    {
        public Data(string root)
        {
            Root = root;
        }

        public string Root { get; private set; }

        public UniSession Open(string account)
        {
            return UniObjects.OpenSession(Root, "AppServer", string.Empty, account, "uvcs");
        }

        public string Read(string account, string file, string id)
        {
            UniSession session = Open(account);
            try
            {
                return session.CreateUniFile(file).Read(id).ToString();
            }
            finally
            {
                UniObjects.CloseSession(session);
            }
        }

        public User FindUser(string name)
        {
            string record;
            try
            {
                record = Read("SYS", "SY.USERS", name.ToUpper());
            }
            catch (Exception)
            {
                return null;
            }
            return new User
            {
                Name = name.ToUpper(),
                Password = Attribute(record, 1),
                Account = Attribute(record, 2),
                FullName = Attribute(record, 3),
                Heading = Attribute(record, 4)
            };
        }

        /// <summary>The user's menu items; none for a user with no menu record.</summary>
        public string[] Menu(User user)
        {
            try
            {
                return Read("SYS", "SY.MENUS", user.Name).Split(DynamicArrayExtract.am);
            }
            catch (Exception)
            {
                return new string[0];
            }
        }

        private static string Attribute(string record, int position)
        {
            return DynamicArrayExtract.getValueFromArray(record, new[] { position });
        }
    }
}
