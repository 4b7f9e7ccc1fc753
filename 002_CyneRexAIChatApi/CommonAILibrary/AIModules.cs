/*
 * Builds the registry of AI modules once, on first use of Instance, by scanning two folders for
 * DLLs and creating one object of the first concrete IAIService type in each DLL. The built-in
 * folder loads before the custom one. So a custom DLL with the same file name replaces the
 * built-in module under that name and is marked as custom. Names are matched without regard to
 * case. Both collections are filled only in the constructor and are only read after that.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;

using CyneRex.AI.Abstracts.Interfaces;

namespace CyneRex.GlobalAiModules
{
    /// <summary>
    /// The AI modules, loaded once from the "modules" folder beside the program and from the custom
    /// modules folder (setting "CustomModulesFolder", by default "modules/custom"). Each module is a
    /// *.dll holding an IAIService; its name is its file name without extension.
    /// </summary>
    public sealed class AIModules
    {
        /// <summary>
        /// Lazy's default mode runs the constructor only once, even when several threads ask for
        /// Instance at the same time.
        /// </summary>
        private static readonly Lazy<AIModules> _instance = new Lazy<AIModules>(() => new AIModules());

        private readonly Dictionary<string, IAIService> _modules = new Dictionary<string, IAIService>(StringComparer.OrdinalIgnoreCase);

        private readonly HashSet<string> _customModules = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public static AIModules Instance => _instance.Value;

        private AIModules()
        {
            var baseFolder = AppDomain.CurrentDomain.BaseDirectory;
            Load(Path.Combine(baseFolder, "modules"), false);
            // The setting is combined with the program folder, so a relative path is resolved
            // under it, while a rooted path replaces it, as Path.Combine does.
            Load(Path.Combine(baseFolder, ConfigurationManager.AppSettings["CustomModulesFolder"] ?? Path.Combine("modules", "custom")), true);
        }

        /// <summary>
        /// A null name gives null instead of the ArgumentNullException that TryGetValue would
        /// throw.
        /// </summary>
        public IAIService FindModuleByName(string name) =>
            name != null && _modules.TryGetValue(name, out var module) ? module : null;

        public List<string> GetFileNameModulesWithoutExtension() => _modules.Keys.ToList();

        public bool IsCustomModule(string name) => name != null && _customModules.Contains(name);

        private void Load(string folder, bool custom)
        {
            if (!Directory.Exists(folder))
                return;

            // The files are sorted so that modules always load in the same order.
            foreach (var file in Directory.GetFiles(folder, "*.dll").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                // Only the first matching concrete type in each assembly is used, and a DLL
                // without one is skipped. If GetTypes or CreateInstance throws, the exception
                // leaves the constructor, so Instance fails.
                var type = Assembly.LoadFrom(file).GetTypes()
                    .FirstOrDefault(t => typeof(IAIService).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface);
                if (type == null)
                    continue;

                var name = Path.GetFileNameWithoutExtension(file);
                // Assigning through the indexer lets a later file or folder overwrite an earlier
                // module of the same name.
                _modules[name] = (IAIService)Activator.CreateInstance(type);
                if (custom)
                    _customModules.Add(name);
            }
        }
    }
}
