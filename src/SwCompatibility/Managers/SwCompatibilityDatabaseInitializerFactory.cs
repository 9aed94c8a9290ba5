/*
 * Builds a new SwCompatibilityDatabaseInitializer on every Create call from the strategy and data
 * provider fixed at construction, so each factory instance stands for one initialization strategy.
 */
using System.Data.Entity;
using FirmwareManager.SwCompatibility.Interfaces;
using FirmwareManager.SwCompatibility.Managers.Initializers;

namespace FirmwareManager.SwCompatibility.Managers
{
    /// <summary>Gives the store initializer of the strategy it was registered with.</summary>
    public class SwCompatibilityDatabaseInitializerFactory : IDatabaseInitializerFactory<SwCompatibilityDbContext>
    {
        private readonly IDbContextDataProvider<SwCompatibilityDbContext> dataProvider;
        private readonly DatabaseInitializationStrategy strategy;

        public SwCompatibilityDatabaseInitializerFactory(DatabaseInitializationStrategy strategy, IDbContextDataProvider<SwCompatibilityDbContext> dataProvider)
        {
            this.strategy = strategy;
            this.dataProvider = dataProvider;
        }

        public IDatabaseInitializer<SwCompatibilityDbContext> Create(DbModelBuilder modelBuilder)
        {
            return new SwCompatibilityDatabaseInitializer(this.strategy, this.dataProvider);
        }
    }
}
