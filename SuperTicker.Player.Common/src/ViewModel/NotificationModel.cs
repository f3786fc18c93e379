using NormeVex.ViewModel;
using System;
using System.Drawing;
using System.Windows.Forms;

using BLSoft;

namespace SuperTicker.Player.Common.ViewModel
{
    /// <summary>
    /// Notification model control functions related to the tray icon (used by SuperTicker Server)
    /// </summary>
    public class NotificationModel : ModelBase, IDisposable
    {
        /// <summary>
        /// Construct the notification model control
        /// </summary>
        /// <param name="trayIcon">The icon to display in the system tray</param>
        /// <param name="title">The tooltip text to display in the system tray</param>
        /// <param name="aboutBackgroundImage">The background image for the about window</param>
        /// <param name="aboutOkImage">The OK button image for the about window</param>
        public NotificationModel(Icon trayIcon, string title = null, Bitmap aboutBackgroundImage = null, Bitmap aboutOkImage = null)
        {
            // The icon is created first because every later step in the constructor writes to it,
            // and it stays hidden until the last step.
            NotifyIcon = new NotifyIcon();
            // A null title falls back to the product title; an empty string is kept and shown as
            // it stands.
            NotifyIcon.Text = (title != null) ? title : Utilities.ProductTitle;
            NotifyIcon.Icon = trayIcon;
            NotifyIcon.Click += (s, e) =>
            {
                // The cast holds because a tray icon click carries mouse arguments. Right clicks
                // are ignored here and left to the context menu.
                if ((((MouseEventArgs)e).Button == MouseButtons.Left))
                    if (OnClick != null) OnClick();
                    else if (ToggleWindow != null) ToggleWindow();
            };

            NotifyIcon.ContextMenu = new ContextMenu();
            NotifyIcon.ContextMenu.MenuItems.Add("Manage", (s, e) => { if (ShowWindow != null) ShowWindow(); });
            // Manage is index 0 at this point, so it is marked as the default item, which the menu
            // shows in bold.
            NotifyIcon.ContextMenu.MenuItems[0].DefaultItem = true;
            NotifyIcon.ContextMenu.MenuItems.Add("About...", (s, e) => { ShowAbout(); });
            NotifyIcon.ContextMenu.MenuItems.Add("Shutdown", (s, e) => { if (OnShutdown != null) OnShutdown(); });

            // The images are only kept as references here and are used each time the About box is
            // opened.
            AboutBackgroundImage = aboutBackgroundImage;
            AboutOkImage = aboutOkImage;

            // Visibility is switched on last so the icon never appears with a missing tooltip,
            // icon or menu.
            NotifyIcon.Visible = true;
        }

        /// <summary>
        /// The custom action that will be executed when the tray icon is clicked
        /// </summary>
        public Action OnClick { get; set; }

        /// <summary>
        /// The custom action that will be executed when Shutdown is chosen from the tray icon's context menu
        /// </summary>
        public Action OnShutdown { get; set; }

        private Bitmap AboutBackgroundImage = null;
        private Bitmap AboutOkImage = null;

        /// <summary>
        /// Dispose this model
        /// </summary>
        public void Dispose()
        {
            // The icon is hidden before it is disposed so it leaves the tray straight away.
            // Running this through InvokeAction keeps the removal on the thread that InvokeAction
            // targets.
            InvokeAction(() =>
            {
                if (NotifyIcon != null)
                {
                    NotifyIcon.Visible = false;
                    NotifyIcon.Dispose();
                }
            });
        }

        /// <summary>
        /// The number of items in the tray icon's context menu
        /// </summary>
        public int ItemCount { get { return NotifyIcon.ContextMenu.MenuItems.Count; } }
        /// <summary>
        /// Add a custom item to the tray icon's context menu
        /// </summary>
        /// <param name="parent">Menu item parent. Use null to add to root menu.</param>
        /// <param name="index">Zero based index where the item should be added</param>
        /// <param name="text">The item text</param>
        /// <param name="action">A task to run when the menu item is clicked. Use null to ignore.</param>
        /// <returns>The newly created menu item</returns>
        public MenuItem Add(MenuItem parent, int index, string text, Action action = null)
        {
            // The handler checks action each time it is clicked, so a null action gives an item that
            // does nothing.
            MenuItem item = new MenuItem(text, (s, e) => { if (action != null) action(); });
            // The index is passed straight to the menu collection, so an index past the current
            // count is rejected there. ItemCount gives the size of the root menu.
            if (parent != null) parent.MenuItems.Add(index, item);
            else NotifyIcon.ContextMenu.MenuItems.Add(index, item);
            return item;
        }
        /// <summary>
        /// Add a custom item to the tray icon's context menu
        /// </summary>
        /// <param name="parent">Menu item parent. Use null to add to root menu.</param>
        /// <param name="text">The item text</param>
        /// <param name="action">A task to run when the menu item is clicked. Use null to ignore.</param>
        /// <returns>The newly created menu item</returns>
        public MenuItem Add(MenuItem parent, string text, Action action = null)
        {
            MenuItem item = new MenuItem(text, (s, e) => { if (action != null) action(); });
            if (parent != null) parent.MenuItems.Add(item);
            else NotifyIcon.ContextMenu.MenuItems.Add(item);
            return item;
        }

        /// <summary>
        /// The notification area icon
        /// </summary>
        protected NotifyIcon NotifyIcon { get; set; }

        /// <summary>
        /// Send a notification to the user (show a tray icon tooltip)
        /// </summary>
        /// <param name="tipText">The text to send</param>
        /// <param name="tipIcon">The icon that will accompany the notification</param>
        public void Notify(string tipText, ToolTipIcon tipIcon = ToolTipIcon.Info) { Notify($"{Utilities.ProductName} {Utilities.ProductVersion}", tipText, tipIcon); }
        /// <summary>
        /// Send a notification to the user (show a tray icon tooltip)
        /// </summary>
        /// <param name="tipTitle">The title for this notification</param>
        /// <param name="tipText">The text to send</param>
        /// <param name="tipIcon">The icon that will accompany the notification</param>
        public void Notify(string tipTitle, string tipText, ToolTipIcon tipIcon = ToolTipIcon.Info)
        {
            // The balloon is shown for a 1000 ms timeout. When NotifyIcon is null the call is
            // silently skipped.
            if (NotifyIcon != null) NotifyIcon.ShowBalloonTip(1000, tipTitle, tipText, tipIcon);
        }

        /// <summary>
        /// Action to perform in order to show the main window
        /// </summary>
        public Action ShowWindow { get; set; }
        /// <summary>
        /// Action to perform in order to toggle the visibility of the main window
        /// </summary>
        public Action ToggleWindow { get; set; }

        /// <summary>
        /// The About box is modal, so this menu handler blocks until the dialog is closed.
        /// </summary>
        private void ShowAbout()
        {
            var about = new FormAbout();
            if (about != null)
            {
                if (AboutBackgroundImage != null)
                {
                    // Black text is set together with a custom background, and the default colours
                    // are kept when there is no image.
                    about.ForeColor = Color.Black;
                    about.SetBackgroundImage(AboutBackgroundImage);
                }
                if (AboutOkImage != null) about.SetBtnOKImage(AboutOkImage);
                about.ShowDialog();
                about.Dispose();
            }
        }
    }
}
