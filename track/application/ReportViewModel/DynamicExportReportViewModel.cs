/*
 * One output row of DynamicExportEngine. StartDate is set only on grouped rows, and Quantity holds
 * minutes as a TimeSpan.
 */
using System;

namespace track.application.ReportViewModel
{
    public class DynamicExportReportViewModel
    {
        public Guid IdEmployee { get; set; }
        public DateTime Date { get; set; }
        public DateTime StartDate { get; set; }
        public string Code { get; set; }
        public TimeSpan? Quantity { get; set; }
    }
}
