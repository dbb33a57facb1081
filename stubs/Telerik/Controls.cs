/*
 * Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): buttons, combo box, list box,
 * progress bar, menus and the context menu that the project's XAML and code use. Each derives
 * from the nearest WPF control and lets WPF do the work; only the members the project uses are
 * added.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.GridView")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Telerik.Windows
{
    public delegate void RadRoutedEventHandler(object sender, RadRoutedEventArgs e);

    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
    }
}

namespace Telerik.Windows.Controls
{
    using Telerik.Windows;

    public class RadButton : Button { }

    public class RadToggleButton : ToggleButton { }

    public class RadComboBox : ComboBox { }

    public class RadComboBoxItem : ComboBoxItem { }

    public class RadListBox : ListBox { }

    public class RadProgressBar : ProgressBar { }

    public class RadMenu : Menu { }

    public class MenuBase : System.Windows.Controls.Primitives.MenuBase { }

    public class RadSelectionChangedEventArgs : SelectionChangedEventArgs
    {
        public RadSelectionChangedEventArgs(RoutedEvent id, System.Collections.IList removedItems, System.Collections.IList addedItems)
            : base(id, removedItems, addedItems) { }
    }

    /// <summary>
    /// A menu item whose Click carries RadRoutedEventArgs; it is raised after the WPF click.
    /// </summary>
    public class RadMenuItem : MenuItem
    {
        public static readonly new RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadMenuItem));

        public new event RadRoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            RaiseEvent(new RadRoutedEventArgs(ClickEvent, this));
        }
    }

    public class RadMenuSeparatorItem : Separator { }

    /// <summary>
    /// A context menu attached with RadContextMenu.ContextMenu. Opening is raised each time it
    /// opens, after it has noted the element under the mouse for GetClickedElement.
    /// </summary>
    public class RadContextMenu : ContextMenu
    {
        public static readonly new DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached(
            "ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu), new PropertyMetadata(null, OnContextMenuChanged));

        public static readonly RoutedEvent OpeningEvent = EventManager.RegisterRoutedEvent(
            "Opening", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadContextMenu));

        private DependencyObject clickedElement;

        public static RadContextMenu GetContextMenu(DependencyObject element)
        {
            return (RadContextMenu)element.GetValue(ContextMenuProperty);
        }

        public static void SetContextMenu(DependencyObject element, RadContextMenu value)
        {
            element.SetValue(ContextMenuProperty, value);
        }

        private static void OnContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement fe)
                fe.ContextMenu = e.NewValue as ContextMenu;
        }

        public event RadRoutedEventHandler Opening
        {
            add { AddHandler(OpeningEvent, value); }
            remove { RemoveHandler(OpeningEvent, value); }
        }

        protected override void OnOpened(RoutedEventArgs e)
        {
            base.OnOpened(e);
            UIElement target = PlacementTarget;
            clickedElement = target == null ? null : target.InputHitTest(Mouse.GetPosition(target)) as DependencyObject;
            RaiseEvent(new RadRoutedEventArgs(OpeningEvent, this));
        }

        /// <summary>
        /// The element of type T at or above the element the menu was opened on, or null.
        /// </summary>
        public T GetClickedElement<T>() where T : DependencyObject
        {
            return clickedElement as T ?? clickedElement.ParentOfType<T>();
        }
    }

    public static class ParentOfTypeExtensions
    {
        /// <summary>
        /// The nearest parent of type T in the visual tree (logical tree for content elements), or null.
        /// </summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            DependencyObject parent = element;
            while (parent != null)
            {
                parent = parent is Visual ? VisualTreeHelper.GetParent(parent) : LogicalTreeHelper.GetParent(parent);
                if (parent is T found)
                    return found;
            }
            return null;
        }
    }
}
