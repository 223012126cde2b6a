/*
 * Applies one DrawingProperties style set to drawn trees and links. Customize(tree) sets a tree's
 * brushes and caption size, styles its left and right adorners, and recurses into every child.
 * Adorner fills and link brushes are both chosen from an adorner's caption.
 */
using System.Collections.Generic;

using Avalonia.Controls;

using Codice.Tree;

using DiffAvalonia.Semantic.Visual.DrawingObjects;

namespace DiffAvalonia.Semantic.Visual.Drawing
{
    internal class DrawingCustomizer
    {
        internal DrawingCustomizer(DrawingProperties properties, Language language)
        {
            mProperties = properties;
        }

        internal void Customize(DrawingTree tree)
        {
            // UsingContainerDrawing trees get UsingsBackground; every other tree gets
            // NodeBackground.
            tree.BackgroundBrush = tree is UsingContainerDrawing ?
                mProperties.UsingsBackground : mProperties.NodeBackground;
            tree.ForegroundBrush = mProperties.Foreground;
            tree.ContainerBorderBrush = mProperties.ContainerBorder;
            tree.SelectedBorderBrush = mProperties.SelectedBorder;
            tree.CaptionFontSize = mProperties.CaptionFontSize;

            CustomizeAdorners(tree.LeftAdorners);
            CustomizeAdorners(tree.RightAdorners);

            // Every child must be a DrawingTree; any other child type makes this cast throw
            // InvalidCastException.
            foreach (Control child in tree.Children)
                Customize((DrawingTree)child);
        }

        internal void Customize(ICollection<DrawingLink> links)
        {
            if (links == null)
                return;

            foreach (DrawingLink link in links)
            {
                // The destination adorner decides the color when both ends are set, so each link
                // needs at least one adorner here.
                DrawingAdorner adorner = link.DstAdorner ?? link.SrcAdorner;
                link.Brush = mProperties.GetDifferenceBrush(adorner.Caption);
            }
        }

        void CustomizeAdorners(List<DrawingAdorner> adorners)
        {
            foreach (DrawingAdorner adorner in adorners)
            {
                adorner.FillBrush = mProperties.GetDifferenceBrush(adorner.Caption);
                adorner.BorderBrush = mProperties.AdornerBorder;
                adorner.HighlightedBorderBrush = mProperties.AdornerHighlightedBorder;
                adorner.CaptionFontSize = mProperties.AdornerFontSize;
            }
        }

        readonly DrawingProperties mProperties;
    }
}
