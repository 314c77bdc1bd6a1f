/*
 * Shows alert and confirmation windows on the UI thread and places them over an owner window.
 * Alert and Confirm build a MessageBoxWindow and pass it to CommonMessageDialog, which picks a
 * path. The modal path calls ShowDialog and centres the window once it has loaded. The modeless
 * path makes the main window the owner and re-centres the window whenever that owner resizes or
 * changes state. The window's Result is returned after the show call.
 */
using BelsaRen.ViewControl;
using System;
using System.Windows;
using System.Windows.Input;

namespace BelsaRen.Common
{
    public static class MessageBoxEx
    {
        /// <summary>
        /// Dispatcher.Invoke runs the work on the application's UI thread, so background threads
        /// can call this; a null owner falls back to the main window.
        /// </summary>
        public static MessageBoxResult Alert(Window ownerWindow, string content, string title, MessageBoxImage type = MessageBoxImage.Information, bool isModal = true)
        {
            return Application.Current.Dispatcher.Invoke(() => {
                if(ownerWindow == null)
                {
                    ownerWindow = Application.Current.MainWindow;
                }
                MessageBoxWindow messageBoxWindow = MessageBoxWindow.GetAlert(title, content, type);
                CommonMessageDialog(ownerWindow, messageBoxWindow, isModal);
                return messageBoxWindow.Result;
            });
        }

        /// <summary>
        /// This uses the owner's own dispatcher, so ownerWindow must not be null.
        /// </summary>
        public static MessageBoxResult Confirm(Window ownerWindow, string content, string title, MessageBoxImage type = MessageBoxImage.Exclamation, bool isModal = true)
        {
            return ownerWindow.Dispatcher.Invoke(() =>
            {
                MessageBoxWindow messageBoxWindow = MessageBoxWindow.GetConfirm(title, content, type);
                CommonMessageDialog(ownerWindow, messageBoxWindow, isModal);
                return messageBoxWindow.Result;
            });
        }

        /// <summary>
        /// Blocks in ShowDialog until the window closes, then returns its DataContext cast to T; a
        /// null dataContext keeps whatever DataContext the window already had.
        /// </summary>
        private static T CommonMessageDialog<T>(this Window parentWindow, Window currentWindow, T dataContext = null) where T : class
        {
            currentWindow.Owner = parentWindow;
            currentWindow.ShowInTaskbar = false;
            // Manual placement lets the Loaded handler set Left and Top once ActualWidth and
            // ActualHeight are known.
            currentWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            if (currentWindow.Icon == null)
            {
                currentWindow.Icon = parentWindow.Icon;
            }
            currentWindow.KeyUp += CurrentWindow_KeyUp;
            currentWindow.Loaded += delegate
            {
                // A maximised or minimised parent's bounds don't describe the visible area, so the
                // window is centred on the working area of the screen holding the parent's
                // rectangle.
                if (parentWindow.WindowState != WindowState.Normal)
                {
                    System.Drawing.Rectangle screen = System.Windows.Forms.Screen.GetWorkingArea(new System.Drawing.Rectangle((int)parentWindow.Left, (int)parentWindow.Top, (int)parentWindow.Width, (int)parentWindow.Height));
                    currentWindow.Left = screen.Left + (screen.Width - currentWindow.ActualWidth) / 2;
                    currentWindow.Top = screen.Top + (screen.Height - currentWindow.ActualHeight) / 2.5;
                }
                else
                {
                    // Dividing the spare height by 2.5 places the window above centre. For a
                    // parent at Left 100, Top 50, 800 wide and 600 high, a 400 by 200 dialog gets
                    // Left 100 + 400 / 2 = 300 and Top 50 + 400 / 2.5 = 210.
                    currentWindow.Left = parentWindow.Left + (parentWindow.ActualWidth - currentWindow.ActualWidth) / 2;
                    currentWindow.Top = parentWindow.Top + (parentWindow.ActualHeight - currentWindow.ActualHeight) / 2.5;
                }
            };
            if (dataContext != null)
            {
                currentWindow.DataContext = dataContext;
            }
            currentWindow.ShowDialog();
            return (T)currentWindow.DataContext;
        }

        private static void CommonShow(this Window parentWindow, Window currentWindow)
        {
            parentWindow.CommonMessageDialog<object>(currentWindow, null);
        }

        private static void CommonWarningShow(this Window parentWindow, Window currentWindow)
        {
            // On the modeless path the window shows in the taskbar and stays centred over its
            // owner.
            currentWindow.Owner = parentWindow;
            currentWindow.ShowInTaskbar = true;
            currentWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            if (currentWindow.Icon == null)
            {
                currentWindow.Icon = parentWindow.Icon;
            }
            currentWindow.Loaded += (sender, e) => CommonMeasureSize(parentWindow, currentWindow);
            SizeChangedEventHandler onSizeChanged = delegate { CommonMeasureSize(parentWindow, currentWindow); };
            EventHandler onStateChanged = delegate { CommonMeasureSize(parentWindow, currentWindow); };
            parentWindow.SizeChanged += onSizeChanged;
            parentWindow.StateChanged += onStateChanged;
            // Removing the handlers on close stops the owner from holding and moving a closed
            // window.
            currentWindow.Closed += delegate
            {
                parentWindow.SizeChanged -= onSizeChanged;
                parentWindow.StateChanged -= onStateChanged;
            };
            // Show returns at once, without waiting for the user.
            currentWindow.Show();
        }

        private static void CurrentWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Escape)
            {
                ((Window)sender).Close();
            }
        }

        private static void CommonMessageDialog(Window parentWindow, Window currentWindow, bool isModal)
        {
            // Modeless windows are owned by the main window, not by parentWindow.
            if (isModal)
            {
                parentWindow.CommonShow(currentWindow);
            }
            else
            {
                Application.Current.MainWindow.CommonWarningShow(currentWindow);
            }
        }

        /// <summary>
        /// This applies the same centring rule as the Loaded handler, run again on each owner size
        /// or state change.
        /// </summary>
        private static void CommonMeasureSize(Window parentWindow, Window currentWindow)
        {
            if (parentWindow.WindowState != WindowState.Normal)
            {
                System.Drawing.Rectangle screen = System.Windows.Forms.Screen.GetWorkingArea(new System.Drawing.Rectangle((int)parentWindow.Left, (int)parentWindow.Top, (int)parentWindow.Width, (int)parentWindow.Height));
                currentWindow.Left = screen.Left + (screen.Width - currentWindow.ActualWidth) / 2;
                currentWindow.Top = screen.Top + (screen.Height - currentWindow.ActualHeight) / 2.5;
            }
            else
            {
                currentWindow.Left = parentWindow.Left + (parentWindow.ActualWidth - currentWindow.ActualWidth) / 2;
                currentWindow.Top = parentWindow.Top + (parentWindow.ActualHeight - currentWindow.ActualHeight) / 2.5;
            }
        }
    }
}
