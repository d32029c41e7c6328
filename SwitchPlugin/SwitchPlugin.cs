/*
 * Registers the switch tool with the plugin host, giving its icon, display name and description,
 * and naming SwitchContainerObject both by full type name and as a Type.
 */
using VallaTor;
using SwitchPlugin.Properties;

namespace VallaTor
{
    public class SwitchPlugin: Plugin
    {
        public SwitchPlugin()
        {
            IconImage = Resources.switch_toggle;
            Name = "Switch";
            Description = "Plugin that contains the Switch Tool";
            Author = "FenbeFen";
            Version = "2.0.1";
            ContainerObjectName = "VallaTor.SwitchContainerObject";
            PluginDetails = this;
            IconImageName = "Switch";
            ObjectType = typeof(SwitchContainerObject);
        }
    }
}
