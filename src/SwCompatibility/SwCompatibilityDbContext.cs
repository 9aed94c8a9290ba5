namespace FirmwareManager.SwCompatibility
{
    using System.Data.Common;
    using System.Data.Entity;
    using DbModels;
    using Core.Lib.Interface;
    using Interfaces;

    /// <summary>SW Compatibility Db context.</summary>
    [DbConfigurationType(typeof(SwCompatibilityDbConfiguration))]
    public class SwCompatibilityDbContext : DbContext
    {
        /// <summary>The database initializer.</summary>
        private IDatabaseInitializerFactory<SwCompatibilityDbContext> databaseInitializerFactory;

        /// <summary>The logger.</summary>
        private ICustomLogger logger;

        /// <summary>Initializes a new instance of the <see cref="SwCompatibilityDbContext"/> class.</summary>
        protected internal SwCompatibilityDbContext()
        {
            // Intentionally Blank
        }

        /// <summary>Initializes a new instance of the <see cref="SwCompatibilityDbContext"/> class.</summary>
        /// <param name="logger">The logger.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="contextOwnsConnection">if set to <c>true</c> [context owns connection].</param>
        protected internal SwCompatibilityDbContext(ICustomLogger logger, DbConnection connection, bool contextOwnsConnection)
            : this(null, logger, connection, contextOwnsConnection)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="SwCompatibilityDbContext"/> class.</summary>
        /// <param name="databaseInitializerFactory">The database initializer.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="contextOwnsConnection">if set to <c>true</c> [context owns connection].</param>
        protected internal SwCompatibilityDbContext(IDatabaseInitializerFactory<SwCompatibilityDbContext> databaseInitializerFactory, ICustomLogger logger, DbConnection connection, bool contextOwnsConnection)
            : base(connection, contextOwnsConnection)
        {
            // With no initializer factory, OnModelCreating leaves Entity Framework's database
            // initializer unchanged.
            this.InitializeDbContext(databaseInitializerFactory, logger);
        }

        /// <summary>Initializes a new instance of the <see cref="SwCompatibilityDbContext"/> class.</summary>
        /// <param name="nameOrConnectionString">Either the database name or a connection string.</param>
        /// <param name="logger">The logger.</param>
        protected internal SwCompatibilityDbContext(string nameOrConnectionString, ICustomLogger logger)
            : base(nameOrConnectionString)
        {
            this.InitializeDbContext(null, logger);
        }

        /// <summary>Gets or sets the compatibilities.</summary>
        /// <value>The compatibilities.</value>
        public DbSet<Compatibility> Compatibilities { get; set; }

        /// <summary>Gets or sets the control programs.</summary>
        /// <value>The control programs.</value>
        public DbSet<ControlProgram> ControlPrograms { get; set; }

        /// <summary>Gets or sets the control program types.</summary>
        /// <value>The control program types.</value>
        public DbSet<ControlProgramType> ControlProgramTypes { get; set; }

        /// <summary>Gets or sets the drive types.</summary>
        /// <value>The drive types.</value>
        public DbSet<DriveType> DriveTypes { get; set; }

        /// <summary>Gets or sets the equipments.</summary>
        /// <value>The equipments.</value>
        public DbSet<Equipment> Equipments { get; set; }

        /// <summary>Gets or sets the equipment types.</summary>
        /// <value>The equipment types.</value>
        public DbSet<EquipmentType> EquipmentTypes { get; set; }

        /// <summary>Gets or sets the firmwares.</summary>
        /// <value>The firmwares.</value>
        public DbSet<Firmware> Firmwares { get; set; }

        /// <summary>Releases the unmanaged resources used by the SwCompatibilityDbContext and optionally releases the managed resources.</summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Both references are dropped before the base class disposes; the connection is
            // disposed only when the context owns it.
            this.databaseInitializerFactory = null;
            this.logger = null;

            base.Dispose(disposing);
        }

        /// <summary>Called when [model creating].</summary>
        /// <param name="modelBuilder">The model builder.</param>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            if (this.databaseInitializerFactory != null)
            {
                // Entity Framework calls OnModelCreating once per context type per application
                // domain, so the initializer is only set the first time this context type builds
                // its model.
                Database.SetInitializer<SwCompatibilityDbContext>(this.databaseInitializerFactory.Create(modelBuilder));
            }

            // Every entity configuration must be registered before the model is built; once the
            // model is cached, later additions have no effect.
            if (modelBuilder != null)
            {
                modelBuilder.Configurations.Add(new ControlProgram.Configuration());
                modelBuilder.Configurations.Add(new ControlProgramType.Configuration());
                modelBuilder.Configurations.Add(new Firmware.Configuration());
                modelBuilder.Configurations.Add(new EquipmentType.Configuration());
                modelBuilder.Configurations.Add(new Equipment.Configuration());
                modelBuilder.Configurations.Add(new DriveType.Configuration());
                modelBuilder.Configurations.Add(new Compatibility.Configuration());
            }

            base.OnModelCreating(modelBuilder);
        }

        /// <summary>Initializes the database context.</summary>
        /// <param name="initializerFactory">The initializer factory.</param>
        /// <param name="log">The log.</param>
        private void InitializeDbContext(IDatabaseInitializerFactory<SwCompatibilityDbContext> initializerFactory, ICustomLogger log)
        {
            this.databaseInitializerFactory = initializerFactory;
            this.logger = log;

            // Lazy loading of navigation properties needs proxies. Related entities are then
            // loaded on first access, which works only while the context is not yet disposed.
            this.Configuration.ProxyCreationEnabled = true;
            this.Configuration.LazyLoadingEnabled = true;
        }
    }
}
