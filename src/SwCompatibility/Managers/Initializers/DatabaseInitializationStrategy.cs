/*
 * Three database initialization strategies: create when missing, always drop and create, or drop
 * and create when the model changes.
 */
namespace FirmwareManager.SwCompatibility.Managers.Initializers
{
    public enum DatabaseInitializationStrategy
    {
        CreateIfNotExists,
        DropCreateAlways,
        DropCreateWhenModelChanges
    }
}
