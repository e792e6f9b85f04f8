/*
 * Remembers the lanes of a column-mapping assignment and later rebuilds them against the columns
 * that currently exist in the target table. The constructor takes the lanes from the signature's
 * assignments. ApplyHistory looks up each remembered column's handler type in the current table
 * and keeps a clone of its settings only if the column still exists and its aggregate settings fit
 * that type. Long and decimal columns may swap their aggregate settings. If nothing survives, the
 * assignment's previous lanes are put back.
 */
using OAAppFrame;
using OAAppFrame.GeneralTypes;
using System.Xml.Serialization;
using Database.Columns;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects;
using System.Collections.Generic;

using System;
using System.Runtime.Loader;
using ApplicationLogic.DataObjects.ColumnMappingSettings;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates;
using System.Linq;
using ApplicationLogic.Assignments;
using Logging = OAAppFrame.Logging;

namespace ApplicationLogic;

[Serializable]
public class ColumnMappingParameterHistory : ParameterHistory
{
    /// <summary>
    /// Each inner list is one lane of column settings; the outer order is kept when the lanes are
    /// rebuilt.
    /// </summary>
    public List<List<ColumnMappingSettings>> LaneHistory { get; set; }

    protected ColumnMappingParameterHistory()
    {
    }
    
    public ColumnMappingParameterHistory(BaseParameterSignature parameterSignature)
    {
        // If several assignments hold a ColumnMappingDataObject, the last one wins; if none does,
        // LaneHistory stays null and ApplyHistory leaves the assignment unchanged.
        foreach (var assignment in parameterSignature.Assignments)
        {
            if (assignment.AssignedValue is ColumnMappingDataObject mapDO)
            {
                LaneHistory = mapDO.ColumnLanes;
            }
        }        
    } 

    /// <summary>
    /// Only seven exact pairs of column handler type and aggregate settings type match; any other
    /// pair, including long with decimal, returns false.
    /// </summary>
    private bool IsColumnTypeAggregateSettingsMatch(Type colType, BaseAggregateSettings settings)
    {
        if (colType == typeof(DecimalColumnHandler) && settings is DecimalAggregateSettings)
        {
            return true;
        }
        if (colType == typeof(LongColumnHandler) && settings is LongAggregateSettings)
        {
            return true;
        }
        if (colType == typeof(StringColumnHandler) && settings is TextAggregateSettings)
        {
            return true;
        }
        if (colType == typeof(BoolColumnHandler) && settings is BoolAggregateSettings)
        {
            return true;
        }
        if (colType == typeof(GuidColumnHandler) && settings is GuidAggregateSettings)
        {
            return true;
        }
        if (colType == typeof(DateColumnHandler) && settings is DateAggregateSettings)
        {
            return true;
        }
        if (colType == typeof(TimeColumnHandler) && settings is TimeAggregateSettings)
        {
            return true;
        }
        return false;
    }

    // HACK: just make it so data conversion for long -> decimal and decimal -> long works. That's all that's needed I think...
    private ColumnMappingSettings GetConvertedColumnMappingSettingsClone(Type colType, ColumnMappingSettings settings)
    {
        // The clone is changed rather than the stored settings, so the history keeps its own
        // aggregate type for later applications.
        var newSettings = settings.Clone();
        if (colType == typeof(LongColumnHandler))
        {
            // For example, a decimal aggregate remembered for a column that is now a long column
            // becomes LongAggregateSettings carrying the same Aggregate value.
            if (settings.AggregateSettings is DecimalAggregateSettings decAggr)
            {
                newSettings.AggregateSettings = new LongAggregateSettings() { Aggregate = decAggr.Aggregate };
            }
        }
        else if (colType == typeof(DecimalColumnHandler))
        {
            if (settings.AggregateSettings is LongAggregateSettings longAggr)
            {
                newSettings.AggregateSettings = new DecimalAggregateSettings() { Aggregate = longAggr.Aggregate };
            }
        }
        return newSettings;
    }

    private ColumnMappingSettings GetColumnMappingSettingsClone(Type colType, ColumnMappingSettings settings)
    {        
        // Settings without aggregate settings are always cloned as they are, whatever the column
        // type.
        if (!settings.HasAggregateSettings || IsColumnTypeAggregateSettingsMatch(colType, settings.AggregateSettings))
        {
            return settings.Clone();
        }
        // Handle converted types: this simply maintains old functionality from previous versions where long and decimal are converted freely
        // aggregate settings are retained...
        else if ((colType == typeof(LongColumnHandler) || colType == typeof(DecimalColumnHandler))
            && (settings.AggregateSettings is LongAggregateSettings || settings.AggregateSettings is DecimalAggregateSettings))
        {
            return GetConvertedColumnMappingSettingsClone(colType, settings);
        }
        // Null means the entry cannot be used, for example TextAggregateSettings on a column whose
        // handler is DateColumnHandler; ApplyHistory then drops it.
        return null;
    }        

    public override void ApplyHistory(BaseParameterSignature parameter, Project project)
    {
        Logging.TraceEnterMethods();
        // Only the first assignment is inspected.
        if (parameter.Assignments.Count > 0)
        {
            if (parameter.Assignments[0].AssignedValue is ColumnMappingDataObject colMapDO)
            {
                if (project.Database.TableExists(colMapDO.TableName))
                {
                    // Maps each column name to its handler type, which is passed on as colType.
                    var colDict = project.Database.GetTable(colMapDO.TableName).GetColumnTypeDict();
                    // Without remembered lanes the current mapping is left untouched.
                    if (LaneHistory == null)
                    {
                        return;
                    }
                    // The current lanes are kept aside so they can be restored if the rebuild
                    // produces no lanes at all.
                    var backupLanes = colMapDO.ColumnLanes;
                    // clear set colMapDO
                    colMapDO.ColumnLanes = new List<List<ColumnMappingSettings>>();
                    foreach (var lane in LaneHistory)
                    {
                        var newLane = new List<ColumnMappingSettings>();
                        foreach (var settings in lane)
                        {
                            // Settings for columns that no longer exist in the table are skipped.
                            if (colDict.ContainsKey(settings.ColumnName))
                            {
                                var newSettings = GetColumnMappingSettingsClone(colDict[settings.ColumnName], settings);
                                if (newSettings != null)
                                {
                                    // Each kept clone is rebuilt against the current project
                                    // before it is added.
                                    newSettings.RebuildAfterLoad(project);
                                    newLane.Add(newSettings);
                                }
                            }
                        }
                        // Empty lanes are dropped, so the lane count can shrink: remembered lanes
                        // [[A,B],[C]] with only column A left give [[A]].
                        if (newLane.Count > 0)
                        {
                            colMapDO.ColumnLanes.Add(newLane);
                        }
                    }
                    // The earlier lanes come back only when every lane was dropped; a partial
                    // rebuild replaces them.
                    if (colMapDO.ColumnLanes.Count == 0)
                    {
                        colMapDO.ColumnLanes = backupLanes;
                    }
                }
            }
        }
        Logging.TraceLeaveMethods();
    }
}
