/*
 * Covers a database's life on disk: saving and loading it, moving its folder, the lock on its
 * database file, and table clones, backups, views and the catalogue of table names. MakeTable
 * builds the same three-row table in each test, and Rows holds what reading it must return, with
 * DBNull.Value where the text's "-" marker or a null date was written. A test that reloads first
 * calls Save and UnlockDatabaseFile on the current handler, then replaces t.Db with
 * DatabaseHandler.Load, because loading fails while another handler holds the file. Several tests
 * drop one table and read another to find out which one owns shared data files.
 */
using Database.Columns;
using Database.Sets;
using static Database.Tests.TestDatabase;

namespace Database.Tests;

public class PersistenceTests
{
    /// <summary>A table of a long, a text (with a null marker) and a date column, three rows.</summary>
    private static TableHandler MakeTable(DatabaseHandler db, string name)
    {
        TableHandler table = db.CreateTable(name);
        Fill(table, "id", typeof(LongColumnHandler), 1L, 2L, 3L);
        var text = (StringColumnHandler)table.CreateColumn("name", typeof(CachedStrVariableColumnHandler));
        text.NULL_VALUE = "-";
        text.StartWriting();
        foreach (string value in new[] { "a", "-", "c" })
            text.WriteValue(value);
        text.FinishWriting(true);
        Fill(table, "day", typeof(DateColumnHandler), new DateTime(2024, 1, 1), null, new DateTime(2024, 1, 3));
        return table;
    }

    /// <summary>
    /// The order of rows and of columns (id, name, day) matches what Preview returns for the whole
    /// table.
    /// </summary>
    private static readonly object[][] Rows =
    [
        [1L, "a", new DateTime(2024, 1, 1)],
        [2L, DBNull.Value, DBNull.Value],
        [3L, "c", new DateTime(2024, 1, 3)],
    ];

    [Fact]
    public void SaveCloseAndLoad_BringsBackTablesColumnsAndValues()
    {
        using TestDatabase t = new();
        MakeTable(t.Db, "T");
        t.Db.StringCompareOptionIgnoreCase = true;
        // Closing, saving without keeping the lock, and unlocking free the root so Load can open
        // it.
        t.Db.Close();
        t.Db.Save(false);
        t.Db.UnlockDatabaseFile();

        t.Db = DatabaseHandler.Load(t.Root);

        TableHandler table = t.Db.GetTable("T");
        Assert.Equal(["id", "name", "day"], table.GetColumnNames());
        // The cached text column comes back reported as StringColumnHandler; its null marker and
        // the database's ignore-case option survive the reload.
        Assert.Equal([typeof(LongColumnHandler), typeof(StringColumnHandler), typeof(DateColumnHandler)], table.GetColumnTypes());
        Assert.Equal(Rows, table.Preview(10));
        Assert.Equal("-", ((StringColumnHandler)table.GetColumn("name")).NULL_VALUE);
        Assert.True(t.Db.StringCompareOptionIgnoreCase);
    }

    [Fact]
    public void MovedDatabase_LoadsAndReadsAtItsNewPlace()
    {
        using TestDatabase t = new();
        MakeTable(t.Db, "T");
        t.Db.Save(false);
        t.Db.UnlockDatabaseFile();
        string moved = Path.Combine(t.Folder, "moved");
        // The copy goes into a folder under t.Folder, and the old root is deleted, so any read
        // still aimed at the old place would fail.
        CopyDirectory(t.Root, moved);
        Directory.Delete(t.Root, true);

        t.Db = DatabaseHandler.Load(moved);

        // RootDir follows the new folder, and the backup and temporary folders exist there after
        // loading.
        Assert.Equal(moved, t.Db.RootDir);
        Assert.Equal(Rows, t.Db.GetTable("T").Preview(0, 3));
        Assert.True(File.Exists(Path.Combine(moved, "openAnalyzerX.database")));
        Assert.True(Directory.Exists(t.Db.BackupDir) && Directory.Exists(t.Db.TmpDir));
    }

    [Fact]
    public void OpenDatabase_IsRefusedToASecondHandlerUntilUnlocked()
    {
        using TestDatabase t = new();
        // Save(true) keeps the database file locked, so both a second load and an exclusive open
        // of the file fail.
        t.Db.Save(true);

        Assert.ThrowsAny<IOException>(() => DatabaseHandler.Load(t.Root));
        string file = Directory.GetFiles(t.Root, "*.database").Single();
        Assert.ThrowsAny<IOException>(() => File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None).Dispose());

        t.Db.UnlockDatabaseFile();
        DatabaseHandler second = DatabaseHandler.Load(t.Root);
        // The second handler locks the file again when it loads, so a third load is refused.
        Assert.ThrowsAny<IOException>(() => DatabaseHandler.Load(t.Root));
        second.UnlockDatabaseFile();
    }

    [Fact]
    public void FreezeAndThaw_CloneBackupDropRestoreUnderNewName()
    {
        using TestDatabase t = new();
        TableHandler source = MakeTable(t.Db, "T");
        // The clone is in the catalogue at once under its new name.
        TableHandler frozen = source.Clone("T_frozen");
        Assert.True(t.Db.TableExists(frozen));

        // BackupTable returns a file name inside BackupDir, not a full path.
        string backup = t.Db.BackupTable("T_frozen");
        t.Db.DropTable(frozen);
        Assert.False(t.Db.TableExists("T_frozen"));
        Assert.True(File.Exists(Path.Combine(t.Db.BackupDir, backup)));
        Assert.EndsWith(".oabk", backup);
        // The clone read the source's files: dropping it left them in place.
        Assert.Equal(Rows, source.Preview(10));

        // RestoreTable returns a table that is not yet in the catalogue; it is renamed before
        // AddTable so that it takes a new name.
        TableHandler restored = t.Db.RestoreTable(backup);
        Assert.False(t.Db.TableExists(restored));
        restored.SetName("T_thawed");
        t.Db.AddTable(restored);
        t.Db.DropTable("T");

        // T was dropped first, so the thawed table can only be reading files of its own.
        Assert.Equal(Rows, t.Db.GetTable("T_thawed").Preview(10));
        Assert.True(restored.HasDataFiles());
        Assert.Equal("-", ((StringColumnHandler)restored.GetColumn("name")).NULL_VALUE);
    }

    [Fact]
    public void Rebase_GivesAViewItsOwnFiles_WhileAClonesSharedFilesGoWithTheirOwner()
    {
        using TestDatabase t = new();
        TableHandler source = MakeTable(t.Db, "T");
        // The clone shares the source's files, so once T is dropped it has none left.
        TableHandler clone = source.Clone("C");
        PositionSet positions = new(t.Db);
        positions.AddIndex(2);
        positions.AddIndex(0);
        // Every column of this view gets an IndexSet that reads the source's rows 2 and 0 in that
        // order.
        TableHandler view = source.ApplyPositionSet("V", positions, false);
        Assert.All(view.GetAllColumns(), c => Assert.IsType<IndexSet>(c.IndexSet));

        // Rebase gives the view its own files and moves its columns to the database's FULL_INDEX,
        // so it still reads rows 2 and 0 after the source is dropped.
        view.Rebase();
        t.Db.DropTable("T");

        Assert.False(clone.HasDataFiles());
        Assert.True(view.HasDataFiles());
        Assert.All(view.GetAllColumns(), c => Assert.Same(t.Db.FULL_INDEX, c.IndexSet));
        Assert.Equal([Rows[2], Rows[0]], view.Preview(10));
        Assert.True(view.GetPhysicalSizeInByte() > 0);
    }

    [Fact]
    public void View_KeepsItsSharedIndexSet_ThroughSaveLoadAndBackupRestore()
    {
        using TestDatabase t = new();
        TableHandler source = MakeTable(t.Db, "T");
        PositionSet positions = new(t.Db);
        positions.AddIndex(2);
        positions.AddIndex(1);
        // The view's columns share one IndexSet, which must come back as a single set both after
        // loading and after restoring from the backup.
        source.ApplyPositionSet("V", positions, false);
        string backup = t.Db.BackupTable("V");
        t.Db.Save(false);
        t.Db.UnlockDatabaseFile();

        t.Db = DatabaseHandler.Load(t.Root);
        TableHandler loaded = t.Db.GetTable("V");
        Assert.IsType<IndexSet>(Assert.Single(loaded.GetDistinctIndexSets()));
        Assert.Equal([Rows[2], Rows[1]], loaded.Preview(10));

        // The backup carries the view's index set and the data files it reads.
        t.Db.DropAll();
        TableHandler restored = t.Db.RestoreTable(backup);
        Assert.IsType<IndexSet>(Assert.Single(restored.GetDistinctIndexSets()));
        Assert.Equal([Rows[2], Rows[1]], restored.Preview(10));
    }

    [Fact]
    public void ApplyPositionSet_PreviewAndConnector_ReadTheChosenRows()
    {
        using TestDatabase t = new();
        TableHandler source = MakeTable(t.Db, "T");
        PositionSet positions = new(t.Db);
        foreach (int position in new[] { 1, 2 })
            positions.AddIndex(position);

        // Only positions 1 and 2 are copied, and the named columns come in the order given, day
        // before id; the new table is registered as P.
        TableHandler chosen = source.ApplyPositionSet("P", positions, true, "day", "id");

        Assert.True(t.Db.TableExists("P"));
        Assert.Equal(["day", "id"], chosen.GetColumnNames());
        Assert.Equal(2, chosen.RowCount);
        Assert.Equal([new object[] { DBNull.Value, 2L }, new object[] { new DateTime(2024, 1, 3), 3L }], chosen.Preview(0, 5));

        ColumnConnector connector = source.GetColumnConnector("name", "id");
        connector.StartReading();
        List<object[]> rows = [];
        // The loop runs until GetNextRow returns something that is not an object array.
        while (connector.GetNextRow() is object[] row)
            rows.Add(row);
        connector.FinishReading();
        // The connector gives its columns in the requested order, name then id, so each expected
        // row swaps the first two fields of Rows.
        Assert.Equal(Rows.Select(r => new[] { r[1], r[0] }), rows);
        Assert.Equal(3, connector.Count());
    }

    [Fact]
    public void Preview_OfATableWhoseFolderIsGone_ThrowsDirectoryNotFound()
    {
        using TestDatabase t = new();
        TableHandler table = MakeTable(t.Db, "T");
        // Deleting the folder leaves the table in the catalogue but without its data.
        Directory.Delete(table.DataPath, true);

        Assert.Throws<DirectoryNotFoundException>(() => table.Preview(0, 2));
        Assert.False(table.HasDataFiles());
        // No column is left reading after the failed preview.
        Assert.All(table.GetAllColumns(), c => Assert.False(c.IsReading));
    }

    [Fact]
    public void Catalogue_RenamesDropsIfSameAndRefusesDuplicates()
    {
        using TestDatabase t = new();
        TableHandler a = t.Db.CreateTable("A");
        // A second table under a name already in use is refused.
        Assert.Throws<InvalidOperationException>(() => t.Db.CreateTable("A"));
        t.Db.RenameTable("A", "B");
        Assert.True(t.Db.TryGetTable("B", out TableHandler found) && found == a);
        Assert.False(t.Db.TableExists("A"));

        // Loading the saved folder gives a second handler for the same table; DropTableIfSame
        // refuses it because it is not the instance in the catalogue, and drops only a.
        TableHandler stranger = TableHandler.Load(SaveAndGetFolder(a), t.Db);
        Assert.False(t.Db.DropTableIfSame(stranger));
        Assert.True(t.Db.TableExists("B"));
        Assert.True(t.Db.DropTableIfSame(a));
        // Dropping a table also deletes its folder.
        Assert.False(Directory.Exists(a.DataPath));

        t.Db.CreateTable("X");
        t.Db.DropAll();
        Assert.False(t.Db.TableExists("X"));
    }

    private static string SaveAndGetFolder(TableHandler table)
    {
        table.Save();
        return table.DataPath;
    }

    /// <summary>
    /// Copies a tree by replacing the source path with the target path in each directory and file
    /// path. Directories come first so each File.Copy finds its folder, and the root is created on
    /// its own for a tree with no subfolders. File.Copy is called without overwrite.
    /// </summary>
    private static void CopyDirectory(string from, string to)
    {
        foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(dir.Replace(from, to));
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            File.Copy(file, file.Replace(from, to));
    }
}
