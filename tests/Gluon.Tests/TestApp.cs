using Avalonia;
using Avalonia.Headless;
using Avalonia.Themes.Fluent;

[assembly: AvaloniaTestApplication(typeof(Gluon.Tests.TestApp))]

namespace Gluon.Tests
{
    public class TestApp : Application
    {
        public static AppBuilder BuildAvaloniaApp()
        {
            return AppBuilder.Configure<TestApp>()
                .UseHeadless(new AvaloniaHeadlessPlatformOptions());
        }

        public override void Initialize()
        {
            Styles.Add(new FluentTheme());
        }
    }
}
