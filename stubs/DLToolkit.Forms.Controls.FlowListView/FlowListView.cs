/*
 * Stand-in for DLToolkit's FlowListView: a ListView that lays FlowItemsSource out in rows of
 * FlowColumnCount columns, or of as many columns of FlowColumnMinWidth as its width fits (at least
 * one). Each cell comes from FlowColumnTemplate with its item as binding context; a tap on a cell
 * sets FlowLastTappedItem and raises FlowItemTapped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class FlowListView : ListView
    {
        public static readonly BindableProperty FlowItemsSourceProperty =
            BindableProperty.Create(nameof(FlowItemsSource), typeof(IEnumerable), typeof(FlowListView), null, propertyChanged: Relayout);

        public static readonly BindableProperty FlowColumnCountProperty =
            BindableProperty.Create(nameof(FlowColumnCount), typeof(int?), typeof(FlowListView), null, propertyChanged: Relayout);

        public static readonly BindableProperty FlowColumnMinWidthProperty =
            BindableProperty.Create(nameof(FlowColumnMinWidth), typeof(double), typeof(FlowListView), 0d, propertyChanged: Relayout);

        public event EventHandler<ItemTappedEventArgs> FlowItemTapped;

        public static void Init()
        {
        }

        public IEnumerable FlowItemsSource
        {
            get => (IEnumerable)GetValue(FlowItemsSourceProperty);
            set => SetValue(FlowItemsSourceProperty, value);
        }

        public int? FlowColumnCount
        {
            get => (int?)GetValue(FlowColumnCountProperty);
            set => SetValue(FlowColumnCountProperty, value);
        }

        public double FlowColumnMinWidth
        {
            get => (double)GetValue(FlowColumnMinWidthProperty);
            set => SetValue(FlowColumnMinWidthProperty, value);
        }

        /// <summary>
        /// FlowColumnTemplate is a plain property here, so a binding on it never reaches the list,
        /// unlike DLToolkit's FlowListView, where it is a bindable property.
        /// </summary>
        public DataTemplate FlowColumnTemplate { get; set; }

        public object FlowLastTappedItem { get; private set; }

        int Columns => Math.Max(1, FlowColumnCount ?? (FlowColumnMinWidth > 0 && Width > 0 ? (int)(Width / FlowColumnMinWidth) : 1));

        protected override void OnSizeAllocated(double width, double height)
        {
            var columns = Columns;
            base.OnSizeAllocated(width, height);
            if (columns != Columns)
            {
                Relayout(this, null, null);
            }
        }

        static void Relayout(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (FlowListView)bindable;
            var columns = list.Columns;
            var items = list.FlowItemsSource?.Cast<object>().ToList() ?? new List<object>();
            list.ItemTemplate = new DataTemplate(() => list.CreateRowCell(columns));
            list.ItemsSource = Enumerable.Range(0, (items.Count + columns - 1) / columns)
                .Select(row => items.Skip(row * columns).Take(columns).ToList())
                .ToList();
        }

        ViewCell CreateRowCell(int columns)
        {
            var grid = new Grid { ColumnSpacing = 0 };
            for (int i = 0; i < columns; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }
            var cell = new ViewCell { View = grid };
            cell.BindingContextChanged += (sender, e) =>
            {
                grid.Children.Clear();
                if (!(cell.BindingContext is IList row))
                {
                    return;
                }
                for (int i = 0; i < row.Count; i++)
                {
                    var item = row[i];
                    var index = i;
                    var view = (View)FlowColumnTemplate.CreateContent();
                    view.BindingContext = item;
                    var tap = new TapGestureRecognizer();
                    tap.Tapped += (s, a) =>
                    {
                        FlowLastTappedItem = item;
                        FlowItemTapped?.Invoke(this, new ItemTappedEventArgs(row, item, index));
                    };
                    view.GestureRecognizers.Add(tap);
                    grid.Children.Add(view, i, 0);
                }
            };
            return cell;
        }
    }
}
