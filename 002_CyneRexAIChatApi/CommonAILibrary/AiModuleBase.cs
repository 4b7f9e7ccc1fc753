using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;
using System.Threading.Tasks;

using CyneRex.AI.Abstracts.Interfaces;

namespace CyneRex.CommonAILibrary
{
    /// <summary>
    /// What every AI module shares: its model list, and its server endpoint read from the
    /// program's setting "{module class}.ServerEndpoint". Image generation is refused unless a module overrides it.
    /// </summary>
    public abstract class AiModuleBase : IAIService
    {
        protected AiModuleBase(params string[] models)
        {
            Models = models;
            ServerEndpoint = ConfigurationManager.AppSettings[GetType().Name + ".ServerEndpoint"];
        }

        public IReadOnlyList<string> Models { get; }

        public string ServerEndpoint { get; }

        public virtual Task<byte[]> GenerateImageAsync(string model, string prompt, string token, CancellationToken cancellationToken)
        {
            throw new NotSupportedException($"{GetType().Name} does not generate images.");
        }
    }
}
