/*
 * Covers the project layer from building to loading. ProjectFixture builds a small tree of app
 * nodes with a parameter, a result, a note and an export setup. It writes that tree into a
 * password-protected two-pass zip, and the tests read it back through DeserializeProjectFile and
 * RebuildNodesAfterLoad. Further tests cover refusal of newer versions, conversion of format 1.1,
 * plain text from rich-text notes, moving the database, resource pool folders, branch
 * run/search/test tasks, snapshot capture and restore, and frozen apps whose tables return from
 * backup files. Each test class calls Application.EnsureDefaultLanguageHandler in its constructor,
 * and several assertions compare against texts from Application.LanguageHandler.
 */
using System.Globalization;
using System.Xml.Linq;
using System.Text;
using ApplicationLogic.Apps;
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Exceptions;
using ApplicationLogic.Helper;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.ResourcePools;
using ApplicationLogic.ResourcePools.Entries;
using ApplicationLogic.Scripting.ScriptTemplates;
using ApplicationLogic.Tree;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using OAAppFrame.Common;

namespace ApplicationLogic.Tests;

/// <summary>
/// A project as the tests build it: root, a group, apps of the five kinds (the switch in its
/// own node kind), a parameter, results, a note and export setups.
/// </summary>
internal static class ProjectFixture
{
    /// <summary>
    /// Builds the app through its non-public constructor via reflection and derives GlobalID from
    /// the name, so "Import" gets "Import_gid".
    /// </summary>
    public static T App<T>(string name) where T : BaseApp
    {
        var app = (T)Activator.CreateInstance(typeof(T), nonPublic: true)!;
        app.Name = name;
        app.GlobalID = name + "_gid";
        app.MinRequiredApplicationVersion = "1.0.0";
        return app;
    }

    /// <summary>
    /// Wraps the app in a node and links node, app and project both ways. It then attaches the node
    /// under parent and registers it. A SwitchApp gets a SwitchNodeHandler, which the cast shows
    /// derives from AppNodeHandler, and the load test checks that this node type survives.
    /// </summary>
    public static AppNodeHandler Add(Project project, BaseNodeHandler parent, string localId, BaseApp app)
    {
        var node = (AppNodeHandler)Activator.CreateInstance(app is SwitchApp ? typeof(SwitchNodeHandler) : typeof(AppNodeHandler), nonPublic: true)!;
        node.Project = project;
        node.LocalID = localId;
        node.App = app;
        app.Project = project;
        parent.AddChild(node);
        node.RegisterNode();
        return node;
    }

    /// <summary>root / group G / import "imp" / calc "calc"; root / switch "sw" / export "exp"; root / function caller "fn".</summary>
    public static Project Build(Project project)
    {
        // The group is not an app node; it carries only a display name, and the load test expects
        // it to be missing from AppNodes.
        var group = (GroupNodeHandler)Activator.CreateInstance(typeof(GroupNodeHandler), nonPublic: true)!;
        group.DisplayName = "G";
        project.RootNode.AddChild(group);
        var imp = Add(project, group, "imp", App<ImportApp>("Import"));
        Add(project, imp, "calc", App<CalculationApp>("Calc"));
        var sw = Add(project, project.RootNode, "sw", App<SwitchApp>("Switch"));
        Add(project, sw, "exp", App<ExportApp>("Export"));
        Add(project, project.RootNode, "fn", App<FunctionCallerApp>("Caller"));

        var signature = new DateParameterSignature { Name = "from", DisplayName = "From" };
        // This date value is what the load test later reads back through ParameterReference("imp",
        // "from").
        signature.Assignments.Add(new ValueAssignment(new DateDataObject(new DateTime(2024, 1, 31)), project));
        imp.App.ParameterSignatures.Add(signature);
        project.AddProjectParameter(new ParameterReference("imp", "from"));

        var text = new TextResult("Summary", new TextDataObject("42 rows"), null, project);
        text.SetPropertyReference(new PropertyReference("imp", "Summary"));
        imp.App.Results.Add(text);
        project.AddProjectResult(new PropertyReference("imp", "Summary"));
        // The dictionary key is the local ID and the result name joined by a semicolon, here
        // "imp;Summary". CompressAfterExport is true, which the load test sees as the extension
        // ".txt.zip".
        project.ProjectResultExportDict.Add("imp;Summary", new ProjectResultExportSetupText { ResultReference = new PropertyReference("imp", "Summary"), CustomExportTarget_Name = "summary", CompressAfterExport = true });
        // The result node under the import app shows this result; after loading, the test expects
        // DisplayName "Summary" and DisplayValue "42 rows".
        imp.AddChild(new ResultNodeHandler(new PropertyReference("imp", "Summary"), project));

        // After loading, GetNotePlainText turns this RTF into "Check the input\nfirst": the font
        // table and \b markers are dropped and \par becomes a newline.
        imp.SetNote(new RichTextNoteContainer { Category = NoteCategory.Warning, RichText = @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0 Check the \b input\b0\par first}" }, "tester");
        return project;
    }

    /// <summary>
    /// Writes the .oapx as Project.SaveProject does: an empty zip first, then metadata, project
    /// and the backup files added in an update.
    /// </summary>
    public static void WriteProjectFile(Project project, string path, string createdUnder = null, string minRequired = "1.0.0", string backupDir = null, string projectVersion = null, string projectXml = null)
    {
        // The version fields here are the ones the loader checks; callers pass createdUnder or
        // minRequired as "99.0.0" to produce a file from a newer program.
        var metaData = new ProjectMetadata
        {
            ProjectVersion = projectVersion ?? Project.ProjectVersion,
            CreatedUnderProgramVersion = createdUnder ?? Application.ApplicationVersion,
            MinimalProgramVersionRequired = minRequired,
            CultureName = CultureInfo.CurrentCulture.Name,
        };
        string metadataXml = XMLFunctions.ObjectToString(metaData, Application.EXTRA_TYPES);
        // A caller may pass ready-made XML; the project argument then goes unused and may be null,
        // as in the format 1.1 test.
        projectXml ??= XMLFunctions.ObjectToString(project, Application.EXTRA_TYPES);

        // First pass: a Zip64 archive at compression level 5, with a password, holding empty
        // "metadata" and "project" entries.
        using (var zOut = new ZipOutputStream(File.Create(path)) { IsStreamOwner = true, UseZip64 = UseZip64.On })
        {
            zOut.SetLevel(5);
            zOut.Password = "<zip-password>";
            foreach (string name in new[] { "metadata", "project" })
            {
                zOut.PutNextEntry(new ZipEntry(name) { DateTime = DateTime.Now });
                // Copying an empty MemoryStream leaves each entry at zero bytes; the real content
                // arrives in the update pass below.
                StreamUtils.Copy(new MemoryStream(), zOut, new byte[4096]);
                zOut.CloseEntry();
            }
            zOut.Finish();
        }

        // Second pass: the same file is reopened as a ZipFile, and the two XML texts are written
        // under the same entry names inside an update.
        using (var zip = new ZipFile(File.OpenRead(path)) { IsStreamOwner = true, UseZip64 = UseZip64.On })
        {
            zip.BeginUpdate();
            zip.Password = "<zip-password>";
            zip.Add(Source(Encoding.Default.GetBytes(metadataXml)), "metadata", CompressionMethod.Deflated, true);
            zip.Add(Source(Encoding.Default.GetBytes(projectXml)), "project", CompressionMethod.Deflated, true);
            // With a backup folder, the XML update is committed first. A second update then adds
            // every file with the backup extension under "backup/", stored without compression.
            if (backupDir != null && Directory.Exists(backupDir))
            {
                zip.CommitUpdate();
                zip.BeginUpdate();
                foreach (string file in Directory.GetFiles(backupDir, "*" + Application.BackupFileExtension))
                {
                    // Path.GetFileName drops the source folders, so all backups sit flat directly
                    // under "backup/".
                    zip.Add(Source(File.ReadAllBytes(file)), ZipEntry.CleanName("backup/" + Path.GetFileName(file)), CompressionMethod.Stored, true);
                }
            }
            zip.CommitUpdate();
        }
    }

    /// <summary>
    /// Wraps the bytes in the project's static data source, which ZipFile.Add takes as the content
    /// to write on CommitUpdate.
    /// </summary>
    private static Project.CustomStaticDataSource Source(byte[] bytes)
    {
        var source = new Project.CustomStaticDataSource();
        source.SetStream(new MemoryStream(bytes));
        return source;
    }

    /// <summary>What LoadProject does after the deserializer: the backups of the zip into the database's backup folder.</summary>
    public static void ExtractBackups(string path, Project project)
    {
        // Files land in the database's backup location; the folder is created first because
        // File.Create does not create missing directories.
        string backupDir = project.Database.GetBackupLocation();
        Directory.CreateDirectory(backupDir);
        using var zip = new ZipFile(File.OpenRead(path)) { IsStreamOwner = true, UseZip64 = UseZip64.On };
        zip.Password = "<zip-password>";
        foreach (ZipEntry entry in zip)
        {
            // Only file entries under "backup/" are copied, each flattened to its file name; the
            // metadata and project entries are skipped.
            if (entry.IsFile && entry.Name.StartsWith("backup/"))
            {
                using Stream input = zip.GetInputStream(entry);
                using Stream output = File.Create(Path.Combine(backupDir, Path.GetFileName(entry.Name)));
                input.CopyTo(output);
            }
        }
    }
}

public class ProjectFileTests
{
    public ProjectFileTests() => Application.EnsureDefaultLanguageHandler();

    [Fact]
    public void ProjectFile_WrittenAsTheWriterDoes_ReadsBackTreeParametersResultsAndExportSetups()
    {
        using var dir = new TempDir();
        string path = Path.Combine(dir.Path, "p" + Application.ProjectFileExtension);
        // Default versions are written, so the loader accepts the file.
        ProjectFixture.WriteProjectFile(ProjectFixture.Build(Projects.Bare()), path);

        Project loaded = Project.DeserializeProjectFile(path);
        // Lookups by local ID, parent links and paths are checked only after this rebuild.
        loaded.RootNode.RebuildNodesAfterLoad(loaded, true, false);

        var group = Assert.IsType<GroupNodeHandler>(loaded.RootNode.Children[0]);
        Assert.Equal("G", group.DisplayName);
        Assert.IsType<SwitchNodeHandler>(loaded.RootNode.Children[1]);
        // Only app nodes are keyed by local ID; the root and group G are absent. Order() sorts the
        // keys so the comparison ignores dictionary order.
        Assert.Equal(new[] { "calc", "exp", "fn", "imp", "sw" }, loaded.AppNodes.Keys.Order());
        Assert.Equal(new[] { typeof(ImportApp), typeof(CalculationApp), typeof(SwitchApp), typeof(ExportApp), typeof(FunctionCallerApp) },
            new[] { "imp", "calc", "sw", "exp", "fn" }.Select(id => loaded.AppNodes[id].App.GetType()));
        AppNodeHandler imp = loaded.AppNodes["imp"];
        Assert.Same(group, imp.ParentHandler);
        Assert.Same(imp, loaded.AppNodes["calc"].ParentHandler);
        // The path joins display names (root, G, Import, Calc), not local IDs.
        Assert.Equal(loaded.RootNode.DisplayName + "/G/Import/Calc", loaded.AppNodes["calc"].GetPath());

        // parameters
        var signature = Assert.IsType<DateParameterSignature>(new ParameterReference("imp", "from").GetParameterSignature(loaded));
        Assert.Equal(new DateTime(2024, 1, 31), signature.Assignments[0].DataObject.Value);
        Assert.Equal(new ParameterReference("imp", "from"), Assert.Single(loaded.ProjectParameters));

        // results: the app's, the project's, the result node below the app, the export setup
        Assert.True(loaded.IsProjectResult(new PropertyReference("imp", "Summary")));
        var resultNode = Assert.IsType<ResultNodeHandler>(imp.Children.OfType<ResultNodeHandler>().Single());
        Assert.Equal("Summary", resultNode.DisplayName);
        Assert.Equal("42 rows", resultNode.DisplayValue);
        var setup = Assert.IsType<ProjectResultExportSetupText>(loaded.GetExportResultSetup(new PropertyReference("imp", "Summary")));
        Assert.Equal("summary", setup.CustomExportTarget_Name);
        Assert.Equal(".txt.zip", setup.GetExtension());

        // the note, as plain text
        Assert.Equal(NoteCategory.Warning, imp.Note.Category);
        Assert.Equal("tester", imp.Note.User);
        Assert.Equal("Check the input\nfirst", imp.GetNotePlainText());
    }

    /// <summary>
    /// Case one makes the creating program newer; case two raises the minimum required version.
    /// Either one must throw OAException.
    /// </summary>
    [Theory]
    [InlineData("99.0.0", "1.0.0")]
    [InlineData("1.0.0", "99.0.0")]
    public void ProjectFile_OfNewerProgramVersion_IsRefused(string createdUnder, string minRequired)
    {
        using var dir = new TempDir();
        string path = Path.Combine(dir.Path, "new" + Application.ProjectFileExtension);
        ProjectFixture.WriteProjectFile(Projects.Bare(), path, createdUnder, minRequired);

        var e = Assert.Throws<OAException>(() => Project.DeserializeProjectFile(path));

        var texts = Application.LanguageHandler.AllText.Messages.Informations;
        // The expected text depends on which version is too high: minRequired "99.0.0" selects the
        // "requires version" text, and otherwise the "created under newer version" text is used.
        // Each is formatted with the path and the offending version.
        string expected = minRequired == "99.0.0"
            ? string.Format(texts.T2_ProjectRequiresVersionX, path, minRequired)
            : string.Format(texts.T2_ProjectCreatedUnderNewerVersion, path, createdUnder);
        Assert.Equal(expected, e.Message);
    }

    [Fact]
    public void ProjectFile_OfFormat1_1_IsConvertedOnLoad()
    {
        using var dir = new TempDir();
        string path = Path.Combine(dir.Path, "old" + Application.ProjectFileExtension);
        var project = Projects.Bare();
        // One backup file name is registered for node "imp", so the current format writes it as a
        // one-element list.
        project.RegisterProjectData("imp", "a.oabk");
        // format 1.1 kept one backup file per node: the value is a string, not a list of strings
        var xml = XDocument.Parse(XMLFunctions.ObjectToString(project, Application.EXTRA_TYPES));
        // ToList takes a snapshot first because ReplaceWith changes the tree being enumerated;
        // each ArrayOfString is swapped for its own child elements.
        foreach (var list in xml.Descendants("ProjectData").Descendants("ArrayOfString").ToList())
        {
            list.ReplaceWith(list.Elements());
        }
        // The project argument is null because the XML is passed in; "1.1" as the project version
        // is what makes the loader convert it back to a list.
        ProjectFixture.WriteProjectFile(null, path, projectVersion: "1.1", projectXml: xml.ToString());

        Project loaded = Project.DeserializeProjectFile(path);

        Assert.Equal(new[] { "a.oabk" }, loaded.ProjectData["imp"]);
    }

    [Fact]
    public void RichTextNote_PlainText_DropsFormattingAndDecodesEscapes_AndIsCut()
    {
        var note = new RichTextNoteContainer { RichText = @"{\rtf1\ansi\uc1{\fonttbl{\f0 Arial;}}{\colortbl;\red0\green0\blue0;}{\*\generator Riched20;}Gr\'fc\'dfe\tab{\b 5} \u8364?\line Ende\par}" };

        Assert.Equal("Grüße\t5 €\nEnde", note.GetCompleteNote(-1));
        // A limit of 3 cuts the plain text to "Grü"; -1 returns it whole.
        Assert.Equal("Grü", note.GetCompleteNote(3));
        // Text without an RTF header comes back unchanged.
        Assert.Equal("plain", new RichTextNoteContainer { RichText = "plain" }.GetCompleteNote(-1));
    }
}

public class ProjectDatabaseTests
{
    public ProjectDatabaseTests() => Application.EnsureDefaultLanguageHandler();

    [Fact]
    public void MoveDatabase_CarriesTablesToTheNewFolder_AndRemovesTheOld()
    {
        using var dir = new TempDir();
        using var target = new TempDir();
        var project = Projects.WithDatabase(dir);
        Projects.AddTable(project, "t", new[] { "a" }, new object[] { "x" }, new object[] { "y" });
        // The table is saved before the move; afterwards both rows must still be readable from the
        // new location.
        project.Database.Save(false);
        string oldPath = project.Database.GetDatabaseLocation();
        string newPath = Path.Combine(target.Path, "moved");

        project.MoveDatabase(newPath);

        Assert.Equal(newPath, project.Database.GetDatabaseLocation());
        // The move leaves nothing at the old folder.
        Assert.False(Directory.Exists(oldPath));
        Assert.Equal(2, project.Database.GetTable("t").GetRowCount());
    }
}

public class ResourcePoolTests
{
    public ResourcePoolTests() => Application.EnsureDefaultLanguageHandler();

    [Fact]
    public void AddRootDirectory_ListsResourceFilesAndFolders_AndRefusesTheSameFolderTwice()
    {
        using var dir = new TempDir();
        // One file of each resource kind, an unrelated .txt and a subfolder; the entries come out
        // in this order as table, parameter, document and folder types.
        File.WriteAllText(Path.Combine(dir.Path, "t" + Application.BackupFileExtension), "");
        File.WriteAllText(Path.Combine(dir.Path, "p" + Application.ParameterFileExtension), "");
        File.WriteAllText(Path.Combine(dir.Path, "notes.txt"), "");
        Directory.CreateDirectory(Path.Combine(dir.Path, "sub"));
        var pools = new ResourcePoolHandler();

        // The trailing separator is passed in, but ResourcePath comes back without it.
        BaseResourceFolder root = pools.AddRootDirectory(dir.Path + Path.DirectorySeparatorChar);

        Assert.IsType<LocalRootFolder>(root);
        Assert.Equal(dir.Path, root.ResourcePath);
        Assert.Equal(new[] { typeof(TableResourceFile), typeof(ParameterResourceFile), typeof(DocumentResourceFile), typeof(ResourceFolder) },
            root.Entries.Select(e => e.GetType()));
        Assert.Single(pools.GetFoldersByPath(Path.Combine(dir.Path, "sub")));
        // The same folder without the trailing separator is still refused as a duplicate.
        Assert.ThrowsAny<Exception>(() => pools.AddRootDirectory(dir.Path));
        Assert.Throws<DirectoryNotFoundException>(() => pools.AddRootDirectory(Path.Combine(dir.Path, "missing")));
    }

    [Fact]
    public void IsInApplicationRepository_TakesSlashAndBackslashSubfolders()
    {
        using var dir = new TempDir();
        // ApplicationStartupPath is static, so it is set through reflection and restored in
        // finally for the tests that follow.
        var startup = typeof(Application).GetProperty(nameof(Application.ApplicationStartupPath))!;
        object before = startup.GetValue(null);
        startup.SetValue(null, dir.Path);
        try
        {
            string inside = Path.Combine(dir.Path, "apps", "repo", "x");
            // A repository path is accepted with "./" or ".\" in front and with a trailing
            // separator. The repository folder itself counts as inside, while "repository" does
            // not match "repo", so matching goes by whole folder names.
            Assert.True(ResourcePoolHandler.IsInApplicationRepository(inside, "./apps/repo"));
            Assert.True(ResourcePoolHandler.IsInApplicationRepository(inside, @".\apps\repo\"));
            Assert.True(ResourcePoolHandler.IsInApplicationRepository(Path.Combine(dir.Path, "apps", "repo"), "apps/repo"));
            Assert.False(ResourcePoolHandler.IsInApplicationRepository(Path.Combine(dir.Path, "apps", "repository"), "apps/repo"));
            Assert.False(ResourcePoolHandler.IsInApplicationRepository(Path.Combine(dir.Path, "other"), "apps"));
        }
        finally
        {
            startup.SetValue(null, before);
        }
    }
}

public class BranchTaskTests
{
    public BranchTaskTests() => Application.EnsureDefaultLanguageHandler();

    /// <summary>
    /// Builds a calculation app whose C# script template has "// Your code here" replaced by body,
    /// using an ordinal comparison.
    /// </summary>
    private static AppNodeHandler ScriptedApp(Project project, BaseNodeHandler parent, string localId, string name, string body)
    {
        var app = ProjectFixture.App<CalculationApp>(name);
        var script = new CalculationScript("Script", SourceCodeLanguage.CSharp);
        script.SourceCode = script.SourceCode.Replace("// Your code here", body, StringComparison.Ordinal);
        app.Scripts.Add(script);
        return ProjectFixture.Add(project, parent, localId, app);
    }

    [Fact]
    public void BranchRun_WithoutTemplateLicence_RefusesTheFirstAppWithTheWarning_AndStopsTheBranch()
    {
        var project = Projects.Bare();
        var first = ProjectFixture.Add(project, project.RootNode, "a", ProjectFixture.App<CalculationApp>("A"));
        var below = ProjectFixture.Add(project, first, "b", ProjectFixture.App<CalculationApp>("B"));
        // The task runs the branch from the root, which holds "a" and its child "b".
        var task = project.RootNode.GetBranchExecuteTask();
        bool finished = false;
        task.Finished += (s, e) => finished = true;

        task.Run();

        Assert.True(finished);
        // Without the template licence, the first app fails, and its single result is the
        // T1_ExecuteNotLicensed warning naming "A".
        Assert.Equal(BaseApp.Status.Failed, first.App.ExecutionStatus);
        var warning = Assert.Single(first.App.Results);
        Assert.Equal(string.Format(Application.LanguageHandler.AllText.Messages.Warnings.T1_ExecuteNotLicensed, "A"), warning.DataObject.Value);
        // The child is never run: it stays NotExecuted with no results.
        Assert.Equal(BaseApp.Status.NotExecuted, below.App.ExecutionStatus);
        Assert.Empty(below.App.Results);
    }

    [Fact]
    public void BranchSearch_FindsTheTextInTheScriptsOfTheBranchOnly()
    {
        var project = Projects.Bare();
        var group = (GroupNodeHandler)Activator.CreateInstance(typeof(GroupNodeHandler), nonPublic: true)!;
        project.RootNode.AddChild(group);
        ScriptedApp(project, group, "a", "A", "// find MARKER here");
        ScriptedApp(project, group, "b", "B", "// nothing");
        ScriptedApp(project, project.RootNode, "c", "C", "// marker outside the branch");

        // Three searches over the group's branch: plain without case, regex with case, and plain
        // with case.
        var plain = group.GetBranchSearchTask("marker", false, false);
        plain.Run();
        var regex = group.GetBranchSearchTask("MARK[A-Z]+ here", true, true);
        regex.Run();
        var caseSensitive = group.GetBranchSearchTask("marker", false, true);
        caseSensitive.Run();

        // Only "a" matches: "b" lacks the text, and "c" lies outside the group even though it
        // contains "marker".
        var found = Assert.Single(plain.SearchResultDict);
        Assert.Equal("a", found.Key);
        // The one app hit holds one script entry whose single match contains "MARKER".
        Assert.Contains("MARKER", Assert.Single(Assert.Single(found.Value).SearchResultMatches.Values).Values.Single());
        Assert.Equal(new[] { "a" }, regex.SearchResultDict.Keys);
        // "a" holds only upper-case "MARKER", so the case-sensitive search finds nothing inside
        // the branch.
        Assert.Empty(caseSensitive.SearchResultDict);
    }

    [Fact]
    public void BranchTest_RecordsTheAppWhoseScriptDoesNotCompile_AndTestsTheRest()
    {
        var project = Projects.Bare();
        var good = ScriptedApp(project, project.RootNode, "good", "Good", "int x = 1;");
        // "bad" hangs below "good" and its body "int x = ;" does not compile.
        var bad = ScriptedApp(project, good, "bad", "Bad", "int x = ;");
        var task = project.RootNode.GetBranchTestTask();
        int progress = 0;
        task.Progress += (s, e) => progress++;

        task.Run();

        var error = Assert.Single(task.TestErrors);
        Assert.Same(bad, error.Node);
        // Progress fires twice, once for each app, so the compile failure does not stop the walk
        // over the branch.
        Assert.Equal(2, progress);
    }
}

public class ProjectSnapshotTests
{
    public ProjectSnapshotTests() => Application.EnsureDefaultLanguageHandler();

    [Fact]
    public void Snapshot_CapturedThenRestored_GivesTheTreeAndResultsOfCaptureTime()
    {
        using var dir = new TempDir();
        var project = Projects.WithDatabase(dir);
        // Capturing a project whose tree holds no app node throws.
        Assert.Throws<InvalidOperationException>(() => project.CaptureSnapshot());
        var a = ProjectFixture.Add(project, project.RootNode, "a", ProjectFixture.App<CalculationApp>("A"));
        a.App.Results.Add(new TextResult("R", new TextDataObject("then"), null, project));
        Assert.True(project.CaptureSnapshot());

        // changes after the capture
        a.App.Results[0].DataObject = new TextDataObject("now");
        ProjectFixture.Add(project, project.RootNode, "b", ProjectFixture.App<CalculationApp>("B"));
        // Setting a password after the capture makes the current password differ from the one
        // captured.
        project.SetPasswordProtection("secret");
        Assert.True(project.SnapshotPasswordDiffers);

        // Restoring takes three steps in this order. BuildFromSnapshot creates the restored
        // project. ClearForSnapshotRestore empties the current one, clearing "a" and "b", which
        // gives 2 cleared nodes. CompleteSnapshotRestore then takes the backup files registered in
        // the current project.
        Project restored = project.BuildFromSnapshot(keepCurrentPassword: false);
        SnapshotClearResult cleared = project.ClearForSnapshotRestore(restored);
        restored.CompleteSnapshotRestore(project.ResultRestore.GetRegisteredBackupFiles());

        Assert.True(cleared.Complete);
        Assert.Equal(2, cleared.ClearedNodes);
        // Clearing removed the results of "a" in the old project, while the restored copy holds
        // "then".
        Assert.Empty(a.App.Results);
        Assert.Equal(new[] { "a" }, restored.AppNodes.Keys);
        Assert.Equal("then", restored.AppNodes["a"].App.Results.Single().DataObject.Value);
        Assert.Same(project.Database, restored.Database);
        // With keepCurrentPassword false, the restored project takes the unprotected state of
        // capture time.
        Assert.False(restored.IsPasswordProtected);
    }
}

public class FrozenAppTests
{
    public FrozenAppTests() => Application.EnsureDefaultLanguageHandler();

    [Fact]
    public void FrozenApp_SavedAndLoaded_RestoresItsTableFromTheBackupFiles()
    {
        using var dir = new TempDir();
        using var dir2 = new TempDir();
        var project = Projects.WithDatabase(dir);
        Projects.AddTable(project, "t1", new[] { "a", "b" }, new object[] { "x", 1L }, new object[] { "y", 2L });
        var node = ProjectFixture.Add(project, project.RootNode, "imp", ProjectFixture.App<ImportApp>("Import"));
        var result = new TableReferenceResult("Table", new TableReferenceDataObject("t1"), new TableLayoutDataObject(), null, null, project);
        result.SetPropertyReference(new PropertyReference("imp", "Table"));
        node.App.Results.Add(result);
        // The app is marked Executed before freezing.
        node.App.ExecutionStatus = BaseApp.Status.Executed;

        // Freezing writes backup files with the backup extension into the database's backup
        // location, which the next asserts check.
        node.FreezeApp(new ApplicationLogic.Tasks.NonCancelableTask());

        Assert.True(node.App.IsFrozen);
        string backupDir = project.Database.GetBackupLocation();
        Assert.NotEmpty(Directory.GetFiles(backupDir, "*" + Application.BackupFileExtension));
        string path = Path.Combine(dir2.Path, "frozen" + Application.ProjectFileExtension);
        // Passing backupDir puts those backups into the zip under "backup/".
        ProjectFixture.WriteProjectFile(project, path, backupDir: backupDir);

        // load as LoadProject does: a database of its own, the backups out of the zip, the nodes rebuilt, the results restored
        Project loaded = Project.DeserializeProjectFile(path);
        // The loaded project gets a fresh database of its own, assigned through reflection on the
        // Database property.
        var db = new DatabaseWrapper.DatabaseWrapper();
        db.CreateDatabase("loaded", Path.Combine(dir2.Path, "db"));
        typeof(Project).GetProperty(nameof(Project.Database))!.SetValue(loaded, db);
        // Backups are extracted before the rebuild and RestoreResults, so the frozen table can be
        // recreated from them.
        ProjectFixture.ExtractBackups(path, loaded);
        loaded.RootNode.RebuildNodesAfterLoad(loaded, true, false);
        loaded.RootNode.RestoreResults();

        AppNodeHandler loadedNode = loaded.AppNodes["imp"];
        Assert.True(loadedNode.App.IsFrozen);
        var table = Assert.IsType<TableReferenceResult>(Assert.Single(loadedNode.App.Results));
        // The loaded result names a table that now exists in the fresh database, holding both
        // original rows.
        Assert.True(db.TableExists(table.TableName));
        Assert.Equal(2, db.GetTable(table.TableName).GetRowCount());
    }
}
