using System.Web.Http;

using Microsoft.Extensions.DependencyInjection;

using Owin;

namespace CyneRex.AI.Chat.Api
{
    /// <summary>
    /// The OWIN start of the service: its DI container behind Web API, then AIWebApiStartup's routes.
    /// </summary>
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            var services = new ServiceCollection();
            services.AddAIServices();
            services.AddAIChatApi();

            var config = new HttpConfiguration();
            config.DependencyResolver = new AIDependencyResolver(services.BuildServiceProvider());
            new AIWebApiStartup().Configure(config);
            app.UseWebApi(config);
        }
    }
}
