using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ColumnMappingSettings;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tree;
using OAAppFrame;

namespace TelraDor.Providers
{
	/// <summary>
	/// Checks a call that sets the column mapping of an existing tree node. It finds the
	/// column mapping parameter, checks the releases of the session, resolves the mapping as
	/// it stands (or the source a new or replaced mapping is to come from) and checks every
	/// requested row against it, collecting complaints instead of throwing.
	///
	/// Every entry of "columns" describes one row of the mapping, in the order the rows are to
	/// hold: "position" addresses a stored row, counted from 0; an entry without it adds the
	/// column named in "column". A sort mapping takes "sort" per row, an aggregation mapping
	/// takes "aggregate". A stored row left out of the sequence is removed.
	/// </summary>
	internal sealed class ColumnMappingCheck
	{
		/// <summary>How many rows one call may carry.</summary>
		internal const int MaxColumns = 1000;

		/// <summary>The longest column name accepted.</summary>
		internal const int MaxNameLength = 200;

		internal static readonly string[] ColumnFields = new string[] { "position", "column", "sort", "aggregate" };

		/// <summary>
		/// The most messages collected into one answer; further ones are only counted.
		/// </summary>
		private const int MaxReportedComplaints = 40;

		readonly List<string> _complaints = new List<string>();
		int _suppressed;

		/// <summary>
		/// Neither flag is ever reset, so an instance reads the source table and complains about it
		/// at most once.
		/// </summary>
		bool _tableAsked;
		bool _tableComplained;
		Dictionary<string, string> _columnTypes;
		Project _project;

		/// <summary>The complaints collected so far.</summary>
		public IReadOnlyList<string> Complaints => _complaints;

		/// <summary>How many complaints were dropped beyond the reported ones.</summary>
		public int SuppressedComplaints => _suppressed;

		/// <summary>The column mapping parameter the call addresses. Null until Run has found it.</summary>
		public ColumnMappingParameterSignature Signature { get; private set; }

		/// <summary>How many rows the mapping holds before anything is changed. Zero when there is no mapping yet.</summary>
		public int ExistingCount { get; private set; }

		/// <summary>A fingerprint of the mapping as it stands now: column names and their stored settings, in order.</summary>
		public string ExistingFingerprint { get; private set; }

		/// <summary>The column mapping the parameter holds now, or null when it has none.</summary>
		public ColumnMappingDataObject Mapping { get; private set; }

		/// <summary>The source the mapping is to come from, resolved by this call; null when the stored source is kept.</summary>
		public OaxTableSource NewSource { get; private set; }

		/// <summary>Whether the stored mapping is replaced by one on <see cref="NewSource"/>.</summary>
		public bool Replacing { get; private set; }

		/// <summary>The checked rows of the new mapping, in the order given.</summary>
		public List<OaxCheckedMappingColumn> Accepted { get; } = new List<OaxCheckedMappingColumn>();

		/// <summary>How the entries are read: as a plain selection, a sort mapping or an aggregation mapping.</summary>
		public OaxColumnMappingMode Mode { get; private set; }

		/// <summary>How many rows are added - those named without a <c>position</c>.</summary>
		public int RowsAdded => Accepted.Count(column => column.IsNew);

		/// <summary>How many stored rows are not addressed by any entry and so disappear.</summary>
		public int RowsRemoved { get; private set; }

		/// <summary>Columns that a selection names more than once.</summary>
		public List<string> DuplicateSelections { get; } = new List<string>();

		/// <summary>Settings of other modes found on the stored rows that are kept.</summary>
		public List<string> ForeignSettings { get; } = new List<string>();

		/// <summary>The parameter's <c>MinColumns</c>, set when the call carries fewer rows than that.</summary>
		public int? BelowMinColumns { get; private set; }

		/// <summary>Checks one call, in three steps that must happen in this order - everything after the first needs the parameter's signature, and everything after the second needs its current rows.</summary>
		public void Run(
			OaxProjectAccess access,
			AppNodeHandler subject,
			string parameterName,
			IReadOnlyList<OaxToolArguments> columns,
			string sourceNodeId,
			string sourceResultName,
			bool replaceMapping)
		{
			// Kept for reading a newly named source. A stored mapping reads its table through its
			// own project.
			_project = access?.Project;

			BaseApp app = subject?.App;
			if (app == null)
			{
				Complain("This node has no app, so it has no parameters to set a column mapping on.");
				return;
			}

			// Run stops at the first failing step, and Signature stays null when the parameter is
			// not accepted.
			if (!FindParameter(app, parameterName))
			{
				return;
			}

			// A mapping needs the column NAMES and the parameter VALUES together.
			if (!ReleasesAllow(access))
			{
				return;
			}

			List<ColumnMappingSettings> existing = ResolveExisting(
				access, subject, parameterName, sourceNodeId, sourceResultName, replaceMapping);
			if (existing == null)
			{
				return;
			}

			ExistingCount = existing.Count;
			// Each row shows only its first setting, in the order filter, sort, aggregate, import.
			// Rows Region (sorted) and City (no setting) give "Region:sort:X|City:none", where X
			// is the stored direction.
			ExistingFingerprint = string.Join("|", existing.Select(settings =>
				settings.ColumnName + ":" + SettingFingerprintOf(settings)));

			// Replacing the mapping throws every stored row away, so a position would address
			// a row of the table the mapping is leaving.
			if (Replacing)
			{
				// One complaint covers the whole call, so the loop stops at the first entry with a
				// position. The entries are still checked one by one further down.
				for (int n = 0; n < (columns?.Count ?? 0); n++)
				{
					if (columns[n] != null && columns[n].Has("position"))
					{
						Complain("'replaceMapping' throws the stored mapping away, so no entry may carry a 'position': those numbers address the rows of the table the mapping is leaving. Send every column of the new table as an addition, with 'column' and no 'position'.");
						break;
					}
				}
			}

			if ((columns?.Count ?? 0) == 0)
			{
				// Nothing named at all - the mapping is being cleared, which only a parameter
				// without a minimum allows.
				if (Signature.MinColumns > 0)
				{
					Complain($"This call carries no rows in 'columns' - the field is empty or absent. A column mapping is not emptied here: this tool says which columns the parameter should hold, and '{parameterName}' needs at least {Signature.MinColumns} of them. "
						+ "Send the rows the mapping is to hold, or ask the user to clear the parameter in its dialog.");
					return;
				}
				// Clearing leaves Accepted empty and counts every stored row as removed.
				RowsRemoved = ExistingCount;
				return;
			}

			// Too many rows is recorded, but the entries are still checked, so the answer names
			// their faults as well.
			if (columns.Count > Signature.MaxColumns)
			{
				Complain($"'{parameterName}' takes at most {Signature.MaxColumns} " +
					$"{(Signature.MaxColumns == 1 ? "column" : "columns")}, and this call carries {columns.Count}.");
			}

			HashSet<int> seenPositions = new HashSet<int>();
			Dictionary<string, int> seenNames = new Dictionary<string, int>(StringComparer.Ordinal);
			int index = 0;
			foreach (OaxToolArguments fields in columns)
			{
				string where = $"columns[{index}]";
				index++;
				// A faulty entry becomes a complaint and the loop moves on, so one call reports
				// every bad entry instead of stopping at the first.
				try
				{
					CheckColumn(where, fields, parameterName, existing, seenPositions, seenNames);
				}
				catch (OaxArgumentException problem)
				{
					Complain(problem.Message);
				}
			}

			// Only positions that passed the range and repeat checks are in seenPositions, so a
			// stored row counts as removed unless a valid entry addressed it. With 5 stored rows
			// and entries at positions 0, 2 and 9, position 9 is rejected and 3 rows count as
			// removed. Every position held is below ExistingCount and held once, so the floor at
			// zero never applies.
			RowsRemoved = Math.Max(0, ExistingCount - seenPositions.Count);

			// This is not a complaint; the shortfall is only recorded for the caller. An empty
			// call never reaches this point when a minimum exists.
			if (columns.Count < Signature.MinColumns)
			{
				BelowMinColumns = Signature.MinColumns;
			}
		}

		bool FindParameter(BaseApp app, string parameterName)
		{
			BaseParameterSignature parameter = ParameterAssignmentCheck.FindSignature(app, parameterName);
			if (parameter == null)
			{
				Complain($"'{parameterName}' is not a parameter of this node. Read the parameter names from oax_get_project_node; they are case sensitive matches of what it reports.");
				return false;
			}

			// The type must match exactly, so a subclass of the signature is turned away.
			if (parameter.GetType() != typeof(ColumnMappingParameterSignature))
			{
				Complain($"'{parameterName}' is not a column mapping; it holds {ParameterAssignmentCheck.TypeNameOf(parameter)}. Set that kind of parameter with oax_set_parameters.");
				return false;
			}
			ColumnMappingParameterSignature signature = (ColumnMappingParameterSignature)parameter;

			// These checks run in this order, so a parameter that is both a filter and
			// confidential gets the filter message.
			if (signature.CanFilter)
			{
				Complain($"'{parameterName}' is a column mapping in FILTER mode, and a filter is not what this tool writes: its conditions go through oax_set_filter, or single ones through oax_set_filter_conditions. oax_get_project_node reports which mode a parameter is in, in its 'mode' field.");
				return false;
			}

			// A pure import mapping goes through oax_set_import_mapping; one that also sorts or
			// aggregates stays here.
			if (signature.IsImportMapping && !signature.CanSort && !signature.CanAggregate)
			{
				Complain($"'{parameterName}' is a column mapping in IMPORT mode, and that is not what this tool writes: the target names, types and formats of its columns go through oax_set_import_mapping. oax_get_project_node reports which mode a parameter is in, in its 'mode' field.");
				return false;
			}

			if (signature.IsSensible)
			{
				Complain($"'{parameterName}' is marked confidential. Its content is not read out here and not written here either - the user sets it in the application.");
				return false;
			}

			if (signature.IsHidden)
			{
				Complain($"'{parameterName}' is hidden: the app fills it itself, and the dialog does not show it. Setting it from outside would overwrite what the app computed.");
				return false;
			}

			Signature = signature;
			// CanSort is tested first, so a signature that can both sort and aggregate is read as
			// a sort mapping.
			Mode = signature.CanSort
				? OaxColumnMappingMode.Sort
				: signature.CanAggregate
					? OaxColumnMappingMode.Aggregation
					: OaxColumnMappingMode.Selection;
			return true;
		}

		/// <summary>
		/// A column mapping names the columns a step works on and replaces the rows that are
		/// there, so it needs both the column names and the parameter values released.
		/// </summary>
		private bool ReleasesAllow(OaxProjectAccess access)
		{
			// Each release is a flag that must be fully set. A null access counts as no release at
			// all.
			OaxReleaseLevel levels = access?.Levels ?? OaxReleaseLevel.None;
			bool releasedValues = (levels & OaxReleaseLevel.ParameterValues) == OaxReleaseLevel.ParameterValues;
			bool releasedNames = (levels & OaxReleaseLevel.ColumnNames) == OaxReleaseLevel.ColumnNames;

			if (releasedValues && releasedNames)
			{
				return true;
			}

			string missing = !releasedValues && !releasedNames
				? "neither the parameter values nor the column names are released"
				: !releasedValues
					? "the PARAMETER VALUES are not released"
					: "the COLUMN NAMES are not released";
			Complain("A column mapping cannot be checked with the releases in force: " + missing + ". It names the columns a step works on and replaces the rows that are there, so it needs both. Ask the user to switch on what is missing for this session, or describe the change to them and let them make it in the parameter dialog.");
			return false;
		}

		/// <summary>
		/// What the parameter is pointed at already: the first value assignment that holds a
		/// column mapping. Returns the stored rows over all lanes, an empty list when a new
		/// mapping is created or the stored one is replaced, or null after a complaint.
		/// </summary>
		private List<ColumnMappingSettings> ResolveExisting(
			OaxProjectAccess access,
			AppNodeHandler subject,
			string parameterName,
			string sourceNodeId,
			string sourceResultName,
			bool replaceMapping)
		{
			// Only the first value assignment that holds a column mapping is used, and later ones
			// are ignored. Null assignments give no mapping.
			Mapping = ((IEnumerable<BaseAssignment>)Signature.Assignments)?
				.OfType<ValueAssignment>()
				.Select(assignment => assignment.DataObject as ColumnMappingDataObject)
				.FirstOrDefault(candidate => candidate != null);

			if (Mapping == null)
			{
				if (replaceMapping)
				{
					Complain($"'{parameterName}' has no column mapping, so there is nothing to replace. "
						+ "Leave 'replaceMapping' out: with 'fromNode' and 'fromResult' this call creates the mapping and sets its columns in one go, which is the outcome you are asking for.");
					return null;
				}
				if (string.IsNullOrWhiteSpace(sourceNodeId))
				{
					Complain($"'{parameterName}' has no column mapping yet, so there is no source table to pick columns from. "
						+ "Name one with 'fromNode' and 'fromResult' and this call creates the mapping along with the columns - "
						+ "or the user links a source table in the parameter dialog, or it comes with the step when it is inserted.");
					return null;
				}

				// With no stored mapping the named source is resolved here and the stored list is
				// empty, so every entry has to be an addition.
				NewSource = TableSourceCheck.Resolve(
					access, subject, parameterName, sourceNodeId, sourceResultName, Complain);
				if (NewSource == null)
				{
					return null;
				}
				return new List<ColumnMappingSettings>();
			}

			if (replaceMapping && string.IsNullOrWhiteSpace(sourceNodeId))
			{
				Complain($"'replaceMapping' asks for the mapping of '{parameterName}' to be rebuilt, but no source table is named. "
					+ "Send 'fromNode' and 'fromResult' beside it. To keep the source it has and only change its columns, leave 'replaceMapping' out - that is what this call does by default.");
				return null;
			}

			// Without "replaceMapping", a mapping that exists is not pointed at another source.
			if (!string.IsNullOrWhiteSpace(sourceNodeId) && !replaceMapping)
			{
				Complain($"'{parameterName}' already has a column mapping. To keep it and change only its columns, leave 'fromNode' and 'fromResult' out. "
					+ "To point it at a DIFFERENT table, send 'replaceMapping': true beside them together with the COMPLETE set of columns of the new table, none of them carrying a 'position' - the stored rows belong to the table it is leaving and cannot be addressed. Everything the mapping holds now is discarded then.");
				return null;
			}

			// With "replaceMapping" the named source becomes the new source of the mapping.
			if (replaceMapping)
			{
				// The stored rows are still returned below, so ExistingCount and RowsRemoved count
				// them when replacing.
				NewSource = TableSourceCheck.Resolve(
					access, subject, parameterName, sourceNodeId, sourceResultName, Complain);
				if (NewSource == null)
				{
					return null;
				}
				Replacing = true;
			}

			// Positions index this flattened list. Lanes are walked in order and null lanes and
			// null rows are skipped, so lanes [A, B] and [C] give C position 2, and a row's
			// position depends on every lane before it.
			List<ColumnMappingSettings> lanes = new List<ColumnMappingSettings>();
			List<List<ColumnMappingSettings>> columnLanes = Mapping?.ColumnLanes;
			if (columnLanes != null)
			{
				foreach (List<ColumnMappingSettings> lane in columnLanes)
				{
					foreach (ColumnMappingSettings settings in lane ?? new List<ColumnMappingSettings>())
					{
						if (settings != null)
						{
							lanes.Add(settings);
						}
					}
				}
			}
			return lanes;
		}

		private void CheckColumn(
			string where,
			OaxToolArguments fields,
			string parameterName,
			List<ColumnMappingSettings> existing,
			HashSet<int> seenPositions,
			Dictionary<string, int> seenNames)
		{
			// Whether the "position" field is present is what decides, so an entry is an addition
			// exactly when it lacks that field.
			bool isNew = !fields.Has("position");
			ColumnMappingSettings stored = null;

			int position = -1;
			if (!isNew)
			{
				// Reading the position may throw an OaxArgumentException. Run catches it and
				// records its message for this entry.
				position = fields.GetInt("position", -1, 0, 999);

				if (position >= existing.Count)
				{
					Complain(
						$"{where} addresses position {position}, and the mapping has {existing.Count} row(s)"
						+ (existing.Count > 0 ? $" (0 to {existing.Count - 1})" : string.Empty)
						+ ". Read the mapping again with oax_get_project_node - the positions are those of that reading and of no other. To ADD a column, leave 'position' out and send 'column' with its name.");
					return;
				}
				if (!seenPositions.Add(position))
				{
					Complain(
						$"{where} addresses position {position} a second time. Each stored row is "
						+ "named once - a row that appeared twice would have to become two different things. To have the same column twice, send one entry with 'position' and one without.");
					return;
				}
				// The stored row is carried into the result so that its previous sort and
				// aggregate can be reported.
				stored = existing[position];
			}

			string column = CheckColumnName(where, fields, isNew, position, stored);
			if (column == null)
			{
				return;
			}

			string sort = null;
			string aggregate = null;
			OaxAggregateFamily? family = null;
			Type settingsType = null;

			switch (Mode)
			{
				case OaxColumnMappingMode.Selection:
					// A plain selection has no per-column settings at all.
					if (fields.Has("sort") || fields.Has("aggregate"))
					{
						Complain($"{where} sends {(fields.Has("sort") ? "'sort'" : "'aggregate'")}, and '{parameterName}' is a plain column SELECTION - it takes column names and nothing else. "
							+ "oax_get_project_node reports the mode of a parameter in its 'mode' field; this one is 'selection'.");
						return;
					}
					break;

				case OaxColumnMappingMode.Sort:
					if (fields.Has("aggregate"))
					{
						Complain($"{where} sends 'aggregate', and '{parameterName}' is a SORT mapping. Send 'sort' with 'Ascending' or 'Descending' instead.");
						return;
					}

					sort = CheckSort(where, fields, isNew, stored);
					if (sort == null)
					{
						return;
					}
					break;

				case OaxColumnMappingMode.Aggregation:
					if (fields.Has("sort"))
					{
						Complain($"{where} sends 'sort', and '{parameterName}' is an AGGREGATION mapping. Send 'aggregate' with the function this column is to be summarised by instead.");
						return;
					}

					(aggregate, family, settingsType) = CheckAggregate(where, fields, isNew, stored, column);
					if (aggregate == null)
					{
						return;
					}
					break;
			}

			// In a selection, a column named twice is recorded once.
			if (Mode == OaxColumnMappingMode.Selection
				&& seenNames.ContainsKey(column)
				&& !DuplicateSelections.Contains(column, StringComparer.Ordinal))
			{
				DuplicateSelections.Add(column);
			}

			// Settings OTHER modes put on the mapping - tallied only, since what to do with them
			// is a decision about the whole mapping rather than one column.
			if (stored != null)
			{
				// Only stored rows can carry settings of other modes; an added row has none yet.
				string foreign = ForeignSettingOn(stored);
				if (foreign != null && !ForeignSettings.Contains(foreign, StringComparer.Ordinal))
				{
					ForeignSettings.Add(foreign);
				}
			}

			// TryAdd keeps the index of the first occurrence, and a repeat leaves it unchanged.
			seenNames.TryAdd(column, seenNames.Count);
			Accepted.Add(new OaxCheckedMappingColumn
			{
				Position = isNew ? null : position,
				Column = column,
				Sort = sort,
				Aggregate = aggregate,
				Family = family,
				AggregateSettingsType = settingsType,
				Stored = stored,

				// What was stored on the row before.
				PreviousSort = stored?.HasSortSettings == true ? stored.SortSettings.Mode.ToString() : null,
				PreviousAggregate = stored?.HasAggregateSettings == true
					? ColumnMappingAggregates.NameOf(stored.AggregateSettings) : null,
			});
		}

		/// <summary>
		/// <c>position</c> addresses an existing row; <c>column</c> names the column. For an
		/// existing row the name must match the stored one: a row is never repointed at another
		/// column from here, because whatever is set on it would move along.
		/// </summary>
		private string CheckColumnName(
			string where,
			OaxToolArguments fields,
			bool isNew,
			int position,
			ColumnMappingSettings stored)
		{
			// For a stored row 'column' is optional, and leaving it out keeps the stored name.
			string named = fields.Has("column")
				? fields.GetString("column", MaxNameLength)
				: null;

			if (isNew)
			{
				if (string.IsNullOrWhiteSpace(named))
				{
					Complain(where + " carries neither 'position' nor 'column'. A row with no 'position' is one to be ADDED, and an added row has to say which column it is about.");
					return null;
				}
				return CheckColumnExists(where, named) ? named : null;
			}

			string name = stored.ColumnName;
			if (string.IsNullOrWhiteSpace(name))
			{
				Complain($"{where} addresses position {position}, and that stored row names no column at " +
					$"all. That is a defect in the mapping rather than something this call did, and it cannot be written forward. "
					+ "Ask the user to open the parameter dialog of this step, where confirming it removes such a row, or leave this entry out to drop it.");
				return null;
			}

			// The names are compared ordinally, case included.
			if (named != null && !string.Equals(named, name, StringComparison.Ordinal))
			{
				Complain($"{where} addresses position {position}, which is stored as the column " +
					$"'{name}', but sends the column name '{named}'. A row cannot be pointed " +
					"at another column: whatever is set on it would move along, and it may not even be a valid setting for the new column's type. Leave this entry out to drop the row, and add another entry without 'position' for the column you want.");
				return null;
			}

			return name;
		}

		private string CheckSort(string where, OaxToolArguments fields, bool isNew, ColumnMappingSettings stored)
		{
			if (!fields.Has("sort"))
			{
				if (isNew)
				{
					Complain($"{where} adds a column to a SORT mapping without saying how it is to be sorted. Send 'sort' with 'Ascending' or 'Descending' - there is no default here, because a column quietly sorted one way reads as if somebody had chosen it.");
					return null;
				}
				// When the entry leaves 'sort' out, the stored direction is kept.
				if (stored.HasSortSettings)
				{
					return stored.SortSettings.Mode.ToString();
				}
				Complain($"{where} sends no 'sort', and the stored row has no sort direction either. Send 'sort' with 'Ascending' or 'Descending'.");
				return null;
			}

			string sort = fields.GetString("sort", MaxNameLength);

			// Exactly equal, case included.
			if (!ColumnMappingAggregates.SortModes.Contains(sort, StringComparer.Ordinal))
			{
				Complain($"{where} sends the sort direction '{sort}', which is not one of the two there " +
					"are: " + string.Join(", ", ColumnMappingAggregates.SortModes) + " - spelled exactly "
					+ "like that, as oax_get_project_node reports them.");
				return null;
			}
			return sort;
		}

		private (string Aggregate, OaxAggregateFamily? Family, Type SettingsType) CheckAggregate(
			string where,
			OaxToolArguments fields,
			bool isNew,
			ColumnMappingSettings stored,
			string column)
		{
			// A stored aggregate decides the family and settings type, so a kept row is checked
			// without reading the source table. That is why changing kept rows works while the
			// source cannot be read. Only an added row, or a stored row without an aggregate, asks
			// for the column's type.
			OaxAggregateFamily? family = stored?.HasAggregateSettings == true
				? ColumnMappingAggregates.FamilyOf(stored.AggregateSettings)
				: null;

			Type settingsType = family == null ? null : stored.AggregateSettings.GetType();

			if (family == null)
			{
				string wrongType = ColumnTypeOf(column, where);
				if (wrongType == null)
				{
					return (null, null, null);
				}

				family = ColumnMappingAggregates.FamilyOfColumnType(wrongType);
				if (family == null)
				{
					Complain($"{where} names the column '{column}', whose type ({wrongType}) cannot be " +
						"aggregated by this instance.");
					return (null, null, null);
				}
				settingsType = ColumnMappingAggregates.SettingsTypeOfColumnType(wrongType);
			}

			if (!fields.Has("aggregate"))
			{
				if (isNew)
				{
					Complain($"{where} adds the column '{column}' to an AGGREGATION mapping without saying how it is to be summarised. Send 'aggregate' with one of: " +
						string.Join(", ", ColumnMappingAggregates.ValuesOf(family.Value)) + ".");
					return (null, null, null);
				}

				// When the family came from the column type, the stored row holds no aggregate, so
				// kept is null and the entry must send its own 'aggregate'.
				string kept = stored.HasAggregateSettings
					? ColumnMappingAggregates.NameOf(stored.AggregateSettings)
					: null;
				if (kept == null)
				{
					Complain($"{where} sends no 'aggregate', and the stored row for '{column}' holds no " +
						"aggregate function either - so there is nothing to keep. Send 'aggregate' with one of: " +
						string.Join(", ", ColumnMappingAggregates.ValuesOf(family.Value)) + ".");
					return (null, null, null);
				}
				return (kept, family, settingsType);
			}

			string aggregate = fields.GetString("aggregate", MaxNameLength);
			if (!ColumnMappingAggregates.Allows(family.Value, aggregate))
			{
				Complain($"{where} sends the aggregate function '{aggregate}', which the " +
					$"{ColumnMappingAggregates.Readable(family.Value)} family does not offer for " +
					$"'{column}'. The ones it does: {string.Join(", ", ColumnMappingAggregates.ValuesOf(family.Value))}.");
				return (null, null, null);
			}
			return (aggregate, family, settingsType);
		}

		private bool CheckColumnExists(string where, string column)
		{
			string type = ColumnTypeOf(column, where);
			if (type == null)
			{
				return false;
			}
			// The column type restriction is checked only for added columns. A kept row keeps its
			// column whatever that column's type.
			if (!FilterAssignmentCheck.AllowedByParameter(Signature.AllowedColumnType, type))
			{
				Complain($"{where} names the column '{column}', which is of type {type}, and this " +
					$"parameter takes {Signature.AllowedColumnType} columns.");
				return false;
			}
			return true;
		}

		/// <summary>
		/// The type of <paramref name="column"/> in the source this parameter is pointed at, or
		/// null when it cannot be determined (with a complaint saying why).
		/// </summary>
		private string ColumnTypeOf(string column, string where)
		{
			Dictionary<string, string> types = ColumnTypes();
			// After the first failure nothing more is said about the table (see
			// ComplainAboutTable), so later entries that need a type are dropped without a message
			// of their own.
			if (types == null)
			{
				return null;
			}
			if (types.TryGetValue(column, out string found) && found != null)
			{
				return found;
			}
			Complain($"{where} names the column '{column}', and the source table of this parameter has " +
				(types.Count == 0 ? "no readable columns." : "no column of that name. Its columns are: " + ColumnList(types) + ".") +
				" Column names are case sensitive, and they are the names of the SOURCE table - oax_get_project_node reports them for the result of the step above.");
			return null;
		}

		/// <summary>
		/// The columns of the table the parameter reads, with their types, asked from the session
		/// once. Null - with a complaint beside every call that needs the answer - when the source
		/// cannot be read.
		/// </summary>
		/// <remarks>
		/// A parameter that already has its source reads the columns of THAT source. One THIS
		/// call is about to point it at is read from the source the call names.
		/// </remarks>
		private Dictionary<string, string> ColumnTypes()
		{
			// The answer is cached even when it is null, and _tableAsked is set before the read,
			// so a source that cannot be read is asked for only once per check.
			if (_tableAsked)
			{
				return _columnTypes;
			}
			_tableAsked = true;

			// A new or replaced mapping takes its columns from the resolved source, read through
			// the session's project. Otherwise the columns come from the stored mapping's table,
			// through the mapping's own project.
			if (Mapping == null || NewSource != null)
			{
				_columnTypes = FilterAssignmentCheck.ColumnTypesOf(_project, NewSource?.TableName);
				// A table with no columns is treated the same as one that cannot be read.
				if (_columnTypes == null || _columnTypes.Count == 0)
				{
					ComplainAboutTable("The source table named for this parameter cannot be read, although " +
						"the step it comes from reports it. Ask the user to run that step again before this " +
						"call is repeated.");
					_columnTypes = null;
				}
				return _columnTypes;
			}

			string sourceTable;
			// A TableName read that throws is handled like an absent table.
			try
			{
				sourceTable = Mapping.TableName;
			}
			catch (Exception)
			{
				sourceTable = null;
			}

			if (string.IsNullOrEmpty(sourceTable))
			{
				// Whether a link exists at all is what decides the complaint.
				bool hasLink = !string.IsNullOrEmpty(Mapping?.Reference?.NodeID);
				ComplainAboutTable(hasLink
					? "The source table of this parameter is linked but does not exist yet: the step it " +
						"comes from has not run. Ask the user to run that step first - until then there are " +
						"no columns to pick from, so no column can be ADDED. Changing, removing and reordering " +
						"the columns that are already there needs no source table and works now."
					: "This parameter has no source table linked, so there are no columns to pick from. The " +
						"user links one in the parameter dialog, or it comes with the step when it is " +
						"inserted - no tool here can link it.");
				return null;
			}

			_columnTypes = FilterAssignmentCheck.ColumnTypesOf(Mapping.Project, sourceTable);
			if (_columnTypes == null || _columnTypes.Count == 0)
			{
				ComplainAboutTable("The source table of this parameter cannot be read, which is the normal " +
					"state before the step above has run. Ask the user to run that step first - until then " +
					"no column can be ADDED. Changing, removing and reordering the columns that are already " +
					"there needs no source table and works now.");
				_columnTypes = null;
			}
			return _columnTypes;
		}

		/// <summary>Complains about the source table only once per check.</summary>
		private void ComplainAboutTable(string what)
		{
			if (_tableComplained)
			{
				return;
			}
			_tableComplained = true;
			Complain(what);
		}

		private static string ColumnList(Dictionary<string, string> types)
		{
			// The complaint limit also caps how many names are listed: 55 columns show 40 names
			// and "... and 15 more". The names appear in the dictionary's enumeration order.
			IEnumerable<string> shown = types.Keys.Take(MaxReportedComplaints);
			string listed = string.Join(", ", shown);
			if (types.Count <= MaxReportedComplaints)
			{
				return listed;
			}
			return $"{listed}, ... and {types.Count - MaxReportedComplaints} more";
		}

		private static string SettingFingerprintOf(ColumnMappingSettings settings)
		{
			if (settings.HasFilterSettings)
			{
				return "filter";
			}
			if (settings.HasSortSettings)
			{
				return $"sort:{settings.SortSettings.Mode}";
			}
			if (settings.HasAggregateSettings)
			{
				return "aggregate:" + ColumnMappingAggregates.NameOf(settings.AggregateSettings);
			}
			if (settings.HasImportMappingSettings)
			{
				return "import";
			}
			return "none";
		}

		private string ForeignSettingOn(ColumnMappingSettings settings)
		{
			if (settings.HasFilterSettings)
			{
				return "a filter";
			}
			if (settings.HasImportMappingSettings)
			{
				return "an import conversion";
			}
			if (settings.HasSortSettings && Mode != OaxColumnMappingMode.Sort)
			{
				return "a sort direction";
			}
			if (settings.HasAggregateSettings && Mode != OaxColumnMappingMode.Aggregation)
			{
				return "an aggregate function";
			}
			return null;
		}

		/// <summary>Records a complaint, with line breaks turned into spaces; beyond the limit it is only counted.</summary>
		void Complain(string what)
		{
			// Past 40 messages only the count grows, and SuppressedComplaints tells the caller how
			// many were left out.
			if (_complaints.Count >= MaxReportedComplaints)
			{
				_suppressed++;
				return;
			}
			// Line breaks become spaces so each complaint stays on one line. A null message is
			// kept as an empty one.
			_complaints.Add(what?.Replace('\r', ' ').Replace('\n', ' ') ?? string.Empty);
		}
	}
}
