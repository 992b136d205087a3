using System;
using System.Windows.Threading;

namespace MEFEditor.Main.Tools
{
    static class CPUTools
    {
        /// <summary>
        /// Pumps pending WinForms messages, then queues an empty action at idle priority on the
        /// current thread's dispatcher without waiting for it.
        /// </summary>
        public static void DoEvents()
        {
            System.Windows.Forms.Application.DoEvents();
            Dispatcher.CurrentDispatcher.BeginInvoke( DispatcherPriority.SystemIdle, new Action( delegate { } ) );
        }
    }
}
