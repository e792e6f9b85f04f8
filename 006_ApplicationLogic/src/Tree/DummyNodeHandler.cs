/*
 * Placeholder tree entry that has a name and image key but no item, no image bytes and an empty
 * value. Loading rebuilds nothing for it. Its small and large image sizes are fixed at 16 and 48.
 */
using ApplicationLogic.Helper;
namespace ApplicationLogic.Tree;
/// <summary>
/// Created only for nodes in folders to show in the Tree. Not actual LogicFlow nodes.
/// </summary>
[Serializable]
public sealed class DummyNodeHandler : BaseNodeHandler {

  public string Name { get; set; }

  /// <summary>
  /// Reads and writes the same Name property.
  /// </summary>
  public override string DisplayName { get => Name; set => Name = value; }
  public string ImageKey { get; set; }
  public int ImageSize { get => 16; }
  public int ImageSizeLarge { get => 48; }

  public override byte[] DisplayImageBytes { get => Array.Empty<byte>(); }
  public override byte[] LargeDisplayImageBytes { get => Array.Empty<byte>(); }

  public override object Item { get => null; }
  public override string DisplayValue { get { return ""; } }

  /// <summary>
  /// Parameterless constructor leaves Project unset.
  /// </summary>
  public DummyNodeHandler() {            
  }

  public DummyNodeHandler(string name, string imageKey, Project project) : base(project) {
    Name = name;
    ImageKey = imageKey;       
  }

  public override void RebuildNodesAfterLoad(Project project, bool registerApps, bool assignNewLocalIDs = false) { }
}
