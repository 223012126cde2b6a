/*
 * One row of an attributes list, showing an attribute's name, its value in a disabled text box,
 * and edit and remove buttons. Edit swaps the value box and both buttons for a drop-down text box
 * and a save button, then asks AttributePanelOperations for candidate values, which arrive back
 * through Fill. Save and remove also go through AttributePanelOperations, which calls back
 * DisableEditionMode or Remove. Both of those tell the owning IAttributesPanel to relayout the
 * rows or to drop this row. Click handlers are registered through a per-row translator and are
 * detached in Dispose.
 */
using System;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Attributes;

namespace PlasticAvalonia.WorkspaceWindow.Views.Attributes
{
    internal class AttributePanel : DockPanel, AttributePanelOperations.IAttributePanel
    {
        /// <summary>
        /// Implemented by the list that owns the rows: a row calls it to relayout all rows after
        /// its own children change, and to take itself out of the list.
        /// </summary>
        internal interface IAttributesPanel
        {
            void ResizeAttributePanels();
            void RemovePanel(AttributePanel attributePanel);
        }

        internal TextBlock NameField { get { return mName; } }
        internal TextBox ValueField { get { return mValueField; } }
        internal DropDownTextBox ValuesDropDown { get { return mValuesDropDown; } }

        /// <summary>
        /// mEventsTranslator is set by its field initializer before this body runs, so
        /// BuildComponents can already register the click handlers with it.
        /// </summary>
        internal AttributePanel(
            RepositorySpec repSpec,
            AttributeRealizationInfo attribute,
            IProgressControls progressControls,
            IAttributesPanel attributesPanel)
        {
            mRepSpec = repSpec;
            mAttribute = attribute;
            mProgressControls = progressControls;
            mAttributesPanel = attributesPanel;

            BuildComponents(attribute);
        }

        /// <summary>
        /// Only detaches handlers and leaves the row in its parent. The save button exists only
        /// after the first edit, hence the null check.
        /// </summary>
        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetClickEvent(
                mEditButton, EditButton_Click, mEventsTranslator);

            EventExceptionsCatcher.UnsetClickEvent(
                mRemoveButton, RemoveButton_Click, mEventsTranslator);

            if (mSaveButton != null)
            {
                EventExceptionsCatcher.UnsetClickEvent(
                    mSaveButton, SaveButton_Click, mEventsTranslator);
            }
        }

        /// <summary>
        /// Loads the fetched values as the drop-down's choices and puts the value currently shown
        /// in the read-only field in its text, so editing starts from the current value.
        /// </summary>
        void AttributePanelOperations.IAttributePanel.Fill(string[] attValues)
        {
            FillComboValues(mValuesDropDown, mValueField.Text, attValues);
        }

        void AttributePanelOperations.IAttributePanel.DisableEditionMode()
        {
            // Copies the edited text back so the read-only row shows the value that was just
            // saved.
            mValueField.Text = mValuesDropDown.Text;

            Children.Remove(mSaveButton);
            Children.Remove(mValuesDropDown);

            // The name block was never removed when entering edit mode, so only the value field
            // and the two buttons are put back.
            this.AddChildren(
                null, null, mValueField, new Control[]
                {
                    mEditButton,
                    mRemoveButton
                });

            mAttributesPanel.ResizeAttributePanels();
        }

        void AttributePanelOperations.IAttributePanel.Remove()
        {
            // The parent takes the row out and relayouts before this row's handlers are detached.
            mAttributesPanel.RemovePanel(this);
            Dispose();
        }

        void EditButton_Click(object sender, EventArgs e)
        {
            // Edit mode is entered first so the drop-down exists before the values come back
            // through Fill.
            EnableEditMode();

            AttributePanelOperations.GetValuesForAttribute(
                mRepSpec, mAttribute, mProgressControls, this);
        }

        void RemoveButton_Click(object sender, EventArgs e)
        {
            AttributePanelOperations.DeleteAttribute(
                mRepSpec, mAttribute, mProgressControls, this);
        }

        void SaveButton_Click(object sender, EventArgs e)
        {
            // Sends whatever the drop-down holds, whether typed or picked from the list.
            AttributePanelOperations.ChangeAttributeValue(
                mRepSpec, mAttribute, mValuesDropDown.Text,
                mProgressControls, this);
        }

        void EnableEditMode()
        {
            // The edit controls are built on the first edit only and reused on later edits.
            if (mValuesDropDown == null)
                CreateEditionArea();

            Children.Remove(mEditButton);
            Children.Remove(mValueField);
            Children.Remove(mRemoveButton);

            this.AddChildren(
                null, null, mValuesDropDown, mSaveButton, null);

            mValuesDropDown.Focus();

            // The value column's shared width includes the drop-down, so all rows are resized to
            // match it.
            mAttributesPanel.ResizeAttributePanels();
        }

        /// <summary>
        /// Replaces the choices first, then sets the text to the given value.
        /// </summary>
        static void FillComboValues(
            DropDownTextBox valuesDropDown, string attValue, string[] attValues)
        {
            valuesDropDown.FillItems(attValues);
            valuesDropDown.Text = attValue;
        }

        /// <summary>
        /// The minimum widths here come from the owner's constants. ResizePanels later overrides
        /// the widths so that every row lines up.
        /// </summary>
        void BuildComponents(AttributeRealizationInfo attribute)
        {
            Margin = new Thickness(5, 5, 10, 0);

            mName = TextBlocks.CreateTextBlock(attribute.AttributeName);
            mName.VerticalAlignment = VerticalAlignment.Center;
            mName.HorizontalAlignment = HorizontalAlignment.Left;
            mName.TextTrimming = TextTrimming.CharacterEllipsis;
            mName.MinWidth = AttributesPanel.NAME_FIELD_MIN_WIDTH;

            mValueField = TextBoxes.CreateTextBox();
            TextBoxes.AddNoBackgroundClass(mValueField);
            mValueField.Text = attribute.Value;
            mValueField.IsEnabled = false;
            mValueField.Margin = new Thickness(5, 0);
            mValueField.MinWidth = AttributesPanel.VALUE_FIELD_MIN_WIDTH;

            mEditButton = Buttons.CreateFlatButton(string.Empty);
            mEditButton.Content = Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.ButtonEditPyramid), 16);
            mEditButton.Padding = new Thickness(8, 0, 8, 2);
            EventExceptionsCatcher.SetClickEvent(mEditButton, EditButton_Click, mEventsTranslator);

            mRemoveButton = Buttons.CreateFlatButton(string.Empty);
            mRemoveButton.Content = Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.Delete), 12);
            mRemoveButton.Padding = new Thickness(9, 0);
            EventExceptionsCatcher.SetClickEvent(mRemoveButton, RemoveButton_Click, mEventsTranslator);
            mRemoveButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultRight;

            this.AddChildren(null, new Control[] { mName }, mValueField, new Control[]
            {
                mEditButton,
                mRemoveButton,
            });
        }

        void CreateEditionArea()
        {
            // The context menu starts empty; the items come later through FillComboValues.
            mValuesDropDown = TextBoxes.CreateDropDownTextBox(string.Empty, new ContextMenu());
            mValuesDropDown.Margin = new Thickness(5, 0, 10, 0);
            mValuesDropDown.MinWidth = AttributesPanel.VALUE_FIELD_MIN_WIDTH;

            mSaveButton = Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.SaveButton));
            mSaveButton.Margin = new Thickness(5, 0, 15, 0);
            EventExceptionsCatcher.SetClickEvent(mSaveButton, SaveButton_Click, mEventsTranslator);
        }

        TextBlock mName;
        TextBox mValueField;
        Button mEditButton;
        Button mRemoveButton;

        DropDownTextBox mValuesDropDown;
        Button mSaveButton;

        /// <summary>
        /// Records the handlers attached to this row's buttons so Dispose can detach the same ones.
        /// </summary>
        ProtectedEventsTranslator mEventsTranslator =
            new ProtectedEventsTranslator();

        readonly RepositorySpec mRepSpec;
        readonly AttributeRealizationInfo mAttribute;
        readonly IProgressControls mProgressControls;
        readonly IAttributesPanel mAttributesPanel;
    }
}
