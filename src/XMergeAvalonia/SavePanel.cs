/*
 * Builds the two bottom-bar controls of the merge window. The first is a primary Save and Exit
 * button whose click is forwarded to the save-panel listener. The second is a drop-down button
 * captioned with the accept-source text, whose menu is a MergeContextMenuButton bound to the merge
 * context-menu listener. Both are created in the constructor and exposed through properties for
 * the window to place.
 */
using Avalonia.Interactivity;
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using MergetoolGui;
using MergetoolGui.Merge;

namespace XMergeAvalonia
{
    internal class SavePanel
    {
        internal Button SaveAndExitButton
        {
            get { return mSaveAndExitButton; }
        }

        internal Button MergeDropDown
        {
            get { return mMergeDropDownButton; }
        }

        internal SavePanel(ISavePanelListener savePanelListener, IMergeContextMenuListener contextMenuListener)
        {
            mSavePanelListener = savePanelListener;
            mMergeContextMenuListener = contextMenuListener;
            BuildComponents();
        }

        /// <summary>
        /// Only the Save and Exit handler is detached here, through the catcher that attached it;
        /// the drop-down's menu is not tracked by this class.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mSaveAndExitButton, SaveAndExitButton_Click);
        }

        /// <summary>
        /// All save handling is left to the listener; this panel keeps no state of its own.
        /// </summary>
        void SaveAndExitButton_Click(object sender, System.EventArgs args)
        {
            mSavePanelListener.OnSaveAndExitButtonClicked();
        }

        void BuildComponents()
        {
            mSaveAndExitButton = AppUiFramework.ControlBuilder.Buttons.CreatePrimaryButton(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.SaveAndExit));

            // The merge context menu is given to the drop-down button when it is created, and this
            // class keeps no reference to it.
            mMergeDropDownButton = AppUiFramework.ControlBuilder.Buttons.CreateDropDownButton(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.AcceptSourceCaption),
                new MergeContextMenuButton(mMergeContextMenuListener));

            mEventExceptionsCatcher.SetClickEvent(
                mSaveAndExitButton, SaveAndExitButton_Click);
        }

        Button mSaveAndExitButton;
        Button mMergeDropDownButton;

        readonly ISavePanelListener mSavePanelListener;
        readonly IMergeContextMenuListener mMergeContextMenuListener;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
