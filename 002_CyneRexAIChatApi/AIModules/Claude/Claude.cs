using CyneRex.CommonAILibrary;

namespace CyneRex.Claude
{
    /// <summary>The Claude AI module (its chats run through AgentHost; it does not generate images).</summary>
    public class Claude : AiModuleBase
    {
        public Claude()
            : base("claude-sonnet-4-5", "claude-haiku-4-5")
        {
        }
    }
}
