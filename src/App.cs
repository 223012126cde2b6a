using Avalonia;
using Avalonia.Themes.Fluent;

using Codice.Client.Common;

using PlasticAvalonia.Ui;

namespace GluonAvalonia
{
    internal class App : Application
    {
        public override void Initialize()
        {
            Styles.Add(new FluentTheme());
        }

        public override void OnFrameworkInitializationCompleted()
        {
            GuiMessage.Initialize(new PlasticGuiMessage(null));

            base.OnFrameworkInitializationCompleted();
        }
    }
}
