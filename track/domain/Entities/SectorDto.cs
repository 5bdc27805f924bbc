/*
 * A sector with its number, active and last-sector flags and a code field. Unlike the table
 * entities, it carries no Table attribute.
 */
using System;

namespace track.domain.Entities
{
    public class SectorDto
    {
        public Guid IdSectors { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
        public bool LastSector { get; set; }
        public string CodeEticadata { get; set; }
    }
}
