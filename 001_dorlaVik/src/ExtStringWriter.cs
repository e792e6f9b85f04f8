/*
 * A StringWriter whose Encoding property reports an encoding chosen by the caller instead of the
 * UTF-16 that a plain StringWriter reports. Writers such as XmlWriter read that property when
 * writing the XML declaration.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.VisualBasic;

namespace dorlaVik
{
    class ExtStringWriter : StringWriter
    {
        private Encoding _Encoding;

        public ExtStringWriter(Encoding encoding)
        {
            _Encoding = encoding;
        }

        public ExtStringWriter(IFormatProvider formatProvider, Encoding encoding)
            : base(formatProvider)
        {
            _Encoding = encoding;
        }

        public ExtStringWriter(StringBuilder sb, Encoding encoding)
            : base(sb)
        {
            _Encoding = encoding;
        }

        public ExtStringWriter(StringBuilder sb, IFormatProvider formatProvider, Encoding encoding)
            : base(sb, formatProvider)
        {
            _Encoding = encoding;
        }

        /// <summary>
        /// Only the reported encoding changes; the text itself is still collected as a .NET string.
        /// </summary>
        public override Encoding Encoding
        {
            get
            {
                return _Encoding;
            }
        }
    }

}
