/*
 * OrganizationsComboBox shows the selected organization on a flyout button. It also owns a list
 * ordered Enterprise, Cloud, then Local, which keyboard, wheel and index selection walk through.
 * OrganizationsPopupPanel, the flyout's content, shows the same organizations as rows grouped
 * under optional headings, with Local after a separator. SetOrganizations rebuilds both, then
 * restores a selection from SelectionData. Every selection passes through SetSelectedOrganization,
 * which replaces the button content, marks the matching row and runs the organizationChanged
 * callback. Rows report clicks through ISelectionChangeListener, and the combo box implements it
 * by closing the flyout and selecting.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;

namespace PlasticAvalonia.Home.Repositories.Organizations
{
    internal class OrganizationsComboBox : Panel,
        OrganizationComboBoxItem.ISelectionChangeListener
    {
        internal OrganizationInfo SelectedOrganization { get { return mSelectedOrganization; } }

        /// <summary>
        /// The callback receives the new organization and the SelectionData that led to it. The
        /// SelectionData is null when the change comes from the user or from SetSelectedIndex.
        /// </summary>
        internal OrganizationsComboBox(
            Action<OrganizationInfo, RepositoriesPanel.SelectionData> organizationChanged)
        {
            mOrganizationChanged = organizationChanged;

            BuildComponents(out mPopupPanel, out mFlyout, out mComboboxButton);
        }

        internal void Dispose()
        {
            // Disposing the popup panel also disposes the shared row menu and every row.
            mPopupPanel.Dispose();
        }

        /// <summary>
        /// The list is split by type. For input [Local L, Cloud C1, Enterprise E1, Cloud C2,
        /// Enterprise E2], mOrganizations becomes [E1, E2, C1, C2, L]. Only the first Local entry
        /// is kept, and entries of any other type are dropped.
        /// </summary>
        internal void SetOrganizations(
            List<OrganizationInfo> organizations,
            RepositoriesPanel.SelectionData selectionData)
        {
            List<OrganizationInfo> unityOrganizations = organizations
                .Where(organization => organization.Type ==
                    OrganizationInfo.OrganizationType.Enterprise).ToList();

            List<OrganizationInfo> cloudOrganizations = organizations
                .Where(organization => organization.Type ==
                    OrganizationInfo.OrganizationType.Cloud).ToList();

            OrganizationInfo localOrganization = organizations
                .FirstOrDefault(organization => organization.Type ==
                    OrganizationInfo.OrganizationType.Local);

            // This matches the popup's order, so Up and Down move through organizations in the
            // order the user sees them.
            mOrganizations.Clear();
            mOrganizations.AddRange(unityOrganizations);
            mOrganizations.AddRange(cloudOrganizations);

            if (localOrganization != null)
                mOrganizations.Add(localOrganization);

            mPopupPanel.SetOrganizations(unityOrganizations, cloudOrganizations, localOrganization);

            // Selection runs after the popup is rebuilt, so the new rows exist when they are
            // marked.
            SetSelection(selectionData);
        }

        internal void SetSelectedIndex(int index)
        {
            // An index outside the list is ignored, and the current selection stays.
            if (index < 0 || index >= mOrganizations.Count)
                return;

            SetSelectedOrganization(mOrganizations[index], null);
        }

        /// <summary>
        /// The field is set even when organization is null. In that case the method returns before
        /// touching the button, the rows or the callback, so the button keeps its previous content.
        /// For any non-null organization the callback runs, even if that organization was already
        /// selected.
        /// </summary>
        internal void SetSelectedOrganization(
            OrganizationInfo organization, RepositoriesPanel.SelectionData selectionData)
        {
            mSelectedOrganization = organization;

            if (organization == null)
                return;

            // A new OrganizationItemPanel is built each time, so the button shows that panel's
            // initial name weight.
            mComboboxButton.Content = new OrganizationItemPanel(organization);
            mPopupPanel.SetSelectedOrganization(organization);

            mOrganizationChanged(organization, selectionData);
        }

        void OrganizationComboBoxItem.ISelectionChangeListener.OnOrganizationSelected(OrganizationInfo organizationInfo)
        {
            // The flyout is hidden first, so the popup closes before the selection callback runs.
            mFlyout.Hide();

            SetSelectedOrganization(organizationInfo, null);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.Handled)
                return;

            // Up and Down change the selection only when no child control has handled the key,
            // even while the flyout is closed.
            if (e.Key == Key.Down)
            {
                SelectNextOrganization();
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Up)
            {
                SelectPreviousOrganization();
                e.Handled = true;
                return;
            }
        }

        protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
        {
            base.OnPointerWheelChanged(e);

            if (e.Handled)
                return;

            // The wheel changes the selection only while the flyout is closed and the combo button
            // has focus. A negative Y delta, wheel down, selects the next organization. A zero or
            // positive delta selects the previous one.
            if (mFlyout.IsOpen)
                return;

            if (!mComboboxButton.IsFocused)
                return;

            if (e.Delta.Y < 0)
                SelectNextOrganization();
            else
                SelectPreviousOrganization();

            e.Handled = true;
        }

        void SelectNextOrganization()
        {
            if (mSelectedOrganization == null)
                return;

            // If the selected organization is not in the list, IndexOf returns -1 and the next
            // index is 0, so the first organization is selected. At the last organization the
            // selection stays.
            int currentIndex = mOrganizations.IndexOf(mSelectedOrganization);

            int nextIndex = currentIndex + 1;
            if (nextIndex == mOrganizations.Count)
                return;

            SetSelectedOrganization(mOrganizations[nextIndex], null);
        }

        void SelectPreviousOrganization()
        {
            if (mSelectedOrganization == null)
                return;

            int currentIndex = mOrganizations.IndexOf(mSelectedOrganization);

            // At the first organization the index becomes -1 and the selection stays. If the
            // selected organization is missing from the list, the index becomes -2 and is also
            // ignored.
            int nextIndex = currentIndex - 1;

            if (nextIndex < 0)
                return;

            SetSelectedOrganization(mOrganizations[nextIndex], null);
        }

        void SetSelection(RepositoriesPanel.SelectionData selectionData)
        {
            SetSelectedOrganization(GetOrganizationToSelect(mOrganizations, selectionData), selectionData);
        }

        /// <summary>
        /// Picks the first organization whose Server equals selectionData.OrganizationServer. With
        /// no SelectionData or no match it picks the list's first entry, and it returns null for an
        /// empty list.
        /// </summary>
        static OrganizationInfo GetOrganizationToSelect(
            List<OrganizationInfo> organizations, RepositoriesPanel.SelectionData selectionData)
        {
            if (selectionData != null)
            {
                foreach (OrganizationInfo organization in organizations)
                {
                    if (organization.Server == selectionData.OrganizationServer)
                        return organization;
                }
            }

            return organizations.FirstOrDefault();
        }

        void BuildComponents(
            out OrganizationsPopupPanel popupPanel,
            out Flyout flyout,
            out Button comboboxButton)
        {
            // The combo box passes itself as the listener, so row clicks come back to
            // OnOrganizationSelected.
            popupPanel = new OrganizationsPopupPanel(this);

            flyout = new Flyout();

            // mPopupPanel already holds popupPanel here, because the out parameter aliases the
            // field. The same holds for mFlyout and mComboboxButton below.
            flyout.Content = mPopupPanel;
            flyout.Placement = PlacementMode.BottomEdgeAlignedLeft;

            comboboxButton = Buttons.CreateFlyoutButton(mFlyout);
            comboboxButton.VerticalAlignment = VerticalAlignment.Stretch;

            Children.Add(mComboboxButton);
        }

        OrganizationInfo mSelectedOrganization;

        readonly List<OrganizationInfo> mOrganizations = new List<OrganizationInfo>();
        readonly Action<OrganizationInfo, RepositoriesPanel.SelectionData> mOrganizationChanged;

        readonly OrganizationsPopupPanel mPopupPanel;
        readonly Button mComboboxButton;
        readonly Flyout mFlyout;
    }

    /// <summary>
    /// Lists one OrganizationComboBoxItem per organization, grouped by type. It also owns the
    /// single menu that all its rows share.
    /// </summary>
    public class OrganizationsPopupPanel : StackPopupPanel
    {
        internal OrganizationsPopupPanel(
            OrganizationComboBoxItem.ISelectionChangeListener selectionChangeListener)
        {
            mSelectionChangeListener = selectionChangeListener;

            mOrganizationsComboBoxItemMenu = new OrganizationComboBoxItemMenu();

            BuildComponents();
        }

        /// <summary>
        /// The menu's handler and every row's handlers are detached before the rows are dropped.
        /// </summary>
        internal void Dispose()
        {
            mOrganizationsComboBoxItemMenu.Dispose();

            Clear();
        }

        internal void SetOrganizations(
            List<OrganizationInfo> unityOrganizations,
            List<OrganizationInfo> cloudOrganizations,
            OrganizationInfo localOrganization)
        {
            // The rebuild is batched between BeginInit and EndInit, and the finally block runs
            // EndInit even if building a row throws.
            BeginInit();

            try
            {
                Clear();

                // Headings appear only when both groups are present. For example, two Enterprise
                // and zero Cloud organizations give one row panel and no headings.
                bool hasUnityAndCloudOrganizations =
                    unityOrganizations.Count > 0 && cloudOrganizations.Count > 0;

                if (hasUnityAndCloudOrganizations)
                    Children.Add(CreateCategoryPanel(PlasticLocalization
                        .GetString(PlasticLocalization.Name.UnityOrganizationsPanelTitle)));

                if (unityOrganizations.Count > 0)
                    Children.Add(CreateOrganizationsPanel(unityOrganizations));

                if (hasUnityAndCloudOrganizations)
                    Children.Add(CreateCategoryPanel(PlasticLocalization
                        .GetString(PlasticLocalization.Name.EnterpriseOrganizationsPanelTitle)));

                if (cloudOrganizations.Count > 0)
                    Children.Add(CreateOrganizationsPanel(cloudOrganizations));

                // The Local organization always comes last, after a separator, in a panel of its
                // own.
                if (localOrganization != null)
                {
                    Children.Add(CreateSeparator());
                    Children.Add(CreateOrganizationsPanel(new List<OrganizationInfo>() { localOrganization }));
                }
            }
            finally
            {
                EndInit();
            }
        }

        /// <summary>
        /// Compares with Equals against each row's organization and marks the matching rows,
        /// clearing all the others. The argument must be non-null; OrganizationsComboBox only calls
        /// this after its null check.
        /// </summary>
        internal void SetSelectedOrganization(OrganizationInfo organization)
        {
            foreach (OrganizationComboBoxItem organizationComboBoxItem in mComboBoxItems)
            {
                organizationComboBoxItem.SetSelected(
                    organization.Equals(organizationComboBoxItem.Organization));
            }
        }

        void Clear()
        {
            // The rows leave the visual tree and are then disposed, which removes their handlers
            // from the shared menu before the list forgets them.
            Children.Clear();

            foreach (OrganizationComboBoxItem organizationComboBoxItem in mComboBoxItems)
            {
                organizationComboBoxItem.Dispose();
            }
            mComboBoxItems.Clear();
        }

        void BuildComponents()
        {
            Margin = new Avalonia.Thickness(0, 5, 0, 3);
        }

        Panel CreateOrganizationsPanel(List<OrganizationInfo> organizations)
        {
            StackPanel panel = new StackPanel();

            foreach (OrganizationInfo organization in organizations)
            {
                OrganizationComboBoxItem item = new OrganizationComboBoxItem(
                   organization, mSelectionChangeListener,
                   mOrganizationsComboBoxItemMenu);

                // Each row is recorded in the flat list, so SetSelectedOrganization and Clear can
                // reach it whatever group it sits in.
                mComboBoxItems.Add(item);
                panel.Children.Add(item);
            }

            return panel;
        }

        static TextBlock CreateCategoryPanel(string sectionName)
        {
            TextBlock result = TextBlocks.CreateTextBlock(sectionName);
            result.Margin = new Avalonia.Thickness(10, 3, 0, 3);
            result.FontWeight = FontWeight.SemiBold;
            return result;
        }

        static Panel CreateSeparator()
        {
            Panel result = Separators.CreateHorizontalSeparator();
            result.Margin = new Avalonia.Thickness(0, 3);
            return result;
        }

        readonly OrganizationComboBoxItemMenu mOrganizationsComboBoxItemMenu;
        readonly OrganizationComboBoxItem.ISelectionChangeListener mSelectionChangeListener;

        /// <summary>
        /// Covers the rows of every group. Clear empties it.
        /// </summary>
        readonly List<OrganizationComboBoxItem> mComboBoxItems = new List<OrganizationComboBoxItem>();
    }
}
