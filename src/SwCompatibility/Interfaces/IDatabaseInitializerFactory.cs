using System.Data.Entity;

namespace FirmwareManager.SwCompatibility.Interfaces
{
    /// <summary>
    /// Builds the Entity Framework initializer for a context from the model builder.
    /// </summary>
    public interface IDatabaseInitializerFactory<TContext> where TContext : DbContext
    {
        /// <summary>
        /// Creates the database initializer with the specified model builder.
        /// </summary>
        /// <param name="modelBuilder">The model builder.</param>
        /// <returns>Database initializer instance.</returns>
        IDatabaseInitializer<TContext> Create(DbModelBuilder modelBuilder);
    }
}
