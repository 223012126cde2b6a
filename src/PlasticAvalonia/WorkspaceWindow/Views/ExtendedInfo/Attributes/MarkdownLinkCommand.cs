/*
 * Opens hyperlinks clicked in a rendered markdown preview, but only for absolute http, https or
 * mailto URIs; CanExecute and Execute both refuse any other parameter.
 */
using System;
using System.Windows.Input;

using Codice.Utils;

namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.Attributes
{
    internal class MarkdownLinkCommand : ICommand
    {
        /// <summary>
        /// Never raised, because the answer depends only on the parameter and not on state that
        /// could change.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return IsSafeUrl(parameter as string);
        }

        public void Execute(object parameter)
        {
            string url = parameter as string;
            if (!IsSafeUrl(url))
                return;

            OpenBrowser.TryOpen(url);
        }

        internal static bool IsSafeUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return false;

            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                return false;

            return uri.Scheme == Uri.UriSchemeHttp
                || uri.Scheme == Uri.UriSchemeHttps
                || uri.Scheme == Uri.UriSchemeMailto;
        }
    }
}
