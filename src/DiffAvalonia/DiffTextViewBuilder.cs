/*
 * Builds a read-only AvaloniaEdit editor with no visible scrollbars, whose background is painted
 * from a TextBoxDrawingInfo stored in the editor's Tag. On each background pass, the nested
 * renderer reads that Tag and hands it to a shared DiffBackgroundRenderer to draw the colored
 * regions. It then outlines the current lines on top of them. Callers change what is drawn only by
 * setting Tag; a null Tag, or a Tag of any other type, draws nothing.
 */
using Avalonia.Controls.Primitives;
using Avalonia.Media;

using AvaloniaEdit;
using AvaloniaEdit.Rendering;

using AppUiFramework.Theme;

using PlasticGui;

using XDiffGui.Drawing;

namespace DiffAvalonia
{
    internal static class DiffTextViewBuilder
    {
        internal static TextEditor CreateTextEditor()
        {
            TextEditor result = new TextEditor();
            result.IsReadOnly = true;
            result.FontFamily = ThemeFontFamilies.GetFromName(
                PlasticGuiConfig.Get().Configuration.TextEditorFontFamily, ThemeFontFamilies.Name.CodeFont);
            // Both bars are hidden, so this editor shows no scrollbars of its own even when its
            // content is larger than the view.
            result.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            result.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            result.TextArea.TextView.BackgroundRenderers.Add(new DrawingInfoRenderer(result));
            return result;
        }

        class DrawingInfoRenderer : IBackgroundRenderer
        {
            internal DrawingInfoRenderer(TextEditor textEditor)
            {
                mTextEditor = textEditor;
            }

            KnownLayer IBackgroundRenderer.Layer { get { return KnownLayer.Background; } }

            void IBackgroundRenderer.Draw(TextView textView, DrawingContext drawingContext)
            {
                TextBoxDrawingInfo drawingInfo = mTextEditor.Tag as TextBoxDrawingInfo;

                if (drawingInfo == null)
                    return;

                // Regions are drawn before the current-lines outline so that the outline stays
                // visible over the filled regions.
                mDiffRenderer.SetDrawingInfo(drawingInfo, -1);
                ((IBackgroundRenderer)mDiffRenderer).Draw(textView, drawingContext);

                TextEditorDrawing.DrawCurrentLines(
                    drawingContext, textView.Bounds.Width, drawingInfo, mTextEditor);
            }

            readonly TextEditor mTextEditor;
            /// <summary>
            /// A single DiffBackgroundRenderer is reused for every Draw call and refreshed each
            /// time through SetDrawingInfo.
            /// </summary>
            readonly DiffBackgroundRenderer mDiffRenderer = new DiffBackgroundRenderer();
        }
    }
}
