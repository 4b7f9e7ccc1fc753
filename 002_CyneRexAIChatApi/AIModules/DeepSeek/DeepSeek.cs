using CyneRex.CommonAILibrary;

namespace CyneRex.DeepSeek
{
    /// <summary>The DeepSeek AI module (its chats run through AgentHost; it does not generate images).</summary>
    public class DeepSeek : AiModuleBase
    {
        public DeepSeek()
            : base("deepseek-chat", "deepseek-reasoner")
        {
        }
    }
}
