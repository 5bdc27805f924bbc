using System;
using System.Collections.Generic;
using System.Linq;
using track.application.Interfaces;
using track.application.ReportViewModel;
using track.domain.Constants;

namespace track.application.Reporting
{
    public class TaskManagementReport
    {
        private readonly ILogicContext _logic;

        public TaskManagementReport(ILogicContext logic)
        {
            _logic = logic;
        }

        /// <summary>
        /// One row per pair of task clockings (in, then out) of each employee, in date order, named
        /// by the first clocking's task. A last clocking with no partner gives no row.
        /// </summary>
        public TaskManagementReportViewModel GetEmployeeTaskManagementReport(List<Guid> idEmployeesList, DateTime startDate, DateTime endDateInclusive)
        {
            var report = new TaskManagementReportViewModel();
            var movements = _logic.TaskManagementRepository.GetTaskManagementMovements(idEmployeesList, startDate, AppConstants.GetEndDay(endDateInclusive));
            foreach (var employeeMovements in movements.GroupBy(m => m.IdEmployees))
            {
                var ordered = employeeMovements.OrderBy(m => m.Date).ToList();
                for (var i = 0; i + 1 < ordered.Count; i += 2)
                {
                    report.Rows.Add(new TaskManagementReportRowViewModel
                    {
                        IdEmployee = employeeMovements.Key,
                        ExtraInfo = ordered[i].Task,
                        EfectiveHours = (ordered[i + 1].Date - ordered[i].Date).ToString(@"hh\:mm")
                    });
                }
            }

            return report;
        }
    }
}
