// Stand-in for the AppUiFramework UI toolkit: subscribes event handlers that report their exceptions instead of crashing.
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;

using AvaloniaEdit.Document;
using AvaloniaEdit.Editing;
using AvaloniaEdit.Rendering;

using AppUiFramework.Controls;
using AppUiFramework.Threading;
using Codice.Client.Common.Threading;

namespace AppUiFramework.Exceptions
{
    public class EventExceptionsCatcher
    {
        public void SetClickEvent(Control control, EventHandler<RoutedEventArgs> handler)
        {
            EventHandler<RoutedEventArgs> wrapper = Wrap(control, handler);

            if (control is MenuItem menuItem)
            {
                menuItem.Click += Wrap<RoutedEventArgs>(menuItem, (sender, args) =>
                {
                    menuItem.FindLogicalAncestorOfType<ContextMenu>()?.Close();
                    handler(sender, args);
                }, handler);
                return;
            }

            control.AddHandler(control is SplitButton ? SplitButton.ClickEvent : Button.ClickEvent, wrapper);
        }

        public void UnsetClickEvent(Control control, EventHandler<RoutedEventArgs> handler)
        {
            EventHandler<RoutedEventArgs> wrapper = Unwrap<RoutedEventArgs>(control, handler);

            if (wrapper == null)
                return;

            if (control is MenuItem menuItem)
            {
                menuItem.Click -= wrapper;
                return;
            }

            control.RemoveHandler(control is SplitButton ? SplitButton.ClickEvent : Button.ClickEvent, wrapper);
        }

        public void SetClickEvent(NativeMenuItem menuItem, EventHandler handler)
        {
            menuItem.Click += Wrap<EventArgs>(menuItem, (sender, args) => handler(sender, args), handler).Invoke;
        }

        public void UnsetClickEvent(NativeMenuItem menuItem, EventHandler handler)
        {
            EventHandler<EventArgs> wrapper = Unwrap<EventArgs>(menuItem, handler);

            if (wrapper != null)
                menuItem.Click -= wrapper.Invoke;
        }

        public void SetUpdateNeededEvent(NativeMenu menu, EventHandler handler)
        {
            menu.NeedsUpdate += Wrap<EventArgs>(menu, (sender, args) => handler(sender, args), handler).Invoke;
        }

        public void UnsetUpdateNeededEvent(NativeMenu menu, EventHandler handler)
        {
            EventHandler<EventArgs> wrapper = Unwrap<EventArgs>(menu, handler);

            if (wrapper != null)
                menu.NeedsUpdate -= wrapper.Invoke;
        }

        public void SetActivatedEvent(Window window, EventHandler handler)
        {
            window.Activated += Wrap<EventArgs>(window, (sender, args) => handler(sender, args), handler).Invoke;
        }

        public void UnsetActivatedEvent(Window window, EventHandler handler)
        {
            EventHandler<EventArgs> wrapper = Unwrap<EventArgs>(window, handler);

            if (wrapper != null)
                window.Activated -= wrapper.Invoke;
        }

        public void SetDeactivatedEvent(Window window, EventHandler handler)
        {
            window.Deactivated += Wrap<EventArgs>(window, (sender, args) => handler(sender, args), handler).Invoke;
        }

        public void UnsetDeactivatedEvent(Window window, EventHandler handler)
        {
            EventHandler<EventArgs> wrapper = Unwrap<EventArgs>(window, handler);

            if (wrapper != null)
                window.Deactivated -= wrapper.Invoke;
        }

        public void SetClosingEvent(Window window, EventHandler<WindowClosingEventArgs> handler)
        {
            window.Closing += Wrap(window, handler);
        }

        public void UnsetClosingEvent(Window window, EventHandler<WindowClosingEventArgs> handler)
        {
            window.Closing -= Unwrap<WindowClosingEventArgs>(window, handler);
        }

        public void SetKeyDownEvent(InputElement element, EventHandler<KeyEventArgs> handler)
        {
            element.KeyDown += Wrap(element, handler);
        }

        public void UnsetKeyDownEvent(InputElement element, EventHandler<KeyEventArgs> handler)
        {
            element.KeyDown -= Unwrap<KeyEventArgs>(element, handler);
        }

        public void SetDoubleTappedEvent(InputElement element, EventHandler<TappedEventArgs> handler)
        {
            element.DoubleTapped += Wrap(element, handler);
        }

        public void UnsetDoubleTappedEvent(InputElement element, EventHandler<TappedEventArgs> handler)
        {
            element.DoubleTapped -= Unwrap<TappedEventArgs>(element, handler);
        }

        public void SetSelectionChangedEvent(ISelectionModel selection, EventHandler handler)
        {
            EventHandler<SelectionModelSelectionChangedEventArgs> wrapper = Wrap<SelectionModelSelectionChangedEventArgs>(
                selection, (sender, args) => handler(sender, args), handler);
            selection.SelectionChanged += wrapper;
        }

        public void UnsetSelectionChangedEvent(ISelectionModel selection, EventHandler handler)
        {
            selection.SelectionChanged -= Unwrap<SelectionModelSelectionChangedEventArgs>(selection, handler);
        }

        public void SetSelectionChangedEvent(
            SelectingItemsControl control, EventHandler<SelectionChangedEventArgs> handler)
        {
            control.SelectionChanged += Wrap(control, handler);
        }

        public void UnsetSelectionChangedEvent(
            SelectingItemsControl control, EventHandler<SelectionChangedEventArgs> handler)
        {
            control.SelectionChanged -= Unwrap<SelectionChangedEventArgs>(control, handler);
        }

        public void SetSelectionChangedEvent(ITreeSelectionModel selection, EventHandler handler)
        {
            selection.SelectionChanged += Wrap<TreeSelectionModelSelectionChangedEventArgs>(
                selection, (sender, args) => handler(sender, args), handler);
        }

        public void UnsetSelectionChangedEvent(ITreeSelectionModel selection, EventHandler handler)
        {
            selection.SelectionChanged -= Unwrap<TreeSelectionModelSelectionChangedEventArgs>(selection, handler);
        }

        public void SetMenuClosedEvent(ContextMenu menu, EventHandler<RoutedEventArgs> handler)
        {
            menu.Closed += Wrap(menu, handler);
        }

        public void UnsetMenuClosedEvent(ContextMenu menu, EventHandler<RoutedEventArgs> handler)
        {
            menu.Closed -= Unwrap<RoutedEventArgs>(menu, handler);
        }

        public void SetSelectedIndexChangedEvent(DropDownTextBox entry, EventHandler handler)
        {
            entry.TextChanged += Wrap<TextChangedEventArgs>(entry, (sender, args) => handler(sender, args), handler);
        }

        public void UnsetSelectedIndexChangedEvent(DropDownTextBox entry, EventHandler handler)
        {
            entry.TextChanged -= Unwrap<TextChangedEventArgs>(entry, handler);
        }

        public void SetTextChangingEvent(TextBox entry, EventHandler<TextChangingEventArgs> handler)
        {
            entry.TextChanging += Wrap(entry, handler);
        }

        public void UnsetTextChangingEvent(TextBox entry, EventHandler<TextChangingEventArgs> handler)
        {
            entry.TextChanging -= Unwrap<TextChangingEventArgs>(entry, handler);
        }

        public void SetSelectionChangingEvent(TreeDataGrid tree, EventHandler<CancelEventArgs> handler)
        {
            tree.SelectionChanging += Wrap(tree, handler).Invoke;
        }

        public void UnsetSelectionChangingEvent(TreeDataGrid tree, EventHandler<CancelEventArgs> handler)
        {
            EventHandler<CancelEventArgs> wrapper = Unwrap<CancelEventArgs>(tree, handler);

            if (wrapper != null)
                tree.SelectionChanging -= wrapper.Invoke;
        }

        public void SetIsCheckedChangedEvent(ToggleButton toggleButton, EventHandler<RoutedEventArgs> handler)
        {
            toggleButton.IsCheckedChanged += Wrap(toggleButton, handler);
        }

        public void UnsetIsCheckedChangedEvent(ToggleButton toggleButton, EventHandler<RoutedEventArgs> handler)
        {
            toggleButton.IsCheckedChanged -= Unwrap<RoutedEventArgs>(toggleButton, handler);
        }

        public void SetSelectionChangedEvent(
            ITreeDataGridRowSelectionModel selection,
            EventHandler<TreeSelectionModelSelectionChangedEventArgs> handler)
        {
            selection.SelectionChanged += Wrap(selection, handler);
        }

        public void UnsetSelectionChangedEvent(
            ITreeDataGridRowSelectionModel selection,
            EventHandler<TreeSelectionModelSelectionChangedEventArgs> handler)
        {
            selection.SelectionChanged -= Unwrap<TreeSelectionModelSelectionChangedEventArgs>(selection, handler);
        }

        public void SetSelectedSegmentChangedEvent(ButtonGroup buttonGroup, EventHandler handler)
        {
            buttonGroup.SelectedSegmentChanged += Wrap<EventArgs>(
                buttonGroup, (sender, args) => handler(sender, args), handler).Invoke;
        }

        public void UnsetSelectedSegmentChangedEvent(ButtonGroup buttonGroup, EventHandler handler)
        {
            EventHandler<EventArgs> wrapper = Unwrap<EventArgs>(buttonGroup, handler);

            if (wrapper != null)
                buttonGroup.SelectedSegmentChanged -= wrapper.Invoke;
        }

        public void SetTemplateAppliedEvent(TemplatedControl control, EventHandler<TemplateAppliedEventArgs> handler)
        {
            control.TemplateApplied += Wrap(control, handler);
        }

        public void UnsetTemplateAppliedEvent(TemplatedControl control, EventHandler<TemplateAppliedEventArgs> handler)
        {
            control.TemplateApplied -= Unwrap<TemplateAppliedEventArgs>(control, handler);
        }

        public void SetObservableTextProperty(TextBox textBox, Action<string> onChanged)
        {
            EventHandler<AvaloniaPropertyChangedEventArgs> wrapper = Wrap<AvaloniaPropertyChangedEventArgs>(
                textBox,
                (sender, args) =>
                {
                    if (args.Property == TextBox.TextProperty)
                        onChanged(textBox.Text);
                },
                onChanged);
            textBox.PropertyChanged += wrapper;
        }

        public void UnsetObservableTextProperty(TextBox textBox, Action<string> onChanged)
        {
            textBox.PropertyChanged -= Unwrap<AvaloniaPropertyChangedEventArgs>(textBox, onChanged);
        }

        public void SetPointerMovedEvent(InputElement element, EventHandler<PointerEventArgs> handler)
        {
            element.PointerMoved += Wrap(element, handler);
        }

        public void UnsetPointerMovedEvent(InputElement element, EventHandler<PointerEventArgs> handler)
        {
            element.PointerMoved -= Unwrap<PointerEventArgs>(element, handler);
        }

        public void SetContainerPreparedEvent(ItemsControl control, EventHandler<ContainerPreparedEventArgs> handler)
        {
            control.ContainerPrepared += Wrap(control, handler);
        }

        public void UnsetContainerPreparedEvent(ItemsControl control, EventHandler<ContainerPreparedEventArgs> handler)
        {
            control.ContainerPrepared -= Unwrap<ContainerPreparedEventArgs>(control, handler);
        }

        public void SetPointerExitedEvent(InputElement element, EventHandler<PointerEventArgs> handler)
        {
            element.PointerExited += Wrap(element, handler);
        }

        public void UnsetPointerExitedEvent(InputElement element, EventHandler<PointerEventArgs> handler)
        {
            element.PointerExited -= Unwrap<PointerEventArgs>(element, handler);
        }

        public void SetLayoutUpdatedEvent(Control control, EventHandler handler)
        {
            control.LayoutUpdated += Wrap<EventArgs>(control, (sender, args) => handler(sender, args), handler).Invoke;
        }

        public void UnsetLayoutUpdatedEvent(Control control, EventHandler handler)
        {
            EventHandler<EventArgs> wrapper = Unwrap<EventArgs>(control, handler);

            if (wrapper != null)
                control.LayoutUpdated -= wrapper.Invoke;
        }

        public void SetPointerPressedEvent(InputElement element, EventHandler<PointerPressedEventArgs> handler)
        {
            element.PointerPressed += Wrap(element, handler);
        }

        public void UnsetPointerPressedEvent(InputElement element, EventHandler<PointerPressedEventArgs> handler)
        {
            element.PointerPressed -= Unwrap<PointerPressedEventArgs>(element, handler);
        }

        public void SetRowExpandingEvent<T>(HierarchicalTreeDataGridSource<T> source, EventHandler<RowEventArgs> handler)
            where T : class
        {
            source.RowExpanding += Wrap<RowEventArgs<HierarchicalRow<T>>>(
                source, (sender, args) => handler(sender, args), handler);
        }

        public void UnsetRowExpandingEvent<T>(HierarchicalTreeDataGridSource<T> source, EventHandler<RowEventArgs> handler)
            where T : class
        {
            source.RowExpanding -= Unwrap<RowEventArgs<HierarchicalRow<T>>>(source, handler);
        }

        public void SetRowExpandedEvent<T>(HierarchicalTreeDataGridSource<T> source, EventHandler<RowEventArgs> handler)
            where T : class
        {
            source.RowExpanded += Wrap<RowEventArgs<HierarchicalRow<T>>>(
                source, (sender, args) => handler(sender, args), handler);
        }

        public void UnsetRowExpandedEvent<T>(HierarchicalTreeDataGridSource<T> source, EventHandler<RowEventArgs> handler)
            where T : class
        {
            source.RowExpanded -= Unwrap<RowEventArgs<HierarchicalRow<T>>>(source, handler);
        }

        public void SetRowDragStartedEvent(
            TreeDataGrid tree, EventHandler<TreeDataGridRowDragStartedEventArgs> handler)
        {
            tree.RowDragStarted += Wrap(tree, handler);
        }

        public void UnsetRowDragStartedEvent(
            TreeDataGrid tree, EventHandler<TreeDataGridRowDragStartedEventArgs> handler)
        {
            tree.RowDragStarted -= Unwrap<TreeDataGridRowDragStartedEventArgs>(tree, handler);
        }

        public void SetRowDragOverEvent(TreeDataGrid tree, EventHandler<TreeDataGridRowDragEventArgs> handler)
        {
            tree.RowDragOver += Wrap(tree, handler);
        }

        public void UnsetRowDragOverEvent(TreeDataGrid tree, EventHandler<TreeDataGridRowDragEventArgs> handler)
        {
            tree.RowDragOver -= Unwrap<TreeDataGridRowDragEventArgs>(tree, handler);
        }

        public void SetRowDropEvent(TreeDataGrid tree, EventHandler<TreeDataGridRowDragEventArgs> handler)
        {
            tree.RowDrop += Wrap(tree, handler);
        }

        public void UnsetRowDropEvent(TreeDataGrid tree, EventHandler<TreeDataGridRowDragEventArgs> handler)
        {
            tree.RowDrop -= Unwrap<TreeDataGridRowDragEventArgs>(tree, handler);
        }

        public void SetRowCollapsingEvent<T>(HierarchicalTreeDataGridSource<T> source, EventHandler<RowEventArgs> handler)
            where T : class
        {
            source.RowCollapsing += Wrap<RowEventArgs<HierarchicalRow<T>>>(
                source, (sender, args) => handler(sender, args), handler);
        }

        public void UnsetRowCollapsingEvent<T>(HierarchicalTreeDataGridSource<T> source, EventHandler<RowEventArgs> handler)
            where T : class
        {
            source.RowCollapsing -= Unwrap<RowEventArgs<HierarchicalRow<T>>>(source, handler);
        }

        public void SetPropertyChangedEvent(
            AvaloniaObject element, EventHandler<AvaloniaPropertyChangedEventArgs> handler)
        {
            element.PropertyChanged += Wrap(element, handler);
        }

        public void UnsetPropertyChangedEvent(
            AvaloniaObject element, EventHandler<AvaloniaPropertyChangedEventArgs> handler)
        {
            element.PropertyChanged -= Unwrap<AvaloniaPropertyChangedEventArgs>(element, handler);
        }

        public void SetTickEvent(PlasticDispatcherTimer timer, EventHandler handler)
        {
            timer.Tick += Wrap<EventArgs>(timer, (sender, args) => handler(sender, args), handler).Invoke;
        }

        public void UnsetTickEvent(PlasticDispatcherTimer timer, EventHandler handler)
        {
            EventHandler<EventArgs> wrapper = Unwrap<EventArgs>(timer, handler);

            if (wrapper != null)
                timer.Tick -= wrapper.Invoke;
        }

        public void SetScrollChangedEvent(ScrollViewer scrollViewer, EventHandler<ScrollChangedEventArgs> handler)
        {
            scrollViewer.ScrollChanged += Wrap(scrollViewer, handler);
        }

        public void UnsetScrollChangedEvent(ScrollViewer scrollViewer, EventHandler<ScrollChangedEventArgs> handler)
        {
            scrollViewer.ScrollChanged -= Unwrap<ScrollChangedEventArgs>(scrollViewer, handler);
        }

        public void SetPointerReleasedEvent(InputElement element, EventHandler<PointerReleasedEventArgs> handler)
        {
            element.PointerReleased += Wrap(element, handler);
        }

        public void UnsetPointerReleasedEvent(InputElement element, EventHandler<PointerReleasedEventArgs> handler)
        {
            element.PointerReleased -= Unwrap<PointerReleasedEventArgs>(element, handler);
        }

        public void SetPointerWheelEvent(InputElement element, EventHandler<PointerWheelEventArgs> handler)
        {
            element.PointerWheelChanged += Wrap(element, handler);
        }

        public void UnsetPointerWheelEvent(InputElement element, EventHandler<PointerWheelEventArgs> handler)
        {
            element.PointerWheelChanged -= Unwrap<PointerWheelEventArgs>(element, handler);
        }

        public void AddHandler<T>(Interactive element, RoutedEvent<T> routedEvent, EventHandler<T> handler)
            where T : RoutedEventArgs
        {
            element.AddHandler(routedEvent, Wrap(element, handler));
        }

        public void RemoveHandler<T>(Interactive element, RoutedEvent<T> routedEvent, EventHandler<T> handler)
            where T : RoutedEventArgs
        {
            EventHandler<T> wrapper = Unwrap<T>(element, handler);

            if (wrapper != null)
                element.RemoveHandler(routedEvent, wrapper);
        }

        public void SetScrollOffsetChangedEvent(TextView textView, EventHandler handler)
        {
            textView.ScrollOffsetChanged += Wrap<EventArgs>(textView, (sender, args) => handler(sender, args), handler).Invoke;
        }

        public void UnsetScrollOffsetChangedEvent(TextView textView, EventHandler handler)
        {
            EventHandler<EventArgs> wrapper = Unwrap<EventArgs>(textView, handler);

            if (wrapper != null)
                textView.ScrollOffsetChanged -= wrapper.Invoke;
        }

        public void SetCaretPositionChangedEvent(TextArea textArea, EventHandler handler)
        {
            textArea.Caret.PositionChanged += Wrap<EventArgs>(textArea, (sender, args) => handler(sender, args), handler).Invoke;
        }

        public void UnsetCaretPositionChangedEvent(TextArea textArea, EventHandler handler)
        {
            EventHandler<EventArgs> wrapper = Unwrap<EventArgs>(textArea, handler);

            if (wrapper != null)
                textArea.Caret.PositionChanged -= wrapper.Invoke;
        }

        public void SetDocumentChangingEvent(TextDocument document, EventHandler<DocumentChangeEventArgs> handler)
        {
            document.Changing += Wrap(document, handler);
        }

        public void UnsetDocumentChangingEvent(TextDocument document, EventHandler<DocumentChangeEventArgs> handler)
        {
            document.Changing -= Unwrap<DocumentChangeEventArgs>(document, handler);
        }

        public void SetDocumentChangedEvent(TextDocument document, EventHandler<DocumentChangeEventArgs> handler)
        {
            document.Changed += Wrap(document, handler);
        }

        public void UnsetDocumentChangedEvent(TextDocument document, EventHandler<DocumentChangeEventArgs> handler)
        {
            document.Changed -= Unwrap<DocumentChangeEventArgs>(document, handler);
        }

        public void SetDocumentChangedEvent(TextArea textArea, EventHandler<DocumentChangedEventArgs> handler)
        {
            textArea.DocumentChanged += Wrap(textArea, handler);
        }

        public void UnsetDocumentChangedEvent(TextArea textArea, EventHandler<DocumentChangedEventArgs> handler)
        {
            textArea.DocumentChanged -= Unwrap<DocumentChangedEventArgs>(textArea, handler);
        }

        public void SetClearFilterClickEvent(FilterButton button, EventHandler<RoutedEventArgs> handler)
        {
            AddHandler(button, FilterButton.ClearFilterClickEvent, handler);
        }

        public void UnsetClearFilterClickEvent(FilterButton button, EventHandler<RoutedEventArgs> handler)
        {
            RemoveHandler(button, FilterButton.ClearFilterClickEvent, handler);
        }

        public void SetFlyoutOpenedEvent(FlyoutBase flyout, EventHandler handler)
        {
            flyout.Opened += Wrap<EventArgs>(flyout, (sender, args) => handler(sender, args), handler).Invoke;
        }

        public void UnsetFlyoutOpenedEvent(FlyoutBase flyout, EventHandler handler)
        {
            EventHandler<EventArgs> wrapper = Unwrap<EventArgs>(flyout, handler);

            if (wrapper != null)
                flyout.Opened -= wrapper.Invoke;
        }

        public void SetTextChangedEvent(TextBox textBox, EventHandler<TextChangedEventArgs> handler)
        {
            textBox.TextChanged += Wrap(textBox, handler);
        }

        public void UnsetTextChangedEvent(TextBox textBox, EventHandler<TextChangedEventArgs> handler)
        {
            textBox.TextChanged -= Unwrap<TextChangedEventArgs>(textBox, handler);
        }

        public void SetSelectedDatesChangedEvent(Calendar calendar, EventHandler<SelectionChangedEventArgs> handler)
        {
            calendar.SelectedDatesChanged += Wrap(calendar, handler);
        }

        public void UnsetSelectedDatesChangedEvent(Calendar calendar, EventHandler<SelectionChangedEventArgs> handler)
        {
            calendar.SelectedDatesChanged -= Unwrap<SelectionChangedEventArgs>(calendar, handler);
        }

        public void SetSelectedDateChangedEvent(
            CalendarDatePicker picker, EventHandler<SelectionChangedEventArgs> handler)
        {
            picker.SelectedDateChanged += Wrap(picker, handler);
        }

        public void UnsetSelectedDateChangedEvent(
            CalendarDatePicker picker, EventHandler<SelectionChangedEventArgs> handler)
        {
            picker.SelectedDateChanged -= Unwrap<SelectionChangedEventArgs>(picker, handler);
        }

        public void SetGotFocusEvent(InputElement element, EventHandler<GotFocusEventArgs> handler)
        {
            element.GotFocus += Wrap(element, handler);
        }

        public void UnsetGotFocusEvent(InputElement element, EventHandler<GotFocusEventArgs> handler)
        {
            element.GotFocus -= Unwrap<GotFocusEventArgs>(element, handler);
        }

        public void SetLostFocusEvent(InputElement element, EventHandler<RoutedEventArgs> handler)
        {
            element.LostFocus += Wrap(element, handler);
        }

        public void UnsetLostFocusEvent(InputElement element, EventHandler<RoutedEventArgs> handler)
        {
            element.LostFocus -= Unwrap<RoutedEventArgs>(element, handler);
        }

        public void SetPointerEnteredEvent(InputElement element, EventHandler<PointerEventArgs> handler)
        {
            element.PointerEntered += Wrap(element, handler);
        }

        public void UnsetPointerEnteredEvent(InputElement element, EventHandler<PointerEventArgs> handler)
        {
            element.PointerEntered -= Unwrap<PointerEventArgs>(element, handler);
        }

        public void SetContainerClearingEvent(ItemsControl list, EventHandler<ContainerClearingEventArgs> handler)
        {
            list.ContainerClearing += Wrap(list, handler);
        }

        public void UnsetContainerClearingEvent(ItemsControl list, EventHandler<ContainerClearingEventArgs> handler)
        {
            list.ContainerClearing -= Unwrap<ContainerClearingEventArgs>(list, handler);
        }

        public void SetCellPreparedEvent(TreeDataGrid table, EventHandler<TreeDataGridCellEventArgs> handler)
        {
            table.CellPrepared += Wrap(table, handler);
        }

        public void UnsetCellPreparedEvent(TreeDataGrid table, EventHandler<TreeDataGridCellEventArgs> handler)
        {
            table.CellPrepared -= Unwrap<TreeDataGridCellEventArgs>(table, handler);
        }

        public void SetCellClearingEvent(TreeDataGrid table, EventHandler<TreeDataGridCellEventArgs> handler)
        {
            table.CellClearing += Wrap(table, handler);
        }

        public void UnsetCellClearingEvent(TreeDataGrid table, EventHandler<TreeDataGridCellEventArgs> handler)
        {
            table.CellClearing -= Unwrap<TreeDataGridCellEventArgs>(table, handler);
        }

        EventHandler<T> Wrap<T>(object source, EventHandler<T> handler)
        {
            return Wrap<T>(source, handler, handler);
        }

        EventHandler<T> Wrap<T>(object source, EventHandler<T> handler, Delegate key)
        {
            EventHandler<T> wrapper = (sender, args) => Run(() => handler(sender, args));
            mWrappers[(source, key)] = wrapper;
            return wrapper;
        }

        EventHandler<T> Unwrap<T>(object source, Delegate key)
        {
            if (!mWrappers.Remove((source, key), out Delegate wrapper))
                return null;

            return (EventHandler<T>)wrapper;
        }

        static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        readonly Dictionary<(object, Delegate), Delegate> mWrappers =
            new Dictionary<(object, Delegate), Delegate>();
    }
}
