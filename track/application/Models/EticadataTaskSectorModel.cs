/*
 * One sector of a task with its order, done flag, last-sector flag and code, as listed by the
 * repository per task.
 */
using System;

namespace track.application.Models
{
    public class EticadataTaskSectorModel
    {
        public Guid IdTaskManagement { get; set; }
        public Guid IdSectors { get; set; }
        public int OrderSectors { get; set; }
        public bool Done { get; set; }
        public bool LastSector { get; set; }
        public string CodeEticadata { get; set; }
    }
}
