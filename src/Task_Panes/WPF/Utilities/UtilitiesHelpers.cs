/*
 * Runs an action on a user control's dispatcher and blocks until it finishes.
 */
using System;

namespace DrateTra.Task_Panes.WPF.Utilities
{
    internal static class Utilities
    {
        public static void InvokeOnDispatcher(System.Windows.Controls.UserControl control, Action action)
        {
            control.Dispatcher.Invoke(action);
        }
    }
}
