/*
 * Shows a system tray icon. Its double click and Open menu entry both run onOpen, and its Exit
 * entry runs onExit; either action may be null. Dispose releases the NotifyIcon.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace pelreNo
{
    public class TrayIcon : IDisposable
    {
        private NotifyIcon ni = new NotifyIcon();

        public TrayIcon(Action onOpen, Action onExit)
        {
            var contextMenu = new ContextMenu();

            var openMenuItem = new MenuItem();
            var exitMenuItem = new MenuItem();

            // The Index values set below match the order in which the items were added here.
            contextMenu.MenuItems.AddRange(new MenuItem[] { openMenuItem, exitMenuItem });

            openMenuItem.Index = 0;
            openMenuItem.Text = "열기";
            openMenuItem.Click += delegate (object sender, EventArgs e) { onOpen?.Invoke(); };

            exitMenuItem.Index = 1;
            exitMenuItem.Text = "종료";
            exitMenuItem.Click += delegate (object sender, EventArgs e) { onExit?.Invoke(); };

            ni.Icon = Properties.Resources.icon;
            ni.Visible = true;
            ni.DoubleClick += delegate (object senders, EventArgs args)
            {
                onOpen?.Invoke();
            };
            ni.ContextMenu = contextMenu;
            ni.Text = "스마트 서재";
        }


        public void Dispose()
        {
            ni.Dispose();
        }
    }
}
