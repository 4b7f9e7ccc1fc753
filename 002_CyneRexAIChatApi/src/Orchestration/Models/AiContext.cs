using CyneRex.AI.Abstracts.Enums;
using CyneRex.AI.Abstracts.Interfaces;

namespace CyneRex.AI.Chat.Api.Orchestration.Models
{
    /// <summary>
    /// Mutable per-request settings. The router reads Mode from them, and the runtimes read the
    /// session, model, token, server endpoint and limits when building their payloads.
    /// </summary>
    public sealed class AiContext
    {
        public IAIService AiModule { get; set; }

        public string ServiceName { get; set; }

        public string SessionId { get; set; }

        public string Model { get; set; }

        public ChatModeKind Mode { get; set; }

        public double Temperature { get; set; }

        public int MaxTokens { get; set; }

        public string Token { get; set; }

        public string ServerEndpoint { get; set; }
    }
}
