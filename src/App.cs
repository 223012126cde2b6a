using System;

using Avalonia;
using Avalonia.Markup.Xaml.Styling;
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
            Styles.Add(new StyleInclude(new Uri("avares://Gluon/"))
            {
                Source = new Uri("avares://Avalonia.Controls.TreeDataGrid/Themes/Fluent.axaml")
            });
            Styles.Add(new StyleInclude(new Uri("avares://Gluon/"))
            {
                Source = new Uri("avares://AvaloniaEdit/Themes/Fluent/AvaloniaEdit.xaml")
            });
        }

        public override void OnFrameworkInitializationCompleted()
        {
            GuiMessage.Initialize(new PlasticGuiMessage(null));

            base.OnFrameworkInitializationCompleted();
        }
    }
}
