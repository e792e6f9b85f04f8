/*
 * Column facts for one referenced table, captured at copy time. ColTypeDict maps each column name
 * to its type text, and DisplayNameDict maps column names to user display names.
 * DoesColumnMatchDisplayNameDict looks a name up in both.
 */
using OAAppFrame.GeneralTypes;
using System;

namespace ApplicationLogic.Tree
{
    [System.Serializable]
    public class HandlerCopyContainerTabRefColumnInfo
    {
        #region Public properties

        public SerializableDictionary<string, string> DisplayNameDict { get; set; }
        
        public SerializableDictionary<string, string> ColTypeDict { get; set; }

        public int DisplayNameCount => this.DisplayNameDict.Count;

        #endregion Public properties

        public HandlerCopyContainerTabRefColumnInfo()
        {
            this.DisplayNameDict = new SerializableDictionary<string, string>();
            this.ColTypeDict = new SerializableDictionary<string, string>();
        }

        /// <summary>
        /// Succeeds only for a non-blank name that has both a stored type and a non-blank display
        /// name. It then writes the type and display name into the refs; otherwise they stay
        /// unchanged.
        /// </summary>
        public bool DoesColumnMatchDisplayNameDict(string colName, ref string colTypeStr, ref string colNameMatch)
        {
            if (string.IsNullOrWhiteSpace(colName))
            {
                return false;
            }

            if (this.DisplayNameDict.Count == 0)
            {
                return false;
            }

            if (this.DisplayNameDict.ContainsKey(colName) && this.ColTypeDict.ContainsKey(colName))
            {
                string dispColName = this.DisplayNameDict[colName];

                if (!string.IsNullOrWhiteSpace(dispColName))
                {
                    colTypeStr = this.ColTypeDict[colName];
                    colNameMatch = dispColName;

                    return true;
                }
            }

            return false;
        }
    }
}
