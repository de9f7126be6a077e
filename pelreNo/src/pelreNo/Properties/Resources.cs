using System;
using System.Drawing;

namespace pelreNo.Properties
{
    /// <summary>
    /// The launcher's icon, the WPF resource /Resources/icon.ico, as the tray's icon.
    /// </summary>
    internal static class Resources
    {
        internal static Icon icon => new Icon(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Resources/icon.ico")).Stream);
    }
}
