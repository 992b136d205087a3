using System;
using System.Windows;
using System.Windows.Threading;

namespace MEFEditor.Main.Tools
{
    static class CPUTools
    {
        /// <summary>
        /// Pumps pending WinForms messages, then queues an empty WPF action at idle priority
        /// without waiting for it. Needs Application.Current to be set.
        /// </summary>
        public static void DoEvents()
        {
            System.Windows.Forms.Application.DoEvents();
            Application.Current.Dispatcher.BeginInvoke( new Action( delegate { } ), DispatcherPriority.SystemIdle );
        }
    }
}
