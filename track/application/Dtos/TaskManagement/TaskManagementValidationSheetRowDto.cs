/*
 * Task listed on the validation sheet with its codes and names; HasTasksToApprove is true when it
 * still has unapproved movements.
 */
using System;

namespace track.application.Dtos.TaskManagement
{
    public class TaskManagementValidationSheetRowDto
    {
        public Guid IdTaskManagement { get; set; }
        public string Code { get; set; }
        public string CodeAuxiliar { get; set; }
        public string Name { get; set; }
        public string NameDevice { get; set; }
        public bool HasTasksToApprove { get; set; }
    }
}
