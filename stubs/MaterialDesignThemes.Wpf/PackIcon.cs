// Stand-in for MaterialDesignThemes' PackIcon and PackIconKind (MaterialDesignThemes.Wpf), which no registry serves.
// The kinds are the icon names the code uses; each shape comes from the served Material.Icons package.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Material.Icons;

namespace MaterialDesignThemes.Wpf {
    public enum PackIconKind {
        Airballoon, BlockHelper, CalendarClock, CalendarMultipleCheck, Cart, CashMultiple, ChartAreaspline,
        CheckboxBlankCircleOutline, CheckCircleOutline, PackageVariant, Settings, ShuffleVariant, SignalDistanceVariant,
        TrendingDown, TrendingUp, WifiOff
    }

    // Draws the shape of its Kind, filled with its Foreground; the template is in Themes/Generic.xaml.
    public class PackIcon : Control {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register(nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
                new PropertyMetadata(default(PackIconKind), (d, e) => ((PackIcon)d).UpdateData()));
        private static readonly DependencyPropertyKey DataPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(Data), typeof(Geometry), typeof(PackIcon), new PropertyMetadata(null));
        public static readonly DependencyProperty DataProperty = DataPropertyKey.DependencyProperty;

        static PackIcon() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(typeof(PackIcon)));
        }

        public PackIcon() {
            UpdateData();
        }

        public PackIconKind Kind {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        public Geometry Data => (Geometry)GetValue(DataProperty);

        private void UpdateData() {
            var kind = (MaterialIconKind)Enum.Parse(typeof(MaterialIconKind), Kind.ToString());
            SetValue(DataPropertyKey, Geometry.Parse(MaterialIconDataProvider.GetData(kind)));
        }
    }
}
