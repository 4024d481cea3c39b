/*
 * Tests two engine classes: the static and instance helpers of DynamicArrayExtract that read,
 * write, count and delete parts of delimited records, and UniObjectsConnect working against a
 * temporary directory tree instead of a live server. In that tree, each account is a folder, each
 * file a subfolder, and each record a text file whose lines come back joined by the AM mark. The
 * registry test writes and removes a key under HKLM, so it needs a Windows host with write access
 * there.
 */
using System;
using System.IO;
using System.Text;
using IBMU2.UODOTNET;
using Microsoft.Win32;
using Xunit;
using ZALLAFEN.UV.Engine;

namespace Tests
{
    public class DynamicArrayExtractTests
    {
        private static readonly string AM = "þ", VM = "ý", SM = "ü";

        [Fact]
        public void ParseArrayForValue()
        {
            string record = "Ann" + AM + "1 High St" + VM + "London" + SM + "UK";
            var extract = new DynamicArrayExtract();

            Assert.Equal("London" + VM + "UK", extract.parseArrayForValue("X(2,2)", record));
            // Three indices pick field 2, then value 2, then subvalue 2, which is the trailing
            // "UK".
            Assert.Equal("UK", extract.parseArrayForValue("X(2,2,2)", record));
            // Without parentheses the expression is not split, so the whole record comes back
            // unchanged.
            Assert.Equal(record, extract.parseArrayForValue("X2", record));
            // Both a non-numeric index and a field past the end give an empty string rather than
            // an exception.
            Assert.Equal(string.Empty, extract.parseArrayForValue("X(2,a)", record));
            Assert.Equal(string.Empty, extract.parseArrayForValue("X(7)", record));
        }

        [Fact]
        public void SetValueNestedPadsAndRejectsZero()
        {
            // Field 2 has only one value, so two VM marks are added to put "x" at value 3.
            string record = DynamicArrayExtract.setValueInArray("A" + AM + "B", "x", new[] { 2, 3 });
            Assert.Equal("A" + AM + "B" + VM + VM + "x", record);
            Assert.Equal("x", DynamicArrayExtract.getValueFromArray(record, new[] { 2, 3 }));

            // A two-field record gets three AM marks so that "y" lands in field 5.
            Assert.Equal("A" + AM + "B" + AM + AM + AM + "y", DynamicArrayExtract.setValueInArray("A" + AM + "B", "y", new[] { 5 }));
            // Assert.Throws matches the exact type, so index 0 must raise a plain Exception, not a
            // subclass.
            Assert.Throws<Exception>(() => DynamicArrayExtract.setValueInArray("A", "y", new[] { 0 }));
            Assert.Equal("A" + AM + "B", DynamicArrayExtract.lower(DynamicArrayExtract.raise("A" + AM + "B")));
        }

        [Fact]
        public void CountAndDeleteField()
        {
            Assert.Equal(3, DynamicArrayExtract.Count("A" + AM + "1" + VM + "2" + VM + "3", new[] { 2 }));
            // Asking for a field past the end of a one-field record still counts 1.
            Assert.Equal(1, DynamicArrayExtract.Count("A", new[] { 4 }));
            Assert.Equal("B" + AM + "C", DynamicArrayExtract.deleteField("A" + AM + "B" + AM + "C"));
            // Deleting the only field leaves an empty string, not a separator.
            Assert.Equal(string.Empty, DynamicArrayExtract.deleteField("A"));
        }
    }

    public class UniObjectsConnectTests : IDisposable
    {
        /// <summary>
        /// A new Guid per test instance gives each test its own tree, so record locks and file
        /// state never carry over.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "uvdata" + Guid.NewGuid().ToString("N"));

        public UniObjectsConnectTests()
        {
            foreach (string file in new[] { "CUST", "ORDERS" })
            {
                Directory.CreateDirectory(Path.Combine(root, "ACC", file));
            }
            // ISO-8859-1 stores "ý" as a single byte, and the newline becomes the field separator
            // on read.
            File.WriteAllText(Path.Combine(root, "ACC", "CUST", "C1"), "Ann\nLondonýParis\n", Encoding.GetEncoding("ISO-8859-1"));
            File.WriteAllText(Path.Combine(root, "ACC", "ORDERS", "O1"), "C1\n", Encoding.GetEncoding("ISO-8859-1"));
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void ReadsRecordsInEverySlotAndDisconnects()
        {
            var connect = new UniObjectsConnect(root, "user", "pass", "ACC", 31438);
            connect.openFile1("CUST", true);
            connect.openFile2("CUST", false);
            connect.openFile3("ORDERS", true);
            connect.openFile4("ORDERS", false);
            connect.setupSub1("SUB", 2);

            connect.readRecord1("C1");
            connect.readRecord3("O1");
            Assert.Equal("AnnþLondonýParis", connect.uvRecord.ToString());
            // Slots opened with true lock the record on read; slot 4, opened with false, does not.
            Assert.True(connect.uvFile.IsRecordLocked());
            connect.readRecord4("O1");
            Assert.False(connect.uvFile4.IsRecordLocked());

            // References are taken before disconnect because disconnect sets the slot fields to
            // null.
            UniFile first = connect.uvFile, third = connect.uvFile3;
            UniSession session = connect.uvSession;
            connect.disconnect();

            Assert.False(first.IsFileOpen);
            Assert.False(third.IsRecordLocked());
            Assert.Null(connect.uvFile);
            Assert.Null(connect.uvFile2);
            Assert.Null(connect.uvSubroutine);
            Assert.False(session.IsActive);
        }

        [Fact]
        public void ReopeningASlotClosesTheOldFile()
        {
            var connect = new UniObjectsConnect(new UniObjectsConnectInfo { Host = root, Account = "ACC" });
            connect.openFile1("CUST", true);
            connect.readRecord1("C1");
            UniFile old = connect.uvFile;

            // Reopening slot 1 must close the old file and release its lock before the slot is
            // replaced.
            connect.openFile1("ORDERS", false);

            Assert.False(old.IsFileOpen);
            Assert.False(old.IsRecordLocked());
            Assert.True(connect.uvFile.IsFileOpen);
            connect.disconnect();
        }

        [Fact]
        public void GetHostPortReadsTheRegistry()
        {
            var connect = new UniObjectsConnect(root, "u", "p", "ACC", 0);
            // The false argument lets the delete pass when the key is absent, so the lookup starts
            // from a known empty state.
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\ZALLAFEN\\UONetPorts", false);
            Assert.Null(connect.getHostPort("uvhost"));

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\ZALLAFEN\\UONetPorts"))
            {
                key.SetValue("uvhost", "31438");
            }
            try
            {
                Assert.Equal("31438", connect.getHostPort("uvhost"));
                Assert.Null(connect.getHostPort("other"));
            }
            finally
            {
                // The finally block removes the key and disconnects even if an assertion fails.
                Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\ZALLAFEN\\UONetPorts", false);
                connect.disconnect();
            }
        }
    }
}
