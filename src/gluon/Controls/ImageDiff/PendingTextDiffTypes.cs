// Stand-in for the text diff part's DiffControl and IDiffViewerContainer, as the image diff calls them.
// Temporary: the text diff part brings the real types; delete this file when both parts are merged.
using System.IO;

using Avalonia.Controls;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Graphic;

namespace DiffAvalonia
{
    internal class DiffControl : Grid
    {
        internal DiffControl(
            Window window, object wkInfo, object selection,
            ComparisonMethodTypes comparisonMethod, object comparisonMethodSaver,
            object codeReviewListener, object annotateLoader, object semanticDiffUpdater,
            object fileNavigator, bool bUseSemanticDiffByDefault)
        {
            ColumnDefinitions = new ColumnDefinitions("*,*");
            Children.Add(mLeftText);
            Children.Add(mRightText);
            Grid.SetColumn(mRightText, 1);
        }

        internal void ShowData(DiffViewerData data)
        {
            mLeftText.Text = data.Left.SymbolicName + "\n" + File.ReadAllText(data.Left.File);
            mRightText.Text = data.Right.SymbolicName + "\n" + File.ReadAllText(data.Right.File);
        }

        internal void Dispose()
        {
            Children.Clear();
        }

        readonly TextBox mLeftText = new TextBox { IsReadOnly = true };
        readonly TextBox mRightText = new TextBox { IsReadOnly = true };
    }
}

namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.DiffPanel
{
    internal interface IDiffViewerContainer
    {
        void SetDiffViewerVisible(bool isVisible, bool isCloseButtonClick = false);
    }
}
