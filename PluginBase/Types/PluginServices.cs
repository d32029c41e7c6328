using System;
using System.IO;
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
        private readonly AvailablePlugins _availablePlugins = new AvailablePlugins();

        public AvailablePlugins AvailablePlugins
        {
            get { return _availablePlugins; }
        }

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
            string[] files = Directory.GetFiles(folder, "*.dll");
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);
            foreach (string file in files)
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
                    AvailablePlugin plugin = new AvailablePlugin();
                    plugin.AssemblyPath = file;
                    plugin.Instance = (IPlugin)Activator.CreateInstance(type);
                    AvailablePlugins.Add(plugin);
                }
            }
        }
    }
}
