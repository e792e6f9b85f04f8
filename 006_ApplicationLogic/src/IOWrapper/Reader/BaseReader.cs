using System;
using System.Collections.Generic;

namespace ApplicationLogic.IOWrapper.Reader
{
    /// <summary>
    /// Base for record readers, the counterpart of BaseWriter. FileName and Encoding are fixed at
    /// construction. Subclasses own the file handle and release it in Dispose.
    /// </summary>
    public abstract class BaseReader : IDisposable
    {
        public BaseReader(string fileName, System.Text.Encoding encoding)
        {
            FileName = fileName;
            Encoding = encoding;
        }

        public abstract string[] ReadHeader();

        /// <summary>The next record, or null at the end.</summary>
        public abstract string[] ReadRecord();

        public IEnumerable<string[]> ReadRecords()
        {
            string[] record;
            while ((record = ReadRecord()) != null)
            {
                yield return record;
            }
        }

        public abstract void Dispose();

        public string FileName
        {
            get;
            protected set;
        }

        public System.Text.Encoding Encoding
        {
            get;
            protected set;
        }

        /// <summary>
        /// Starts at 0. Only subclasses advance it, as BaseWriter's.
        /// </summary>
        public int RecordCounter
        {
            get;
            protected set;
        }
    }
}
