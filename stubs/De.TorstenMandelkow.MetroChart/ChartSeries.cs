// Stand-in for MetroChart's series (De.TorstenMandelkow.MetroChart.ChartSeries), which no registry serves.
// A series reads a label (DisplayMember) and a number (ValueMember) from each item of its ItemsSource.
// It is a Freezable so that, in the chart's Series collection, its bindings see the chart's DataContext.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;

namespace De.TorstenMandelkow.MetroChart {
    public class ChartSeries : Freezable {
        public static readonly DependencyProperty SeriesTitleProperty =
            DependencyProperty.Register(nameof(SeriesTitle), typeof(string), typeof(ChartSeries));
        public static readonly DependencyProperty DisplayMemberProperty =
            DependencyProperty.Register(nameof(DisplayMember), typeof(string), typeof(ChartSeries));
        public static readonly DependencyProperty ValueMemberProperty =
            DependencyProperty.Register(nameof(ValueMember), typeof(string), typeof(ChartSeries));
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries),
                new PropertyMetadata(null, OnItemsSourceChanged));

        public string SeriesTitle {
            get => (string)GetValue(SeriesTitleProperty);
            set => SetValue(SeriesTitleProperty, value);
        }

        public string DisplayMember {
            get => (string)GetValue(DisplayMemberProperty);
            set => SetValue(DisplayMemberProperty, value);
        }

        public string ValueMember {
            get => (string)GetValue(ValueMemberProperty);
            set => SetValue(ValueMemberProperty, value);
        }

        public IEnumerable ItemsSource {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        // The (label, value) pairs of the items, in their order.
        internal List<KeyValuePair<string, double>> Points() {
            var points = new List<KeyValuePair<string, double>>();
            if (ItemsSource == null) return points;
            foreach (object item in ItemsSource) {
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(item);
                object label = DisplayMember == null ? item : properties[DisplayMember]?.GetValue(item);
                object value = ValueMember == null ? null : properties[ValueMember]?.GetValue(item);
                points.Add(new KeyValuePair<string, double>(Convert.ToString(label), value == null ? 0 : Convert.ToDouble(value)));
            }
            return points;
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var series = (ChartSeries)d;
            if (e.OldValue is INotifyCollectionChanged oldItems) oldItems.CollectionChanged -= series.OnItemsChanged;
            if (e.NewValue is INotifyCollectionChanged newItems) newItems.CollectionChanged += series.OnItemsChanged;
        }

        // Raises Changed, which the chart's Series collection hands on to the chart.
        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) {
            WritePreamble();
            WritePostscript();
        }

        protected override Freezable CreateInstanceCore() {
            return new ChartSeries();
        }
    }
}
