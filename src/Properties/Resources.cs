using System.Drawing;

namespace LorviZa.Properties
{
    /// <summary>
    /// The plug-in's images. The Invite button's arrow art is not in this repository, so a blank
    /// placeholder of the same use stands in for it.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap arrow1 => new Bitmap(16, 16);
    }
}
