using System.Collections.Generic;

using CyneRex.AI.Abstracts.Interfaces;
using CyneRex.CommonAILibrary;
using CyneRex.GlobalAiModules;

namespace CyneRex.AI.Chat.Api.Services
{
    /// <summary>
    /// API-фасад для доступа к модулям AI из глобальной папки или подкаталога.
    /// </summary>
    public class AIServiceManager : IAIServiceManager
    {
        /// <inheritdoc/>
        public IAIService FindModuleByName(string serviceName) => AIModules.Instance.FindModuleByName(serviceName);

        /// <inheritdoc/>
        public List<string> GetModuleNamesWithoutExtension() => AIModules.Instance.GetFileNameModulesWithoutExtension();

        /// <inheritdoc/>
        public bool IsCustomModule(string serviceName) => AIModules.Instance.IsCustomModule(serviceName);
    }
}
