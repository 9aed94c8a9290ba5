/*
 * Entity Framework model of a drive type stored in DriveTypes. The nullable ParentId links a
 * subtype to another row of the same table, and a null ParentId marks a top-level type.
 */
using System.Data.Entity.ModelConfiguration;

namespace FirmwareManager.SwCompatibility.DbModels
{
    /// <summary>A drive type; a subtype names its parent type.</summary>
    public class DriveType
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int? ParentId { get; set; }

        public virtual DriveType Parent { get; set; }

        public class Configuration : EntityTypeConfiguration<DriveType>
        {
            public Configuration()
            {
                this.ToTable("DriveTypes");
                this.Property(x => x.Name).IsRequired();
                this.HasOptional(x => x.Parent).WithMany().HasForeignKey(x => x.ParentId);
            }
        }
    }
}
