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
        public AvailablePlugins AvailablePlugins { get; } = new AvailablePlugins();

        /// <summary>
        /// Loads each assembly in the folder and keeps one AvailablePlugin for each public,
        /// non-abstract plug-in class in it; the base classes themselves are left out. An
        /// assembly that cannot be loaded is passed over.
        /// </summary>
        public void FindPlugins(string folder)
        {
            AvailablePlugins.Clear();
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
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
