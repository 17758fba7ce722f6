/*
 * Builds a browser view in code: a top bar holding an address box and a right-docked Close button,
 * above a WebBrowser that fills the rest. Enter navigates to the typed address, and each finished
 * navigation writes its URI back into the box. Close calls OnClosing first, then disposes the
 * browser.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace TouchFusion.WritingPad
{
    /// <summary>
    /// A web browser with an address box; the close button hands over to OnClosing.
    /// </summary>
    public class BrowserView : UserControl
    {
        public BrowserView()
        {
            WebBrowser browser = new WebBrowser();
            TextBox address = new TextBox { VerticalContentAlignment = System.Windows.VerticalAlignment.Center };
            address.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter && address.Text.Length > 0)
                    browser.Navigate(address.Text.Contains("://") ? address.Text : "http://" + address.Text);
            };
            browser.Navigated += (s, e) => address.Text = e.Uri?.ToString();

            TouchButton close = new TouchButton { Content = "Close" };
            close.Click += (s, e) =>
            {
                OnClosing?.Invoke();
                browser.Dispose();
            };

            DockPanel bar = new DockPanel();
            DockPanel.SetDock(close, Dock.Right);
            bar.Children.Add(close);
            bar.Children.Add(address);

            DockPanel root = new DockPanel();
            DockPanel.SetDock(bar, Dock.Top);
            root.Children.Add(bar);
            root.Children.Add(browser);
            Content = root;
        }

        public Action OnClosing { get; set; }
    }
}
