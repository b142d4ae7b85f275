// Stand-in of Silverlight for Windows Phone's System.Windows.Controls: the panels and controls that
// the views use, with items, containers and selection as on the phone. No layout or rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public enum SelectionMode { Single, Multiple }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }

    public class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            owner.Attach(item);
        }

        protected override void RemoveItem(int index)
        {
            owner.Detach(this[index]);
            base.RemoveItem(index);
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }
    }

    public class Grid : Panel { }

    public class StackPanel : Panel { }

    public class TextBlock : FrameworkElement
    {
        public string Text
        {
            get { return Get<string>("Text"); }
            set { Set("Text", value); }
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source
        {
            get { return Get<ImageSource>("Source"); }
            set { Set("Source", value); }
        }
    }

    public class Control : FrameworkElement { }

    public class ProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public object Content
        {
            get { return Get<object>("Content"); }
            set
            {
                object old = Content;
                if (!Set("Content", value))
                    return;
                if (old is UIElement)
                    Detach((UIElement)old);
                if (value is UIElement)
                    Attach((UIElement)value);
            }
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public UIElement Content
        {
            get { return Get<UIElement>("Content"); }
            set
            {
                if (Content != null)
                    Detach(Content);
                Set("Content", value);
                if (value != null)
                    Attach(value);
            }
        }
    }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>A tap on the phone.</summary>
        internal virtual void OnClick()
        {
            if (Click != null)
                Click(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public class Button : ButtonBase { }

    public class CheckBox : ButtonBase
    {
        public CheckBox()
        {
            Set("IsChecked", (bool?)false);
        }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        /// <summary>Any change, from code, a binding or a tap, raises Checked or Unchecked.</summary>
        public bool? IsChecked
        {
            get { return Get<bool?>("IsChecked"); }
            set
            {
                if (!Set("IsChecked", value))
                    return;
                // Setting null raises Unchecked here, whereas Silverlight's ToggleButton raises
                // its Indeterminate event, which this stub does not have.
                RoutedEventHandler handler = value == true ? Checked : Unchecked;
                if (handler != null)
                    handler(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        internal override void OnClick()
        {
            IsChecked = IsChecked != true;
            base.OnClick();
        }
    }

    public class ItemContainerGenerator
    {
        private readonly ItemsControl owner;

        internal ItemContainerGenerator(ItemsControl owner)
        {
            this.owner = owner;
        }

        public DependencyObject ContainerFromItem(object item)
        {
            int index = owner.Items.IndexOf(item);
            return index < 0 ? null : owner.Containers[index];
        }
    }

    /// <summary>
    /// Items follow ItemsSource at once, and its collection changes. Each item gets a container
    /// whose DataContext is the item and whose content is the ItemTemplate, or the item itself.
    /// </summary>
    public class ItemsControl : Control
    {
        internal readonly List<ContentControl> Containers = new List<ContentControl>();

        public ItemsControl()
        {
            Items = new List<object>();
            ItemContainerGenerator = new ItemContainerGenerator(this);
        }

        /// <summary>
        /// Items is a plain list here, so adding to it creates no container. Silverlight's
        /// ItemCollection makes a container for each added item and throws on Add while ItemsSource
        /// is set.
        /// </summary>
        public List<object> Items { get; private set; }
        public DataTemplate ItemTemplate { get; set; }
        public ItemContainerGenerator ItemContainerGenerator { get; private set; }

        public IEnumerable ItemsSource
        {
            get { return Get<IEnumerable>("ItemsSource"); }
            set
            {
                INotifyCollectionChanged old = ItemsSource as INotifyCollectionChanged;
                if (!Set("ItemsSource", value))
                    return;
                if (old != null)
                    old.CollectionChanged -= OnCollectionChanged;
                if (value is INotifyCollectionChanged)
                    ((INotifyCollectionChanged)value).CollectionChanged += OnCollectionChanged;
                Refresh();
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        internal virtual ContentControl CreateContainer()
        {
            return new ContentControl();
        }

        /// <summary>
        /// Every collection change rebuilds all containers, and each container's Content is the
        /// loaded template with the item as DataContext. In Silverlight, Content is the item itself
        /// and ItemTemplate serves as ContentTemplate.
        /// </summary>
        internal virtual void Refresh()
        {
            foreach (ContentControl container in Containers)
                Detach(container);
            Containers.Clear();
            Items.Clear();
            if (ItemsSource != null)
                Items.AddRange(ItemsSource.Cast<object>());
            foreach (object item in Items)
            {
                ContentControl container = CreateContainer();
                Containers.Add(container);
                Attach(container);
                container.DataContext = item;
                container.Content = ItemTemplate != null ? ItemTemplate.LoadContent() : item;
            }
        }
    }

    /// <summary>
    /// Selection as a list of items: SelectedItem is its first. A change raises SelectionChanged
    /// with the items removed and added, and marks the containers.
    /// </summary>
    public class Selector : ItemsControl
    {
        internal readonly List<object> Selected = new List<object>();

        public event SelectionChangedEventHandler SelectionChanged;

        public object SelectedItem
        {
            get { return Selected.FirstOrDefault(); }
            set { Select(Items.Contains(value) ? new List<object> { value } : new List<object>()); }
        }

        public int SelectedIndex
        {
            get { return Items.IndexOf(SelectedItem); }
            set { SelectedItem = value >= 0 && value < Items.Count ? Items[value] : null; }
        }

        internal void Select(List<object> next)
        {
            List<object> removed = Selected.Except(next).ToList();
            List<object> added = next.Except(Selected).ToList();
            Selected.Clear();
            Selected.AddRange(next);
            for (int i = 0; i < Containers.Count; i++)
                ShowSelection(Containers[i], Selected.Contains(Items[i]));
            if (removed.Count + added.Count > 0 && SelectionChanged != null)
                SelectionChanged(this, new SelectionChangedEventArgs(removed, added));
        }

        /// <summary>Selects or deselects one item, keeping the others only where several may be selected.</summary>
        internal virtual void SelectItem(object item, bool selected)
        {
            List<object> next = Selected.Where(x => x != item).ToList();
            if (selected)
                next.Add(item);
            Select(next);
        }

        internal virtual void ShowSelection(ContentControl container, bool selected)
        {
            container.Set("IsSelected", selected);
        }

        internal override void Refresh()
        {
            base.Refresh();
            Select(Selected.Where(Items.Contains).ToList());
        }
    }

    public class ListBox : Selector
    {
        public SelectionMode SelectionMode { get; set; }

        public IList SelectedItems
        {
            // Each read returns a copy, so adding to or removing from it selects nothing, unlike
            // Silverlight's ListBox, where changing SelectedItems changes the selection.
            get { return Selected.ToList(); }
        }

        internal override ContentControl CreateContainer()
        {
            return new ListBoxItem { Owner = this };
        }

        internal override void SelectItem(object item, bool selected)
        {
            if (SelectionMode == SelectionMode.Single)
                Select(selected ? new List<object> { item } : new List<object>());
            else
                base.SelectItem(item, selected);
        }
    }

    public class ListBoxItem : ContentControl
    {
        internal ListBox Owner;

        public bool IsSelected
        {
            get { return Get<bool>("IsSelected"); }
            set
            {
                if (Set("IsSelected", value) && Owner != null)
                    Owner.SelectItem(DataContext, value);
            }
        }

        /// <summary>A tap inside the item selects it; where several may be selected, it toggles.</summary>
        internal void Tap()
        {
            IsSelected = Owner.SelectionMode == SelectionMode.Single || !IsSelected;
        }
    }
}
