/*
 * Tells the headless xUnit runner to build the app from TestApp, with GluonAvalonia.App on the
 * headless platform, and makes every test in the assembly run one at a time.
 */
using Avalonia;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(Gluon.Tests.TestApp))]
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Gluon.Tests
{
    public static class TestApp
    {
        public static AppBuilder BuildAvaloniaApp()
        {
            return AppBuilder.Configure<GluonAvalonia.App>()
                .UseHeadless(new AvaloniaHeadlessPlatformOptions());
        }
    }
}
