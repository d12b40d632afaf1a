namespace EVVOTIA.V5.DataUpdate.Service.Client
{
    using System.Runtime.CompilerServices;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using Unity.Wcf;
    using Unity;
    using Service.Helpers;
   
    /// <summary>
    /// An implementation of <see cref="IWcfInstanceProvider"/> that resolves host instances and callback instances using Unity
    /// </summary>
    public class UnityWcfInstanceProvider : IWcfInstanceProvider
    {
        #region [ Members ]
        private readonly IUnityContainer _container;
        // The callback channel of each client's session, as the session's first operation had it.
        private readonly ConditionalWeakTable<IInputSession, object> _callbacks = new ConditionalWeakTable<IInputSession, object>();
        #endregion [ Members ]

        #region [ Constructors ]
        /// <summary>
        /// Initializes a new instance of the <see cref="UnityWcfInstanceProvider"/> class using the provided Unity container
        /// </summary>
        /// <param name="container">The instance of <see cref="IUnityContainer"/></param>
        public UnityWcfInstanceProvider(IUnityContainer container)
        {
            // Fails fast here rather than on the first host or resolve call.
            Throw.IfNull(container, "container");
            _container = container;
        }
        #endregion [ Constructors ]

        #region [ Public Methods ]

        /// <see cref="IWcfInstanceProvider.GetServiceHostInstance{T}"/>
        public ServiceHost GetServiceHostInstance<T>() where T : class
        {
            // The Unity-backed host takes service instances from the container instead of a
            // default constructor, so service dependencies are injected.
            return new UnityServiceHost(_container, typeof(T));
        }

        /// <see cref="IWcfInstanceProvider.GetCurrentCallbackInstance{T}"/>
        public T GetCurrentCallbackInstance<T>()
        {
            // OperationContext.Current is set only on a thread running a WCF operation; called
            // anywhere else it is null and this method throws. T must be the callback contract of
            // the calling client's duplex channel. Mono makes a new callback channel for each
            // operation, so the session's first is given for all, as the same client's callback.
            var context = OperationContext.Current;
            return (T)_callbacks.GetValue(context.Channel.InputSession, session => context.GetCallbackChannel<T>());
        }
        #endregion [ Public Methods ]
    }
}
