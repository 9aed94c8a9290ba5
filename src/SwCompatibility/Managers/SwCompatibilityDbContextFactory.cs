/*
 * Creates a new SwCompatibilityDbContext over a new SQLite connection on every call, after the
 * data directory manager rewrites the connection string. The parameterless Create takes the
 * initializer factory from the Unity container. The other overload lets the caller pass its own
 * initializer factory.
 */
using System.Data.SQLite;
using Core.Lib.Interface;
using FirmwareManager.SwCompatibility.Interfaces;
using FirmwareManager.SwCompatibility.Managers.Initializers;
using Microsoft.Practices.Unity;

namespace FirmwareManager.SwCompatibility.Managers
{
    /// <summary>Opens the SQLite store named by the module's connection string.</summary>
    public class SwCompatibilityDbContextFactory : ISwCompatibilityDbContextFactory
    {
        // Read once: the settings' first read is not safe from several threads under Mono.
        private static readonly string ConnectionString = SwCompatibilitySettings.Default.SwCompatibilityConnectionString;
        private readonly IUnityContainer container;
        private readonly IDataDirectoryManager dataDirectoryManager;
        private readonly ICustomLogger logger;

        public SwCompatibilityDbContextFactory(IUnityContainer container, IDataDirectoryManager dataDirectoryManager, ICustomLogger logger)
        {
            this.container = container;
            this.dataDirectoryManager = dataDirectoryManager;
            this.logger = logger;
        }

        public SwCompatibilityDbContext Create()
        {
            // The initializer factory is resolved under the registration name of the
            // CreateIfNotExists strategy's text. If the container has no factory under that name,
            // Resolve throws.
            return this.Create(this.container.Resolve<IDatabaseInitializerFactory<SwCompatibilityDbContext>>(DatabaseInitializationStrategy.CreateIfNotExists.ToString()));
        }

        public SwCompatibilityDbContext Create(IDatabaseInitializerFactory<SwCompatibilityDbContext> initializerFactory)
        {
            var connection = new SQLiteConnection(this.dataDirectoryManager.Update(ConnectionString));
            return new SwCompatibilityDbContext(initializerFactory, this.logger, connection, true);
        }
    }
}
