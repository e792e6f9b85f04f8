/*
 * Common contract for record writers: a subclass gets the file name and encoding at construction
 * and implements header and record writing for arrays and lists, plus disposal.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ApplicationLogic.IOWrapper.Writer
{
    public abstract class BaseWriter : IDisposable
    {
        public BaseWriter(string fileName, System.Text.Encoding encoding)
        {
            FileName = fileName;
            Encoding = encoding;
        }

        public abstract void WriteHeader(string[] header);
        public abstract void WriteHeader(List<string> header);

        public abstract void WriteRecord(object[] record);
        public abstract void WriteRecord(string[] record);
        public abstract void WriteRecord(List<object> record);
        public abstract void WriteRecord(List<string> record);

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
        /// Only subclasses can set it, and nothing here increments it, so each writer keeps its own
        /// count.
        /// </summary>
        public int RecordCounter
        {
            get;
            protected set;
        }

    }
}
