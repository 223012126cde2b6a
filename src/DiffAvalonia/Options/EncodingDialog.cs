/*
 * Modal picker for a text encoding. RequestEncodingAsync builds the dialog, awaits it, and turns
 * the selected EncodingInfo into an Encoding. The list holds every encoding Encoding.GetEncodings
 * reports, sorted by display name. The entry with the current encoding's code page is preselected.
 * Any result other than Ok returns null.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Exceptions;

using MergetoolGui;

using PlasticGui;

namespace DiffAvalonia.Options
{
    internal class EncodingDialog : PlasticDialog
    {
        internal static async Task<Encoding> RequestEncodingAsync(Window parentWindow, Encoding currentEncoding)
        {
            EncodingDialog dialog = new EncodingDialog(currentEncoding);

            DialogResult result = await dialog.ShowDialog<DialogResult>(parentWindow);

            if (result != DialogResult.Ok)
                return null;

            // OkButton_Click closes with Ok only when an item is selected, so SelectedItem is
            // non-null here.
            return ((EncodingInfo)dialog.mEncodingsList.SelectedItem).GetEncoding();
        }

        EncodingDialog(Encoding currentEncoding)
        {
            Title = MergetoolLocalization.GetString(MergetoolLocalization.Name.EncodingOther);
            Width = 400;
            BuildComponents(currentEncoding);
        }

        void OkButton_Click(object sender, EventArgs e)
        {
            // Pressing Ok with nothing selected does nothing and the dialog stays open.
            if (mEncodingsList.SelectedItem == null)
                return;

            Close(DialogResult.Ok);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void BuildComponents(Encoding currentEncoding)
        {
            SetTitle(Title);

            EncodingInfo[] encodings = Encoding.GetEncodings().OrderBy(e => e.DisplayName).ToArray();

            mEncodingsList = new ListBox
            {
                Height = 240,
                ItemsSource = encodings,
                ItemTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<EncodingInfo>(
                    (info, scope) => new TextBlock { Text = info?.DisplayName })
            };
            // Matching is by code page. A null current encoding or a code page missing from the
            // list leaves nothing selected, so Ok stays inert until the user picks an entry.
            mEncodingsList.SelectedItem = encodings.FirstOrDefault(e => e.CodePage == currentEncoding?.CodePage);

            Button okButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Accept));
            Button cancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));

            mEventExceptionsCatcher.SetClickEvent(okButton, OkButton_Click);
            mEventExceptionsCatcher.SetClickEvent(cancelButton, CancelButton_Click);

            AddComponents(mEncodingsList);
            AddButtons(okButton, cancelButton);
        }

        ListBox mEncodingsList;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
