/*
 * Builds a panel that announces a newer version from a NewVersionResponse. It holds a bold title,
 * a line with the version number, upper-cased release date and versions-behind count, a read-only
 * editor with the release notes, and a link label that opens the release notes link. The notes are
 * parsed as help markup, so embedded links render as clickable elements. The editor's
 * pointer-moved handler and the label's click handler are attached through one event catcher while
 * building and are detached in Dispose.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using AvaloniaEdit;
using AvaloniaEdit.Rendering;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Help;
using AppUiFramework.Theme;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.NewVersion;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi.Responses;
using Codice.Utils;

namespace PlasticAvalonia.NewVersion
{
    internal class NewVersionPanel : DockPanel
    {
        internal Button ViewReleaseNotesLinkLabel { get { return mViewReleaseNotesLinkLabel; } }

        internal NewVersionPanel(NewVersionResponse newVersion)
        {
            mNewVersion = newVersion;

            // The editor and link label come back through out parameters and are kept in fields,
            // because Dispose needs the same instances to unregister their handlers.
            BuildComponents(
                newVersion,
                out mTextEditor,
                out mViewReleaseNotesLinkLabel);
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetPointerMovedEvent(
                mTextEditor,
                TextEditor_PointerMoved);

            mEventExceptionsCatcher.UnsetClickEvent(
                mViewReleaseNotesLinkLabel,
                ViewReleaseNotesLinkLabel_Clicked);
        }

        /// <summary>
        /// Sets an arrow cursor whenever the pointer moves over the editor's text view, replacing
        /// the cursor the text view would otherwise show. Moves reported from any other source
        /// element are ignored.
        /// </summary>
        static void TextEditor_PointerMoved(object sender, PointerEventArgs e)
        {
            var textView = e.Source as TextView;

            if (textView != null)
                textView.Cursor = new Cursor(StandardCursorType.Arrow);
        }

        /// <summary>
        /// Gets a link string from the markup element generator and opens only the part after the
        /// first colon. For example, prefix:target opens target, and a link with no colon is
        /// ignored. Any exception goes to the shared exception handler instead of escaping the
        /// click path.
        /// </summary>
        static void OnLinkClicked(string link)
        {
            try
            {
                int urlIndexBegin = link.IndexOf(':');

                if (urlIndexBegin == -1)
                    return;

                string url = link.Substring(urlIndexBegin + 1);

                OpenBrowser.TryOpen(url);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        void ViewReleaseNotesLinkLabel_Clicked(
            object sender,
            RoutedEventArgs e)
        {
            OpenBrowser.TryOpen(mNewVersion.ReleaseNotesLink);
        }

        void BuildComponents(
            NewVersionResponse newVersion,
            out TextEditor textEditor,
            out Button viewReleaseNotesLinkLabel)
        {
            // The keys version, releaseDate, versionsBehind and releaseNotes are read below with
            // the indexer, which throws KeyNotFoundException if AddTextParameters did not add one
            // of them.
            Dictionary<string, string> textParams = new Dictionary<string, string>();
            NewVersionTextParameters.AddTextParameters(textParams, newVersion);

            // The first array holds the title followed by the description, the bordered notes
            // editor is passed on its own, and the last array holds the link label.
            this.AddChildren(
                new Control[]
                {
                    BuildTitlePanel(PlasticLocalization.GetString(
                        PlasticLocalization.Name.NewVersionAvailableTitle)),
                    BuildNewVersionDescriptionPanel(
                        textParams["version"],
                        textParams["releaseDate"],
                        textParams["versionsBehind"])
                },
                null,
                BuildNewVersionContentPanel(textParams["releaseNotes"], out textEditor),
                null,
                new Control[]
                {
                    BuildNewVersionReleaseNotesLinkLabel(out viewReleaseNotesLinkLabel)
                },
                DockPanelChildrenOrder.Default);
        }

        static TextBlock BuildTitlePanel(string text)
        {
            TextBlock result = TextBlocks.CreateBoldTextBlock(text);
            TextBlocks.AddH2Class(result);
            return result;
        }

        static Panel BuildNewVersionDescriptionPanel(
            string versionNumber,
            string releaseDate,
            string versionsBehind)
        {
            TextBlock newVersionTextBlock = TextBlocks.CreateBoldTextBlock(versionNumber);
            TextBlock releaseDateTextBlock = TextBlocks.CreateBoldTextBlock(releaseDate.ToUpperInvariant());
            TextBlock versionsBehindTextBlock = TextBlocks.CreateBoldTextBlock(
                "(" + versionsBehind + ")");

            Panel newVersionPanel = EntriesPacker.CreateHPanel(
                10,
                new Control[]
                {
                    newVersionTextBlock,
                    Separators.CreateVerticalSeparator(),
                    releaseDateTextBlock,
                    versionsBehindTextBlock
                });

            newVersionPanel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop +
                AppUiFramework.ControlBuilder.Margin.DefaultBottom * 2;
            return newVersionPanel;
        }

        Control BuildNewVersionContentPanel(string contentData, out TextEditor textEditor)
        {
            // The editor is read-only, wraps words, has a transparent caret and cannot scroll past
            // the end, so it works as a formatted viewer rather than an input field.
            textEditor = new TextEditor();
            textEditor.IsReadOnly = true;
            textEditor.WordWrap = true;
            textEditor.TextArea.Caret.CaretBrush = Brushes.Transparent;
            textEditor.TextArea.Options.AllowScrollBelowDocument = false;
            textEditor.Padding = ThemePaddings.GetPadding(ThemePaddings.Name.MessagePanel);

            mEventExceptionsCatcher.SetPointerMovedEvent(
                textEditor, 
                TextEditor_PointerMoved);

            // Windows line endings are changed to LF before parsing, so the parser and editor see
            // only one line-break form; for example, a\r\nb becomes a\nb.
            contentData = contentData.Replace("\r\n", "\n");

            HelpData help = HelpMarkupParser.GetHelpDataFromMarkup(
                contentData, HelpMarkupParser.CurrentPlatform);

            // When parsing yields no help data, the editor keeps no text and keeps its default
            // element generators.
            if (help != null)
            {
                textEditor.Text = help.CleanText;
                // The default generators are cleared first, so the help markup generator is the
                // only one and links and formatted blocks come only from the parsed markup.
                textEditor.TextArea.TextView.ElementGenerators.Clear();
                textEditor.TextArea.TextView.ElementGenerators.Add(
                    new HelpMarkupElementGenerator(
                        help.Links, 
                        help.FormattedBlocks, 
                        (string link) => OnLinkClicked(link)));
            }

            Border containerBorder = new Border();
            containerBorder.BorderThickness = new Thickness(1);
            containerBorder.BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.Border);
            containerBorder.Child = textEditor;
            containerBorder.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;
            return containerBorder;
        }

        /// <summary>
        /// Builds a left-aligned link label with 10 units of top spacing and registers its click
        /// handler, which opens the release notes link from the stored response.
        /// </summary>
        Control BuildNewVersionReleaseNotesLinkLabel(out Button viewReleaseNotesLinkLabel)
        {
            viewReleaseNotesLinkLabel = Buttons.CreateLinkLabel(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.NewVersionViewReleaseNotesLink));

            viewReleaseNotesLinkLabel.HorizontalAlignment = HorizontalAlignment.Left;
            viewReleaseNotesLinkLabel.Margin = new Thickness(0, 10, 0, 0);

            mEventExceptionsCatcher.SetClickEvent(
                viewReleaseNotesLinkLabel,
                ViewReleaseNotesLinkLabel_Clicked);

            return viewReleaseNotesLinkLabel;
        }

        private Button mViewReleaseNotesLinkLabel;
        private TextEditor mTextEditor;

        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
        readonly NewVersionResponse mNewVersion;
    }
}
