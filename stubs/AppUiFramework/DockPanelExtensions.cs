// Stand-in for the AppUiFramework UI toolkit: docks a panel's children on its sides and fills the rest.
using System.Collections.Generic;
using System.Linq;

namespace Avalonia.Controls
{
    public enum DockPanelChildrenOrder
    {
        Default,
        Bottom,
        LastToFirst,
        Last,
        LeftThenDock,
        Vertical,
        VerticalFillHorizontalStack = Default,
        AttachedOrder = Default,
        RightsBeforeFill = Default,
        TopPriority = Default,
        LeftToRight = Default,
        Left = Default,
        Normal = Default,
        BySize = Default
    }

    public static class DockPanelExtensions
    {
        public static void AddChildren(
            this DockPanel panel,
            Control top,
            Control left,
            Control fill = null,
            Control right = null,
            Control bottom = null,
            DockPanelChildrenOrder horizontalOrder = DockPanelChildrenOrder.Default)
        {
            AddChildren<Control>(panel, One(top), One(left), fill, One(right), One(bottom), horizontalOrder);
        }

        // Typed as object so that positional calls keep binding to the typed overloads; this one takes named calls.
        public static DockPanel AddChildren(
            this DockPanel panel,
            object top = null,
            object left = null,
            object center = null,
            object right = null,
            object bottom = null)
        {
            AddChildren(panel, (Control)top, (Control)left, (Control)center, (Control)right, (Control)bottom);
            return panel;
        }

        public static void AddChildren(
            this DockPanel panel, object topDocked = null, object contentToFill = null, object bottomDocked = null)
        {
            AddChildren(panel, (Control)topDocked, null, (Control)contentToFill, null, (Control)bottomDocked);
        }

        public static void AddChildren(
            this DockPanel panel, Control centerContent = null, Control[] left = null, Control[] right = null)
        {
            AddChildren<Control>(panel, null, left, centerContent, right);
        }

        public static void AddChildren<T>(this DockPanel panel, T[] top, T[] left, T fill) where T : Control
        {
            AddChildren<T>(panel, top, left, fill, null);
        }

        public static void AddChildren(
            this DockPanel panel,
            Control[] leftDockChildren,
            object left,
            Control content,
            Control[] rightDockChildren,
            Control[] nestedPanelChildren,
            DockPanelChildrenOrder dockSetting)
        {
            Control[] lefts = left == null ? leftDockChildren : One((Control)left).Concat(leftDockChildren ?? new Control[0]).ToArray();
            AddChildren<Control>(panel, null, lefts, content, rightDockChildren, nestedPanelChildren, dockSetting);
        }

        public static void AddChildren<T>(this DockPanel panel, T[] top) where T : Control
        {
            AddChildren<T>(panel, top, null, null, null);
        }

        public static void AddChildren(this DockPanel panel, Control[] left, Control[] right)
        {
            AddChildren<Control>(panel, null, left, null, right);
        }

        public static void AddChildren<T>(this DockPanel panel, T[] topContentControls, Control contentControl)
            where T : Control
        {
            AddChildren<Control>(panel, topContentControls, null, contentControl, null);
        }

        public static void AddChildren<T>(this DockPanel panel, T contentControl, Control botContentControl)
            where T : Control
        {
            AddChildren<Control>(panel, null, null, contentControl, null, One(botContentControl));
        }

        public static void AddChildren<T>(
            this DockPanel panel,
            T[] top,
            T[] left,
            T fill,
            T[] right,
            T[] bottom = null,
            DockPanelChildrenOrder order = DockPanelChildrenOrder.Default) where T : Control
        {
            if (order == DockPanelChildrenOrder.Bottom)
            {
                Add(panel, left, Dock.Left, false);
                Add(panel, right, Dock.Right, true);
                left = right = null;
            }

            Add(panel, top, Dock.Top, false);
            Add(panel, bottom, Dock.Bottom, true);
            Add(panel, left, Dock.Left, false);
            Add(panel, right, Dock.Right, true);

            panel.LastChildFill = fill != null;

            if (fill != null)
                panel.Children.Add(fill);
        }

        static void Add<T>(DockPanel panel, T[] controls, Dock dock, bool reversed) where T : Control
        {
            if (controls == null)
                return;

            for (int i = 0; i < controls.Length; i++)
            {
                T control = controls[reversed ? controls.Length - 1 - i : i];

                if (control == null)
                    continue;

                DockPanel.SetDock(control, dock);
                panel.Children.Add(control);
            }
        }

        static Control[] One(Control control)
        {
            return control == null ? null : new Control[] { control };
        }
    }
}
