/*
 * Toggles check state on nodes of a TreeDataGrid and keeps the check-all checkbox in sync.
 * Checking a node also sets every checkable descendant and the sibling that forms its ".meta"
 * pair. After each change, Redraw recomputes the check-all state and writes the new values into
 * the checkboxes of realized rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.VisualTree;

using PlasticGui;

namespace GluonAvalonia.WorkspaceWindow.Views
{
    internal class SelectionActivator
    {
        internal SelectionActivator(
            TreeDataGrid tree,
            CheckBox checkAllCheckbox,
            Func<IPlasticTreeNode, string> getNodeName)
        {
            mTree = tree;
            mCheckAllCheckbox = checkAllCheckbox;
            mGetNodeName = getNodeName;
        }

        internal void OnSelectionActivated(IPlasticTreeNode node)
        {
            // A grid with no row selection counts as having nothing selected.
            List<IPlasticTreeNode> nodes = mTree.RowSelection == null ?
                new List<IPlasticTreeNode>() :
                mTree.RowSelection.SelectedItems.OfType<IPlasticTreeNode>().ToList();

            // When the activated node is outside the selection, only that node is toggled.
            if (!nodes.Contains(node))
                nodes = new List<IPlasticTreeNode> { node };

            // The new state is the opposite of the activated node's state: unchecked and mixed
            // nodes become checked, and checked nodes become unchecked, so a mixed selection ends
            // up uniform.
            bool isChecked = CheckableItems.GetIsCheckedValue(node) != true;

            foreach (IPlasticTreeNode selected in nodes)
                SetChecked(selected, isChecked);

            Redraw();
        }

        internal void OnCheckUncheckAllStateChanged()
        {
            bool isChecked = mCheckAllCheckbox.IsChecked == true;

            foreach (IPlasticTreeNode root in GetRoots())
                SetChecked(root, isChecked);

            Redraw();
        }

        internal void UpdateCheckUncheckAllState()
        {
            List<bool?> values = GetRoots().Select(CheckableItems.GetIsCheckedValue).Distinct().ToList();

            // One distinct value among the roots is used as is, no roots give false, and any mix
            // gives null. For example, roots {true, false} make the checkbox indeterminate.
            mCheckAllCheckbox.IsChecked = values.Count == 1 ? values[0] : values.Count == 0 ? false : null;
        }

        void SetChecked(IPlasticTreeNode node, bool isChecked)
        {
            // Nodes that are not checkable are not set, but their children are still visited.
            if (node is ICheckablePlasticTreeNode checkable)
            {
                checkable.IsChecked = isChecked;
                SetMetaPairChecked(node, isChecked);
            }

            foreach (IPlasticTreeNode child in node.GetChildren())
                SetChecked(child, isChecked);
        }

        void SetMetaPairChecked(IPlasticTreeNode node, bool isChecked)
        {
            IPlasticTreeNode parent = node.GetParent();
            string name = mGetNodeName(node);

            if (parent == null || string.IsNullOrEmpty(name))
                return;

            // The pair name adds or removes the suffix, ignoring case on the suffix: "a.png" pairs
            // with "a.png.meta", and "a.png.META" pairs with "a.png".
            string pairName = name.EndsWith(META_EXTENSION, StringComparison.OrdinalIgnoreCase) ?
                name.Substring(0, name.Length - META_EXTENSION.Length) : name + META_EXTENSION;

            // Sibling names are matched exactly, and only the pair's own flag is set, not its
            // children.
            foreach (ICheckablePlasticTreeNode pair in parent.GetChildren()
                .Where(sibling => mGetNodeName(sibling) == pairName).OfType<ICheckablePlasticTreeNode>())
            {
                pair.IsChecked = isChecked;
            }
        }

        void Redraw()
        {
            UpdateCheckUncheckAllState();

            // Only rows present in the visual tree are updated.
            foreach (TreeDataGridRow row in mTree.GetVisualDescendants().OfType<TreeDataGridRow>())
            {
                CheckBox checkBox = row.FindDescendantOfType<CheckBox>();

                if (checkBox != null && row.DataContext is IPlasticTreeNode node)
                    checkBox.IsChecked = CheckableItems.GetIsCheckedValue(node);
            }
        }

        IEnumerable<IPlasticTreeNode> GetRoots()
        {
            // A grid with no source has no roots, which makes the check-all state false.
            if (mTree.Source == null)
                return Enumerable.Empty<IPlasticTreeNode>();

            return mTree.Source.Items.OfType<IPlasticTreeNode>();
        }

        readonly TreeDataGrid mTree;
        readonly CheckBox mCheckAllCheckbox;
        readonly Func<IPlasticTreeNode, string> mGetNodeName;

        const string META_EXTENSION = ".meta";
    }
}
