/*
 * Checks shared helpers: XML serialization of an object graph, text notations for durations, sizes
 * and large numbers, copying a folder tree, and the signature text built from members marked for
 * it. The small types at the top give the serializer a base and derived class, a dictionary, a
 * color and an object-typed field, and give the signature code included, excluded and overridden
 * members. Culture-dependent formatting runs under the invariant culture, and the previous culture
 * is put back in a finally block.
 */
using System.Drawing;
using System.Globalization;
using OAAppFrame.Attributes;
using OAAppFrame.Common;
using OAAppFrame.GeneralTypes;

namespace OAAppFrame.Tests;

public class Shape
{
    public string Name = "";
}

public class Circle : Shape
{
    public double Radius;
}

public class Drawing
{
    public List<Shape> Shapes = new();
    public SerializableDictionary<string, Shape> ByName = new();
    public SerializableColor Tint = Color.FromArgb(60, 61, 62);
    /// <summary>
    /// Tag is typed object, so whatever it holds must be among the extra types passed to the
    /// serializer.
    /// </summary>
    public object Tag;
}

public class SignedPart
{
    [IncludeInSignature] public string Code = "";
    /// <summary>
    /// The base Provider is included, but the override in SignedPartNoProvider is excluded, so the
    /// attribute on the override decides for derived objects.
    /// </summary>
    [IncludeInSignature] public virtual string Provider => "Base";
}

public class SignedPartNoProvider : SignedPart
{
    [ExcludeFromSignature] public override string Provider => "Derived";
}

public class SignedApp
{
    [IncludeInSignature] public string GlobalID { get; set; } = "";
    [IncludeInSignature] public decimal Factor { get; set; }
    [IncludeInSignature] public List<SignedPart> Parts { get; set; } = new();
    /// <summary>
    /// Marked both ways; the expected signature text has no line for it, so exclusion wins.
    /// </summary>
    [IncludeInSignature, ExcludeFromSignature] public string Both { get; set; } = "";
    public string Comment { get; set; } = "";
}

public class CommonTests
{
    [Fact]
    public void XmlString_RoundTripsObjectGraph_WithExtraTypes()
    {
        var oDrawing = new Drawing { Tag = new ListContainer<LabeledValue> { Items = { new LabeledValue { Label = "a", Value = 5 } } } };
        oDrawing.Shapes.Add(new Circle { Name = "c", Radius = 1.5 });
        oDrawing.ByName["k"] = new Shape { Name = "s" };
        // Circle appears only as a Shape and the list container only as an object, so both must be
        // named; passing null instead makes ObjectToString throw.
        Type[] oExtra = [typeof(Circle), typeof(ListContainer<LabeledValue>)];

        string sXml = XMLFunctions.ObjectToString(oDrawing, oExtra);
        var oLoaded = (Drawing)XMLFunctions.StringToObject(sXml, typeof(Drawing), oExtra);

        Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", sXml);
        Assert.Equal(1.5, Assert.IsType<Circle>(Assert.Single(oLoaded.Shapes)).Radius);
        Assert.Equal("s", oLoaded.ByName["k"].Name);
        Assert.Equal(Color.FromArgb(60, 61, 62).ToArgb(), ((Color)oLoaded.Tint).ToArgb());
        var oTag = Assert.IsType<ListContainer<LabeledValue>>(oLoaded.Tag);
        Assert.Equal(5, Assert.Single(oTag.Items).Value);
        Assert.ThrowsAny<InvalidOperationException>(() => XMLFunctions.ObjectToString(oDrawing, null));
    }

    [Fact]
    public void Notations_FormatDurationsSizesAndEngineeringValues()
    {
        var oCulture = CultureInfo.CurrentCulture;
        // The invariant culture fixes '.' as the decimal mark in the expected strings.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            // 11722.5 s is 3 h (10800 s) plus 15 m (900 s) plus 22.5 s; a format, when given,
            // applies to the seconds, as "0.00 s" shows.
            Assert.Equal("3 h 15 m 22.5 s", StringFunctions.DurationNotation(11722.5, ""));
            Assert.Equal("1 m 0.00 s", StringFunctions.DurationNotation(60, "##0.00"));
            Assert.Equal("0.25 s", StringFunctions.DurationNotation(0.25, ""));
            Assert.Equal("0 B", StringFunctions.FileSizeNotation(0));
            // 1536 bytes is 1.5 × 1024, so sizes step by 1024.
            Assert.Equal("1.5 KB", StringFunctions.FileSizeNotation(1536));
            Assert.Equal("3 GB", StringFunctions.FileSizeNotation(3L * 1024 * 1024 * 1024));
            Assert.Equal("950", StringFunctions.ToEngineeringNotation(950, "###,###,##0"));
            // 12345 in thousands with format "0.0" gives 12.3k, while values under 1000 stay
            // plain.
            Assert.Equal("12.3k", StringFunctions.ToEngineeringNotation(12345, "0.0"));
            Assert.Equal("-2M", StringFunctions.ToEngineeringNotation(-2_000_000, "###,###,##0"));
        }
        finally
        {
            CultureInfo.CurrentCulture = oCulture;
        }
    }

    [Fact]
    public void CopyDirectory_CopiesTree_OverwritesOnlyWhenAsked()
    {
        using var oDir = new TempDir();
        string sSource = Directory.CreateDirectory(oDir.File("src/sub")).Parent!.FullName;
        File.WriteAllText(oDir.File("src/a.txt"), "new");
        File.WriteAllText(oDir.File("src/sub/b.txt"), "b");
        string sTarget = Directory.CreateDirectory(oDir.File("dst")).FullName;
        File.WriteAllText(oDir.File("dst/a.txt"), "old");

        // Without overwrite, the clash on a.txt throws and the existing file keeps its old text.
        Assert.Throws<IOException>(() => IOHelper.CopyDirectory(sSource, sTarget, false));
        Assert.Equal("old", File.ReadAllText(oDir.File("dst/a.txt")));

        IOHelper.CopyDirectory(sSource, sTarget, true);
        Assert.Equal("new", File.ReadAllText(oDir.File("dst/a.txt")));
        Assert.Equal("b", File.ReadAllText(oDir.File("dst/sub/b.txt")));
    }

    /// <summary>
    /// Two parts: a plain SignedPart whose Code holds a newline, and a SignedPartNoProvider.
    /// </summary>
    static SignedApp NewApp(string psComment = "") => new SignedApp
    {
        GlobalID = "app_1", Factor = 1.5m, Comment = psComment, Both = "x",
        Parts = { new SignedPart { Code = "line1\nline2" }, new SignedPartNoProvider { Code = "c" } }
    };

    [Fact]
    public void SignatureData_EqualForEqualApps_ChangedByIncludedMember_NotByExcluded()
    {
        string sData = ReflectionHelper.ObjectToSignatureData(NewApp());

        Assert.Equal(sData, ReflectionHelper.ObjectToSignatureData(NewApp("other comment")));
        var oChanged = NewApp();
        oChanged.Parts[1].Code = "d";
        Assert.NotEqual(sData, ReflectionHelper.ObjectToSignatureData(oChanged));
        // One Type.Member=value line per included member; Comment and Both are left out, the
        // newline in Code is written as \n, and the second part has no Provider line.
        Assert.Equal(
            "SignedApp.Factor=1.5\n" +
            "SignedApp.GlobalID=app_1\n" +
            "SignedApp.Parts[0].Code=line1\\nline2\n" +
            "SignedApp.Parts[0].Provider=Base\n" +
            "SignedApp.Parts[1].Code=c\n", sData);
    }
}
