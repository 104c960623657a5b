// Stand-in for MaterialDesignThemes' Snackbar, SnackbarMessageQueue and the MessageQueue markup extension
// (MaterialDesignThemes.Wpf), which no registry serves. The queue shows each message that is enqueued, from any
// thread, on the snackbar it was last paired with (set on or loaded), one after another, for a few seconds each.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf {
    public class SnackbarMessageQueue {
        private static readonly TimeSpan ShowDuration = TimeSpan.FromSeconds(3);
        private readonly Queue<object> pending = new Queue<object>();
        private Snackbar snackbar;

        public void Enqueue(object content) {
            lock (pending) pending.Enqueue(content);
            snackbar?.Dispatcher.BeginInvoke(new Action(ShowNext));
        }

        internal void Pair(Snackbar bar) {
            snackbar = bar;
            bar.Dispatcher.BeginInvoke(new Action(ShowNext));
        }

        // Runs on the snackbar's thread: shows the next message unless one is showing.
        private void ShowNext() {
            Snackbar bar = snackbar;
            if (bar == null || bar.Visibility == Visibility.Visible) return;
            lock (pending) {
                if (pending.Count == 0) return;
                bar.Content = pending.Dequeue();
            }
            bar.Visibility = Visibility.Visible;
            var timer = new DispatcherTimer(DispatcherPriority.Normal, bar.Dispatcher) { Interval = ShowDuration };
            timer.Tick += (sender, e) => {
                timer.Stop();
                bar.Visibility = Visibility.Collapsed;
                ShowNext();
            };
            timer.Start();
        }
    }

    // Shows the messages of its MessageQueue; hidden while there is none. The template is in Themes/Generic.xaml.
    public class Snackbar : ContentControl {
        public static readonly DependencyProperty MessageQueueProperty =
            DependencyProperty.Register(nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar),
                new PropertyMetadata(null, (d, e) => ((SnackbarMessageQueue)e.NewValue)?.Pair((Snackbar)d)));

        static Snackbar() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(typeof(Snackbar)));
            VisibilityProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(Visibility.Collapsed));
        }

        // A bar shown again (the till after the kiosk window) takes its queue back.
        public Snackbar() {
            Loaded += (sender, e) => MessageQueue?.Pair(this);
        }

        public SnackbarMessageQueue MessageQueue {
            get => (SnackbarMessageQueue)GetValue(MessageQueueProperty);
            set => SetValue(MessageQueueProperty, value);
        }
    }

    // {MessageQueue} in XAML: a new queue for the property it is set on.
    public class MessageQueueExtension : MarkupExtension {
        public override object ProvideValue(IServiceProvider serviceProvider) {
            return new SnackbarMessageQueue();
        }
    }
}
