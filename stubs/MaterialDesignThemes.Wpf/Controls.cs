// Stand-in for MaterialDesignThemes' DrawerHost, ColorZone, DialogHost and PasswordBoxAssist (MaterialDesignThemes.Wpf), which no
// registry serves: plain WPF content controls whose templates are in Themes/Generic.xaml.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf {
    // Shows its content with a drawer over its left side while IsLeftDrawerOpen; a click beside the drawer closes it.
    public class DrawerHost : ContentControl {
        public static readonly DependencyProperty IsLeftDrawerOpenProperty =
            DependencyProperty.Register(nameof(IsLeftDrawerOpen), typeof(bool), typeof(DrawerHost),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty LeftDrawerContentProperty =
            DependencyProperty.Register(nameof(LeftDrawerContent), typeof(object), typeof(DrawerHost));

        static DrawerHost() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawerHost), new FrameworkPropertyMetadata(typeof(DrawerHost)));
        }

        public bool IsLeftDrawerOpen {
            get => (bool)GetValue(IsLeftDrawerOpenProperty);
            set => SetValue(IsLeftDrawerOpenProperty, value);
        }

        public object LeftDrawerContent {
            get => GetValue(LeftDrawerContentProperty);
            set => SetValue(LeftDrawerContentProperty, value);
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_Overlay") is UIElement overlay)
                overlay.MouseLeftButtonDown += (sender, e) => IsLeftDrawerOpen = false;
        }
    }

    // Shows DialogContent over its content while IsOpen; a click outside the dialog closes it when CloseOnClickAway.
    public class DialogHost : ContentControl {
        public static readonly DependencyProperty DialogContentProperty =
            DependencyProperty.Register(nameof(DialogContent), typeof(object), typeof(DialogHost));
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(DialogHost),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty CloseOnClickAwayProperty =
            DependencyProperty.Register(nameof(CloseOnClickAway), typeof(bool), typeof(DialogHost));

        // A button inside the dialog closes it with this command.
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand();

        static DialogHost() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
        }

        public DialogHost() {
            CommandBindings.Add(new CommandBinding(CloseDialogCommand, (sender, e) => IsOpen = false));
        }

        public object DialogContent {
            get => GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        public bool IsOpen {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public bool CloseOnClickAway {
            get => (bool)GetValue(CloseOnClickAwayProperty);
            set => SetValue(CloseOnClickAwayProperty, value);
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_Overlay") is UIElement overlay)
                overlay.MouseLeftButtonDown += (sender, e) => {
                    if (e.OriginalSource == overlay && CloseOnClickAway) IsOpen = false;
                };
        }
    }

    public enum ColorZoneMode { PrimaryMid }

    // A band coloured by its Mode.
    public class ColorZone : ContentControl {
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register(nameof(Mode), typeof(ColorZoneMode), typeof(ColorZone));

        static ColorZone() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorZone), new FrameworkPropertyMetadata(typeof(ColorZone)));
        }

        public ColorZoneMode Mode {
            get => (ColorZoneMode)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }
    }
}

namespace MaterialDesignThemes.Wpf {
    // Makes a PasswordBox's password bindable: PasswordBoxAssist.Password follows what is typed, and clearing the
    // bound value clears the box.
    public static class PasswordBoxAssist {
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.RegisterAttached("Password", typeof(string), typeof(PasswordBoxAssist),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        static PasswordBoxAssist() {
            EventManager.RegisterClassHandler(typeof(PasswordBox), PasswordBox.PasswordChangedEvent, new RoutedEventHandler(PasswordBoxChanged));
        }

        public static string GetPassword(DependencyObject element) => (string)element.GetValue(PasswordProperty);

        public static void SetPassword(DependencyObject element, string value) => element.SetValue(PasswordProperty, value);

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (d is PasswordBox box && box.Password != ((string)e.NewValue ?? "")) box.Password = (string)e.NewValue ?? "";
        }

        private static void PasswordBoxChanged(object sender, RoutedEventArgs e) {
            var box = (PasswordBox)sender;
            SetPassword(box, box.Password);
        }
    }
}
