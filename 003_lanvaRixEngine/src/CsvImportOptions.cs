/*
 * Holds the CSV settings passed to the reader and parsers; defaults are a semicolon delimiter, a
 * double-quote qualifier, the current culture, UTF-8 and a header row.
 */
using System.Globalization;
using System.IO.Compression;
using System.Text;
using lanvaRix.Data;

namespace lanvaRix.Engine
{
	public class CsvImportOptions
	{
		public char Delimiter { get; set; } = ';';
		public char TextQualifier { get; set; } = '"';
		public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;
		public Encoding Encoding { get; set; } = Encoding.UTF8;
		public bool HasHeaderRow { get; set; } = true;
	}
}
