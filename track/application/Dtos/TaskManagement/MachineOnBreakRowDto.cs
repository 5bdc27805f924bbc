/*
 * A machine movement on break: the movement id, the machine, and whether it can run without an
 * employee.
 */
using System;

namespace track.application.Dtos.TaskManagement
{
    public class MachineOnBreakRowDto
    {
        public Guid IdTaskManagementEmployeesOrMachinesMovements { get; set; }
        public Guid IdMachines { get; set; }
        public bool CanWorkWithoutEmployee { get; set; }
    }
}
