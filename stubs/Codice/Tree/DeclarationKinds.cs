// Stand-in for the Codice semantic tree library: the kinds of declaration a drawing of a tree tells apart, the file
// at its root, the containers (namespaces and types) that hold other declarations, a set of files and a using.
using System;
using System.Collections.Generic;

namespace Codice.Tree
{
    public class FileDeclaration : Declaration
    {
        public FileDeclaration(string name, string fileName, LocationSpan span, string text)
            : base("file", name, string.Empty, fileName, fileName, span, text, Array.Empty<string>())
        {
        }
    }

    public class ContainerDeclaration : Declaration
    {
        public ContainerDeclaration(
            string alias, string name, string fullName, string fileName, string fileIdentifier,
            LocationSpan span, string text, IEnumerable<string> modifiers)
            : base(alias, name, fullName, fileName, fileIdentifier, span, text, modifiers)
        {
        }

        public static bool IsContainer(Declaration declaration)
        {
            return declaration is ContainerDeclaration;
        }
    }

    public class MultiFileDeclaration : ContainerDeclaration
    {
        public MultiFileDeclaration(string name)
            : base("files", name, name, null, null, null, string.Empty, Array.Empty<string>())
        {
        }
    }

    public class UsingDeclaration : Declaration
    {
        public UsingDeclaration(
            string name, string fullName, string fileName, string fileIdentifier,
            LocationSpan span, string text, IEnumerable<string> modifiers)
            : base("using", name, fullName, fileName, fileIdentifier, span, text, modifiers)
        {
        }
    }
}
