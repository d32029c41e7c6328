namespace FMETPlugin
{
    /// <summary>
    /// The FMET plug-in's images (Resource1.resx).
    /// </summary>
    internal class Resource1
    {
        private static readonly System.Resources.ResourceManager resourceMan =
            new System.Resources.ResourceManager("FMETPlugin.Resource1", typeof(Resource1).Assembly);

        internal static System.Drawing.Bitmap fmet01
        {
            get { return (System.Drawing.Bitmap)resourceMan.GetObject("fmet01"); }
        }
    }
}
