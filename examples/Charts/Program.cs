// Example of the chart library (003 lanvaRixEngine, 007 lanvaRixTemplate):
// dotnet run --project examples/Charts -- <file.csv> [delimiter]
using System.Globalization;
using lanvaRix.Data;
using lanvaRix.Engine;
using lanvaRix.Template;
using lanvaRix.Template.Settings;

// Without a CSV path the program exits with code 2; its messages are written in German.
if (args.Length < 1)
{
    Console.Error.WriteLine("Aufruf: Charts <datei.csv> [Trennzeichen, Standard ;]");
    return 2;
}

string csvPath = Path.GetFullPath(args[0]);
// Only the first character of the second argument is used as the delimiter; without one, ';'
// applies.
var options = new CsvImportOptions
{
    Delimiter = args.Length > 1 ? args[1][0] : ';',
    Culture = CultureInfo.InvariantCulture,
};

// names and types are parallel arrays, one entry per column, and are reused for the import below.
var (names, types) = CsvDataImporter.DetectTypes(csvPath, options);
Console.WriteLine($"Spalten in {csvPath}:");
for (int i = 0; i < names.Length; i++)
    Console.WriteLine($"  {names[i]}: {types[i]}");

ChartDataContainer data = CsvDataImporter.Import(csvPath, options, names, types);
Console.WriteLine($"Importiert: {data.SeriesCount} Serien, {data.RowCount} Zeilen");

// A line template laid out as ChartEngine.CreateLineTemplate does (ChartEngine itself is in the
// Windows leg): default palette, one series per number column, the first other column as argument.
var template = new AxisChartTemplate
{
    Name = "Dia: Linie",
    ChartType = ChartTemplateType.Axis,
    DefaultSeriesType = SeriesChartType.Line,
    Title = Path.GetFileNameWithoutExtension(csvPath),
};
// The palette and each series color come from SeriesColorPalette, a series taking the color at its
// own index.
foreach (ChartColor color in SeriesColorPalette.Colors)
    template.ColorPalette.Colors.Add(new PaletteColor { Color = color });
for (int i = 0; i < names.Length; i++)
{
    // Numeric columns become series in column order. ??= makes the first other column the
    // argument, and any later ones are ignored.
    if (types[i] is SeriesDataType.Int64 or SeriesDataType.Decimal)
        template.Series.Add(new SeriesTemplate
        {
            DataSeriesName = names[i],
            DisplayName = names[i],
            Color = SeriesColorPalette.GetColor(template.Series.Count),
        });
    else
        template.ArgumentDataSeriesName ??= names[i];
}

// An invalid template stops the program with exit code 1 before anything is written.
ChartValidationResult validation = ChartValidator.Validate(template);
if (!validation.IsValid)
{
    Console.Error.WriteLine("Vorlage ungültig:");
    foreach (string error in validation.Errors)
        Console.Error.WriteLine("  " + error);
    return 1;
}
// "(Zeilenindex)" is shown when no non-numeric column was found for the argument.
Console.WriteLine($"Vorlage \"{template.Name}\" gültig: {template.Series.Count} Serien, Argument \"{template.ArgumentDataSeriesName ?? "(Zeilenindex)"}\"");

// Output files go beside the CSV and share its name without the extension.
string basePath = Path.Combine(Path.GetDirectoryName(csvPath)!, Path.GetFileNameWithoutExtension(csvPath));
string containerPath = basePath + ".hfpctp";
ChartContainerFile.Create(template, data, "DevExpress WPF Charts").Save(containerPath);
Console.WriteLine($"Geschrieben: {containerPath} ({new FileInfo(containerPath).Length} Bytes)");

string oaxPath = basePath + ".oax.json";
// The using block disposes the stream before the file length is read for the message below.
using (FileStream stream = File.Create(oaxPath))
    OaxJsonImporter.Export(data, stream);
Console.WriteLine($"Geschrieben: {oaxPath} ({new FileInfo(oaxPath).Length} Bytes)");
return 0;
