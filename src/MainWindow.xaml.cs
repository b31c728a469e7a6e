/*
 * Main window that hides instead of closing and can be called back by a second instance. Once
 * loaded it extends the frame over the client area and hooks the thread's message loop; message
 * 66, posted by App, shows the window if hidden and brings it forward. A close that ReadyToClose
 * allows hides the window and saves settings, leaving the process running.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using DalnoMex.SoftwareEC.V3.WPF.Service;
using DalnoMex.SoftwareEC.V3.WPF.ViewModel;

namespace DalnoMex.SoftwareEC.V3.WPF;

public partial class MainWindow : HandyControl.Controls.Window
{
    private static nint handle = IntPtr.Zero;

    [DllImport("dwmapi.dll", EntryPoint = "DwmExtendFrameIntoClientArea")]
    private static extern int DwmExtendFrameIntoClientArea(nint hWnd, ref Margins pMargins);

    public MainWindow()
    {
        InitializeComponent();
        DataContext = MainWindowViewModel.Instance;
    }

    public event Func<bool>? ReadyToClose;

    public static nint Handle
    {
        get
        {
            // Caches the first non-zero handle; a read before the window has one returns zero and
            // retries next time.
            if (handle == IntPtr.Zero)
            {
                handle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
            }

            return handle;
        }
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        base.OnClosing(e);
        // With no handler closing is allowed; with several, only the last one's result counts.
        bool canClose = ReadyToClose?.Invoke() ?? true;
        // The close is always cancelled.
        e.Cancel = true;
        if (canClose)
        {
            Hide();
            LocalDataService.Save();
        }
    }

    private static void ComponentDispatcher_ThreadPreprocessMessage(ref MSG msg, ref bool handled)
    {
        if (msg.message == 66)
        {
            if (Application.Current.MainWindow.Visibility != Visibility.Visible)
            {
                Application.Current.MainWindow.Show();
            }

            App.ShowWindow((int)Handle, 1);
            App.SetForegroundWindow((int)Handle);
        }
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        if (Environment.OSVersion.Version.Major >= 6)
        {
            nint hWnd = new WindowInteropHelper(this).Handle;
            // Negative margins extend the frame across the whole client area.
            var margins = new Margins { Left = -1, Right = -1, Top = -1, Bottom = -1 };
            DwmExtendFrameIntoClientArea(hWnd, ref margins);
        }

        ComponentDispatcher.ThreadPreprocessMessage += ComponentDispatcher_ThreadPreprocessMessage;
    }

    /// <summary>
    /// Field order matches the native MARGINS layout and must not change.
    /// </summary>
    private struct Margins
    {
        public int Left;
        public int Right;
        public int Top;
        public int Bottom;
    }
}
