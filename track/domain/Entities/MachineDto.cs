/*
 * A machine by id, code and name, with a flag for whether it can work without an employee.
 */
using System;

namespace track.domain.Entities
{
    public class MachineDto
    {
        public Guid IdMachines { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public bool CanWorkWithoutEmployee { get; set; }
    }
}
