/*
 * Builds one process-wide Unity container in the static constructor and resolves services from it.
 * The container is configured from the application config's Unity section when that section is
 * present. Resolve returns default(T), which is null for reference types, when T has no
 * registration instead of throwing.
 */
using Unity;
using Microsoft.Practices.Unity.Configuration;
using System.Configuration;

namespace EVVOTIA.V5.DataUpdate.UI.Helper
{
    public class DependencyFactory
    {
        private static IUnityContainer _container;
        public static IUnityContainer Container
        {
            get
            {
                return _container;
            }
            private set
            {
                _container = value;
            }
        }
        static DependencyFactory()
        {
            if (_container != null) { return; }
            UnityContainer container = new UnityContainer();
            UnityConfigurationSection configuration = (UnityConfigurationSection)ConfigurationManager.GetSection(UnityConfigurationSection.SectionName);
            // Without a Unity section, GetSection returns null and the container stays empty, so
            // every Resolve call returns default.
            if (configuration != null)
            {
                configuration.Configure(container);
            }
            _container = container;
        }
        public static T Resolve<T>()
        {
            T output = default(T);
            if (Container.IsRegistered<T>())
            {
                output = Container.Resolve<T>();
            }
            return output;
        }
    }
}
