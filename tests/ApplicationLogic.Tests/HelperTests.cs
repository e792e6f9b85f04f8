/*
 * Tests three helpers. The first expands environment variables, where an unset name stays as
 * written. The second builds a zip that replaces any file already at the target path and stores
 * each source file under the entry name given for it. The third clones an object into a separate
 * instance with the same field values.
 */
using System.IO.Compression;
using ApplicationLogic.Helper;

namespace ApplicationLogic.Tests;

public class HelperTests
{
    [Fact]
    public void ExpandEnvironmentVariablesXPlat_ExpandsSetNamesAndKeepsUnset()
    {
        // The variable belongs to the whole process, so the finally block clears it again and
        // later tests never see it.
        Environment.SetEnvironmentVariable("AL_TEST_DIR", "/data/x");
        try
        {
            Assert.Equal("/data/x/a", StringHelper.ExpandEnvironmentVariablesXPlat("%AL_TEST_DIR%/a"));
            // An unset name is kept in the text verbatim; it does not collapse to an empty string.
            Assert.Equal("%AL_TEST_UNSET%/a", StringHelper.ExpandEnvironmentVariablesXPlat("%AL_TEST_UNSET%/a"));
            // The $NAME and ${NAME} forms are checked only off Windows; on Windows only the %NAME%
            // form is asserted.
            if (!OperatingSystem.IsWindows())
            {
                Assert.Equal("/data/x/b/data/x", StringHelper.ExpandEnvironmentVariablesXPlat("$AL_TEST_DIR/b${AL_TEST_DIR}"));
                // "$5" and the unset $NAME both pass through unchanged.
                Assert.Equal("$AL_TEST_UNSET/b $5", StringHelper.ExpandEnvironmentVariablesXPlat("$AL_TEST_UNSET/b $5"));
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("AL_TEST_DIR", null);
        }
    }

    [Fact]
    public void CreateZipFile_HoldsEachFileUnderItsEntryName_AndReplacesOldZip()
    {
        using var dir = new TempDir();
        string src = Path.Combine(dir.Path, "tmp.csv");
        File.WriteAllText(src, "a;b");
        string zip = Path.Combine(dir.Path, "out.csv.zip");
        // An old file already sits at the zip path, so the later single-entry check shows it was
        // replaced rather than added to.
        File.WriteAllText(zip, "old");

        // The tuple pairs a path on disk with the entry name inside the archive, so "tmp.csv" ends
        // up stored as "out.csv".
        string written = FileHelper.CreateZipFile(zip, (src, "out.csv"));

        Assert.Equal(zip, written);
        using var archive = ZipFile.OpenRead(zip);
        var entry = Assert.Single(archive.Entries);
        Assert.Equal("out.csv", entry.FullName);
        using var reader = new StreamReader(entry.Open());
        Assert.Equal("a;b", reader.ReadToEnd());
    }

    [Fact]
    public void CloneFactory_ClonesByXml()
    {
        var original = new ProjectResultExportSetupTable { Type = ProjectResultExportSetupTableType.CSV, CompressAfterExport = true };

        var clone = CloneFactory<ProjectResultExportSetupTable>.GetClone(original);

        // NotSame together with equal field values shows a new instance holding the same values,
        // not the same reference.
        Assert.NotSame(original, clone);
        Assert.Equal(ProjectResultExportSetupTableType.CSV, clone.Type);
        Assert.True(clone.CompressAfterExport);
    }
}
