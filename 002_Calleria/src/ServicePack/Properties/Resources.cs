/*
 * Gives lazy, cached access to the assembly's embedded resources, among them the calleria bitmap.
 */
namespace Calleria.ServicePack.Properties
{
    /// <summary>
    /// The program's resources (Properties\Resources.resx): the logo the form shows at its top.
    /// </summary>
    internal static class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Created on first use and kept for later calls.
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Calleria.ServicePack.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap calleria
        {
            get
            {
                // GetObject returns an object, so this cast fails if the calleria entry is not a
                // bitmap.
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("calleria");
            }
        }
    }
}
