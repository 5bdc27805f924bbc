/*
 * Models one month of the vacations calendar as rows, some of them total rows, each holding a list
 * of day cells. Each cell's Kind separates normal, weekend and holiday days from the first, middle
 * and last day of a span, each with or without a letter. A cell may instead be a read-only
 * aggregate with its own display text.
 */
using System.Collections.Generic;

namespace track.application.ViewModels
{
    public enum VacationCalendarDayKind
    {
        Normal,
        Weekend,
        Holiday,
        FirstDayPortion,
        FirstDayPortionWithLetter,
        MidDayPortion,
        MidDayPortionWithLetter,
        LastDayPortion,
        LastDayPortionWithLetter
    }

    public class VacationsOverallInteractiveDay
    {
        public VacationCalendarDayKind Kind { get; set; }
        public string DayOfWeekText { get; set; }
        public bool IsReadOnlyAggregate { get; set; }
        public string AggregateDisplay { get; set; }
    }

    public class VacationsOverallInteractiveRow
    {
        public bool IsTotalRow { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Initialized here, as is Rows in the month, so new instances never hold null lists.
        /// </summary>
        public List<VacationsOverallInteractiveDay> Days { get; set; } = new List<VacationsOverallInteractiveDay>();
    }

    public class VacationsOverallInteractiveMonth
    {
        public string Name { get; set; }
        public List<VacationsOverallInteractiveRow> Rows { get; set; } = new List<VacationsOverallInteractiveRow>();
    }
}
