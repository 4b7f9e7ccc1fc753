using System;
using System.Collections.Generic;
using System.Web.Http.Dependencies;

using Microsoft.Extensions.DependencyInjection;

namespace CyneRex.AI.Chat.Api
{
    /// <summary>
    /// Адаптер IDependencyResolver для IServiceProvider (Microsoft.Extensions.DependencyInjection).
    /// </summary>
    public class AIDependencyResolver : IDependencyResolver
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IServiceScopeFactory _scopeFactory;

        /// <summary>
        /// Создает адаптер для IServiceProvider.
        /// </summary>
        /// <param name="serviceProvider">Контейнер DI.</param>
        public AIDependencyResolver(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            _scopeFactory = serviceProvider.GetService<IServiceScopeFactory>();
        }

        /// <summary>
        /// Возвращает сервис по типу.
        /// </summary>
        public object GetService(Type serviceType)
        {
            return _serviceProvider.GetService(serviceType);
        }

        /// <summary>
        /// Возвращает все сервисы по типу.
        /// </summary>
        public IEnumerable<object> GetServices(Type serviceType)
        {
            return _serviceProvider.GetServices(serviceType);
        }

        /// <summary>
        /// Создает scope-resolver для запроса.
        /// </summary>
        public IDependencyScope BeginScope()
        {
            if (_scopeFactory != null)
                return new AIDependencyResolverScope(_scopeFactory.CreateScope());

            return new AIDependencyResolver(_serviceProvider);
        }

        /// <summary>
        /// Освобождает ресурсы resolver-а.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// IDependencyScope для области из IServiceProvider.
    /// </summary>
    internal class AIDependencyResolverScope : IDependencyScope
    {
        private readonly IServiceScope _scope;

        /// <summary>
        /// Создает resolver для существующего scope.
        /// </summary>
        /// <param name="scope">Область DI контейнера.</param>
        public AIDependencyResolverScope(IServiceScope scope)
        {
            _scope = scope;
        }

        /// <summary>
        /// Возвращает сервис по типу.
        /// </summary>
        public object GetService(Type serviceType)
        {
            return _scope.ServiceProvider.GetService(serviceType);
        }

        /// <summary>
        /// Возвращает все сервисы по типу.
        /// </summary>
        public IEnumerable<object> GetServices(Type serviceType)
        {
            return _scope.ServiceProvider.GetServices(serviceType);
        }

        /// <summary>
        /// Разрушает scope.
        /// </summary>
        public void Dispose()
        {
            _scope.Dispose();
        }
    }
}
