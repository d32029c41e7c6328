using System.Collections;
using VallaTor;
using System;

namespace VallaTor.Types
{

    /// <summary>
    /// Strong-typed collection of AvailablePlugin objects.
    /// </summary>
    public class AvailablePlugins : CollectionBase
    {
        /// <summary>
        /// Adds an item to the collection.
        /// </summary>
        /// <param name="pluginToAdd">The AvailablePlugin to add.</param>
        public void Add(AvailablePlugin pluginToAdd)
        {
            List.Add(pluginToAdd);
        }

        /// <summary>
        /// Removes an item from the collection.
        /// </summary>
        /// <param name="pluginToRemove">The AvailablePlugin to remove.</param>
        public void Remove(AvailablePlugin pluginToRemove)
        {
            List.Remove(pluginToRemove);
        }

        /// <summary>
        /// Returns the first plug-in whose name or assembly path equals the argument, using a
        /// case-sensitive ordinal match, or null if none does.
        /// </summary>
        public AvailablePlugin Find(string pluginNameOrPath)
        {
            AvailablePlugin found = null;

            foreach (AvailablePlugin plugin in List)
            {
                // Every entry's Instance and its Name must be non-null for the search to pass over
                // it.
                if ((plugin.Instance.Name.Equals(pluginNameOrPath)) ||
                    (plugin.AssemblyPath.Equals(pluginNameOrPath)))
                {
                    found = plugin;
                    break;
                }
            }

            return found;
        }
    }
}
