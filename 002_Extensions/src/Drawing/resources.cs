using System.Drawing;

namespace Extensions
{
    /// <summary>
    /// Icons of the drawings. The icon images are not part of the sources, so every icon is a blank
    /// (transparent) placeholder of the size the drawings show it in.
    /// </summary>
    internal static class resources
    {
        internal static Bitmap AggegateCatalog_icon { get { return blank(); } }
        internal static Bitmap AssemblyCatalog_icon { get { return blank(); } }
        internal static Bitmap Component_icon { get { return blank(); } }
        internal static Bitmap CompositionCointainer_icon { get { return blank(); } }
        internal static Bitmap DirectoryCatalog_icon { get { return blank(); } }
        internal static Bitmap TypeCatalog_icon { get { return blank(); } }

        private static Bitmap blank()
        {
            return new Bitmap(40, 40);
        }
    }
}
