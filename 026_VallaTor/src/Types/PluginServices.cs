using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace VallaTor.Types
{
    /// <summary>
    /// A plug-in found in an assembly: where it came from and an instance of it.
    /// </summary>
    public class AvailablePlugin
    {
        public string AssemblyPath { get; set; }
        public IPlugin Instance { get; set; }
    }

    /// <summary>
    /// Finds the plug-ins in the assemblies of a folder.
    /// </summary>
    public class PluginServices
    {
        public AvailablePlugins AvailablePlugins { get; } = new AvailablePlugins();

        /// <summary>
        /// Loads each assembly in the folder and keeps one AvailablePlugin for each public,
        /// non-abstract plug-in class in it; the base classes themselves are left out. An
        /// assembly that cannot be loaded is passed over. Files are taken in name order, as Windows
        /// lists them, because the server hands a record to the first plug-in that decodes it
        /// (PeakAdapterPlugin, last by name, decodes every 0x12 record).
        /// </summary>
        public void FindPlugins(string folder)
        {
            AvailablePlugins.Clear();
            foreach (string file in Directory.GetFiles(folder, "*.dll").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetExportedTypes();
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (Type type in types)
                {
                    if (type.IsAbstract || !typeof(IPlugin).IsAssignableFrom(type) || type.Assembly == typeof(Plugin).Assembly
                        || type.GetConstructor(Type.EmptyTypes) == null)
                        continue;
                    AvailablePlugins.Add(new AvailablePlugin { AssemblyPath = file, Instance = (IPlugin)Activator.CreateInstance(type) });
                }
            }
        }
    }
}
