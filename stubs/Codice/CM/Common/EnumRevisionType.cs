// Stand-in for the Codice model: the kind of a revision (file, text file, directory).
namespace Codice.CM.Common
{
    public enum EnumRevisionType
    {
        eUnknown,
        eTextFile,
        eDirectory
    }
}
