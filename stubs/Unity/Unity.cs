// Stand-in for Unity 3 (Microsoft.Practices.Unity): the names the module uses, handed on to the Unity 5 package.
using System;
using Unity.Extension;

namespace Microsoft.Practices.Unity
{
    public interface IUnityContainer : global::Unity.IUnityContainer
    {
    }

    public class UnityContainer : global::Unity.UnityContainer, IUnityContainer
    {
        public UnityContainer()
        {
            global::Unity.UnityContainerExtensions.RegisterInstance<IUnityContainer>(this, this);
        }
    }

    public class ContainerControlledLifetimeManager : global::Unity.Lifetime.ContainerControlledLifetimeManager
    {
    }

    public class InjectionConstructor : global::Unity.Injection.InjectionConstructor
    {
        public InjectionConstructor(params object[] parameterValues) : base(parameterValues)
        {
        }
    }

    public class ParameterOverride : global::Unity.Resolution.ParameterOverride
    {
        public ParameterOverride(string parameterName, object parameterValue) : base(parameterName, parameterValue)
        {
        }
    }

    public static class UnityContainerExtensions
    {
        public static global::Unity.IUnityContainer RegisterType<TFrom, TTo>(this global::Unity.IUnityContainer container, params global::Unity.Injection.InjectionMember[] injectionMembers) where TTo : TFrom
            => global::Unity.UnityContainerExtensions.RegisterType<TFrom, TTo>(container, injectionMembers);

        public static global::Unity.IUnityContainer RegisterType<TFrom, TTo>(this global::Unity.IUnityContainer container, string name, params global::Unity.Injection.InjectionMember[] injectionMembers) where TTo : TFrom
            => global::Unity.UnityContainerExtensions.RegisterType<TFrom, TTo>(container, name, injectionMembers);

        public static global::Unity.IUnityContainer RegisterType<TFrom, TTo>(this global::Unity.IUnityContainer container, global::Unity.Lifetime.ITypeLifetimeManager lifetimeManager, params global::Unity.Injection.InjectionMember[] injectionMembers) where TTo : TFrom
            => global::Unity.UnityContainerExtensions.RegisterType<TFrom, TTo>(container, lifetimeManager, injectionMembers);

        public static global::Unity.IUnityContainer RegisterInstance<T>(this global::Unity.IUnityContainer container, T instance)
            => global::Unity.UnityContainerExtensions.RegisterInstance<T>(container, instance);

        public static T Resolve<T>(this global::Unity.IUnityContainer container, params global::Unity.Resolution.ResolverOverride[] overrides)
            => global::Unity.UnityContainerExtensions.Resolve<T>(container, overrides);

        public static T Resolve<T>(this global::Unity.IUnityContainer container, string name, params global::Unity.Resolution.ResolverOverride[] overrides)
            => global::Unity.UnityContainerExtensions.Resolve<T>(container, name, overrides);

        public static object Resolve(this global::Unity.IUnityContainer container, Type type, params global::Unity.Resolution.ResolverOverride[] overrides)
            => global::Unity.UnityContainerExtensions.Resolve(container, type, overrides);

        public static global::Unity.IUnityContainer AddNewExtension<TExtension>(this global::Unity.IUnityContainer container) where TExtension : UnityContainerExtension
            => global::Unity.ExtensionExtensions.AddNewExtension<TExtension>(container);
    }
}
