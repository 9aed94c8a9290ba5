/*
 * Extension methods on FsoModuleType. Only Fso12 and Fso21 count as supported, and GetName returns
 * their display names, or an empty string for any other value.
 */
namespace FirmwareManager.FSO
{
    internal static class FsoModuleTypeExtensions
    {
        public static bool IsSupported(this FsoModuleType moduleType)
        {
            return moduleType == FsoModuleType.Fso12 || FsoModuleType.Fso21 == moduleType;
        }

        public static string GetName(this FsoModuleType moduleType)
        {
            switch (moduleType)
            {
                case FsoModuleType.Fso12:
                    return "FSO-12";
                case FsoModuleType.Fso21:
                    return "FSO-21";
                default:
                    return string.Empty;
            }
        }
    }
}
