/*
 * Base for every node in the project tree. Children sit in an observable collection and each child
 * keeps a back-link to its parent, but that link, the project and the highlight state are not
 * written to XML. Property changes go out through UpdateProperty, which posts them to the
 * application's synchronization context when one is set. Highlight icons and tooltips read the
 * project's final, approval and focus marks in a fixed order of priority. Clone round-trips the
 * node through XML and then calls RebuildNodesAfterLoad.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.Helper;
using ApplicationLogic.Tasks;
using NLog;
using OAAppFrame.Common;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ApplicationLogic.Tree;

/// <summary>
/// Carries the node ID, function name and argument list for a script function call, all as public
/// fields.
/// </summary>
public class ScriptFunctionEventArgs(string nodeID, string functionName, List<object> parameters) : EventArgs {
    public string NodeID = nodeID;
    public string FunctionName = functionName;
    public List<object> Parameters = parameters;
}

[Serializable]
[XmlInclude(typeof(DummyNodeHandler))]
[XmlInclude(typeof(ResultNodeHandler))]
[XmlInclude(typeof(ParameterNodeHandler))]
[XmlInclude(typeof(PropertyNodeHandler))]
[XmlInclude(typeof(ExecutableNodeHandler))]
public abstract class BaseNodeHandler : INotifyPropertyChanged {
  /// <summary>
  /// One logger named "NodeHandlers" shared by all node types; the add, remove, clean-up and clone
  /// steps below write to it.
  /// </summary>
  internal static readonly Logger NodeLogger = LogManager.GetLogger("NodeHandlers");
  public abstract string DisplayName { get; set; }
  public abstract string DisplayValue { get; }
  public abstract byte[] DisplayImageBytes { get; }
  public abstract byte[] LargeDisplayImageBytes { get; }
  public abstract object Item { get; }

  public abstract void RebuildNodesAfterLoad(Project project, bool registerApp = true, bool assignNewLocalIDs = false);

  public List<BaseNoteContainer> NotesList { get; set; }
  public ObservableCollection<BaseNodeHandler> Children { get; set; }

  [XmlIgnore]
  public BaseNodeHandler ParentHandler { get; set; }

  [XmlIgnore]
  public bool HasChildren { get { return Children != null && Children.Count > 0; } }

  /// <summary>
  /// Marked XmlIgnore, so every deserialized or cloned node starts enabled.
  /// </summary>
  [XmlIgnore]
  public bool Enabled = true;

  [XmlIgnore]
  public Project Project { get; set; }

  private bool _Expanded = false;

  /// <summary>
  /// Raises the change event only when the value actually changes.
  /// </summary>
  public bool Expanded {
    get => _Expanded;
    set {
      if (value != _Expanded) {
        _Expanded = value;
        UpdateProperty("Expanded");
      }
    }
  }

  /// <summary>
  /// Both lists start empty, so Add and Clear work on a node that never received them from XML.
  /// </summary>
  protected BaseNodeHandler() {
    Children = [];
    NotesList = [];
  }

  public BaseNodeHandler(Project project) : this() {
    this.Project = project;
  }

  /// <summary>
  /// Adds one for each AppNodeHandler found and does not search below it; other nodes are searched
  /// recursively. Example: a group holding two apps, one of which has an app child, adds 2.
  /// </summary>
  public void CountAppNodeChildren(ref int result) {
    if (Children == null || Children.Count == 0)
      return;
    foreach (var baseNodeHandler in Children) {
      if (baseNodeHandler is AppNodeHandler)
        result++;
      else
        baseNodeHandler.CountAppNodeChildren(ref result);
    }
  }
  /// <summary>
  /// Clears first, so the node holds at most one note; a null note just clears. The given note is
  /// stamped with the user name and the current local time.
  /// </summary>
  public void SetNote(BaseNoteContainer poNote, string psUserName) {
    ClearNote();
    if (poNote != null) {
      poNote.User = psUserName;
      poNote.LastModified = DateTime.Now;
      NotesList.Add(poNote);
      UpdateProperty("NoteImageKeyAndSize");
      UpdateProperty("NoteTooltip");
    }
  }

  /// <summary>
  /// Raises both note notifications even when there was nothing to clear.
  /// </summary>
  public void ClearNote() {
    if (NotesList != null)
      NotesList.Clear();
    else
      NotesList = [];
    UpdateProperty("NoteImageKeyAndSize");
    UpdateProperty("NoteTooltip");
  }

  [XmlIgnore]
  public BaseNoteContainer Note {
    get {
      if (NotesList != null && NotesList.Count > 0)
        return NotesList[0];
      return null;
    }
  }

  /// <summary>
  /// Returns the note's GetCompleteNote(-1) text, or "-" when the node has no note.
  /// </summary>
  public string GetNotePlainText() {
    if (Note != null) {
      if (Note is RichTextNoteContainer)
        return ((RichTextNoteContainer)Note).GetCompleteNote(-1);
      else
        return Note.GetCompleteNote(-1);
    }
    else
      return "-";
  }

  /// <summary>
  /// Base nodes show no note icon (empty key, size 0); ExecutableNodeHandler overrides this.
  /// </summary>
  [XmlIgnore]
  public virtual Tuple<string?, int> NoteImageKeyAndSize => new Tuple<string?, int>(string.Empty, 0);

  [XmlIgnore]
  public string NoteTooltip => Note?.GetCompleteNote(1000);

  [XmlIgnore]
  public virtual string StatusTooltip => null;

  /// <summary>
  /// True when this node carries an approval mark on screen.
  /// </summary>
  [XmlIgnore]
  public bool IsApprovalHighlighted => HasMarkOfKind(NodeHighlightKind.Approval);

  /// <summary>
  /// True when this node carries an execution mark on screen.
  /// </summary>
  [XmlIgnore]
  public bool IsRunHighlighted => HasMarkOfKind(NodeHighlightKind.Running);

  /// <summary>
  /// True when this node carries the focus mark on screen.
  /// </summary>
  [XmlIgnore]
  public bool IsFocusHighlighted => HasMarkOfKind(NodeHighlightKind.Focus);

  /// <summary>
  /// False when no mark applies to this node.
  /// </summary>
  private bool HasMarkOfKind(NodeHighlightKind kind) => CurrentMark.Mark?.Kind == kind;

  // The mark this node should show right now; the flag tells whether it is the final
  // user decision.
  private (NodeHighlight? Mark, bool IsFinalDecision) CurrentMark {
    // Priority order: the final mark on this node, then the approval mark on this node. If either
    // mark exists on any other node, focus is hidden. Only when neither exists does the focus mark
    // count. Example: HighlightTarget set on another node and FocusHighlight on this node gives
    // (null, false).
    get {
      Project? project = Project;
      if (project?.HighlightTarget is NodeHighlight finalMark && finalMark.Node == this)
        return (finalMark, true);
      if (project?.Highlight is NodeHighlight approvalMark && approvalMark.Node == this)
        return (approvalMark, false);
      if (project?.HighlightTarget != null || project?.Highlight != null)
        return (null, false);
      if (project?.FocusHighlight is NodeHighlight focusMark && focusMark.Node == this)
        return (focusMark, false);
      return (null, false);
    }
  }

  [XmlIgnore]
  public Tuple<string?, int> HighlightImageKeyAndSize {
    get {
      // Running and Focus kinds win regardless of which mark carried them; only the remaining
      // approval or final marks fall through to the arrows below.
      var (mark, isFinalDecision) = CurrentMark;
      if (mark == null)
        return new Tuple<string?, int>(string.Empty, 0);
      // Running nodes get a gears icon, focused nodes an update icon, approval nodes an arrow.
      if (mark.Kind == NodeHighlightKind.Running)
        return new Tuple<string?, int>("manufacturing_process_2_gears", 16);
      if (mark.Kind == NodeHighlightKind.Focus)
        return new Tuple<string?, int>("manufacturing_process_2_gears-update", 16);
      // The right arrow appears only on a node with the approval mark while a final target exists
      // elsewhere. A node with the final mark, or with an approval and no final target, gets the
      // left arrow.
      bool removal = isFinalDecision || Project?.HighlightTarget != null;
      return new Tuple<string?, int>(!isFinalDecision && removal ? "action_arrow_right_v2" : "action_arrow_left_v2", 16);
    }
  }

  /// <summary>
  /// The text shown when hovering the highlight icon: the approval first, then the
  /// final decision that follows it.
  /// </summary>
  [XmlIgnore]
  public string? HighlightTooltip {
    get {
      Project? project = Project;
      NodeHighlight? final = project?.HighlightTarget;
      NodeHighlight? approval = project?.Highlight;
      string? finalReason = final != null && final.Node == this ? final.Reason : null;
      string? approvalReason = approval != null && approval.Node == this ? approval.Reason : null;
      // The focus reason is used only when neither a final nor an approval mark exists anywhere in
      // the project, which matches CurrentMark.
      if (final == null && approval == null)
        return project?.FocusHighlight is NodeHighlight focusMark && focusMark.Node == this
            ? focusMark.Reason
            : null;
      // If both marks exist but on other nodes, both reasons are null, so null is returned.
      // Example: approval "A" and final "B" on this node give "A", a newline, then "B".
      if (string.IsNullOrWhiteSpace(finalReason))
        return approvalReason;
      if (string.IsNullOrWhiteSpace(approvalReason))
        return finalReason;
      return approvalReason + Environment.NewLine + finalReason;
    }
  }

  [XmlIgnore]
  public virtual string? ResultTooltip => null;

  [XmlIgnore]
  public string? LayoutTooltip => null;

  public event PropertyChangedEventHandler PropertyChanged;
  /// <summary>
  /// With a context set, the event is posted asynchronously, so handlers run later on that context
  /// rather than before this call returns.
  /// </summary>
  public void UpdateProperty(string propertyName) {
    if (Application.SYNCCONTEXT == null)
      this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    else
      Application.SYNCCONTEXT.Post(_ => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)), null);
  }

  public virtual void UpdateAll() {
    UpdateProperty("DisplayName");
    UpdateProperty("DisplayValue");
    UpdateProperty("DisplayImageBytes");
    UpdateProperty("LargeDisplayImageBytes");

    UpdateProperty("NoteImageKeyAndSize");
    UpdateProperty("NoteTooltip");
  }

  /// <summary>
  /// The parent link is set before insertion; the child is not removed from any earlier parent.
  /// </summary>
  public virtual void AddChild(BaseNodeHandler child) {
    NodeLogger.Info($"Add Node '{child.DisplayName}' as Child of Node '{this.DisplayName}'");
    child.ParentHandler = this;
    Children.Add(child);
  }

  public virtual void AddChildAt(BaseNodeHandler child, int position) {
    NodeLogger.Info($"Add Node '{child.DisplayName}' as Child of Node '{this.DisplayName}' at position {position}");
    child.ParentHandler = this;
    // Insert throws ArgumentOutOfRangeException for a position outside 0..Count.
    Children.Insert(position, child);
  }

  /// <summary>
  /// Matches by reference; returns -1 for a node without a parent.
  /// </summary>
  public int GetChildIndex() {
    int index = 0;
    if (ParentHandler == null)
      return -1;
    foreach (var baseNodeHandler in ParentHandler.Children) {
      if (baseNodeHandler == this)
        return index;
      index++;
    }
    return -1;
  }

  /// <summary>
  /// True when this node is anywhere below nodeHandler, at any depth, not only a direct child.
  /// </summary>
  public bool IsChildOf(BaseNodeHandler nodeHandler) {
    if (nodeHandler.Children.Contains(this))
      return true;
    bool result = false;
    foreach (var baseNodeHandler in nodeHandler.Children) {
      if (IsChildOf(baseNodeHandler)) {
        result = true;
        break;
      }
    }
    return result;
  }

  /// <summary>
  /// Counts this node plus all descendants: a leaf gives 1, a node with two leaf children gives 3.
  /// </summary>
  public int CountNodes() {
    int count = 1;
    foreach (var item in Children) {
      count += item.CountNodes();
    }
    return count;
  }

  /// <summary>
  /// Depth counted from 1: a root gives 1, its child gives 2.
  /// </summary>
  public int CountParents() {
    int count = 1;
    if (ParentHandler != null) {
      count += ParentHandler.CountParents();
    }
    return count;
  }

  public virtual void RemoveSelf() {
    NodeLogger.Info($"Remove Node '{this.DisplayName}'");
    // Each child's RemoveSelf takes it out of this Children list, so iterating from the end keeps
    // the remaining indices valid.
    for (int i = Children.Count - 1; i >= 0; i--) {
      Children[i].RemoveSelf();
    }
    ParentHandler.Children.Remove(this);
  }

  public virtual void CleanUp() {
    NodeLogger.Info($"CleanUp Node '{this.DisplayName}'");
    // Only recurses; nodes stay in the tree.
    for (int i = Children.Count - 1; i >= 0; i--)
      Children[i].CleanUp();
  }

  /// <summary>
  /// Cleans up a copy placed in the tree. Recurses over the copied children.
  /// </summary>
  public virtual void CleanAfterCopy() {
    NodeLogger.Info($"CleanAfterCopy Node '{this.DisplayName}'");
    for (int i = Children.Count - 1; i >= 0; i--)
      Children[i].CleanAfterCopy();
  }

  /// <summary>
  /// Collects display names from this node up to the root, reverses them and joins with "/".
  /// Example: Root &gt; Group &gt; App gives "Root/Group/App".
  /// </summary>
  public string GetPath() {
    List<string> nodes = [];
    GetPath(nodes);

    nodes.Reverse();
    string result = "";
    foreach (string item in nodes)
      result += item + "/";

    result = result.TrimEnd('/');
    return result;
  }

  protected void GetPath(List<string> nodes) {
    nodes.Add(this.DisplayName);
    if (ParentHandler != null)
      ParentHandler.GetPath(nodes);
  }

  public virtual BaseNodeHandler Clone(bool withChildren, bool replaceLocalNodeIDs, bool registerNode) {
    NodeLogger.Debug($"Clone Node '{DisplayName}' (With Children: {withChildren}, Replace IDs: {replaceLocalNodeIDs}, Register: {registerNode}");
    // Deep copy through XML using the same runtime type and extra types. The whole subtree is
    // serialized even when children are dropped afterwards.
    var newNodeHandler = XMLFunctions.StringToObject(XMLFunctions.ObjectToString(this, Application.EXTRA_TYPES), this.GetType(), Application.EXTRA_TYPES) as BaseNodeHandler;
    if (!withChildren) {
      newNodeHandler.Children.Clear();
    }
    // The copy's Project is not serialized, so this node's project is passed in; apps are not
    // registered, and local IDs are replaced only when requested.
    newNodeHandler.RebuildNodesAfterLoad(this.Project, registerApp: false, assignNewLocalIDs: replaceLocalNodeIDs);
    return newNodeHandler;
  }

  /// <summary>
  /// Restores the backed-up results of every frozen app below this node.
  /// </summary>
  public void RestoreResults(bool doAsync = false) {
    // Visits children only, not this node itself. The walk recurses into every child, including
    // frozen apps. A console line is written per restored app only in the synchronous case.
    foreach (var node in Children) {
      if (node is AppNodeHandler appNodeHandler && appNodeHandler.App.IsFrozen) {
        if (!doAsync)
          Console.WriteLine(ConsolePrintHelper.GetConsoleReadyMessageLine($"RestoreResults: {appNodeHandler.DisplayName}",true));
        appNodeHandler.ImportResultBackups(doAsync);
      }
      node.RestoreResults(doAsync);
    }
  }
}
