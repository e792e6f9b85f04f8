using OAAppFrame;
using OAAppFrame.GeneralTypes;
using System.Collections.Generic;

using System;
using System.IO;
using System.Runtime.Loader;
using System.Linq;
using Logging = OAAppFrame.Logging;

namespace ApplicationLogic;

/// <summary>
/// This class serves the purpose of keeping track of CustomVolatileCustomDB dirs that are no longer in use. Initially used to 
/// Maintain one such dir per user and app restart. Now unified to be in one dir with several project copies that require 
/// proper cleanup every time the app is started.
/// 
/// in regular use the main task of this class is to keep track of all existing subdirs in the CustomVolatileCustomDB roo tdir
/// at least until we are sure they are all no longer used.
/// </summary>
[Serializable]
public class CustomDBFolderHistoryHandler
{
    /// <summary>
    /// Maps each folder path to the UTC ticks at which it was first registered.
    /// </summary>
    public SerializableDictionary<string, long> CustomDBFolderDict = new SerializableDictionary<string, long>();
    
    public CustomDBFolderHistoryHandler()
    {
    } 
    
    public void AddFolderPath(string path)
    {
        if (String.IsNullOrEmpty(path))
        {
            return;
        }
        // TryAdd keeps the first registration time, so registering the same path again does not
        // restart its age.
        CustomDBFolderDict.TryAdd(path, DateTime.UtcNow.Ticks);
    }
    
    public void RefreshCustomDBFolderDict()
    {
        if (CustomDBFolderDict != null && CustomDBFolderDict.Count > 0)
        {
            List<string> keyList = new List<string>();
            // Iterates over a copy of the keys because entries are removed inside the loop.
            keyList.AddRange(CustomDBFolderDict.Keys.ToList());
            foreach (string dir in keyList)
            {
                try
                {
                    if (!Directory.Exists(dir))
                    {
                        CustomDBFolderDict.Remove(dir);
                    }
                }
                catch
                {
                    
                }
            }
        }
    }
    
    /// <summary>
    /// Only returns candidates; nothing is deleted and entries stay in the dictionary. Returns an
    /// empty list when thresholdDays &lt;= 0.
    /// </summary>
    public List<string> GetCleanupCustomDBFolders(int thresholdDays)
    {
        RefreshCustomDBFolderDict();
        
        List<string> returnDirList = new List<string>();
        if (CustomDBFolderDict != null && CustomDBFolderDict.Count > 0 && thresholdDays > 0)
        {
            List<string> keyList = new List<string>();
            keyList.AddRange(CustomDBFolderDict.Keys.ToList());
            long nowTicks = DateTime.UtcNow.Ticks;
            foreach (string dir in keyList)
            {
                try
                {
                    if (Directory.Exists(dir))
                    {
                        bool cleanupDir = false;
                        DirectoryInfo di = new DirectoryInfo(dir);
                        long dirLastEditTicks = di.LastWriteTimeUtc.Ticks;
                        long registeredTicks = CustomDBFolderDict[dir];
                        // safety check, if system clock has been changed we have to wait for correct ticks before deleting
                        if (nowTicks > dirLastEditTicks && nowTicks > registeredTicks)
                        {                            
                            TimeSpan dirLastEditTS = new TimeSpan(nowTicks - dirLastEditTicks);
                            TimeSpan registeredTS = new TimeSpan(nowTicks - registeredTicks);
                            // Both ages must reach the threshold. With 7 days: registered 10 days
                            // ago but written 3 days ago gives no cleanup.
                            if (dirLastEditTS.TotalDays >= thresholdDays && registeredTS.TotalDays >= thresholdDays)
                            {
                                cleanupDir = true;
                            }                                
                        }
                        if (cleanupDir)
                        {
                            returnDirList.Add(dir);
                        }
                    }
                }
                catch
                {
                    
                }
            }
        }
        return returnDirList;
    }
}
