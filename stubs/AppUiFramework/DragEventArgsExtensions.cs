// Stand-in for the AppUiFramework UI toolkit: the folders a drag and drop carries.
using System.Collections.Generic;
using System.Linq;

using Avalonia.Input;
using Avalonia.Platform.Storage;

namespace AppUiFramework
{
    public static class DragEventArgsExtensions
    {
        public static bool IsSingleFolderSelection(this DragEventArgs e)
        {
            List<IStorageItem> items = GetItems(e);
            return items.Count == 1 && items[0] is IStorageFolder;
        }

        public static IStorageFolder GetFirstFolder(this DragEventArgs e)
        {
            return GetItems(e).OfType<IStorageFolder>().FirstOrDefault();
        }

        static List<IStorageItem> GetItems(DragEventArgs e)
        {
            IEnumerable<IStorageItem> items = e.Data.GetFiles();
            return items == null ? new List<IStorageItem>() : items.ToList();
        }
    }
}
