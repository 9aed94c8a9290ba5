// Stand-in markers for host namespaces that the module imports and takes no type from.
namespace Core.Lib { internal static class NamespaceMarker { } }
namespace Core.Lib.Helpers { internal static class NamespaceMarker { } }
namespace Core.Lib.Drives { internal static class NamespaceMarker { } }
namespace Core.Lib.Injection { internal static class NamespaceMarker { } }
namespace Core.Lib.Provider { internal static class NamespaceMarker { } }
namespace Core.Lib.Constraints.Services { internal static class NamespaceMarker { } }
