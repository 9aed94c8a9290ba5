using System;
using System.Data.Entity.ModelConfiguration;

namespace FirmwareManager.SwCompatibility.DbModels
{
    /// <summary>
    /// A firmware release: its type and version as the software version parser gives them, and
    /// whether it carries the FB14 fix. Empty stands for "no match" and is compared by reference.
    /// </summary>
    public class Firmware
    {
        public static readonly Firmware Empty = new Firmware();

        public int Id { get; set; }

        public string Type { get; set; }

        public string Version { get; set; }

        public DateTime ReleaseDate { get; set; }

        public bool? IsFB14Fixed { get; set; }

        public class Configuration : EntityTypeConfiguration<Firmware>
        {
            public Configuration()
            {
                this.ToTable("Firmwares");
                this.Property(x => x.Type).IsRequired();
                this.Property(x => x.Version).IsRequired();
            }
        }
    }
}
