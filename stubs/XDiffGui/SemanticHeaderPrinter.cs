// Stand-in for the XDiffGui semantic views: the header text of a declaration, its kind and name with the parameter
// types of a method.
using Codice.Tree;

namespace XDiffGui.Semantic
{
    public interface IHeaderPrinter
    {
        string Print(Declaration declaration);
    }

    public static class HeaderPrinterFactory
    {
        public static IHeaderPrinter CreateHeaderPrinter(Language language)
        {
            return new DeclarationHeaderPrinter();
        }

        class DeclarationHeaderPrinter : IHeaderPrinter
        {
            string IHeaderPrinter.Print(Declaration declaration)
            {
                int parameters = declaration.FullName.IndexOfAny(PARAMETER_STARTS);

                return declaration.Alias + " " + declaration.Name +
                    (parameters < 0 ? string.Empty : declaration.FullName.Substring(parameters));
            }

            static readonly char[] PARAMETER_STARTS = new char[] { '(', '[' };
        }
    }
}
