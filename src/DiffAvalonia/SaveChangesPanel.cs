/*
 * Provides a horizontal pair of Save and Undo buttons that forward their clicks to an
 * ISaveChangesListener. The click handlers are attached through an EventExceptionsCatcher on
 * construction and detached through it in Dispose, which passes the same handler methods. The
 * panel starts hidden; nothing here shows it. The owner can reach the Save button through
 * SaveButton.
 */
using System;

using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework.Exceptions;

using PlasticGui;

using XDiffGui;

namespace DiffAvalonia
{
    internal class SaveChangesPanel : StackPanel
    {
        internal Button SaveButton { get { return mSaveButton; } }

        internal SaveChangesPanel(ISaveChangesListener listener)
        {
            mListener = listener;
            BuildComponents();
            // The panel starts hidden; making it visible is up to the code that owns it.
            IsVisible = false;
        }

        internal void Dispose()
        {
            // These calls pair with the SetClickEvent calls in BuildComponents and pass the same
            // method-group handlers.
            mEventExceptionsCatcher.UnsetClickEvent(mSaveButton, SaveButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDiscardButton, DiscardButton_Click);
        }

        void SaveButton_Click(object sender, EventArgs e)
        {
            mListener.OnSaveChanges();
        }

        void DiscardButton_Click(object sender, EventArgs e)
        {
            mListener.OnDiscardChanges();
        }

        void BuildComponents()
        {
            Orientation = Orientation.Horizontal;
            Spacing = 5;

            mSaveButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.SaveButton));
            // This button is labeled with the Undo text, but its click calls OnDiscardChanges.
            mDiscardButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoLabel));

            mEventExceptionsCatcher.SetClickEvent(mSaveButton, SaveButton_Click);
            mEventExceptionsCatcher.SetClickEvent(mDiscardButton, DiscardButton_Click);

            Children.Add(mSaveButton);
            Children.Add(mDiscardButton);
        }

        Button mSaveButton;
        Button mDiscardButton;

        readonly ISaveChangesListener mListener;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
