/*
 * Turns a C++ declaration into an image for display by passing it to the C++ icon lookup and
 * resolving that icon through XDiffImages.
 */
using Avalonia.Media;

using Codice.Tree;
using XDiffGui.Semantic;

namespace DiffAvalonia.Semantic.IconPrinters
{
    internal class CPlusPlusIconPrinter : IIconPrinter
    {
		/// <summary>
		/// Returns the image for the declaration's C++ icon, so C++ outlines use their own icon set
		/// while keeping the same printer interface.
		/// </summary>
		public IImage GetImage(Declaration declaration)
		{
            return XDiffImages.GetImage(XDiffGui.Semantic.DotNetIcons.GetIconForCPlusPlus(declaration));
        }
    }
}
