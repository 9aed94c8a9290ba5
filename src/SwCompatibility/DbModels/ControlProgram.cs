/*
 * Entity Framework model of a named control program that belongs to exactly one control program
 * type. Its nested Configuration maps it to the ControlPrograms table with a required name and a
 * required type key.
 */
using System.Data.Entity.ModelConfiguration;

namespace FirmwareManager.SwCompatibility.DbModels
{
    public class ControlProgram
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int ControlProgramTypeId { get; set; }

        public virtual ControlProgramType ControlProgramType { get; set; }

        public class Configuration : EntityTypeConfiguration<ControlProgram>
        {
            public Configuration()
            {
                this.ToTable("ControlPrograms");
                this.Property(x => x.Name).IsRequired();
                this.HasRequired(x => x.ControlProgramType).WithMany().HasForeignKey(x => x.ControlProgramTypeId);
            }
        }
    }
}
