namespace Ping_Utility.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx: the KML pieces that the log conversion writes.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Ping_Utility.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Opens the KML document.
        /// </summary>
        internal static string GpsHeader
        {
            get { return ResourceManager.GetString("GpsHeader"); }
        }

        /// <summary>
        /// One Placemark with NameTemplate, DescriptionTemplate, LONGITUDE and LATITUDE to fill in.
        /// </summary>
        internal static string GpsTemplate
        {
            get { return ResourceManager.GetString("GpsTemplate"); }
        }

        /// <summary>
        /// Closes the KML document.
        /// </summary>
        internal static string GpsFooter
        {
            get { return ResourceManager.GetString("GpsFooter"); }
        }
    }
}
