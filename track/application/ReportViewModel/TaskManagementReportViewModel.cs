/*
 * A report made of a list of rows, each tying an employee id to extra text and effective hours
 * already formatted as strings.
 */
using System;
using System.Collections.Generic;

namespace track.application.ReportViewModel
{
    public class TaskManagementReportViewModel
    {
        /// <summary>
        /// Initialized here, so a new report starts with an empty list rather than null.
        /// </summary>
        public List<TaskManagementReportRowViewModel> Rows { get; set; } = new List<TaskManagementReportRowViewModel>();
    }

    public class TaskManagementReportRowViewModel
    {
        public Guid IdEmployee { get; set; }
        public string ExtraInfo { get; set; }
        public string EfectiveHours { get; set; }
    }
}
