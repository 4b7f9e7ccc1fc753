/*
 * Configures Web API for the AI chat endpoints. It turns on API versioning, drops any existing
 * route whose template contains "api/ai", maps a fixed route for each AI action plus two generic
 * culture-aware routes, and leaves JSON as the only body formatter. Route order matters because
 * the first matching route wins. Every fixed route targets the AI controller and supplies a
 * default culture of "ru".
 */
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Routing;

namespace CyneRex.AI.Chat.Api
{
    /// <summary>
    /// Настройка ASP.NET Web API (OWIN). Сервисы приложения регистрируются в Startup через AddAIServices.
    /// </summary>
    public class AIWebApiStartup
    {
        /// <summary>
        /// Применяет версионирование, маршруты и форматтеры к конфигурации Web API.
        /// </summary>
        /// <param name="config">Конфигурация Web API (из OWIN).</param>
        public void Configure(HttpConfiguration config)
        {
            // Requests that carry no version are treated as 1.0 instead of being rejected, and
            // ReportApiVersions makes responses advertise the supported versions in headers.
            config.AddApiVersioning(options =>
            {
                options.DefaultApiVersion = new Microsoft.Web.Http.ApiVersion(1, 0);
                options.AssumeDefaultVersionWhenUnspecified = true;
                options.ReportApiVersions = true;
            });

            // Routes are removed by name, from a copy of the collection.
            var routes = new KeyValuePair<string, IHttpRoute>[config.Routes.Count];
            // Removing from config.Routes while enumerating it would invalidate the enumerator, so
            // the loop walks a snapshot array and removes from the live collection by key.
            config.Routes.CopyTo(routes, 0);
            foreach (var route in routes)
            {
                // This is a plain substring test, so any earlier route whose template contains
                // that text is dropped. Calling Configure twice therefore does not re-add a route
                // name that already exists.
                if (route.Value.RouteTemplate.Contains("api/ai"))
                {
                    config.Routes.Remove(route.Key);
                }
            }

            // The literal routes come before DefaultApi because the first matching route wins.
            // Otherwise a path such as api/ai/async/start would be read by DefaultApi as culture
            // ai, controller async and action start.
            config.Routes.MapHttpRoute(
                name: "AiSync",
                routeTemplate: "api/ai/sync",
                defaults: new { culture = "ru", controller = "AI", action = "CompleteSync" }
            );

            config.Routes.MapHttpRoute(
                name: "AiAsyncStart",
                routeTemplate: "api/ai/async/start",
                defaults: new { culture = "ru", controller = "AI", action = "CompleteAsyncStart" }
            );

            config.Routes.MapHttpRoute(
                name: "AiAsyncWait",
                routeTemplate: "api/ai/async/wait",
                defaults: new { culture = "ru", controller = "AI", action = "CompleteAsyncWait" }
            );

            config.Routes.MapHttpRoute(
                name: "AiAsyncResult",
                routeTemplate: "api/ai/async/getresult",
                defaults: new { culture = "ru", controller = "AI", action = "CompleteAsyncResult" }
            );

            config.Routes.MapHttpRoute(
                name: "AiImageSync",
                routeTemplate: "api/ai/image/sync",
                defaults: new { culture = "ru", controller = "AI", action = "ImageGenSync" }
            );

            config.Routes.MapHttpRoute(
                name: "AiImageAsync",
                routeTemplate: "api/ai/image/async",
                defaults: new { culture = "ru", controller = "AI", action = "ImageAsyncStart" }
            );

            config.Routes.MapHttpRoute(
                name: "AiServices",
                routeTemplate: "api/ai/services",
                defaults: new { culture = "ru", controller = "AI", action = "GetAvailableServices" }
            );

            // The {serviceName} segment becomes route data for the action:
            // api/ai/services/abc/models gives serviceName "abc".
            config.Routes.MapHttpRoute(
                name: "AiModels",
                routeTemplate: "api/ai/services/{serviceName}/models",
                defaults: new { culture = "ru", controller = "AI", action = "GetModelsByServiceName" }
            );

            config.Routes.MapHttpRoute(
                name: "AiAgentChat",
                routeTemplate: "api/ai/agent/chat",
                defaults: new { culture = "ru", controller = "AI", action = "AgentChat" }
            );

            config.Routes.MapHttpRoute(
               name: "AiAssistantChat",
               routeTemplate: "api/ai/assistant/chat",
               defaults: new { culture = "ru", controller = "AI", action = "AssistantChat" }
            );

            config.Routes.MapHttpRoute(
              name: "AiStreamChat",
              routeTemplate: "api/ai/stream/chat",
              defaults: new { culture = "ru", controller = "AI", action = "CompleteStreamChat" }
            );

            // {cancelId} is captured the same way from the last path segment.
            config.Routes.MapHttpRoute(
              name: "AiCancel",
              routeTemplate: "api/ai/cancel/{cancelId}",
              defaults: new { culture = "ru", controller = "AI", action = "CancelAllAiProcessesBySessionId" }
            );

            config.Routes.MapHttpRoute(
                name: "AiAgentModes",
                routeTemplate: "api/ai/agent/modes",
                defaults: new { culture = "ru", controller = "AI", action = "GetAgentModes" }
            );

            config.Routes.MapHttpRoute(
                name: "AiAgentMcp",
                routeTemplate: "api/ai/agent/mcp",
                defaults: new { culture = "ru", controller = "AI", action = "GetMcpServers" }
            );

            config.Routes.MapHttpRoute(
                name: "AiVersion",
                routeTemplate: "api/ai/version",
                defaults: new { culture = "ru", controller = "AI", action = "GetVersion" }
            );

            // This is the generic fallback: api/en/Orders/List/7 yields culture en, controller
            // Orders, action List and id 7, and the id segment may be left out.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{culture}/{controller}/{action}/{id}",
                defaults: new
                {
                    culture = "ru",
                    id = RouteParameter.Optional
                }
            ) ;

            // This is the six-segment form with a v-prefixed version segment: api/ru/AI/v2/Items/5
            // yields version "2", action Items and id 5.
            config.Routes.MapHttpRoute(
                name: "VersionedApi",
                routeTemplate: "api/{culture}/{controller}/v{version}/{action}/{id}",
                defaults: new { culture = "ru", id = RouteParameter.Optional, version = "1.0" }
            );

            // With the XML formatter gone, content negotiation can only produce JSON bodies.
            config.Formatters.Remove(config.Formatters.XmlFormatter);
            // Registering text/html on the JSON formatter lets requests whose Accept header asks
            // for text/html be answered by the JSON formatter.
            config.Formatters.JsonFormatter.SupportedMediaTypes.Add(new MediaTypeHeaderValue("text/html"));
        }
    }
}
