/*
 * Builds an encoding submenu with five preset check items and an Other item, and keeps the checks
 * matched to the encoding of the entry being shown. SetEncodingMenu binds the current contributor
 * and entry data and syncs the checks. Both click handlers read those fields, so SetEncodingMenu
 * has to run before any click. A click first asks the listener to accept the new encoding, and
 * only then updates the checks and writes the encoding back into the entry data. Dispose removes
 * the click handlers that BuildMenu attached.
 */
namespace DiffAvalonia.Options;

using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

using Codice.Client.Common.Threading;
using Codice.CM.Client.Differences.Graphic;
using MergetoolGui;

using TextBoxContributor = XDiffGui.Options.TextBoxContributor;
using IEncodingListener = XDiffGui.Options.IEncodingListener;
using MergetoolLocalization = MergetoolGui.MergetoolLocalization;

class EncodingMenu
{
    /// <summary>
    /// Exposes the ASCII preset item itself, giving callers its check state and underlying menu
    /// item.
    /// </summary>
    internal AppUiFramework.Menu.CheckMenuItem TestingAsciiMenuItem { 
        get {return mAsciiMenuItem;}
    }

    internal EncodingMenu(
        string title,
        Avalonia.Controls.Window parentWindow,
        IEncodingListener encodingListener)
    {
        mParentWindow = parentWindow;
        mEncodingListener = encodingListener;

        BuildMenu(title);
    }

    internal Avalonia.Controls.MenuItem GetMenuItem()
    {
        return mEncodingMenu;
    }

    /// <summary>
    /// Binds the contributor and entry that later clicks act on, then checks the preset whose
    /// encoding equals the entry's and unchecks the rest. If no preset matches, the entry's
    /// encoding is shown on the Other item instead. For example, a Latin-1 entry leaves every
    /// preset unchecked and Other checked with that encoding's name.
    /// </summary>
    internal void SetEncodingMenu(
        TextBoxContributor contributor,
        EntryData entryData)
    {
        mContributor = contributor;
        mEntryData = entryData;

        bool bIsPresetChecked = false;

        // The None preset maps to null and IsSameEncoding never matches it. So a null entry
        // encoding leaves every preset unchecked, and ConfigureOtherEncodingMenuItem(null) leaves
        // Other unchecked too.
        foreach (AppUiFramework.Menu.CheckMenuItem checkMenuItem in mEncodingMapping.Keys)
        {
            if (IsSameEncoding(mEncodingMapping[checkMenuItem], entryData.Encoding))
            {
                checkMenuItem.IsChecked = true;
                bIsPresetChecked = true;
                continue;
            }

            checkMenuItem.IsChecked = false;
        }

        ConfigureOtherEncodingMenuItem(
            bIsPresetChecked ? null : entryData.Encoding);
    }


    /// <summary>
    /// Unhooks the same handlers BuildMenu registered, item by item, so every item wired in
    /// BuildMenu needs a matching line here.
    /// </summary>
    internal void Dispose()
    {
        mEventExceptionsCatcher.UnsetClickEvent(
            mNoneMenuItem.MenuItem, Encoding_Click);

        mEventExceptionsCatcher.UnsetClickEvent(
            mAsciiMenuItem.MenuItem, Encoding_Click);

        mEventExceptionsCatcher.UnsetClickEvent(
            mUnicodeMenuItem.MenuItem, Encoding_Click);

        mEventExceptionsCatcher.UnsetClickEvent(
            mUnicodeBigEndianMenuItem.MenuItem, Encoding_Click);

        mEventExceptionsCatcher.UnsetClickEvent(
            mUtf8MenuItem.MenuItem, Encoding_Click);

        mEventExceptionsCatcher.UnsetClickEvent(
            mOtherMenuItem.MenuItem, OtherEncoding_Click);
    }

    /// <summary>
    /// Each preset is registered in mEncodingMapping, which both GetEncoding and the check-syncing
    /// loops walk. Other is kept out of the map, so those loops never touch it, and its state is
    /// set only through ConfigureOtherEncodingMenuItem.
    /// </summary>
    void BuildMenu(string title)
    {
        mEncodingMapping = new Dictionary<AppUiFramework.Menu.CheckMenuItem, System.Text.Encoding>();
        mNoneMenuItem = MenuBuilder.BuildCheckMenuItem(
            MergetoolLocalization.GetString(MergetoolLocalization.Name.EncodingNone));
        mEventExceptionsCatcher.SetClickEvent(mNoneMenuItem.MenuItem, Encoding_Click);
        // None maps to a null encoding, which is what the listener receives when this item is
        // clicked.
        mEncodingMapping.Add(mNoneMenuItem, null);

        mAsciiMenuItem = MenuBuilder.BuildCheckMenuItem(
            MergetoolLocalization.GetString(MergetoolLocalization.Name.EncodingAscii));
        mEventExceptionsCatcher.SetClickEvent(mAsciiMenuItem.MenuItem, Encoding_Click);
        mEncodingMapping.Add(mAsciiMenuItem, System.Text.Encoding.ASCII);

        mUnicodeMenuItem = MenuBuilder.BuildCheckMenuItem(
            MergetoolLocalization.GetString(MergetoolLocalization.Name.EncodingUnicode));
        mEventExceptionsCatcher.SetClickEvent(mUnicodeMenuItem.MenuItem, Encoding_Click);
        mEncodingMapping.Add(mUnicodeMenuItem, System.Text.Encoding.Unicode);

        mUnicodeBigEndianMenuItem = MenuBuilder.BuildCheckMenuItem(
            MergetoolLocalization.GetString(MergetoolLocalization.Name.EncodingUnicode_Big_Endian));
        mEventExceptionsCatcher.SetClickEvent(mUnicodeBigEndianMenuItem.MenuItem, Encoding_Click);
        mEncodingMapping.Add(mUnicodeBigEndianMenuItem,
            System.Text.Encoding.BigEndianUnicode);

        mUtf8MenuItem = MenuBuilder.BuildCheckMenuItem(
            MergetoolLocalization.GetString(MergetoolLocalization.Name.EncodingUTF8));
        mEventExceptionsCatcher.SetClickEvent(mUtf8MenuItem.MenuItem, Encoding_Click);
        mEncodingMapping.Add(mUtf8MenuItem, Codice.Client.Common.EncodingManager.UTF8WithoutBOM);

        mOtherMenuItem = MenuBuilder.BuildCheckMenuItem(
            MergetoolLocalization.GetString(MergetoolLocalization.Name.EncodingOther));
        mEventExceptionsCatcher.SetClickEvent(mOtherMenuItem.MenuItem, OtherEncoding_Click);

        // The ItemsSource order fixes the visible order: the five presets, a separator, then
        // Other.
        mEncodingMenu = MenuBuilder.BuildMenuItem(title);

        mEncodingMenu.ItemsSource = new List<Control>
        {
            mNoneMenuItem.MenuItem,
            mAsciiMenuItem.MenuItem,
            mUnicodeMenuItem.MenuItem,
            mUnicodeBigEndianMenuItem.MenuItem,
            mUtf8MenuItem.MenuItem,
            new Avalonia.Controls.Separator(),
            mOtherMenuItem.MenuItem
        };
    }

    /// <summary>
    /// A null argument resets Other to its plain unchecked label. A non-null one checks Other and
    /// shows the encoding in the header as "&lt;EncodingName&gt; (&lt;selected text&gt;)".
    /// </summary>
    void ConfigureOtherEncodingMenuItem(System.Text.Encoding encoding)
    {
        if (encoding == null)
        {
            mOtherMenuItem.IsChecked = false;
            mOtherMenuItem.Header = MergetoolLocalization.GetString(MergetoolLocalization.Name.EncodingOther);
            return;
        }

        mOtherMenuItem.IsChecked = true;

        mOtherMenuItem.Header = string.Format(
            "{0} ({1})",
            encoding.EncodingName,
            MergetoolLocalization.GetString(MergetoolLocalization.Name.EncodingSelected));
    }

    /// <summary>
    /// Handles clicks on any preset. If the listener returns false, the checks and the entry data
    /// stay as they were. Otherwise the clicked item becomes the only checked preset, the entry
    /// takes its encoding, and Other is reset because a preset now names the encoding.
    /// </summary>
    void Encoding_Click(object sender, EventArgs args)
    {
        System.Text.Encoding encoding = GetEncoding(sender);

        if (!mEncodingListener.OnEncodingChanged(
            mContributor,
            encoding))
            return;

        foreach (CheckMenuItem checkMenuItem in mEncodingMapping.Keys)
        {
            if (checkMenuItem.MenuItem != sender)
            {
                checkMenuItem.IsChecked = false;
                continue;
            }

            checkMenuItem.IsChecked = true;
            mEntryData.Encoding = encoding;
        }

        ConfigureOtherEncodingMenuItem(null);
    }


    /// <summary>
    /// Declared async void so it can await the dialog from an event. Any exception, including one
    /// from the listener, is caught here and passed to ExceptionsHandler, because nothing awaits
    /// this method.
    /// </summary>
    async void OtherEncoding_Click(object sender, EventArgs args)
    {
        try
        {
            System.Text.Encoding newEncoding = await EncodingDialog.RequestEncodingAsync(
                mParentWindow, mEntryData.Encoding);

            // A null result from RequestEncodingAsync leaves the menu and the entry unchanged.
            if (newEncoding == null)
                return;

            if (!mEncodingListener.OnEncodingChanged(
                mContributor,
                newEncoding))
                return;

            // Runs only after the listener accepts. Presets are cleared and Other shows the chosen
            // encoding, so Other ends up as the single checked item.
            UncheckAllPresetEncodings();

            ConfigureOtherEncodingMenuItem(newEncoding);

            mEntryData.Encoding = newEncoding;
        }
        catch (Exception e)
        {
            ExceptionsHandler.HandleException(e);
        }
    }

    /// <summary>
    /// Returns the encoding mapped to the clicked menu item. Null comes back both for None and for
    /// a sender that is not a preset.
    /// </summary>
    System.Text.Encoding GetEncoding(object sender)
    {
        foreach (CheckMenuItem checkMenuItem in mEncodingMapping.Keys)
        {
            if (checkMenuItem.MenuItem != sender)
                continue;

            return mEncodingMapping[checkMenuItem];
        }

        return null;
    }

    void UncheckAllPresetEncodings()
    {
        foreach (CheckMenuItem checkMenuItem in mEncodingMapping.Keys)
            checkMenuItem.IsChecked = false;
    }

    /// <summary>
    /// A null preset encoding (None) never matches, even when the entry encoding is also null;
    /// otherwise Encoding.Equals decides.
    /// </summary>
    static bool IsSameEncoding(System.Text.Encoding menuItemEncoding, System.Text.Encoding entryEncoding)
    {
        if (menuItemEncoding == null)
            return false;

        return menuItemEncoding.Equals(entryEncoding);
    }

    readonly Avalonia.Controls.Window mParentWindow;
    readonly IEncodingListener mEncodingListener;

    /// <summary>
    /// Set by SetEncodingMenu and read by both click handlers.
    /// </summary>
    TextBoxContributor mContributor;
    EntryData mEntryData;

    Dictionary<AppUiFramework.Menu.CheckMenuItem, System.Text.Encoding> mEncodingMapping;

    Avalonia.Controls.MenuItem mEncodingMenu;

    AppUiFramework.Menu.CheckMenuItem mNoneMenuItem;
    AppUiFramework.Menu.CheckMenuItem mAsciiMenuItem;
    AppUiFramework.Menu.CheckMenuItem mUnicodeMenuItem;
    AppUiFramework.Menu.CheckMenuItem mUnicodeBigEndianMenuItem;
    AppUiFramework.Menu.CheckMenuItem mUtf8MenuItem;
    AppUiFramework.Menu.CheckMenuItem mOtherMenuItem;

    /// <summary>
    /// Registers the click handlers; Dispose has to pass the same handler methods back to remove
    /// them.
    /// </summary>
    readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
}
