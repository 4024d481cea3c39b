/*
 * Runs ActiveDirectory.CheckUser against a live LDAP directory. One test checks a successful
 * lookup and the Application event log entry the search leaves behind. The other checks the two
 * refusals: an unknown user and a wrong bind password.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Xunit;
using ZALLAFEN.Core.Engine.Utilities;

namespace Tests
{
    /// <summary>Against slapd on 127.0.0.1:10389 with tests/ldap (scripts/test.sh starts it).</summary>
    public class DirectoryTests
    {
        private const string Host = "127.0.0.1:10389", Base = "dc=example,dc=test", Login = "cn=John Doe,ou=Users,dc=example,dc=test";

        [Fact]
        public void CheckUserFindsTheUserAndLogs()
        {
            // The first argument is true here and false in the refusal test; the search is for the
            // account name "jdoe" under Base, binding as Login with the given password.
            var result = ActiveDirectory.CheckUser(true, Login, "secret", "jdoe", Host, Base);

            Assert.Equal(1, result.Count);
            Assert.Equal("John Doe", result[0].Properties["cn"][0]);
            // This scans the whole Application log. Any matching MQAttach entry passes, including
            // one left by an earlier run.
            Assert.Contains(new EventLog("Application").Entries.Cast<EventLogEntry>(),
                entry => entry.Source == "MQAttach" && entry.Message.Contains("sAMAccountName = jdoe"));
        }

        [Fact]
        public void CheckUserRefusesUnknownUserAndWrongPassword()
        {
            // The "nobody*" filter matches no account, which gives this exact message. Throws
            // demands the plain Exception type, whereas ThrowsAny below accepts any derived type
            // and only checks that the message contains the text.
            Assert.Equal("Invalid Login or Password", Assert.Throws<Exception>(() => ActiveDirectory.CheckUser(false, Login, "secret", "nobody*", Host, Base)).Message);
            Assert.Contains("Invalid Credentials", Assert.ThrowsAny<Exception>(() => ActiveDirectory.CheckUser(false, Login, "wrong", "jdoe", Host, Base)).Message);
        }
    }
}
