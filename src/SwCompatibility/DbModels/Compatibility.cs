using System.Data.Entity.ModelConfiguration;

namespace FirmwareManager.SwCompatibility.DbModels
{
    /// <summary>
    /// A firmware that runs on a drive type with a piece of equipment. Empty stands for a package
    /// accepted without a database entry and is compared by reference.
    /// </summary>
    public class Compatibility
    {
        public static readonly Compatibility Empty = new Compatibility();

        public int Id { get; set; }

        public int DriveTypeId { get; set; }

        public virtual DriveType DriveType { get; set; }

        public int EquipmentId { get; set; }

        public virtual Equipment Equipment { get; set; }

        public int FirmwareId { get; set; }

        public virtual Firmware Firmware { get; set; }

        public class Configuration : EntityTypeConfiguration<Compatibility>
        {
            public Configuration()
            {
                this.ToTable("Compatibilities");
                this.HasRequired(x => x.DriveType).WithMany().HasForeignKey(x => x.DriveTypeId);
                this.HasRequired(x => x.Equipment).WithMany().HasForeignKey(x => x.EquipmentId);
                this.HasRequired(x => x.Firmware).WithMany().HasForeignKey(x => x.FirmwareId);
            }
        }
    }
}
