using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace FirmwareManager.SwCompatibility
{
    /// <summary>
    /// Registers the SQLite provider for Entity Framework in code, since the module has no
    /// configuration file of its own.
    /// </summary>
    public class SwCompatibilityDbConfiguration : DbConfiguration
    {
        public SwCompatibilityDbConfiguration()
        {
            this.SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            this.SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            this.SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            this.SetProviderFactoryResolver(new ProviderFactoryResolver());
        }

        /// <summary>The SQLite connection of the .NET Standard library does not name its factory.</summary>
        private class ProviderFactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection) =>
                connection is SQLiteConnection ? SQLiteFactory.Instance : DbProviderFactories.GetFactory(connection);
        }
    }
}
