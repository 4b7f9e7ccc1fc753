/*
 * Provides two registration entry points for the DI container. One delegates to the domain,
 * infrastructure and application layers' own registration extensions. The other registers the chat
 * API's controller, module manager, five AI service implementations, both runtimes and the
 * execution router. Each returns the same collection so calls can be chained.
 */
using System;

using Microsoft.Extensions.DependencyInjection;

using CyneRex.AI.Abstracts.Interfaces;
using CyneRex.AI.Application;
using CyneRex.AI.Chat.Api.Controllers;
using CyneRex.AI.Chat.Api.Orchestration;
using CyneRex.AI.Chat.Api.Orchestration.Abstractions;
using CyneRex.AI.Chat.Api.Orchestration.Runtimes;
using CyneRex.AI.Chat.Api.Services;
using CyneRex.AI.Domain;
using CyneRex.AI.Infrastructure;
using CyneRex.OpenAi;

namespace CyneRex.AI.Chat.Api
{
    /// <summary>
    /// Регистрация сервисов DI (Microsoft.Extensions.DependencyInjection) для слоёв Domain, Infrastructure и Application.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// These fixed local addresses are the orchestrator host base used by both runtimes and the
        /// two MCP endpoints, passed to both in the same order.
        /// </summary>
        private static readonly Uri DefaultOrchestratorHostUrl = new Uri("http://localhost:30506/");
        private static readonly Uri DefaultBrowserMcpEndpoint = new Uri("http://localhost:6108/");
        private static readonly Uri DefaultProjectMcpEndpoint = new Uri("http://localhost:6107/");

        /// <summary>
        /// Добавляет сервисы всех слоёв (Domain, Infrastructure, Application) в коллекцию DI.
        /// </summary>
        public static IServiceCollection AddAIServices(this IServiceCollection services)
        {
            services.AddDomainServices();
            services.AddInfrastructureServices();
            services.AddApplicationServices();

            return services;
        }

        /// <summary>
        /// Регистрирует контроллер и AI-сервисы в коллекции DI.
        /// </summary>
        public static IServiceCollection AddAIChatApi(this IServiceCollection services)
        {
            // Registered as transient, so each resolution builds a new controller.
            services.AddTransient<AIController>();
            services.AddSingleton<IAIServiceManager, AIServiceManager>();
            // All five go under IAIService. Resolving a single IAIService yields the last one
            // registered, while GetServices returns all five in registration order.
            services.AddSingleton<IAIService, OpenAI>();
            services.AddSingleton<IAIService, Claude.Claude>();
            services.AddSingleton<IAIService, DeepSeek.DeepSeek>();
            services.AddSingleton<IAIService, Gemini.Gemini>();
            services.AddSingleton<IAIService, PerplexitySonar.PerplexitySonar>();
            // Registered as ready-made instances, so both runtimes are built once, during
            // registration, with the same host and MCP endpoints. AgentRuntime's endpoint check
            // therefore runs here.
            services.AddSingleton<IAgentRuntime>(
                new AgentRuntime(DefaultOrchestratorHostUrl, DefaultBrowserMcpEndpoint, DefaultProjectMcpEndpoint));
            services.AddSingleton<IAssistantRuntime>(
                new AssistantRuntime(DefaultOrchestratorHostUrl, DefaultBrowserMcpEndpoint, DefaultProjectMcpEndpoint));
            // The container builds the router itself and injects the two runtime singletons
            // registered above.
            services.AddSingleton<ExecutionRouter>();

            return services;
        }
    }
}
