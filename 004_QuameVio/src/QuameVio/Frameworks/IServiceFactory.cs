using QuameVio.ServerService;

namespace QuameVio.Frameworks
{
    /// <summary>
    /// Factory interface for services.
    /// </summary>
    public interface IServiceFactory<T> where T : IService
    {
        T CreateService(BaseServiceLoader serviceLoader);

        /// <summary>
        /// Exposes the service type without creating a service.
        /// </summary>
        System.Type GetServiceType();
    }
}
