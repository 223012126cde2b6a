/*
 * Sets IsEnabled to true or false on every non-null control in a sequence. Null entries are
 * skipped, and a null sequence does nothing, so callers may pass partially built arrays.
 */
using System.Collections.Generic;

using Avalonia.Controls;

namespace PlasticAvalonia.Ui
{
    internal static class ControlArray
    {
        internal static void Enable(IEnumerable<Control> controls)
        {
            if (controls == null)
                return;

            foreach (Control c in controls)
            {
                if (c == null)
                    continue;

                c.IsEnabled = true;
            }
        }

        internal static void Disable(IEnumerable<Control> controls)
        {
            if (controls == null)
                return;

            foreach (Control c in controls)
            {
                if (c == null)
                    continue;

                c.IsEnabled = false;
            }
        }
    }
}
