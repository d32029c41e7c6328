/*
 * Registers the plugin's name, icon and description, and ties it exclusively to
 * FMETContainerObject.
 */
using System;

namespace VallaTor
{
    public class FMETPlugin : Plugin
    {
        public FMETPlugin()
            : base()
        {
            IconImage = global::FMETPlugin.Resource1.fmet01;
            Name = "FMETControl";
            Description = "Plugin that contains the FMET Control Tool";
            Author = "Jordan Miles";
            Version = "1.0.1";
            // This string must match the namespace-qualified name of the ObjectType type set
            // below.
            ContainerObjectName = "VallaTor.FMETContainerObject";
            PluginDetails = this;
            IconImageName = "FMETControl";
            ObjectType = typeof(FMETContainerObject);   //Object required to validate the control
            ExclusiveObject = true;
        }

    }
}
