/*
 * Registers the panel tool: the constructor sets the plugin's display details, makes PluginDetails
 * point at itself, and names PanelContainerObject as the type the tool creates.
 */
using System;
using System.Security.Permissions;


namespace VallaTor
{
    public class PanelPlugin : Plugin 
    {
        public PanelPlugin()
        {
            this.IconImage = global::PanelPlugin.Resource1.textPanel;

            this.Name = "Panel";
            this.Description = "Plugin that contains the Panel Tool";
            this.Author = "Alex Morgan";
            this.Version = "2.0.1";
            // This string is the full name of the same type that ObjectType sets below.
            this.ContainerObjectName = "VallaTor.PanelContainerObject";
            this.PluginDetails = this; 
            this.IconImageName = "Panel";

            this.ObjectType = typeof(PanelContainerObject);

        }
    }
}
