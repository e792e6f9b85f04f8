/*
 * Stores per-session values: a start folder for the open and save dialogs, and two keyed stores,
 * one of long numbers and one of strings. The setters work as upserts: they remove any existing
 * key, then add the new value. The getters return the caller's default when the key is absent, so
 * a missing key never throws.
 */
using System.Collections.Generic;
using OAAppFrame.GeneralTypes;

namespace OAAppFrame.Settings
{
    public class SessionSettings
    {
        //Openandsave container initial directory
        public string OpenAndSaveContainerInitialDirectory = "";

        public SerializableDictionary<string, long> NumericValueList = new SerializableDictionary<string, long>();

        public SerializableDictionary<string, string> StringValueList = new SerializableDictionary<string, string>();

        public long GetNumericValue(string psKey, long plDefaultValue)
        {
            long retVal = plDefaultValue;
            if (NumericValueList.ContainsKey(psKey))
            {
                retVal = NumericValueList[psKey];
            }
            return retVal;
        }

        /// <summary>
        /// Removing before Add keeps Add from failing on an existing key, so a second call with the
        /// same key replaces the value.
        /// </summary>
        public void SetStringValue(string psKey, string psValue)
        {
            if (StringValueList.ContainsKey(psKey))
            {
                StringValueList.Remove(psKey);
            }
            StringValueList.Add(psKey, psValue);
        }

        /// <summary>
        /// Returns psDefaultValue only when the key is absent. A key stored with a null value
        /// returns null, not the default.
        /// </summary>
        public string GetStringValue(string psKey, string psDefaultValue)
        {
            string retVal = psDefaultValue;
            if (StringValueList.ContainsKey(psKey))
            {
                retVal = StringValueList[psKey];
            }
            return retVal;
        }

        /// <summary>
        /// Same remove-then-add upsert as SetStringValue, for the numeric store.
        /// </summary>
        public void SetNumericValue(string psKey, long plValue)
        {
            if (NumericValueList.ContainsKey(psKey))
            {
                NumericValueList.Remove(psKey);
            }
            NumericValueList.Add(psKey, plValue);
        }
    }
}
