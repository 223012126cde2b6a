/*
 * Modal window showing the application name in large text, the executing assembly version string,
 * and an OK button that closes it.
 */
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using PlasticGui;

namespace PlasticAvalonia
{
    internal class AboutWindow : Window
    {
        /// <summary>
        /// Returns the ShowDialog task, which completes when the window closes, so code awaiting it
        /// resumes only after OK or close.
        /// </summary>
        internal static Task ShowAsync(string appName, Window owner)
        {
            AboutWindow window = new AboutWindow(appName);
            return window.ShowDialog(owner);
        }

        AboutWindow(string appName)
        {
            Title = appName;
            Width = 360;
            // Width stays at 360 while height follows the content, and resizing is turned off.
            SizeToContent = SizeToContent.Height;
            CanResize = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            BuildComponents(appName);
        }

        void BuildComponents(string appName)
        {
            TextBlock nameLabel = new TextBlock();
            nameLabel.Text = appName;
            nameLabel.FontSize = 18;

            TextBlock versionLabel = new TextBlock();
            versionLabel.Text = CodiceApp.ApplicationVersion.GetExecutingAssemblyVersionString();

            Button okButton = new Button();
            okButton.Content = PlasticLocalization.GetString(PlasticLocalization.Name.OkButton);
            okButton.HorizontalAlignment = HorizontalAlignment.Right;
            // Closing the window completes the task returned by ShowAsync.
            okButton.Click += (sender, e) => Close();

            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(20);
            panel.Spacing = 10;
            panel.Children.Add(nameLabel);
            panel.Children.Add(versionLabel);
            panel.Children.Add(okButton);

            Content = panel;
        }
    }
}
