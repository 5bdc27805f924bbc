/*
 * Minimal employee entry for picking who a movement is for: id, number and name.
 */
using System;

namespace track.application.Dtos.GenericObjects
{
    public class TaskMovementEmployeePickDto
    {
        public Guid IdEmployees { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
    }
}
