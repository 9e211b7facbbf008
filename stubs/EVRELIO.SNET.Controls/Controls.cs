// Stand-in for the outside EVRELIO.SNET.Controls library: the window base and the text box that
// the XAML names, and the small busy window.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace EVRELIO.SNET.Controls
{
    /// <summary>The common base of the product's windows; a plain Window here.</summary>
    public class RibbonWindowBase : Window
    {
    }

    /// <summary>The product's text box; a plain TextBox here.</summary>
    public class EMDPCustomTextBoxControl : TextBox
    {
    }

    /// <summary>Shows and closes the small "Please wait..." window.</summary>
    public class SNETBusyMessageProcessor
    {
        private Window _Window;

        private SNETBusyMessageProcessor()
        {
        }

        /// <summary>The single instance.</summary>
        public static SNETBusyMessageProcessor Instance { get; } = new SNETBusyMessageProcessor();

        /// <summary>Shows the busy window (non-modal, centered) and renders it; does nothing while it is shown.</summary>
        public void ShowWindow(bool isTopmost)
        {
            if (_Window != null)
            {
                return;
            }

            var busyWindow = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = isTopmost,
                Content = new Border
                {
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1),
                    Padding = new Thickness(24, 16, 24, 16),
                    Child = new TextBlock { Text = "Please wait...", FontSize = 14 }
                }
            };
            busyWindow.Closed += (sender, e) =>
            {
                if (ReferenceEquals(_Window, busyWindow))
                {
                    _Window = null;
                }
            };

            _Window = busyWindow;
            busyWindow.Show();
            busyWindow.Dispatcher.Invoke(() => { }, DispatcherPriority.Render);
        }

        /// <summary>Closes the busy window if it is shown.</summary>
        public void CloseWindow()
        {
            Window shown = _Window;
            if (shown == null)
            {
                return;
            }

            _Window = null;
            shown.Close();
        }
    }
}
