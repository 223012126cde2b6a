// Stand-in for AvaloniaEdit.TextMate (served only for Avalonia 12): colors an AvaloniaEdit editor's text with a
// TextMateSharp grammar and theme, keeping the grammar state of each line as the document changes.
using System;
using System.Collections.Generic;

using Avalonia.Media;

using AvaloniaEdit.Document;
using AvaloniaEdit.Rendering;

using TextMateSharp.Grammars;
using TextMateSharp.Registry;
using TextMateSharp.Themes;

namespace AvaloniaEdit.TextMate
{
    public static class TextMate
    {
        public static Installation InstallTextMate(
            TextEditor editor, IRegistryOptions registryOptions, bool initCurrentDocument = true)
        {
            // initCurrentDocument is ignored in this stub, which always starts watching and
            // coloring the editor's current document. In AvaloniaEdit.TextMate, false leaves that
            // document unset until the editor's document changes.
            return new Installation(editor, registryOptions);
        }

        public class Installation : DocumentColorizingTransformer
        {
            public IRegistryOptions RegistryOptions { get { return mRegistryOptions; } }
            /// <summary>
            /// Each read builds a new TextEditorModel over the current document, unlike
            /// AvaloniaEdit.TextMate, where the installation keeps a single model.
            /// </summary>
            public TextEditorModel EditorModel { get { return new TextEditorModel(mEditor.Document); } }

            internal Installation(TextEditor editor, IRegistryOptions registryOptions)
            {
                mEditor = editor;
                mRegistryOptions = registryOptions;
                mRegistry = new Registry(registryOptions);
                mRegistry.SetTheme(registryOptions.GetDefaultTheme());

                mEditor.TextArea.TextView.LineTransformers.Add(this);
                mEditor.DocumentChanged += Editor_DocumentChanged;
                WatchDocument(mEditor.Document);
            }

            public void SetGrammar(string scopeName)
            {
                mGrammar = string.IsNullOrEmpty(scopeName) ? null : mRegistry.LoadGrammar(scopeName);
                Invalidate(0);
            }

            public void SetTheme(IRawTheme theme)
            {
                mRegistry.SetTheme(theme);
                mBrushes.Clear();
                Invalidate(0);
            }

            public void Dispose()
            {
                mEditor.TextArea.TextView.LineTransformers.Remove(this);
                mEditor.DocumentChanged -= Editor_DocumentChanged;
                WatchDocument(null);
            }

            protected override void ColorizeLine(DocumentLine line)
            {
                if (mGrammar == null)
                    return;

                IToken[] tokens = Tokenize(line.LineNumber - 1).Tokens;
                Theme theme = mRegistry.GetTheme();

                foreach (IToken token in tokens)
                    ColorizeToken(line, token, theme);
            }

            void ColorizeToken(DocumentLine line, IToken token, Theme theme)
            {
                int start = line.Offset + Math.Min(token.StartIndex, line.Length);
                int end = line.Offset + Math.Min(token.EndIndex, line.Length);

                if (end <= start)
                    return;

                // Only the foreground of the first matching rule that has a color is applied.
                // AvaloniaEdit.TextMate also applies the theme's background and font style.
                foreach (ThemeTrieElementRule rule in theme.Match(token.Scopes))
                {
                    if (rule.foreground <= 0)
                        continue;

                    IBrush brush = GetBrush(theme.GetColor(rule.foreground));
                    ChangeLinePart(start, end, element => element.TextRunProperties.SetForegroundBrush(brush));
                    return;
                }
            }

            ITokenizeLineResult Tokenize(int lineIndex)
            {
                TextDocument document = mEditor.Document;

                while (mLineStates.Count <= lineIndex)
                {
                    int index = mLineStates.Count;
                    IStateStack previous = index == 0 ? null : mLineStates[index - 1].RuleStack;
                    mLineStates.Add(mGrammar.TokenizeLine(
                        document.GetText(document.GetLineByNumber(index + 1)), previous, TOKENIZE_TIMEOUT));
                }

                return mLineStates[lineIndex];
            }

            IBrush GetBrush(string color)
            {
                if (!mBrushes.TryGetValue(color, out IBrush brush))
                {
                    brush = new SolidColorBrush(Color.Parse(color));
                    mBrushes[color] = brush;
                }

                return brush;
            }

            void Invalidate(int lineIndex)
            {
                if (lineIndex < mLineStates.Count)
                    mLineStates.RemoveRange(lineIndex, mLineStates.Count - lineIndex);

                mEditor.TextArea.TextView.Redraw();
            }

            void WatchDocument(TextDocument document)
            {
                if (mDocument != null)
                    mDocument.Changed -= Document_Changed;

                mDocument = document;

                if (mDocument != null)
                    mDocument.Changed += Document_Changed;

                Invalidate(0);
            }

            void Editor_DocumentChanged(object sender, EventArgs e)
            {
                WatchDocument(mEditor.Document);
            }

            void Document_Changed(object sender, DocumentChangeEventArgs e)
            {
                Invalidate(mDocument.GetLineByOffset(Math.Min(e.Offset, mDocument.TextLength)).LineNumber - 1);
            }

            IGrammar mGrammar;
            TextDocument mDocument;

            readonly TextEditor mEditor;
            readonly IRegistryOptions mRegistryOptions;
            readonly Registry mRegistry;
            readonly List<ITokenizeLineResult> mLineStates = new List<ITokenizeLineResult>();
            readonly Dictionary<string, IBrush> mBrushes = new Dictionary<string, IBrush>();

            static readonly TimeSpan TOKENIZE_TIMEOUT = TimeSpan.FromMilliseconds(500);
        }
    }
}
