// Stand-in for MaterialDesignThemes' snackbar: a message queue and a bar that shows each queued content for a few seconds.
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public interface ISnackbarMessageQueue
    {
        void Enqueue(object content);
    }

    public class SnackbarMessageQueue : ISnackbarMessageQueue
    {
        private readonly ConcurrentQueue<object> _messages = new ConcurrentQueue<object>();

        public void Enqueue(object content)
        {
            _messages.Enqueue(content);
        }

        internal bool TryDequeue(out object content)
        {
            return _messages.TryDequeue(out content);
        }
    }

    public class Snackbar : ContentControl
    {
        private static readonly TimeSpan ShowTime = TimeSpan.FromSeconds(3);
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
        private DateTime _shownUntil;

        /// <summary>
        /// A plain CLR property, unlike MaterialDesignThemes' MessageQueue dependency property, so
        /// it cannot be the target of a XAML binding.
        /// </summary>
        public SnackbarMessageQueue MessageQueue { get; set; }

        public Snackbar()
        {
            Visibility = Visibility.Collapsed;
            _timer.Tick += (s, e) => ShowNext();
            _timer.Start();
        }

        private void ShowNext()
        {
            if (DateTime.Now < _shownUntil)
            {
                return;
            }
            if (MessageQueue != null && MessageQueue.TryDequeue(out object content))
            {
                Content = content;
                Visibility = Visibility.Visible;
                _shownUntil = DateTime.Now + ShowTime;
            }
            else
            {
                Visibility = Visibility.Collapsed;
            }
        }
    }
}
