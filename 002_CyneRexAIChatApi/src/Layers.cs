using Microsoft.Extensions.DependencyInjection;

namespace CyneRex.AI.Domain
{
    /// <summary>
    /// DI registration of the Domain layer. Its types (AiContext, the requests) are made where they are used, so it registers nothing.
    /// </summary>
    public static class DomainServiceCollectionExtensions
    {
        public static IServiceCollection AddDomainServices(this IServiceCollection services) => services;
    }
}

namespace CyneRex.AI.Infrastructure
{
    /// <summary>
    /// DI registration of the Infrastructure layer. The AgentHost runtimes and the AI modules are registered by AddAIChatApi, so it registers nothing.
    /// </summary>
    public static class InfrastructureServiceCollectionExtensions
    {
        public static IServiceCollection AddInfrastructureServices(this IServiceCollection services) => services;
    }
}

namespace CyneRex.AI.Application
{
    /// <summary>
    /// DI registration of the Application layer: the store of the API's background jobs.
    /// </summary>
    public static class ApplicationServiceCollectionExtensions
    {
        public static IServiceCollection AddApplicationServices(this IServiceCollection services) => services.AddSingleton<AiJobStore>();
    }
}
