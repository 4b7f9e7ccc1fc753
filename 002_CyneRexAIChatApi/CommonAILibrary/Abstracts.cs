using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using CyneRex.AI.Abstracts.Enums;

namespace CyneRex.AI.Abstracts.Dtos
{
    /// <summary>
    /// The answer of AgentHost, the AI orchestrator host, to a chat request (camelCase JSON).
    /// </summary>
    public class OrchestratorResponse
    {
        public bool Success { get; set; }

        public string Reply { get; set; }

        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// A chat or image request to the AI chat API.
    /// </summary>
    public class AiChatRequest
    {
        public string ServiceName { get; set; }

        public string Model { get; set; }

        public string Message { get; set; }

        public string SessionId { get; set; }

        public string Token { get; set; }

        public double Temperature { get; set; }

        public int MaxTokens { get; set; }

        /// <summary>The mode, where the route does not fix it.</summary>
        public ChatModeKind Mode { get; set; }
    }
}

namespace CyneRex.AI.Abstracts.Enums
{
    /// <summary>
    /// How a chat runs on AgentHost: as an assistant or as an agent.
    /// </summary>
    public enum ChatModeKind
    {
        Assistant,
        Agent
    }
}

namespace CyneRex.AI.Abstracts.Interfaces
{
    /// <summary>
    /// An AI module: one vendor's models, its server endpoint and its image generation.
    /// </summary>
    public interface IAIService
    {
        /// <summary>The models the module offers.</summary>
        IReadOnlyList<string> Models { get; }

        /// <summary>The vendor's address.</summary>
        string ServerEndpoint { get; }

        /// <summary>Generates a PNG image from the prompt; a module that does not generate images throws NotSupportedException.</summary>
        Task<byte[]> GenerateImageAsync(string model, string prompt, string token, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Access to the AI modules from the global modules folder or its custom subfolder.
    /// </summary>
    public interface IAIServiceManager
    {
        /// <summary>The module of that name, or null.</summary>
        IAIService FindModuleByName(string serviceName);

        /// <summary>The names of all modules: their file names without extension.</summary>
        List<string> GetModuleNamesWithoutExtension();

        /// <summary>Whether the module comes from the custom modules folder.</summary>
        bool IsCustomModule(string serviceName);
    }
}
