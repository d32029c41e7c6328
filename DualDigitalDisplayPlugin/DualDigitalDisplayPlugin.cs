/*
 * Registers the digital display tool as a plugin, giving its icon, name and description and tying
 * it to DigitalDisplayContainerObject both by full type name and by Type.
 */
using System;

namespace VallaTor
{
	public class DualDigitalDisplayPlugin : Plugin
	{
		public DualDigitalDisplayPlugin()
		{
			
			this.IconImage = global::DualDigitalDisplayPlugin.Resource1.digitalDisplay;
			this.Name = "DigitalDisplay";
			this.Description = "Plugin that contains the Digital Display Tool";			
			this.Author = "Alex Example";
			this.Version = "2.0.1";			
			this.ContainerObjectName = "VallaTor.DigitalDisplayContainerObject";
			this.PluginDetails = this;
			this.IconImageName = "DigitalDisplay";
			this.ObjectType = typeof(DigitalDisplayContainerObject);
		}
	}
}
