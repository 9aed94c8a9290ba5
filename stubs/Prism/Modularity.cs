// Stand-in for Prism 5 (Microsoft.Practices.Prism.Modularity and .UnityExtensions).
using System;
using Unity.Extension;

namespace Microsoft.Practices.Prism.Modularity
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
    }

    public interface IModule
    {
        void Initialize();
    }
}

namespace Microsoft.Practices.Prism.UnityExtensions
{
    public class UnityBootstrapperExtension : UnityContainerExtension
    {
        protected override void Initialize()
        {
        }
    }
}

namespace Microsoft.Practices.Prism.Mvvm
{
    // Prism 5's Mvvm namespace: imported by the module, which takes no type from it.
    internal static class NamespaceMarker
    {
    }
}
