// Stand-in for the AppUiFramework UI toolkit: the theme's sizes of rows and entries.
namespace AppUiFramework.Theme
{
    public static class ThemeMetrics
    {
        public static double GetMetric(Name name)
        {
            switch (name)
            {
                case Name.TableHeaderHeight:
                    return 28;
                case Name.NormalRowHeight:
                    return 24;
                default:
                    return 32;
            }
        }

        public enum Name
        {
            FormEntryHeight,
            MinHeightForStandardLabels,
            NormalRowHeight,
            TableHeaderHeight
        }
    }
}
