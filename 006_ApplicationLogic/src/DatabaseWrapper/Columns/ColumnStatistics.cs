/*
 * Presents database-layer column statistics as display strings, typed values and localized labels
 * ending in a colon. The typed number, date, time, text-length and boolean values are returned
 * only when TypedValuesComplete is true, and are null otherwise. Value groups are converted to
 * ColumnGroup on first access and cached. Each group receives the total Count, so its percentage
 * is a share of that total.
 */
using System;
using System.Collections.Generic;
using DB_Sets = Database.Sets;
using DB_Columns = Database.Columns;
using OAAppFrame.Common;

namespace ApplicationLogic.DatabaseWrapper.Columns
{
    public class ColumnStatistics
    {
        /// <summary>
        /// Only Count, RestCount and TypedValuesComplete tolerate a null Stats; every other member
        /// dereferences it directly.
        /// </summary>
        internal DB_Columns.ColumnStatistics Stats;

        public static string LabelMin => ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_Minimum + ":";
        public static string LabelMax => ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_Maximum + ":";
        public static string LabelSum => ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_Sum + ":";
        public static string LabelAvg => ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_Average + ":";
        public static string LabelCountNull => ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_NumNull + ":";
        public static string LabelCountDistinct => ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_Variants + ":";
        public static string LabelCount => ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_RecordCounters + ":";


        public string MinValue => Stats.MinValue;
        public string MaxValue => Stats.MaxValue;
        public string Sum => Stats.SumValue;
        public string Avg => Stats.AvgValue;
        public string CountNull => Stats.CountNull;
        public string CountFormatted => Stats.CountFormatted;
        public int Count => Stats?.Count ?? 0;
        public int RestCount => Stats?.RestCount ?? 0;
        /// <summary>
        /// Group separators and no decimals, e.g. 1234567 becomes "1,234,567" in an English
        /// culture.
        /// </summary>
        public string CountDistinct => Stats.CountDistinct.ToString("###,###,##0");
        public int ThresholdGroupsCutoff => Stats.ThresholdGroupsCutoff;
        /// <summary>
        /// Gate for every nullable typed property below, and false when Stats is null.
        /// </summary>
        public bool TypedValuesComplete => Stats?.TypedValuesComplete ?? false;
        /// <summary>
        /// Null whenever TypedValuesComplete is false, even if Stats holds a value. The same rule
        /// applies to each typed property down to CountTrue.
        /// </summary>
        public int? CountDistinctValue => TypedValuesComplete ? Stats.CountDistinct: new int?();
        public int? CountNullValue => TypedValuesComplete ? Stats.CountNullValue : new int?();
        public decimal? MinNumber => TypedValuesComplete ? Stats.MinNumber : new decimal?();
        public decimal? MaxNumber => TypedValuesComplete ? Stats.MaxNumber : new decimal?();
        public decimal? SumNumber => TypedValuesComplete ? Stats.SumNumber : new decimal?();
        public decimal? AvgNumber => TypedValuesComplete ? Stats.AvgNumber : new decimal?();
        public double? VariancePopulation => TypedValuesComplete ? Stats.VariancePopulation : new double?();
        public double? StdDevPopulation => TypedValuesComplete ? Stats.StdDevPopulation : new double?();
        public double? VarianceSample => TypedValuesComplete ? Stats.VarianceSample : new double?();
        public double? StdDevSample => TypedValuesComplete ? Stats.StdDevSample : new double?();
        public DateTime? MinDate => TypedValuesComplete ? Stats.MinDate : new DateTime?();
        public DateTime? MaxDate => TypedValuesComplete ? Stats.MaxDate : new DateTime?();
        public TimeSpan? MinTime => TypedValuesComplete ? Stats.MinTime : new TimeSpan?();
        public TimeSpan? MaxTime => TypedValuesComplete ? Stats.MaxTime : new TimeSpan?();
        public int? MinTextLength => TypedValuesComplete ? Stats.MinTextLength : new int?();
        public int? MaxTextLength => TypedValuesComplete ? Stats.MaxTextLength : new int?();
        public int? CountFalse => TypedValuesComplete ? Stats.CountFalse : new int?();
        public int? CountTrue => TypedValuesComplete ? Stats.CountTrue : new int?();
        private List<ColumnGroup> _Groups;
        /// <summary>
        /// Built once from Stats.Groups and then cached, so later changes to Stats are not
        /// reflected. A group with Amount 25 in a Count of 200 shows 12.5 percent.
        /// </summary>
        public List<ColumnGroup> Groups
        {
            get
            {
                if (_Groups != null)
                    return _Groups;
                _Groups = new List<ColumnGroup>();

                foreach (var group in Stats.Groups)
                    _Groups.Add(new ColumnGroup(group, Stats.Count));

                return _Groups;
            }
        }

        private List<ColumnGroup> _GroupsCutoff;
        /// <summary>
        /// Cached in the same way as Groups, but a null Stats.GroupsCutoff gives an empty list.
        /// </summary>
        public List<ColumnGroup> GroupsCutoff
        {
            get
            {
                if (_GroupsCutoff != null)
                    return _GroupsCutoff;
                _GroupsCutoff = new List<ColumnGroup>();

                if (Stats.GroupsCutoff != null)
                    foreach (var group in Stats.GroupsCutoff)
                        _GroupsCutoff.Add(new ColumnGroup(group, Stats.Count));

                return _GroupsCutoff;
            }
        }
        /// <summary>
        /// Counts Stats.GroupsCutoff directly, returning 0 when it is null, without building the
        /// cached list.
        /// </summary>
        public int GroupsCutoffCount { get { if (Stats.GroupsCutoff != null) return Stats.GroupsCutoff.Count; return 0; } }
        public int TotalGroupsCount => Stats.TotalGroupsCount;

        /// <summary>
        /// Only stores the statistics; nothing is converted until a property is read.
        /// </summary>
        internal ColumnStatistics(DB_Columns.ColumnStatistics stats)
        {
            Stats = stats;
        }
    }
} //ApplicationLogic.DatabaseWrapper.Columns
