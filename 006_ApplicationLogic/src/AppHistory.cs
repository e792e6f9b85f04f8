/*
 * Keeps, per app, the remembered assignments of those parameters whose signature sets
 * UseAssignmentHistory, keyed first by the app's GlobalID and then by parameter name. AppHistory
 * builds its dictionary from a BaseApp's signatures, giving column-mapping signatures a
 * ColumnMappingParameterHistory and all others a plain ParameterHistory. AppHistoryHandler holds
 * one AppHistory per app and stores a new one only when it actually contains parameter histories.
 * RemoveEmptyHistories repairs and prunes the handler after loading.
 */
using OAAppFrame;
using OAAppFrame.GeneralTypes;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects;
using System.Collections.Generic;

using Database.Columns;
using System;
using System.Runtime.Loader;
using ApplicationLogic.DataObjects.ColumnMappingSettings;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates;
using System.Linq;
using ApplicationLogic.Assignments;
using OAAppFrame.Settings;
using Logging = OAAppFrame.Logging;

namespace ApplicationLogic;

[Serializable]
public class AppHistory
{
    public SerializableDictionary<string, ParameterHistory> ParameterHistories { get; set; }

    /// <summary>
    /// Leaves ParameterHistories null; RemoveEmptyHistories treats such an entry as empty and drops
    /// it.
    /// </summary>
    protected AppHistory()
    {
    }

    public AppHistory(BaseApp app)
    {
        ParameterHistories = new SerializableDictionary<string, ParameterHistory>();
        foreach (var parameterSignature in app.ParameterSignatures)
        {
            // Parameters without UseAssignmentHistory get no entry, so an app with none of them
            // yields an empty dictionary.
            if (parameterSignature.UseAssignmentHistory)
            {
                // HACK: general refactoring should avoid this switch statement completely
                if (parameterSignature is ColumnMappingParameterSignature colMapSign)
                {
                    var history = new ColumnMappingParameterHistory(parameterSignature);
                    ParameterHistories.Add(parameterSignature.Name, history);
                }
                else
                {
                    var history = new ParameterHistory(parameterSignature);
                    ParameterHistories.Add(parameterSignature.Name, history);
                }
            }
        }
    }
}

[Serializable]
public class AppHistoryHandler
{
    public SerializableDictionary<string, AppHistory> AppHistories { get; set; }

    public AppHistoryHandler()
    {
        AppHistories = new SerializableDictionary<string, AppHistory>();
    }

    public void CreateAppHistory(BaseApp app)
    {
        Logging.TraceEnterMethods();
        // GlobalID is the dictionary key, so an app without one is never recorded.
        if (String.IsNullOrEmpty(app.GlobalID))
        {
            return;
        }

        var newHistory = new AppHistory(app);
        // An empty history is not stored, and an earlier entry for the same GlobalID then stays in
        // place; a non-empty one replaces any earlier entry through the indexer.
        if (newHistory.ParameterHistories.Count > 0)
        {
            AppHistories[app.GlobalID] = newHistory;
        }
        Logging.TraceLeaveMethods();
    }


    public void RemoveEmptyHistories()
    {
        // Fix issue with old backup files that do not have an initialized hist dictionary
        if (AppHistories == null)
        {
            AppHistories = new SerializableDictionary<string, AppHistory>();
        }
        // Keys are collected with ToList before any Remove, because removing while the dictionary
        // is being enumerated would throw; entries whose value or inner dictionary is null count
        // as empty.
        foreach (string entry in AppHistories.Where(e => e.Value?.ParameterHistories == null || e.Value.ParameterHistories.Count == 0).Select(e => e.Key).ToList())
        {
            AppHistories.Remove(entry);
        }        
    }
}
