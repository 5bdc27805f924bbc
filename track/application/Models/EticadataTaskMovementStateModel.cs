/*
 * A code and date pair, the element of the repository's last movement states for a task.
 */
using System;

namespace track.application.Models
{
    public class EticadataTaskMovementStateModel
    {
        public string CodeEticadata { get; set; }
        public DateTime Date { get; set; }
    }
}
