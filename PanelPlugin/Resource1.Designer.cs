namespace PanelPlugin
{
    /// <summary>
    /// The panel plug-in's images (Resource1.resx).
    /// </summary>
    internal class Resource1
    {
        private static readonly System.Resources.ResourceManager resourceMan =
            new System.Resources.ResourceManager("PanelPlugin.Resource1", typeof(Resource1).Assembly);

        internal static System.Drawing.Bitmap textPanel
        {
            get { return (System.Drawing.Bitmap)resourceMan.GetObject("textPanel"); }
        }
    }
}
