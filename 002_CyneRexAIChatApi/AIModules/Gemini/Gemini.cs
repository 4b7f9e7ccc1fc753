using CyneRex.CommonAILibrary;

namespace CyneRex.Gemini
{
    /// <summary>The Gemini AI module (its chats run through AgentHost; it does not generate images).</summary>
    public class Gemini : AiModuleBase
    {
        public Gemini()
            : base("gemini-2.5-pro", "gemini-2.5-flash")
        {
        }
    }
}
