// Stand-in for the Codice differences library: a toolkit-free ARGB color of the diff drawings.
namespace Codice.CM.Client.Differences.Graphic
{
    public readonly record struct ArgbColor
    {
        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public ArgbColor(int a, int r, int g, int b)
        {
            A = (byte)a;
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
        }

        public static ArgbColor GetColor(int argb)
        {
            return new ArgbColor((argb >> 24) & 0xFF, (argb >> 16) & 0xFF, (argb >> 8) & 0xFF, argb & 0xFF);
        }
    }
}
