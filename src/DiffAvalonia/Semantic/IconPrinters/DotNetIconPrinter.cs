/*
 * Turns a declaration into an image for display by passing it to the general DotNetIcons lookup
 * and resolving that icon through XDiffImages.
 */
using Avalonia.Media;

using Codice.Tree;
using XDiffGui.Semantic;

namespace DiffAvalonia.Semantic.IconPrinters
{
    internal class DotNetIconPrinter : IIconPrinter
    {
		public IImage GetImage(Declaration declaration)
		{
            return XDiffImages.GetImage(XDiffGui.Semantic.DotNetIcons.GetIcon(declaration));
        }
    }
}
