/*
 * Entity Framework model of a row in the Equipments table. Name is required, Revision is not
 * marked required and may be null, and each row must reference one EquipmentType through
 * EquipmentTypeId.
 */
using System.Data.Entity.ModelConfiguration;

namespace FirmwareManager.SwCompatibility.DbModels
{
    /// <summary>A piece of equipment (control board, control unit, ...) in one hardware revision.</summary>
    public class Equipment
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Revision { get; set; }

        public int EquipmentTypeId { get; set; }

        public virtual EquipmentType EquipmentType { get; set; }

        public class Configuration : EntityTypeConfiguration<Equipment>
        {
            public Configuration()
            {
                this.ToTable("Equipments");
                this.Property(x => x.Name).IsRequired();
                this.HasRequired(x => x.EquipmentType).WithMany().HasForeignKey(x => x.EquipmentTypeId);
            }
        }
    }
}
