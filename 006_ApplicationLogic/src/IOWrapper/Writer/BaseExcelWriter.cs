/*
 * Base for writers that produce Excel workbooks. It fixes the text encoding to Latin-1 for every
 * subclass and keeps per-sheet state for subclasses to maintain. It also offers two static
 * helpers: one turns a zero-based column index into Excel column letters, the other cleans a text
 * into a valid worksheet name.
 */
using System;

using System.Text;

namespace ApplicationLogic.IOWrapper.Writer
{
    public abstract class BaseExcelWriter : BaseWriter
    {
        /// <summary>
        /// These are the limits of the 2007 and later format in the table below;
        /// ColumnNumberToLetters checks indexes against the column limit.
        /// </summary>
        public const int MaxExcelColumnCount = 16384;
        public const int MaxExcelRowCount = 1048576;
        /*
         * Excel Versions	Maximum Rows	Maximum Columns
            ------------------------------------
            97-2003           65,536	        256
            2007-2013	      1,048,576	        16,384
        */

        public abstract void CreateWorksheet(string sheetName);
        
        protected abstract void CreateWorksheet();
        protected BaseExcelWriter(string fileName)
            : base(fileName, System.Text.Encoding.Latin1)
        {
        }

        
        protected string _CurrentSheetName;
        protected string[] _CurrentHeader;
        protected int _SheetNumber = 1;
        
        

        /// <summary>
        /// Takes a zero-based index, so 0 gives "A", 25 gives "Z", 26 gives "AA" and 16383, the
        /// last allowed, gives "XFD"; a larger index throws and a negative one returns an empty
        /// string. Each pass takes the lowest base-26 digit as 1 to 26, so there is no zero letter:
        /// for 26 the count becomes 27, remainder 0 gives "A", then (27-0)/26 = 1 gives another
        /// "A".
        /// </summary>
        public static string ColumnNumberToLetters(int columnNumber)
        {
            columnNumber++;//excel count naturaly and not zero-based
            if (columnNumber > MaxExcelColumnCount)
                throw new ApplicationLogic.Exceptions.OAException(
                    string.Format(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Errors.T2_ColumnCountExceedsExcelMaxColumnCount, 
                    columnNumber, 
                    MaxExcelColumnCount), 100);

            string retVal = "";
            while (columnNumber > 0)
            {
                int remainder = (columnNumber - 1) % 26;
                retVal = Convert.ToChar(65 + remainder) + retVal;
                columnNumber = (columnNumber - remainder) / 26;
            }
            return retVal;
        }
        /*Cannot exceed 31 chars string, shortend it
        Cannot contain the following character anywhere in name: 
        : (colon)
        \ (backslash)
        / (forward slash)
        ? (question mark)
        * (asterisk)
        [ (open bracket)
        ] (close bracket)*/
        public static string RemoveIllegalSheetNameCharacters(string sheetName)
        {
            // Spaces become underscores, and the forbidden characters and apostrophes are removed,
            // so "Q1: Sales/Costs" ends as "Q1_SalesCosts". The 31-character cut counts the
            // cleaned text, a name left empty becomes "_", and a null name throws.
            string lsRetVal = sheetName.Replace(" ","_");
            lsRetVal = lsRetVal.Replace("\\", "").Replace("/", "").Replace("*", "").Replace("?", "").Replace(":", "").Replace("[", "").Replace("]", "").Replace("'","");
            if (lsRetVal.Length > 31)
                lsRetVal = lsRetVal.Substring(0, 31);

            if (lsRetVal.Length == 0)
                lsRetVal = "_";

            return lsRetVal;
        }
    }
}
