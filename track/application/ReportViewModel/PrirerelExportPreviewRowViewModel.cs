/*
 * One preview row for an employee, date and code, with the employee's number, name, department and
 * section, and the hours as a decimal.
 */
using System;

namespace track.application.ReportViewModel
{
    public class PrirerelExportPreviewRowViewModel
    {
        public Guid IdEmployee { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public string DepartmentName { get; set; }
        public string Section { get; set; }
        public DateTime Date { get; set; }
        public string Code { get; set; }
        public decimal HoursQuantity { get; set; }
    }
}
