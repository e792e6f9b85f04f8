/*
 * Immutable view of one value group from column statistics: its key, count, value and preview
 * strings, plus its share of the total. Percentages divide Amount by CountValuesTotal. The normed
 * variant then divides by a maximum percentage that only the copy constructor sets, so a group
 * whose share equals that maximum reads 100.
 */
using System;
using System.Globalization;
using OAAppFrame.Common;

namespace ApplicationLogic.DatabaseWrapper.Columns
{
    public readonly struct ColumnGroup
    {
        public readonly string Key;
        public readonly int Amount;
        public readonly object Value;
        public readonly string[] PreviewValues;
        /// <summary>
        /// -1 means the total is unknown, which makes every percentage zero.
        /// </summary>
        public readonly int CountValuesTotal = -1;
        /// <summary>
        /// Current culture, with up to 18 decimals and no trailing zeros, e.g. 12.5.
        /// </summary>
        public string GroupPercentual => string.Format(CultureInfo.CurrentCulture, "{0:0.##################}", CalcPercentual());
        public decimal GroupPercentualDec => CalcPercentual();
        public decimal GroupPercentualDecNormed => CalcPercentualNormed();
        public readonly int Index = -1;
        private const int _maxLenKey = 1000;
        public string GroupName => Key;
        /// <summary>
        /// Keys longer than 1000 characters are cut to their first 1000 characters plus "...".
        /// </summary>
        public string GroupNameCut => Key.Length <= _maxLenKey ? Key : Key.Substring(0, _maxLenKey) + "...";
        public string GroupCount => string.Format(CultureInfo.CurrentCulture, "{0:N0}", Amount);
        /// <summary>
        /// Empty while Index is -1, meaning no index was given.
        /// </summary>
        public string GroupIndex => Index < 0 ? string.Empty : string.Format(CultureInfo.CurrentCulture, "{0:N0}", Index);

        /// <summary>
        /// MinValue means no maximum was given, and CalcPercentualNormed then skips the norming
        /// step.
        /// </summary>
        private readonly decimal _maxPercGlobal = decimal.MinValue;

        /// <summary>
        /// Example: Amount 25 with CountValuesTotal 200 gives 25 / 200 * 100 = 12.5. A zero or
        /// negative Amount or total returns 0, and so does any exception.
        /// </summary>
        private decimal CalcPercentual()
        {
            try
            {
                if (Amount > 0 && CountValuesTotal > 0)
                    return ((decimal)Amount / (decimal)CountValuesTotal) * 100.0m;
            }
            catch { }

            return decimal.Zero;
        }
        /// <summary>
        /// Takes the same share as CalcPercentual and, when a nonzero maximum is set, divides it by
        /// that maximum and multiplies by 100. For example, 12.5 with a maximum of 50 gives 25.
        /// </summary>
        private decimal CalcPercentualNormed()
        {
            try
            {
                if (Amount > 0 && CountValuesTotal > 0)
                {
                    var perc = ((decimal)Amount / (decimal)CountValuesTotal) * 100.0m;
                    if (_maxPercGlobal != decimal.MinValue && _maxPercGlobal != decimal.Zero)
                        perc = perc / _maxPercGlobal * 100.0m;
                    return perc;
                }
            }
            catch { }

            return decimal.Zero;
        }

        /// <summary>
        /// Shares the source's PreviewValues array. Index and the maximum come only from the
        /// arguments, so the source's own Index and maximum are not carried over.
        /// </summary>
        public ColumnGroup(ColumnGroup columnGroup, int itemIndex = -1, decimal maxPerc = decimal.MinValue)
        {
            Key = columnGroup.Key;
            Amount = columnGroup.Amount;
            Value = columnGroup.Value;
            CountValuesTotal = columnGroup.CountValuesTotal;
            PreviewValues = columnGroup.PreviewValues;
            if (itemIndex >= 0)
                Index = itemIndex;

            if (maxPerc != decimal.MinValue)
                _maxPercGlobal = maxPerc;
        }

        /// <summary>
        /// Each preview pair becomes "text (count)", with the count run through
        /// ToEngineeringNotation with pattern ###,###,##0. PreviewValues stays null when the source
        /// has none.
        /// </summary>
        internal ColumnGroup(Database.Columns.ColumnGroup columnGroup, int countTotal=-1)
        {
            Key = columnGroup.Key;
            Amount = columnGroup.Amount;
            Value = columnGroup.Value;
            CountValuesTotal = countTotal;
            PreviewValues = null;
            if (columnGroup.PreviewValues != null)
            {
                PreviewValues = new string[columnGroup.PreviewValues.Count];
                var cnt = 0;
                foreach (var pre in columnGroup.PreviewValues)
                    PreviewValues[cnt++] = pre.Item1 + " (" + OAAppFrame.Common.StringFunctions.ToEngineeringNotation(pre.Item2, "###,###,##0") + ")";
            }
        }
    }
} //ApplicationLogic.DatabaseWrapper.Columns
