// Stands in for Unity.Wcf's UnityServiceHost (package Unity.Wcf, not served): a WCF ServiceHost
// whose service instances come from a Unity container, so the service's constructor parameters
// are injected. Endpoints come from the program's <system.serviceModel> configuration as for any
// ServiceHost.
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Unity.Wcf
{
    /// <summary>
    /// A service host that resolves the service type through the container.
    /// </summary>
    public class UnityServiceHost : ServiceHost
    {
        public UnityServiceHost(IUnityContainer container, Type serviceType, params Uri[] baseAddresses)
            : base(serviceType, baseAddresses)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }
            Description.Behaviors.Add(new UnityInstanceProvider(container, serviceType));
        }

        /// <summary>
        /// Hands every endpoint's dispatcher the container as its instance provider.
        /// </summary>
        private class UnityInstanceProvider : IInstanceProvider, IServiceBehavior
        {
            private readonly IUnityContainer _container;
            private readonly Type _serviceType;

            public UnityInstanceProvider(IUnityContainer container, Type serviceType)
            {
                _container = container;
                _serviceType = serviceType;
            }

            public object GetInstance(InstanceContext instanceContext)
            {
                return _container.Resolve(_serviceType);
            }

            public object GetInstance(InstanceContext instanceContext, Message message)
            {
                return GetInstance(instanceContext);
            }

            public void ReleaseInstance(InstanceContext instanceContext, object instance)
            {
            }

            public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
                foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
                {
                    foreach (EndpointDispatcher endpoint in channelDispatcher.Endpoints)
                    {
                        endpoint.DispatchRuntime.InstanceProvider = this;
                    }
                }
            }

            public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
            }
        }
    }
}
