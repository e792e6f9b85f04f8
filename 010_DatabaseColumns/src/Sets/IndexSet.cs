namespace Database.Sets;

/// <summary>
/// An explicit list of value positions, held in memory. Saved with its table as a file of 32-bit
/// positions.
/// </summary>
public class IndexSet : BaseIndexSet
{
    protected readonly List<int> Indexes;
    private bool _isSorted = true;
    private int _last = -1;

    public Guid ID { get; private set; } = Guid.NewGuid();

    public IndexSet() : this([])
    {
    }

    public IndexSet(IEnumerable<int> indexes)
    {
        Indexes = [];
        foreach (int index in indexes)
            AddIndex(index);
    }

    public override bool IsSorted => _isSorted;
    public override bool IsLoaded => true;
    public int ValueCount => Indexes.Count;

    public void AddIndex(int index)
    {
        // -1 (no value) does not break the order of the stored positions.
        if (index >= 0)
        {
            if (index < _last)
                _isSorted = false;
            _last = index;
        }
        Indexes.Add(index);
    }

    public override int IndexAt(int position) => Indexes[position];

    public override BaseIndexSet Clone() => new IndexSet(Indexes);

    internal void Save(string path)
    {
        using BinaryWriter writer = new(File.Create(path));
        foreach (int index in Indexes)
            writer.Write(index);
    }

    internal static IndexSet Load(string path)
    {
        byte[] bytes = File.ReadAllBytes(path);
        IndexSet set = new() { ID = Guid.Parse(Path.GetFileNameWithoutExtension(path)) };
        for (int i = 0; i + 4 <= bytes.Length; i += 4)
            set.AddIndex(BitConverter.ToInt32(bytes, i));
        return set;
    }
}
