using System.Resources;

namespace TeltaTro.RasterEngine.UI.Resources
{
    /// <summary>
    /// The strings of Strings.resx, embedded as TeltaTro.RasterEngine.UI.Resources.Strings.resources.
    /// </summary>
    internal static class Strings
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                {
                    // The base name must match the embedded resource's name minus ".resources", or
                    // lookups throw MissingManifestResourceException.
                    resourceManager = new ResourceManager("TeltaTro.RasterEngine.UI.Resources.Strings", typeof(Strings).Assembly);
                }
                return resourceManager;
            }
        }
    }
}
