// Stand-in for UniObjects for .NET: a file is a folder, a record a text file (ISO-8859-1) whose lines
// are its attributes. A read with lock strategy 1 locks the record against other sessions until
// UnlockRecord or Close.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace IBMU2.UODOTNET
{
    public class UniFile
    {
        private static readonly Dictionary<string, UniFile> locks = new Dictionary<string, UniFile>();
        private static readonly Encoding encoding = Encoding.GetEncoding("ISO-8859-1");
        private readonly string filePath;
        private readonly UniSession session;

        internal UniFile(string filePath, UniSession session)
        {
            this.filePath = filePath;
            this.session = session;
            IsFileOpen = true;
            RecordID = string.Empty;
        }

        public bool IsFileOpen { get; private set; }

        public int UniFileLockStrategy { get; set; }

        public int UniFileReleaseStrategy { get; set; }

        public string RecordID { get; private set; }

        public UniDynArray Read(string id)
        {
            string path = Path.Combine(filePath, id);
            if (!IsFileOpen || !File.Exists(path))
            {
                // A missing record or a closed file raises a plain Exception here, where
                // UniObjects raises UniFileException.
                throw new Exception("Record " + id + " not found");
            }
            lock (locks)
            {
                UniFile owner;
                if (locks.TryGetValue(path, out owner) && owner.session != session)
                {
                    throw new Exception("Record " + id + " is locked");
                }
                // Only strategy 1 takes a lock, and any other value reads without one, including
                // 2, which is a shared lock in UniObjects; UniFileReleaseStrategy is never
                // consulted.
                if (UniFileLockStrategy == 1)
                {
                    locks[path] = this;
                }
            }
            RecordID = id;
            string text = File.ReadAllText(path, encoding).Replace("\r", string.Empty);
            if (text.EndsWith("\n"))
            {
                text = text.Substring(0, text.Length - 1);
            }
            return new UniDynArray(text.Replace('\n', (char)254));
        }

        public bool IsRecordLocked()
        {
            lock (locks)
            {
                UniFile owner;
                return locks.TryGetValue(Path.Combine(filePath, RecordID), out owner) && owner == this;
            }
        }

        public void UnlockRecord()
        {
            UnlockRecord(RecordID);
        }

        public void UnlockRecord(string id)
        {
            lock (locks)
            {
                UniFile owner;
                if (locks.TryGetValue(Path.Combine(filePath, id), out owner) && owner == this)
                {
                    locks.Remove(Path.Combine(filePath, id));
                }
            }
        }

        public void Close()
        {
            lock (locks)
            {
                foreach (string path in new List<string>(locks.Keys))
                {
                    if (locks[path] == this)
                    {
                        locks.Remove(path);
                    }
                }
            }
            IsFileOpen = false;
        }

        public void Dispose()
        {
            if (IsFileOpen)
            {
                Close();
            }
        }
    }

    public class UniDynArray
    {
        private readonly string record;

        internal UniDynArray(string record)
        {
            this.record = record;
        }

        public override string ToString()
        {
            return record;
        }
    }
}
