// Stand-in markers for host namespaces that the module imports and takes no type from.
namespace Core { internal static class NamespaceMarker { } }
namespace Core.Common.Services { internal static class NamespaceMarker { } }
