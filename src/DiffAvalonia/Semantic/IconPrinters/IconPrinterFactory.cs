/*
 * Chooses an icon printer for a language: Java, C++ and PHP each get their own printer, and every
 * other language value falls back to the general printer.
 */
using Codice.Tree;

namespace DiffAvalonia.Semantic.IconPrinters
{
    public static class IconPrinterFactory
    {
        public static IIconPrinter CreateIconPrinter(
            Language language)
        {
            // Each call returns a new printer instance, and nothing is cached.
            switch (language)
            {
                case Language.Java:
                    return new JavaIconPrinter();

                case Language.CPlusPlus:
                    return new CPlusPlusIconPrinter();

                case Language.PHP:
                    return new PHPIconPrinter();

                // Any language not listed above, including values added to the enum later, gets
                // the general icon printer.
                default:
                    return new DotNetIconPrinter();
            }
        }
    }
}
