// Stand-in for MetroChart's column chart (De.TorstenMandelkow.MetroChart.ClusteredColumnChart), which no registry
// serves. It draws plain bars: one cluster per label, one bar per series, scaled to the largest value, with the
// labels below. It draws no legend (the project always collapses it).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

namespace De.TorstenMandelkow.MetroChart {
    [ContentProperty(nameof(Series))]
    public class ClusteredColumnChart : FrameworkElement {
        private const double TextHeight = 20;

        public static readonly DependencyProperty ChartLegendVisibilityProperty =
            DependencyProperty.Register(nameof(ChartLegendVisibility), typeof(Visibility), typeof(ClusteredColumnChart),
                new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register(nameof(Series), typeof(FreezableCollection<ChartSeries>), typeof(ClusteredColumnChart));

        public ClusteredColumnChart() {
            var series = new FreezableCollection<ChartSeries>();
            series.Changed += (sender, e) => InvalidateVisual();
            SetValue(SeriesProperty, series);
            MinHeight = 200;
        }

        public Visibility ChartLegendVisibility {
            get => (Visibility)GetValue(ChartLegendVisibilityProperty);
            set => SetValue(ChartLegendVisibilityProperty, value);
        }

        public FreezableCollection<ChartSeries> Series => (FreezableCollection<ChartSeries>)GetValue(SeriesProperty);

        protected override void OnRender(DrawingContext drawing) {
            List<List<KeyValuePair<string, double>>> points = Series.Select(s => s.Points()).ToList();
            List<string> labels = points.SelectMany(p => p.Select(point => point.Key)).Distinct().ToList();
            double plotHeight = ActualHeight - TextHeight;
            if (labels.Count == 0 || plotHeight <= 0 || ActualWidth <= 0) return;
            double max = Math.Max(points.SelectMany(p => p.Select(point => point.Value)).DefaultIfEmpty(0).Max(), 1e-9);
            double clusterWidth = ActualWidth / labels.Count, barWidth = clusterWidth * 0.8 / Series.Count;
            for (int l = 0; l < labels.Count; l++) {
                double left = l * clusterWidth + clusterWidth * 0.1;
                for (int s = 0; s < points.Count; s++) {
                    double value = points[s].Where(point => point.Key == labels[l]).Sum(point => point.Value);
                    double height = Math.Max(value, 0) / max * plotHeight;
                    drawing.DrawRectangle(Brushes.SteelBlue, null, new Rect(left + s * barWidth, plotHeight - height, barWidth, height));
                }
                FormattedText label = Text(labels[l]);
                label.MaxTextWidth = clusterWidth;
                label.MaxLineCount = 1;
                drawing.DrawText(label, new Point(l * clusterWidth + Math.Max(0, (clusterWidth - label.Width) / 2), plotHeight + 2));
            }
        }

        private FormattedText Text(string text) {
            return new FormattedText(text ?? "", CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), 12, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }
    }
}
