/*
 * Receives the updated column guide positions whenever they change.
 */
using System.Collections.Generic;

namespace PlasticAvalonia.Preferences.CodeEditor
{
    internal interface IColumnGuidesListener
    {
        void OnColumnGuidesChanged(IEnumerable<int> columnGuides);
    }
}
