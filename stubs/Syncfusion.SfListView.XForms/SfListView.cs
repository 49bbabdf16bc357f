// Stand-in for Syncfusion.ListView.XForms.SfListView: holds ItemsSource, builds one ItemTemplate view per item and selects items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    /// <summary>The rows are the children, in item order; TapItem(index) is a finger on a row.</summary>
    public class SfListView : Layout<View>
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView),
                propertyChanged: (b, o, n) => ((SfListView)b).OnItemsSourceChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView),
                propertyChanged: (b, o, n) => ((SfListView)b).BuildRows());

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfListView)b).SelectionChanged?.Invoke(b, new ItemSelectionChangedEventArgs(o, n)));

        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public double ItemSize { get; set; }

        /// <summary>
        /// Not part of Syncfusion's control: it stands for a finger on the row at index and sets
        /// SelectedItem, which raises SelectionChanged.
        /// </summary>
        public void TapItem(int index)
        {
            SelectedItem = ItemsSource.Cast<object>().ElementAt(index);
        }

        void OnItemsSourceChanged(INotifyCollectionChanged oldItems, INotifyCollectionChanged newItems)
        {
            if (oldItems != null)
                oldItems.CollectionChanged -= OnCollectionChanged;
            if (newItems != null)
                newItems.CollectionChanged += OnCollectionChanged;
            BuildRows();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildRows();
        }

        /// <summary>
        /// Any change rebuilds one view per item, with no recycling or virtualization, unlike
        /// Syncfusion, which realizes only visible rows; ItemSize is never read.
        /// </summary>
        void BuildRows()
        {
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
                return;
            foreach (var item in ItemsSource)
            {
                var content = ItemTemplate.CreateContent();
                var row = content as View ?? ((ViewCell)content).View;
                row.BindingContext = item;
                Children.Add(row);
            }
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
        }
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
        public ItemSelectionChangedEventArgs(object removedItem, object addedItem)
        {
            RemovedItems = removedItem == null ? new List<object>() : new List<object> { removedItem };
            AddedItems = addedItem == null ? new List<object>() : new List<object> { addedItem };
        }

        public IList<object> AddedItems { get; }

        public IList<object> RemovedItems { get; }
    }
}
