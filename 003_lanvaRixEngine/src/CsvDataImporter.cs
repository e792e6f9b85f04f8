/*
 * Reads a delimited text file in three separate passes, each opening its own reader. ReadPreview
 * returns headers plus a few sample rows. DetectTypes feeds rows to a ColumnTypeDetector to pick
 * one SeriesDataType per column. Import and ImportAsync parse every row into one typed series per
 * column and collect the series in a ChartDataContainer. Import takes names and types in the shape
 * DetectTypes returns; when the two arrays differ in length, only the shorter count of columns is
 * imported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using lanvaRix.Data;
using lanvaRix.Engine.Import;

namespace lanvaRix.Engine
{
	public static class CsvDataImporter
	{
		/// <summary>
		/// Date cells are matched only against these exact patterns under the invariant culture,
		/// whatever Culture the options name.
		/// </summary>
		private static readonly string[] DateFormats =
		{
			"dd.MM.yyyy", "dd.MM.yyyy HH:mm:ss", "dd.MM.yyyy HH:mm",
			"yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss",
			"M/d/yyyy", "M/d/yyyy h:mm:ss tt"
		};

		/// <summary>
		/// Caps how many rows the DetectTypes loop reads; the first data row of a headerless file
		/// is fed before the loop and is not counted.
		/// </summary>
		private const int MaxDetectionRows = 10_000;

		/// <summary>
		/// Headers come from the header row when it is present and readable. Otherwise they are
		/// numbered from the first data row's field count, so three fields give Spalte 1 to Spalte
		/// 3. An empty file yields no headers and no rows.
		/// </summary>
		public static (string[] Headers, string[][] SampleRows) ReadPreview(string filePath, CsvImportOptions options, int maxRows = 20)
		{
			using var reader = OpenReader(filePath, options);

			string[] headers = null;
			if (options.HasHeaderRow)
			{
				var raw = reader.ReadHeader();
				if (raw != null)
					headers = DeduplicateHeaders(raw);
			}

			var buffered = new List<string[]>();
			// Stops at maxRows rows or at end of stream, whichever comes first.
			for (int i = 0; i < maxRows && !reader.EndOfStream; i++)
			{
				var row = reader.ReadNextRow();
				if (row == null) break;

				if (headers == null)
					headers = Enumerable.Range(1, row.Length).Select(j => $"Spalte {j}").ToArray();

				// The reader reuses its row array, so each preview row is copied.
				buffered.Add((string[])row.Clone());
			}

			if (headers == null)
				headers = Array.Empty<string>();

			return (headers, buffered.ToArray());
		}

		/// <summary>
		/// Reading ends at end of file, after MaxDetectionRows rows, or once the detector reports
		/// every column finished, and each column's type is then taken from the detector. An empty
		/// header row or an empty file returns two empty arrays.
		/// </summary>
		public static (string[] ColumnNames, SeriesDataType[] Types) DetectTypes(string filePath, CsvImportOptions options)
		{
			using var reader = OpenReader(filePath, options);

			string[] headers;
			ColumnTypeDetector detector;

			if (options.HasHeaderRow)
			{
				var raw = reader.ReadHeader();
				if (raw == null || raw.Count == 0) return (Array.Empty<string>(), Array.Empty<SeriesDataType>());

				headers = DeduplicateHeaders(raw);
				detector = new ColumnTypeDetector(headers.Length, options.Culture);
			}
			else
			{
				var firstRow = reader.ReadNextRow();
				if (firstRow == null) return (Array.Empty<string>(), Array.Empty<SeriesDataType>());

				headers = Enumerable.Range(1, firstRow.Length).Select(i => $"Spalte {i}").ToArray();
				detector = new ColumnTypeDetector(headers.Length, options.Culture);
				// Without a header, the first row both sets the column count and is data, so it
				// must be fed before the loop.
				detector.Feed(firstRow);
			}

			int processed = 0;
			while (!reader.EndOfStream && processed < MaxDetectionRows && !detector.IsAllFinished)
			{
				var row = reader.ReadNextRow();
				if (row == null) break;
				detector.Feed(row);
				processed++;
			}

			var types = new SeriesDataType[headers.Length];
			for (int c = 0; c < headers.Length; c++)
				types[c] = detector.GetDetectedType(c);

			return (headers, types);
		}

		public static ChartDataContainer Import(string filePath, CsvImportOptions options, string[] columnNames, SeriesDataType[] columnTypes)
			=> ImportCore(filePath, options, columnNames, columnTypes, progress: null, ct: CancellationToken.None);

		public static Task<ChartDataContainer> ImportAsync(
			string filePath,
			CsvImportOptions options,
			string[] columnNames,
			SeriesDataType[] columnTypes,
			IProgress<int> progress = null,
			CancellationToken ct = default)
		{
			// Passing ct to Task.Run means an already cancelled token keeps the work from
			// starting; after that, ImportCore checks cancellation before each row.
			return Task.Run(() => ImportCore(filePath, options, columnNames, columnTypes, progress, ct), ct);
		}

		/// <summary>
		/// Rows shorter than the column list give null for the missing cells, and fields beyond
		/// colCount are ignored.
		/// </summary>
		private static ChartDataContainer ImportCore(
			string filePath,
			CsvImportOptions options,
			string[] columnNames,
			SeriesDataType[] columnTypes,
			IProgress<int> progress,
			CancellationToken ct)
		{
			using var reader = OpenReader(filePath, options);
			// The header line is read and dropped so it is not parsed as data; series names come
			// from columnNames instead.
			if (options.HasHeaderRow) reader.ReadHeader();

			int colCount = Math.Min(columnNames.Length, columnTypes.Length);
			var seriesList = new IDataSeries[colCount];
			for (int c = 0; c < colCount; c++)
			{
				seriesList[c] = CreateSeries(columnNames[c], columnTypes[c]);
			}

			// Math.Max keeps the divisor at least 1, so an empty stream cannot divide by zero.
			long totalLength = Math.Max(reader.StreamLength, 1);
			int lastPercent = -1;

			while (!reader.EndOfStream)
			{
				ct.ThrowIfCancellationRequested();

				var fields = reader.ReadNextRow();
				if (fields == null) break;

				for (int c = 0; c < colCount; c++)
				{
					var raw = c < fields.Length ? fields[c] : null;
					AppendValue(seriesList[c], columnTypes[c], raw, options.Culture);
				}

				// Percent comes from the byte position, e.g. 512 of 2048 bytes gives 25; reporting
				// only on change means one callback per distinct percent instead of one per row.
				int percent = (int)(reader.StreamPosition * 100 / totalLength);
				if (percent != lastPercent)
				{
					progress?.Report(percent);
					lastPercent = percent;
				}
			}

			// A final 100 is reported even if the last computed value was lower.
			progress?.Report(100);

			var container = new ChartDataContainer();
			foreach (var series in seriesList)
				container.AddSeries(series);

			return container;
		}

		private static CsvReader OpenReader(string filePath, CsvImportOptions options)
			=> new CsvReader(filePath, options.Delimiter, options.Encoding, options.TextQualifier);

		/// <summary>
		/// Blank names become COL, and each repeat gets the first free _N suffix starting at 2,
		/// checked against every name taken so far; for example A, A, blank, blank gives A, A_2,
		/// COL, COL_2.
		/// </summary>
		private static string[] DeduplicateHeaders(IReadOnlyList<string> raw)
		{
			var seen = new HashSet<string>(StringComparer.Ordinal);
			var result = new string[raw.Count];
			for (int i = 0; i < raw.Count; i++)
			{
				var name = string.IsNullOrWhiteSpace(raw[i]) ? "COL" : raw[i];
				if (seen.Add(name))
				{
					result[i] = name;
					continue;
				}
				int suffix = 2;
				string candidate;
				do
				{
					candidate = $"{name}_{suffix}";
					suffix++;
				} while (!seen.Add(candidate));
				result[i] = candidate;
			}
			return result;
		}

		/// <summary>
		/// Types other than DateTime, Int64 and Decimal are stored as strings; AppendValue casts by
		/// the same type, so the two switches must stay in step.
		/// </summary>
		private static IDataSeries CreateSeries(string name, SeriesDataType type) => type switch
		{
			SeriesDataType.DateTime => new DataSeries<DateTime>(name),
			SeriesDataType.Int64 => new DataSeries<long>(name),
			SeriesDataType.Decimal => new DataSeries<decimal>(name),
			_ => new DataSeries<string>(name)
		};

		/// <summary>
		/// Blank or unparsable cells become default DateTime, 0 or 0m instead of an error, so each
		/// series gets one value per row. Numbers use the options culture: with de-DE, the Decimal
		/// branch reads 1.234,5 as 1234.5, while Int64 allows only a sign and surrounding
		/// whitespace, with no group separators.
		/// </summary>
		private static void AppendValue(IDataSeries series, SeriesDataType type, string raw, CultureInfo culture)
		{
			switch (type)
			{
				case SeriesDataType.DateTime:
				{
					DateTime d = (!string.IsNullOrWhiteSpace(raw)
						&& DateTime.TryParseExact(raw, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
						? parsed
						: default;
					((DataSeries<DateTime>)series).Add(d);
					break;
				}
				case SeriesDataType.Int64:
				{
					long v = (!string.IsNullOrWhiteSpace(raw) && long.TryParse(raw, NumberStyles.Integer, culture, out var parsed))
						? parsed
						: 0L;
					((DataSeries<long>)series).Add(v);
					break;
				}
				case SeriesDataType.Decimal:
				{
					decimal v = (!string.IsNullOrWhiteSpace(raw) && decimal.TryParse(raw, NumberStyles.Number, culture, out var parsed))
						? parsed
						: 0m;
					((DataSeries<decimal>)series).Add(v);
					break;
				}
				default:
					((DataSeries<string>)series).Add(raw);
					break;
			}
		}
	}
}
