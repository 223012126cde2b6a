/*
 * Contract for mapping a parsed code declaration to the image shown as its icon.
 */
using Avalonia.Media;

using Codice.Tree;

namespace DiffAvalonia.Semantic.IconPrinters
{
    public interface IIconPrinter
    {
        IImage GetImage(Declaration declaration);
    }
}
