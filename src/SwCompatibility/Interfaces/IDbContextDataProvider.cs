/*
 * Initialize works on a given Entity Framework DbContext of the type parameter.
 */
using System.Data.Entity;

namespace FirmwareManager.SwCompatibility.Interfaces
{
    public interface IDbContextDataProvider<TContext> where TContext : DbContext
    {
        void Initialize(TContext context);
    }
}
