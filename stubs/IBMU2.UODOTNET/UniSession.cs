// Stand-in for UniObjects for .NET: a session on one account folder.
using System;
using System.IO;

namespace IBMU2.UODOTNET
{
    public class UniSession
    {
        private readonly string accountPath;

        internal UniSession(string accountPath)
        {
            this.accountPath = accountPath;
            IsActive = true;
        }

        public bool IsActive { get; internal set; }

        public UniFile CreateUniFile(string fileName)
        {
            string path = Path.Combine(accountPath, fileName);
            if (!IsActive || !Directory.Exists(path))
            {
                throw new Exception("File " + fileName + " cannot be opened");
            }
            return new UniFile(path, this);
        }

        public UniSubroutine CreateUniSubroutine(string name, int argCount)
        {
            return new UniSubroutine(name, argCount);
        }
    }

    public class UniSubroutine
    {
        /// <summary>
        /// Name and argument count are discarded here, while a UniObjects subroutine keeps them to
        /// call the catalogued routine.
        /// </summary>
        internal UniSubroutine(string name, int argCount)
        {
        }

        public void Dispose()
        {
        }
    }
}
