// Stand-in for the host application's colours: a colour as red, green and blue fractions.
namespace CodiceApp
{
    public struct ColorRGB
    {
        public ColorRGB(double r, double g, double b)
        {
            R = r;
            G = g;
            B = b;
        }

        public double R { get; }
        public double G { get; }
        public double B { get; }
    }
}
