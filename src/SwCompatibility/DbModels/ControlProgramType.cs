/*
 * Entity Framework model of a control program type: a lookup row in ControlProgramTypes with only
 * an id and a required name.
 */
using System.Data.Entity.ModelConfiguration;

namespace FirmwareManager.SwCompatibility.DbModels
{
    public class ControlProgramType
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public class Configuration : EntityTypeConfiguration<ControlProgramType>
        {
            public Configuration()
            {
                this.ToTable("ControlProgramTypes");
                this.Property(x => x.Name).IsRequired();
            }
        }
    }
}
