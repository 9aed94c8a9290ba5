using System.Data.Entity.ModelConfiguration;

namespace FirmwareManager.SwCompatibility.DbModels
{
    /// <summary>A group of equipment, named by the description of its EquipmentGroup.</summary>
    public class EquipmentType
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public class Configuration : EntityTypeConfiguration<EquipmentType>
        {
            public Configuration()
            {
                this.ToTable("EquipmentTypes");
                this.Property(x => x.Name).IsRequired();
            }
        }
    }
}
