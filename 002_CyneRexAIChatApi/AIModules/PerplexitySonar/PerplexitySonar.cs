using CyneRex.CommonAILibrary;

namespace CyneRex.PerplexitySonar
{
    /// <summary>The PerplexitySonar AI module (its chats run through AgentHost; it does not generate images).</summary>
    public class PerplexitySonar : AiModuleBase
    {
        public PerplexitySonar()
            : base("sonar", "sonar-pro")
        {
        }
    }
}
