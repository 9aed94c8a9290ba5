using Core.Lib.Interface;
using FirmwareManager.SwCompatibility.Managers.Initializers;

namespace FirmwareManager.SwCompatibility.Interfaces
{
    /// <summary>
    /// The overload without arguments uses the default initializer.
    /// </summary>
    public interface ISwCompatibilityDbContextFactory
    {
        /// <summary>
        /// Creates instance of database context.
        /// </summary>
        SwCompatibilityDbContext Create();

        /// <summary>
        /// Creates instance of database context.
        /// </summary>
        /// <param name="initializerFactory">The initializer factory.</param>
        SwCompatibilityDbContext Create(IDatabaseInitializerFactory<SwCompatibilityDbContext> initializerFactory);
    }
}
