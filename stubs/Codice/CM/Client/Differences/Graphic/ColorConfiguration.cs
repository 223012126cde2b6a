// Stand-in for the Codice differences library: the colors a merge paints each contributor's changes with, and its
// conflicts before and after the user solves them.
namespace Codice.CM.Client.Differences.Graphic
{
    public class ColorConfiguration
    {
        public static ColorConfiguration Value { get; } = new ColorConfiguration();

        public ArgbColor DefaultSourceColor { get; } = new ArgbColor(0x5A, 0x6C, 0xC8, 0x6C);
        public ArgbColor DefaultBaseColor { get; } = new ArgbColor(0x5A, 0xA0, 0xA0, 0xA0);
        public ArgbColor DefatultDestinationColor { get; } = new ArgbColor(0x5A, 0x6E, 0xA0, 0xE6);

        internal ArgbColor ConflictColor { get; } = new ArgbColor(0x5A, 0xE6, 0x6E, 0x6E);
        internal ArgbColor SolvedConflictColor { get; } = new ArgbColor(0x5A, 0xE6, 0xB4, 0x50);
    }
}
