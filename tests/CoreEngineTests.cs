/*
 * Tests the core engine's helpers with xUnit, covering encryption and hex conversion, file
 * operations, the Formatting codes, combo box lists, MIME and web roots, XML-backed objects and
 * progress reporting. Each test builds its own input, and tests that touch disk use a uniquely
 * named folder under the temp path and remove it with FileIO.DeleteDirectory at the end. The date
 * test changes the thread's culture and restores it in a finally block. The web root test runs in
 * a separate AppDomain, so neither leaves state behind for the others. Customer and Reporter
 * subclass the engine's base classes to drive their overridable methods.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using Xunit;
using ZALLAFEN.Core.Engine.BaseClasses;
using ZALLAFEN.Core.Engine.EventObjects;
using ZALLAFEN.Core.Engine.UI;
using ZALLAFEN.Core.Engine.Utilities;
using Formatting = ZALLAFEN.Core.Engine.Utilities.Formatting;

namespace Tests
{
    public class CoreEngineTests
    {
        [Fact]
        public void EncryptDecryptRoundTrip()
        {
            // The þ character checks that text outside ASCII survives the round trip.
            string secret = CryptFunctions.EncryptString("Hello þ World", "pass123");

            Assert.Equal("Hello þ World", CryptFunctions.DecryptString(secret, "pass123"));
            string wrong = null;
            // A wrong password may throw or return other text. Either way wrong is not the
            // plaintext, so both outcomes pass.
            try { wrong = CryptFunctions.DecryptString(secret, "other12"); } catch (Exception) { }
            Assert.NotEqual("Hello þ World", wrong);
        }

        [Fact]
        public void HexConversions()
        {
            Assert.Equal("00FF10", CryptFunctions.HexToString(new byte[] { 0, 255, 16 }));
            Assert.Equal(new byte[] { 0, 255, 16 }, CryptFunctions.HexString2Bytes("00FF10"));
            // An odd count of digits, here three, and a null input are both expected to give null
            // rather than throw.
            Assert.Null(CryptFunctions.HexString2Bytes("ABC"));
            Assert.Null(CryptFunctions.HexString2Bytes(null));
            Assert.Equal("4142", CryptFunctions.AsciiToHex("AB"));
            // The trailing 00 pairs are expected to be dropped, so 41420000 decodes to AB.
            Assert.Equal("AB", CryptFunctions.HexToAscii("41420000"));
        }

        [Fact]
        public void FileCopyRenameCleanupAndDelete()
        {
            string dir = Path.Combine(Path.GetTempPath(), "coretest" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            string a = Path.Combine(dir, "a.txt"), b = Path.Combine(dir, "b.txt"), c = Path.Combine(dir, "sub", "c.txt");
            File.WriteAllText(a, "data");

            FileIO.CopyFile(a, b);
            Assert.Equal("data", File.ReadAllText(b));
            Assert.True(File.Exists(a));

            // RenameFile is expected to move the file into another folder, leaving nothing at the
            // old name.
            FileIO.RenameFile(b, c);
            Assert.False(File.Exists(b));
            Assert.Equal("data", File.ReadAllText(c));

            // The null entry must not make CleanupFiles throw, and the real path in the array must
            // still be deleted.
            FileIO.CleanupFiles(new string[] { a, null });
            Assert.False(File.Exists(a));

            // DeleteDirectory is expected to remove the folder together with its sub folder and
            // c.txt inside it.
            FileIO.DeleteDirectory(dir);
            Assert.False(Directory.Exists(dir));
        }

        [Fact]
        public void CopyWaitsForSourceToAppear()
        {
            string dir = Path.Combine(Path.GetTempPath(), "coretest" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // dest already holds x, so the final assert also shows that the copy overwrites an
            // existing target.
            File.WriteAllText(Path.Combine(dir, "dest"), "x");
            string src = Path.Combine(dir, "missing");

            // The copy starts while the source does not exist, so CopyFile is expected to wait for
            // it rather than fail.
            Thread copy = new Thread(() => FileIO.CopyFile(src, Path.Combine(dir, "dest")));
            copy.Start();
            // The pause gives the copy thread time to reach its wait before the source is created.
            Thread.Sleep(300);
            // Writing under a .part name and then moving it makes the source appear at once with
            // its full contents, so the waiting copy cannot read a half-written file.
            File.WriteAllText(src + ".part", "late");
            File.Move(src + ".part", src);
            // Join makes sure the copy has finished before dest is read.
            copy.Join();

            Assert.Equal("late", File.ReadAllText(Path.Combine(dir, "dest")));
            FileIO.DeleteDirectory(dir);
        }

        [Fact]
        public void TempFileCommonPathAndHash()
        {
            string temp = FileIO.GetTempFile("coretemp");
            Assert.StartsWith(Path.GetTempPath(), temp);
            // GetTempFile is expected to create a coretemp folder under the temp path and to
            // return a .tmp name.
            Assert.True(Directory.Exists(Path.GetTempPath() + "\\coretemp\\"));
            Assert.EndsWith(".tmp", temp);

            string common = FileIO.GetCommonPath("App");
            Assert.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), common);
            // GetCommonPath is expected to return a folder under CommonApplicationData that ends
            // with a backslash.
            Assert.EndsWith("\\App\\", common);

            using (var stream = new MemoryStream(Encoding.ASCII.GetBytes("abc")))
            {
                // The expected text is the MD5 digest of abc written as dash-separated upper-case
                // hex pairs.
                Assert.Equal("90-01-50-98-3C-D2-4F-B0-D6-96-3F-7D-28-E1-7F-72", FileIO.CalcFileHash(stream));
            }
        }

        [Fact]
        public void FormatThroughFormatProvider()
        {
            // Here Formatting acts as the format provider. The u code upper-cases abc, and nnsupp
            // gives the string 1234.5 two decimals and a group separator.
            Assert.Equal("ABC and 1,234.50", string.Format(new Formatting(), "{0:u} and {1:nnsupp}", "abc", "1234.5"));
            // A double is formatted the same way as a numeric string, and a placeholder with no
            // format code is written unchanged.
            Assert.Equal("Name: Ann, total 12.50", string.Format(new Formatting(), "Name: {0}, total {1:nnsupp}", "Ann", 12.5));
        }

        [Fact]
        public void FormatDataBranches()
        {
            Assert.Equal("abc", Formatting.FormatData("l", "ABC"));
            // nsupp gives an empty string both for a negative value such as -5 and for empty
            // input.
            Assert.Equal(string.Empty, Formatting.FormatData("nsupp", "-5"));
            Assert.Equal(string.Empty, Formatting.FormatData("nsupp", ""));
            Assert.Equal(string.Empty, Formatting.FormatData("nnsupp", ""));
            Assert.Equal((12.5).ToString("#,###,##0.00"), Formatting.FormatData("nsupp", "12.5"));
            // int strips the comma and the space, so 1,234 567 becomes 1234567 before the
            // #,###,##0 pattern is applied.
            Assert.Equal((1234567L).ToString("#,###,##0"), Formatting.FormatData("int", "1,234 567"));
            // intd rounds, so 1,234.6 becomes 1235.
            Assert.Equal((1235d).ToString("#,###,##0"), Formatting.FormatData("intd", "1,234.6"));
            Assert.Equal(string.Empty, Formatting.FormatData("empty", "x"));
            Assert.Equal(new DateTime(2020, 3, 4).ToString("d"), Formatting.FormatData("dt", new DateTime(2020, 3, 4)));
            // An unknown code such as zz returns the value as it is, while empty always gives an
            // empty string.
            Assert.Equal("plain", Formatting.FormatData("zz", "plain"));
            // Text that is not a number makes int throw FormatException instead of being returned
            // unchanged.
            Assert.Throws<FormatException>(() => Formatting.FormatData("int", "abc"));
        }

        [Fact]
        public void FormatDateFallsBackToCulturePattern()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            try
            {
                CultureInfo culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
                // With the short date pattern set to yyyyMMdd, the compact text 20240131 can be
                // parsed through the culture.
                culture.DateTimeFormat.ShortDatePattern = "yyyyMMdd";
                Thread.CurrentThread.CurrentCulture = culture;

                // The expected text is the parsed time passed through ToLocalTime, which treats an
                // unspecified time as UTC. At UTC-5, 2024-01-31 00:00 becomes 2024-01-30 19:00 and
                // prints as 20240130.
                Assert.Equal(new DateTime(2024, 1, 31).ToLocalTime().ToString("d"), Formatting.FormatData("d", "20240131"));
                Assert.Equal(new DateTime(2024, 1, 31, 10, 0, 0).ToLocalTime().ToString("d"), Formatting.FormatData("d", "2024-01-31 10:00"));
                // Text that cannot be parsed comes back unchanged, while DBNull and empty text
                // give an empty string.
                Assert.Equal("not a date", Formatting.FormatData("d", "not a date"));
                Assert.Equal(string.Empty, Formatting.FormatData("d", DBNull.Value));
                Assert.Equal(string.Empty, Formatting.FormatData("d", ""));
            }
            finally
            {
                // The saved culture is restored even when an assert fails, so later tests on this
                // thread keep their culture.
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void SQLParseEscapes()
        {
            // The single quote and the double quotes are doubled, each dash of -- becomes [-], and
            // % becomes [%].
            Assert.Equal("O''Brien [-][-] \"\"x\"\" [%]", Formatting.SQLParse("O'Brien -- \"x\" %"));
        }

        /// <summary>
        /// Dark_Red is declared first with value 3, so the test can check both the numeric Value
        /// and the Description with its underscore turned into a space.
        /// </summary>
        private enum Colour { Dark_Red = 3, Blue = 5 }

        [Fact]
        public void ComboBoxItemBuildLists()
        {
            var fromDictionary = ComboBoxItem.BuildList(new Dictionary<string, string> { { "k", "Key" } });
            Assert.Equal("k", fromDictionary[0].Value);
            // ToString is expected to give the dictionary's value, which is the text the item
            // shows.
            Assert.Equal("Key", fromDictionary[0].ToString());

            var fromEnum = ComboBoxItem.BuildList<Colour>();
            Assert.Equal(2, fromEnum.Count);
            // Value is the enum's number as text, not its name, and the items follow declaration
            // order.
            Assert.Equal("3", fromEnum[0].Value);
            Assert.Equal("Dark Red", fromEnum[0].Description);

            var fromArray = ComboBoxItem.BuildList(new[] { "a", "b" });
            // For a plain array the same string serves as both Value and Description.
            Assert.Equal("b", fromArray[1].Value);
            Assert.Equal("b", fromArray[1].Description);
        }

        [Fact]
        public void MimeTypes()
        {
            Assert.Equal("application/pdf", Web.GetMIMEType(".pdf"));
            // The extension is accepted with or without its leading dot, and an unknown one such
            // as .exe falls back to application/octet-stream.
            Assert.Equal("image/png", Web.GetMIMEType("png"));
            Assert.Equal("application/octet-stream", Web.GetMIMEType(".exe"));

            // A request switches this process's configuration to System.Web's, which the server list test reads: another domain
            AppDomain domain = AppDomain.CreateDomain("web", null, AppDomain.CurrentDomain.SetupInformation);
            // DoCallBack runs the static method inside the new domain. Statics are not shared
            // between domains, so the result comes back through SetData and GetData.
            domain.DoCallBack(RootsOfTwoApplications);
            // Both roots are expected to end with a slash, and the application path /shop is
            // appended after the host.
            Assert.Equal("http://127.0.0.1/ http://127.0.0.1/shop/", domain.GetData("roots"));
        }

        private static void RootsOfTwoApplications()
        {
            string roots = string.Empty;
            foreach (string app in new[] { "/", "/shop" })
            {
                // Each SimpleWorkerRequest poses as a request for x.aspx in the given application,
                // with an empty query; its output goes to a StringWriter that is never read.
                roots += " " + Web.GetRoot(new HttpContext(new SimpleWorkerRequest(app, Directory.GetCurrentDirectory(), "x.aspx", "", new StringWriter())).Request);
            }
            // Each root was added with a leading space, and Trim removes the first one, so the two
            // roots end up separated by one space.
            AppDomain.CurrentDomain.SetData("roots", roots.Trim());
        }

        private class Customer : XmlObjectBase
        {
            public string Name;

            public Customer() { }

            public Customer(string xml) : base(xml) { }

            /// <summary>
            /// The XML constructor is expected to load the text and call this method, as the Name
            /// check in the test shows. A document without /customer/name would make InnerText
            /// throw.
            /// </summary>
            public override void BuildDataObject(XmlDocument doc)
            {
                Name = doc.SelectSingleNode("/customer/name").InnerText;
            }

            public override void BuildOutputDocument()
            {
                // The root is built first, then name under it, then the id attribute on name,
                // which is the order the expected XML shows.
                XmlNode root = BuildRootNode("customer");
                XmlNode name = AddNode(Name, root, "name");
                AddAttribute("1", name, "id");
            }
        }

        [Fact]
        public void XmlObjectBuildsAndLoads()
        {
            string xml = new Customer() { Name = "Ann & Co" }.BuildDoc();

            // EndsWith leaves unchecked whatever BuildDoc writes before the root element, and the
            // ampersand must come out escaped as &amp;.
            Assert.EndsWith("<customer><name id=\"1\">Ann &amp; Co</name></customer>", xml);
            Assert.Equal("Ann & Co", new Customer(xml).Name);
            // Empty input is expected to leave Name unset rather than make the base constructor
            // fail.
            Assert.Null(new Customer("").Name);
        }

        private class Reporter : ProgressReporterBase
        {
            /// <summary>
            /// Only the first argument is checked by the test, which expects 7 to become
            /// ProgressType.
            /// </summary>
            public Reporter() : base(7, new object[] { "x" }, null) { }

            public override void CloseProgress(ProgressCloseEventArgs e) { }
        }

        [Fact]
        public void ProgressReporterUpdates()
        {
            var reporter = new Reporter();
            Assert.Equal(7, reporter.ProgressType);

            // The event args carry a ProgressType of 2, which is expected to replace the 7 given
            // in the constructor.
            reporter.UpdateProgress(new ProgressEventArgs(40, "Loading") { ProgressType = 2 });
            Assert.Equal(40, reporter.Value);
            Assert.Equal("Loading", reporter.Description);
            Assert.Equal(2, reporter.ProgressType);

            // The value-and-text overload is expected to keep the ProgressType from the previous
            // update, 2, rather than go back to 7.
            reporter.UpdateProgress(90, "Almost");
            Assert.Equal(90, reporter.Value);
            Assert.Equal("Almost", reporter.Description);
            Assert.Equal(2, reporter.ProgressType);
        }
    }
}
