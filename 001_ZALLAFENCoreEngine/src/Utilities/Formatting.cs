/*
 * Custom formatting and string-escaping helpers, plus an ActiveDirectory class for LDAP sign-in
 * checks. Formatting is both IFormatProvider and ICustomFormatter: given to String.Format, it
 * hands back the same instance, and every placeholder's format code goes to FormatData. The
 * ActiveDirectory methods build an LDAP path and bind a DirectoryEntry with given credentials,
 * then either search for a user or force the bind. Any failure becomes one generic "Invalid Login
 * or Password" exception, and event-log writes happen only when logging is true.
 */
namespace ZALLAFEN.Core.Engine.Utilities
{
    using System;
    using System.Text;
    using System.Globalization;

    /// <summary>
    /// Formatting class that implements a toString overload
    /// </summary>
    public class Formatting : IFormatProvider, ICustomFormatter
    {
        /// <summary>
        /// Returns the custom format type.
        /// </summary>
        public object GetFormat(Type type)
        {
            // Returns itself for any requested type, so String.Format(new Formatting(), "{0:u}",
            // "abc") routes through Format and gives "ABC".
            return this;
        }

        /// <summary>
        /// Converts the value of a specified object to an equivalent string representation using the specified format 
        /// and culture-specific formatting information.
        /// </summary>
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            return FormatData(format, arg);
        }

        /// <summary>
        /// This method will not guarantee that you are protected from SQL injections 
        /// but it does help in this manor
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string SQLParse(string data)
        {
            string[] specialChars = new string[] { "~", "(", ")", "#", "\\", "/", "=", ">", "<", "+", "-", "*", "%", "&", "|", "^" };
            // Quotes are doubled first, turning "O'Neil" into "O''Neil". Each listed character is
            // then wrapped in brackets, turning "50%" into "50[%]". Brackets are not in the list,
            // so those added by earlier passes are never wrapped again. Null data throws.
            string parsed = data.Replace("'", "''");

            parsed = parsed.Replace("\"", "\"\"");

            foreach (string specialChar in specialChars)
            {

                parsed = parsed.Replace(specialChar, "[" + specialChar + "]");

            }

            return parsed;

        }

        public static string FormatData(string format, object arg)
        {
            // Only the "d" branch tests arg for null or DBNull; the others call arg.ToString() or
            // Convert directly. "u" and "l" use the current culture's casing, and an unknown or
            // null format falls through to arg.ToString().
            if (format == "u")
                return arg.ToString().ToUpper();

            //lower
            if (format == "l")
                return arg.ToString().ToLower();

            //Numeric
            if (format == "nsupp")
            {
                if (arg.ToString().Equals(String.Empty))
                    return String.Empty;
                else
                {
                    // The value is parsed as a double under the current culture. Zero and
                    // negatives become empty: 1234.5 gives "1,234.50" where commas group digits,
                    // while -3 gives "".
                    double doubleValue = Convert.ToDouble(arg.ToString());

                    return doubleValue > 0 ? doubleValue.ToString("#,###,##0.00") : String.Empty;
                }

            }
            // Same as "nsupp", except that zero and negatives are shown: -3 gives "-3.00".
            if (format == "nnsupp")
            {
                if (arg.ToString().Equals(String.Empty))
                    return String.Empty;
                else
                {
                    double doubleValue = Convert.ToDouble(arg.ToString());
                    return doubleValue.ToString("#,###,##0.00");
                }
            }
            else if (format == "int")
            {
                // Commas and spaces are stripped before parsing, so "1 234,567" becomes 1234567
                // and shows as "1,234,567". A decimal such as "12.5" makes Convert.ToInt64 throw.
                var value = Convert.ToString(arg).Replace(",", "");
                value = value.Replace(" ", "");
                long longValue = Convert.ToInt64(value.Trim());

                return longValue.ToString("#,###,##0");
            }
            else if (format == "intd")
            {
                var value = Convert.ToString(arg).Replace(",", "");
                value = value.Replace(" ", "");
                // "intd" accepts decimals and rounds when formatting, so "1,234.6" becomes 1234.6
                // and shows as "1,235".
                double doubleValue = Convert.ToDouble(value);

                return doubleValue.ToString("#,###,##0");
            }
            else if (format == "empty")
                return String.Empty;

            //Date/Time
            else if (format == "d")
            {
                //strip off time
                if (arg == null || arg == DBNull.Value)
                    return String.Empty;

                // An empty string also returns empty; any other text goes through up to two
                // parses.
                if (arg.Equals(String.Empty))
                    return String.Empty;

                try
                {
                    // The first parse uses the current culture, and the value is converted to
                    // local time before the short date pattern is applied.
                    DateTime d = Convert.ToDateTime(arg.ToString());
                    return d.ToLocalTime().ToString("d");

                }
                catch (Exception)
                {
                    try
                    {
                        // The fallback is an exact parse under the invariant culture, using the
                        // pattern returned by UI.GetDatePattern.
                        string formatPattern = UI.GetDatePattern();
                        DateTime df = DateTime.ParseExact(arg.ToString(), formatPattern, System.Globalization.DateTimeFormatInfo.InvariantInfo);
                        return df.ToLocalTime().ToString("d");
                    }
                    catch (Exception)
                    {
                        //just eat the exception and return the original string
                        return arg.ToString();
                    }
                }

            }
            else if (format == "dt")
            {
                // "dt" requires a boxed DateTime and throws for anything else, null included.
                // Unlike "d", it skips the local-time conversion.
                return ((DateTime)arg).ToString("d");
            }
            else
                return arg.ToString();


        }


    }

    public class ActiveDirectory
    {
        /// <summary>
        /// Highest admin case type. not intended for use by lesser mortals.
        /// </summary>
        public static System.DirectoryServices.DirectoryEntry GetEntry(string host, string nameString, string login, string password)
        {

            string entryPath = GetLDAPString(host, nameString);

            // Constructing the entry does not contact the server; binding happens on first use,
            // such as reading NativeObject or running a search.
            System.DirectoryServices.DirectoryEntry entry = new System.DirectoryServices.DirectoryEntry(entryPath, login, password, System.DirectoryServices.AuthenticationTypes.Secure);

            return entry;

        }

        public static string GetLDAPString(string host, string nameString)
        {

            return "LDAP://" + host + "/" + nameString;

        }

        /// <summary>
        /// Replaces the characters that are special in LDAP filter values with a backslash and two
        /// hex digits, so "smith*" becomes "smith\2a". A null value stays null, which string
        /// concatenation then treats as empty.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (value == null)
                return null;

            StringBuilder escaped = new StringBuilder();

            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(ch); break;
                }
            }

            return escaped.ToString();
        }

        /// <summary>
        /// Check given user name and password via AD
        /// </summary>
        /// <returns>Useful to check weither query is really good and if need to update login name or password or not</returns>
        public static System.DirectoryServices.SearchResultCollection CheckUser(bool logging, string adLogin, string adPassword, string login, string host, string nameString)
        {

            System.DirectoryServices.DirectoryEntry entry = null;
            try
            {

                if (logging)
                {

                    LoggingFunctions.WriteToEventLog("Searching for User in the active Directory " + host + " " + nameString + " " + adLogin, System.Diagnostics.EventLogEntryType.Information, "MQAttach", 70);

                }
                // The bind uses adLogin and adPassword. login is only the account searched for,
                // and its password is never checked here.
                entry = GetEntry(host, nameString, adLogin, adPassword);


                if (entry != null)
                {

                    if (logging)
                    {

                        LoggingFunctions.WriteToEventLog("entry found " + entry.Name, System.Diagnostics.EventLogEntryType.Information, "MQAttach", 70);

                    }


                }

                if (logging)
                {

                    LoggingFunctions.WriteToEventLog("Searching the AD (&(objectCategory = user)(objectClass = person)(sAMAccountName = " + login + "))", System.Diagnostics.EventLogEntryType.Information, "MQAttach", 70);

                }

                System.DirectoryServices.DirectorySearcher searcher = new System.DirectoryServices.DirectorySearcher();
                searcher.SearchRoot = entry;
                // Escaping login makes characters such as * or ) match literally instead of
                // altering the filter. The text logged above shows the unescaped value.
                searcher.Filter = "(&(objectCategory=user)(objectClass=person)(sAMAccountName=" + EscapeLdapFilterValue(login) + "))";


                System.DirectoryServices.SearchResultCollection result = searcher.FindAll();



                // With no match, the results and searcher are disposed and the same generic
                // exception as CheckPassword is thrown.
                if (result.Count <= 0)
                {
                    result.Dispose();
                    searcher.Dispose();

                    if (logging)
                    {

                        LoggingFunctions.WriteToEventLog("UserId & Password is not) found", System.Diagnostics.EventLogEntryType.Information, "MQAttach", 70);


                    }

                    throw new Exception("Invalid Login or Password");

                }
                else
                {

                    // On a match, the open collection is returned and the caller must dispose it;
                    // the finally block still closes entry.
                    return result;

                }
            }
            finally
            {
                if (entry != null)
                {
                    entry.Close();
                }

            }

        }

        public static void CheckPassword(bool logging, string host, string nameString, string login, string password)
        {
            System.DirectoryServices.DirectoryEntry entry = null;

            try
            {

                // check if the password is valid
                if (logging)
                {

                    LoggingFunctions.WriteToEventLog("Searching for Passworfd " + host + " nameString=" + nameString + " login=" + login, System.Diagnostics.EventLogEntryType.Information, "MQAttach", 70);

                }

                entry = GetEntry(host, nameString, login, password);

                // Reading NativeObject forces the bind with the user's own credentials, so a
                // rejected password throws here; success simply returns.
                object obj = entry.NativeObject;

                if (logging)
                {

                    LoggingFunctions.WriteToEventLog("entry found", System.Diagnostics.EventLogEntryType.Information, "MQAttach", 70);

                }

            }

            catch (Exception err)
            {

                if (logging)
                {

                    LoggingFunctions.WriteToEventLog("entry not found " + err.Message + err.StackTrace, System.Diagnostics.EventLogEntryType.Information, "MQAttach", 70);

                    if (err.InnerException != null)
                    {

                        LoggingFunctions.WriteToEventLog("Inner Exception " + err.InnerException.Message + err.InnerException.StackTrace, System.Diagnostics.EventLogEntryType.Information, "MQAttach", 70);

                    }

                    LoggingFunctions.WriteToEventLog("Login Failed", System.Diagnostics.EventLogEntryType.Information, "MQAttach", 70);

                }

                // Every failure, whether a bad password or an unreachable server, reaches the
                // caller as the same generic exception. Details go only to the event log, and only
                // when logging is on.
                throw new Exception("Invalid Login or Password");

            }
            finally
            {

                if (entry != null)
                {
                    entry.Close();
                }

            }



        }


    }


}
