/*
 * Stores the values assigned to a parameter as value and display text pairs, and later assigns
 * them again, in the same order, to a parameter of another app or app instance. XmlInclude lets
 * XML serialization write and read a ColumnMappingParameterHistory wherever a ParameterHistory is
 * declared.
 */
using OAAppFrame;
using OAAppFrame.GeneralTypes;
using System.Collections.Generic;
using System.Xml.Serialization;
using Database.Columns;
using OAAppFrame.Settings;
using System;
using System.Runtime.Loader;
using Logging = OAAppFrame.Logging;

namespace ApplicationLogic;

/// <summary>
/// This class provides the base for propagating user assigned values of a parameter between apps and/or app instances...
/// </summary>
[Serializable]
[XmlInclude(typeof(ColumnMappingParameterHistory))]
public class ParameterHistory
{
    public List<ParameterSignatures.ValueListItem> _History { get; set; }

    protected ParameterHistory()
    {
    }
    
    public ParameterHistory(ParameterSignatures.BaseParameterSignature parameterSignature)
    {
        _History = new List<ParameterSignatures.ValueListItem>();
        foreach (var assignment in parameterSignature.Assignments)
        {
            // Only ValueAssignment entries are recorded; other kinds of assignment are skipped.
            if (assignment is Assignments.ValueAssignment value)
            {
                var dataObj = assignment.AssignedValue as DataObjects.BaseDataObject;
                AppendHistory(dataObj.Value, dataObj.DisplayValue);
            }
        }
    } 
    
    public void ClearHistory()
    {
        _History.Clear();
    }

    public void AppendHistory(Object value, string displayValue)
    {
        _History.Add(new ParameterSignatures.ValueListItem(displayValue, value));
    }

    /// <summary>
    /// Replaces the whole list with the single given value.
    /// </summary>
    public void OverrideHistory(Object value, string displayValue)
    {
        _History.Clear();
        _History.Add(new ParameterSignatures.ValueListItem(displayValue, value));
    }
    
    public virtual void ApplyHistory(ParameterSignatures.BaseParameterSignature parameter, Project project)
    {
        Logging.TraceEnterMethods();
        foreach (var item in _History)
        {
            // Items are assigned in list order; when AssignValue returns null, that item's display
            // text is not applied.
            var dataObj = parameter.AssignValue(item.Value);
            if (dataObj != null)
            {
                dataObj.DisplayValue = item.DisplayValue;
            }
        }
        Logging.TraceLeaveMethods();
    }
}
