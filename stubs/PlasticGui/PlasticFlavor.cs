// Stand-in for PlasticGui: which client this is, Gluon or the full Plastic one.
namespace PlasticGui
{
    public enum PlasticFlavor
    {
        Plastic,
        Gluon,
        Teams
    }

    public static class PlasticFlavorExtensions
    {
        public static bool IsPlastic(this PlasticFlavor flavor)
        {
            return flavor == PlasticFlavor.Plastic;
        }

        public static bool IsGluon(this PlasticFlavor flavor)
        {
            return flavor == PlasticFlavor.Gluon;
        }
    }
}
