namespace EVVOTIA.V5.DataUpdate.Service.Client
{
    using System.ServiceModel;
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
            // anywhere else it is null and this line throws. T must be the callback contract of
            // the calling client's duplex channel.
            return OperationContext.Current.GetCallbackChannel<T>();
        }
        #endregion [ Public Methods ]
    }
}
