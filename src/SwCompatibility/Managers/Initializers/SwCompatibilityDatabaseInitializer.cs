using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FirmwareManager.SwCompatibility.Interfaces;

namespace FirmwareManager.SwCompatibility.Managers.Initializers
{
    /// <summary>
    /// Creates the store's tables from the schema script that ships with the module and fills them
    /// through the data provider. The strategy decides when an existing store starts over.
    /// </summary>
    public class SwCompatibilityDatabaseInitializer : IDatabaseInitializer<SwCompatibilityDbContext>
    {
        private const string SchemaResourceName = "FirmwareManager.SwCompatibility.Data.SwCompatibilitySchema.sql";
        private readonly IDbContextDataProvider<SwCompatibilityDbContext> dataProvider;
        private readonly DatabaseInitializationStrategy strategy;

        public SwCompatibilityDatabaseInitializer(DatabaseInitializationStrategy strategy, IDbContextDataProvider<SwCompatibilityDbContext> dataProvider)
        {
            this.strategy = strategy;
            this.dataProvider = dataProvider;
        }

        public void InitializeDatabase(SwCompatibilityDbContext context)
        {
            string schema;
            // If the resource is missing, GetManifestResourceStream returns null and the
            // StreamReader constructor throws.
            using (var reader = new StreamReader(typeof(SwCompatibilityDatabaseInitializer).Assembly.GetManifestResourceStream(SchemaResourceName)))
            {
                schema = reader.ReadToEnd();
            }

            bool exists = context.Database.SqlQuery<long>("SELECT count(*) FROM sqlite_master WHERE type = 'table'").Single() > 0;
            bool startOver = this.strategy == DatabaseInitializationStrategy.DropCreateAlways
                || (this.strategy == DatabaseInitializationStrategy.DropCreateWhenModelChanges
                    && context.Database.SqlQuery<long>("PRAGMA user_version").Single().ToString() != Regex.Match(schema, @"user_version\s*=\s*(\d+)").Groups[1].Value);
            if (exists && !startOver)
            {
                return;
            }

            // Drops tables in reverse script order, so tables created later, which may reference
            // earlier ones, go first.
            foreach (Match table in Regex.Matches(schema, @"CREATE TABLE (\w+)").Cast<Match>().Reverse())
            {
                context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, "DROP TABLE IF EXISTS " + table.Groups[1].Value);
            }

            // The script is split at every ';', so no statement may contain one inside a literal;
            // blank pieces, such as the one after the last ';', are skipped.
            foreach (var statement in schema.Split(';').Select(x => x.Trim()).Where(x => x.Length > 0))
            {
                context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, statement);
            }

            // Seeding happens only after the schema exists, and SaveChanges writes the seeded
            // rows.
            this.dataProvider.Initialize(context);
            context.SaveChanges();
        }
    }
}
