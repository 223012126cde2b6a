/*
 * Defines a two-column security member table (name and type): its columns, comparers, cell
 * rendering, search value and text filter. Cell text, sorting by type and filtering all take their
 * text from SecurityMemberView.GetColumnText, so they agree with what is displayed. BuildColumns
 * fills the static mColumnNames that TableFilter.Filter matches against, so it must run before any
 * filtering with non-empty text.
 */
using PlasticGui.WorkspaceWindow.Security;
using PlasticGui;
using System.Collections.Generic;

using AppUiFramework;
using AppUiFramework.DataGrid.CellPanels;

using Codice.CM.Common;

using static PlasticGui.PlasticTableColumn;
using System;
using Avalonia.Media;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    internal static class SecurityMembersTableDefinition
    {
        internal const string NAME = "SecurityMembersTable";

        internal static class TableFilter
        {
            /// <summary>
            /// A single instance is reused by Filter and pointed at each member in turn, instead of
            /// allocating one per row.
            /// </summary>
            internal class FilterableSecurityMember : Filter.IFilterableRow
            {
                internal void SetSecurityMemberToCheck(SecurityMember securityMember)
                {
                    mSecurityMember = securityMember;
                }

                string Filter.IFilterableRow.GetColumnText(string columnName)
                {
                    return GetColumnText(columnName, mSecurityMember);
                }

                SecurityMember mSecurityMember;
            }

            /// <summary>
            /// Null or empty text returns the same list instance, not a copy. Otherwise it returns
            /// a new list, in the original order, holding the members that Filter accepts over the
            /// recorded column names.
            /// </summary>
            internal static IList<SecurityMember> Filter(
                string filterText, IList<SecurityMember> securityMembers)
            {
                if (string.IsNullOrEmpty(filterText))
                    return securityMembers;

                Filter filter = new Filter(filterText);

                List<SecurityMember> result = new List<SecurityMember>();

                FilterableSecurityMember filterableSecurityMember=
                    new FilterableSecurityMember();

                foreach (SecurityMember securityMember in securityMembers)
                {
                    filterableSecurityMember.SetSecurityMemberToCheck(securityMember);

                    if (!filter.IsMatch(filterableSecurityMember, mColumnNames))
                        continue;

                    result.Add(securityMember);
                }

                return result;
            }
        }

        /// <summary>
        /// The Name column is 500 wide and the Type column 150; the column names are recorded for
        /// later filtering.
        /// </summary>
        internal static PlasticTableColumn[] BuildColumns()
        {
            PlasticTableColumn[] columns = new PlasticTableColumn[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.SecurityMembersName),
                    USER_COLUMN_WIDTH,
                    Render.SecurityMembersName),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.SecurityMemberType),
                    TYPE_COLUMN_WIDTH,
                    Render.SecurityMember)
            };

            mColumnNames = GetColumnNames(columns);

            return columns;
        }

        /// <summary>
        /// Keys are the same localized header strings used in BuildColumns, so a lookup by column
        /// name finds its comparer. Name sorting receives the whole member, while Type sorting
        /// compares the displayed type text.
        /// </summary>
        internal static Dictionary<string, IComparer<SecurityMember>> BuildColumnComparers()
        {
            return new Dictionary<string, IComparer<SecurityMember>>(){
                { PlasticLocalization.GetString(
                    PlasticLocalization.Name.SecurityMembersName),
                    BuildPlasticTableComparer<SecurityMember>.Build(
                        PlasticTableColumn.Type.SecurityMembersName,
                        (r => r)) },
                { PlasticLocalization.GetString(
                    PlasticLocalization.Name.SecurityMemberType),
                    BuildPlasticTableComparer<SecurityMember>.Build(
                        PlasticTableColumn.Type.SecurityMember,
                        (r => SecurityMemberView.GetColumnText(
                            PlasticLocalization.GetString(
                                PlasticLocalization.Name.SecurityMemberType),
                            r)))
                }
            };
        }

        /// <summary>
        /// The column is identified by comparing its localized header text; only the Name column
        /// gets an icon and the Name style, and every other column is plain text.
        /// </summary>
        internal static Func<string, SecurityMember, PlasticTableCell> BuildCellRenderFunction()
        {
            return (
                string columnName,
                SecurityMember securityMember) =>
            {
                bool isNameColumn = columnName ==
                    PlasticLocalization.GetString(PlasticLocalization.Name.SecurityMembersName);

                return new PlasticTableCell(
                    GetColumnText(columnName, securityMember),
                    GetImageType(isNameColumn, securityMember),
                    isNameColumn ?
                        AppUiFramework.DataGrid.CellPanels.PlasticTableCell.StyleType.Name :
                        AppUiFramework.DataGrid.CellPanels.PlasticTableCell.StyleType.Text);
            };
        }

        /// <summary>
        /// Search matches on the member's name text only, not on its type.
        /// </summary>
        internal static Func<SecurityMember, string> BuildSearchValueFunction()
        {
            return (SecurityMember securityMember) =>
            {
                return GetColumnText(
                    PlasticLocalization.GetString(PlasticLocalization.Name.SecurityMembersName),
                    securityMember);
            };
        }

        /// <summary>
        /// The owner name is checked before IsGroup, so it always gets the user icon; other groups
        /// get the group icon and all remaining members the member icon.
        /// </summary>
        static IImage GetImageType(
            bool isNameColumn,
            SecurityMember securityMember)
        {
            if (!isNameColumn)
                return PlasticImages.GetImage(PlasticImages.Name.None);

            if (securityMember.Name.Equals(SEIDConsts.OWNER_SEID_NAME))
                return PlasticImages.GetImage(PlasticImages.Name.TypeUser);

            return securityMember.IsGroup ?
                PlasticImages.GetImage(PlasticImages.Name.UsersGroup) :
                PlasticImages.GetImage(PlasticImages.Name.SecurityMember);
        }

        static string GetColumnText(string columnName, SecurityMember securityMember)
        {
            return SecurityMemberView.GetColumnText(columnName, securityMember);
        }

        /// <summary>
        /// Null until BuildColumns runs.
        /// </summary>
        static List<string> mColumnNames;

        const int TYPE_COLUMN_WIDTH = 150;
        const int USER_COLUMN_WIDTH = 500;
    }
}
