// Stand-in for the AppUiFramework UI toolkit: docks a panel's children on its sides and fills the rest.
using System.Collections.Generic;

namespace Avalonia.Controls
{
    public enum DockPanelChildrenOrder
    {
        Default,
        Bottom,
        LastToFirst,
        Last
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
            DockPanelChildrenOrder order = DockPanelChildrenOrder.Default)
        {
            AddChildren<Control>(panel, One(top), One(left), fill, One(right), One(bottom), order);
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
