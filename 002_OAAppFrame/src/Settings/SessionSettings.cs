using System.Collections.Generic;
using OAAppFrame.GeneralTypes;

namespace OAAppFrame.Settings
{
    /// <summary>
    /// Named values kept per session. The getters fall back to the caller's default for a missing
    /// key instead of throwing.
    /// </summary>
    public class SessionSettings
    {
        //Openandsave container initial directory
        public string OpenAndSaveContainerInitialDirectory = "";

        public SerializableDictionary<string, long> NumericValueList = new SerializableDictionary<string, long>();

        public SerializableDictionary<string, string> StringValueList = new SerializableDictionary<string, string>();

        /// <summary>
        /// Returns plDefaultValue when the key was never set.
        /// </summary>
        public long GetNumericValue(string psKey, long plDefaultValue)
        {
            long retVal = plDefaultValue;
            string aValueName = psKey;
            if (NumericValueList.ContainsKey(aValueName))
            {
                retVal = NumericValueList[aValueName];
            }
            return retVal;
        }

        /// <summary>
        /// Removing first lets a repeated set overwrite the value instead of adding the same key
        /// twice.
        /// </summary>
        public void SetStringValue(string psKey, string psValue)
        {
            string aValueName = psKey;
            if (StringValueList.ContainsKey(aValueName))
            {
                StringValueList.Remove(aValueName);
            }
            StringValueList.Add(aValueName, psValue);
        }

        public string GetStringValue(string psKey, string psDefaultValue)
        {
            string retVal = psDefaultValue;
            string aValueName = psKey;
            if (StringValueList.ContainsKey(aValueName))
            {
                retVal = StringValueList[aValueName];
            }
            return retVal;
        }

        /// <summary>
        /// Same overwrite rule as SetStringValue.
        /// </summary>
        public void SetNumericValue(string psKey, long plValue)
        {
            string aValueName = psKey;
            if (NumericValueList.ContainsKey(aValueName))
            {
                NumericValueList.Remove(aValueName);
            }
            NumericValueList.Add(aValueName, plValue);
        }
    }
}
