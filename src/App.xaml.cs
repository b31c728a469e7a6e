/*
 * Starts the application: it hooks logging of unhandled exceptions, builds the log4net setup in
 * code, loads local settings, settles the title and enforces a single running instance, all before
 * base.OnStartup runs. A second instance finds the first one's window by that title, posts it
 * message 66 and exits, and MainWindow watches for that value to bring itself forward. DeviceId,
 * FileName and OutsideExeName are filled during startup and hold their defaults until then. On
 * exit the instance mutex is released and settings are saved again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using IWshRuntimeLibrary;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using DalnoMex.SoftwareEC.V3.WPF.Service;
using DalnoMex.SoftwareEC.V3.WPF.ViewModel;

namespace DalnoMex.SoftwareEC.V3.WPF;

public partial class App : Application
{
    /// <summary>
    /// AppId and SaveFileName both feed the single-instance mutex name and the log folder path, so
    /// changing either one also changes which instances exclude each other and where the log goes.
    /// </summary>
    public static int AppId = 306;
    public static string DeviceId = "";
    /// <summary>
    /// Set in OnStartup to the running executable's file name with extension; the mutex name strips
    /// the extension again.
    /// </summary>
    public static string FileName = "";
    public static string SaveFileName = "DalnoMexV4";

    private static readonly ILog log = LogManager.GetLogger(typeof(App));
    /// <summary>
    /// Held in a static field for the whole run so this process keeps the named mutex; released in
    /// OnExit.
    /// </summary>
    private static Mutex? AppMutex;

    /// <summary>
    /// Callback for EnumThreadWindows; returning false stops the enumeration.
    /// </summary>
    public delegate bool EnumThreadDelegate(nint hWnd, nint lParam);

    [DllImport("User32.dll", EntryPoint = "PostMessage", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern int PostMessage(nint hWnd, int Msg, nint wParam, nint lParam);

    [DllImport("user32.dll", EntryPoint = "EnumThreadWindows")]
    public static extern bool EnumThreadWindows(int dwThreadId, EnumThreadDelegate lpfn, nint lParam);

    [DllImport("user32.dll", EntryPoint = "GetWindowText")]
    public static extern int GetWindowText(nint hWnd, StringBuilder lpString, int nMaxCount);

    [DllImport("user32.dll", EntryPoint = "ShowWindow")]
    public static extern bool ShowWindow(int hwnd, int nCmdShow);

    [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
    public static extern bool SetForegroundWindow(int hWnd);

    protected override void OnStartup(StartupEventArgs e)
    {
        // Handlers are attached first so failures in the rest of startup are also logged.
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        DispatcherUnhandledException += App_DispatcherUnhandledException;
        // An exception in any step below is logged and ends this block early, which also skips the
        // single-instance check, while startup still continues.
        try
        {
            // Logging is set up first, so errors raised in Load or GetDeviceId reach the log;
            // settings must load before the title is read.
            ConfigureLog4Net();
            LocalDataService.Load();
            DeviceId = GetOrCreateDeviceId();
            string exePath = Process.GetCurrentProcess().MainModule!.FileName;
            FileName = Path.GetFileName(exePath);
            // A saved Title wins; otherwise the executable name without extension is used and
            // stored, e.g. Tool.exe gives Tool, so later runs keep it even after a rename. It is
            // also the text GetMainWindowHandle searches for.
            string title = LocalDataService.Self.GetSection("Title");
            if (!string.IsNullOrEmpty(title))
            {
                SoftwareInfoViewModel.OutsideExeName = title;
            }
            else
            {
                SoftwareInfoViewModel.OutsideExeName = Path.GetFileNameWithoutExtension(exePath);
                LocalDataService.Self.SetSection("Title", SoftwareInfoViewModel.OutsideExeName);
            }

            CheckProgramUnique();
        }
        catch (Exception ex)
        {
            log.Error("启动错误", ex);
        }

        // A second instance that reached CheckProgramUnique has already exited, and the shortcut
        // is made only when no file of that name is on the desktop.
        if (!System.IO.File.Exists(GetShortcutPath()))
        {
            CreateDesktopShortcut();
        }

        base.OnStartup(e);
    }

    private void CheckProgramUnique()
    {
        // E.g. FileName Tool.exe gives DalnoMexV4306Tool, so copies with different file names get
        // different mutexes and can run side by side.
        string mutexName = SaveFileName + AppId.ToString() + Path.GetFileNameWithoutExtension(FileName);
        // createdNew is false when another process already created a mutex with this name.
        AppMutex = new Mutex(true, mutexName, out bool createdNew);
        if (!createdNew)
        {
            Process current = Process.GetCurrentProcess();
            // Every other process with the same process name is sent the message; 66 must match
            // the value MainWindow checks.
            foreach (Process process in Process.GetProcessesByName(current.ProcessName))
            {
                if (process.Id != current.Id)
                {
                    PostMessage(GetMainWindowHandle(process.Id, new[] { SoftwareInfoViewModel.OutsideExeName }), 66,
                        IntPtr.Zero, IntPtr.Zero);
                }
            }

            // Ends the process at once, so this instance never shows a window.
            Environment.Exit(0);
        }
    }

    /// <summary>
    /// Walks each thread of the process and that thread's windows, returning the first window whose
    /// text exactly equals one of the titles, or zero when none matches.
    /// </summary>
    public static nint GetMainWindowHandle(int processId, string[] windowTitles)
    {
        nint handle = IntPtr.Zero;
        foreach (ProcessThread thread in Process.GetProcessById(processId).Threads)
        {
            EnumThreadWindows(thread.Id, (hWnd, lParam) =>
            {
                // Text of 200 characters or more is cut off by the buffer and can never match.
                var text = new StringBuilder(200);
                GetWindowText(hWnd, text, 200);
                if (windowTitles.Contains(text.ToString()))
                {
                    handle = hWnd;
                    // Stops enumerating this thread; the check below then leaves the outer loop.
                    return false;
                }

                return true;
            }, IntPtr.Zero);
            if (handle != IntPtr.Zero)
            {
                break;
            }
        }

        return handle;
    }

    private string GetOrCreateDeviceId()
    {
        return Utils.GetDeviceId();
    }

    private string GetShortcutPath()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
            SoftwareInfoViewModel.Instance.CurrentSoftwareInfo.Title + ".lnk");
    }

    /// <summary>
    /// Creates the shortcut through the COM shell object; any failure is logged and startup carries
    /// on.
    /// </summary>
    private void CreateDesktopShortcut()
    {
        try
        {
            string shortcutPath = GetShortcutPath();
            var shell = (WshShell)Activator.CreateInstance(
                Marshal.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"))!)!;
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);
            shortcut.TargetPath = Process.GetCurrentProcess().MainModule!.FileName;
            shortcut.WorkingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            shortcut.Description = SoftwareInfoViewModel.Instance.CurrentSoftwareInfo.Title;
            // The ",0" suffix selects the first icon stored in the assembly file.
            shortcut.IconLocation = Assembly.GetExecutingAssembly().Location + ",0";
            shortcut.Save();
        }
        catch (Exception ex)
        {
            log.Error("创建快捷方式失败", ex);
        }
    }

    private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        log.Error("未处理的UI异常", e.Exception);
        // Marking the exception handled keeps the application running after a UI-thread error.
        e.Handled = true;
    }

    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // This event cannot stop the process from terminating, so it only logs; a thrown object
        // that is not an Exception is ignored.
        if (e.ExceptionObject is Exception ex)
        {
            log.Error("未处理的异常", ex);
        }
    }

    private void ConfigureLog4Net()
    {
        var repository = LogManager.GetRepository();
        // Clears any earlier configuration so these two appenders are the only ones.
        repository.ResetConfiguration();
        IAppender consoleAppender = CreateConsoleAppender();
        IAppender fileAppender = CreateRollingFileAppender();
        BasicConfigurator.Configure(repository, consoleAppender, fileAppender);
        repository.Threshold = Level.All;
        ((Hierarchy)repository).Root.Level = Level.Info;
        repository.Configured = true;
    }

    private IAppender CreateConsoleAppender()
    {
        var layout = new PatternLayout { ConversionPattern = "%date [%thread] %-5level %logger - %message%newline" };
        layout.ActivateOptions();
        var appender = new ConsoleAppender
        {
            Name = "ConsoleAppender",
            Layout = layout,
            Threshold = Level.Info
        };
        appender.ActivateOptions();
        return appender;
    }

    private IAppender CreateRollingFileAppender()
    {
        var layout = new PatternLayout { ConversionPattern = "%date [%thread] %-5level %logger - %message%newline" };
        layout.ActivateOptions();
        // E.g. the log goes to AppData\DalnoMexV4\306\log.log; it rolls at 10MB keeping five older
        // files, current writes stay in log.log, and each event is flushed to disk immediately.
        var appender = new RollingFileAppender
        {
            Name = "RollingFileAppender",
            File = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SaveFileName,
                AppId.ToString(), "log.log"),
            AppendToFile = true,
            RollingStyle = RollingFileAppender.RollingMode.Size,
            MaxSizeRollBackups = 5,
            MaximumFileSize = "10MB",
            Layout = layout,
            Threshold = Level.All,
            StaticLogFileName = true,
            ImmediateFlush = true
        };
        appender.ActivateOptions();
        return appender;
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // The mutex is released and settings saved only after the base exit handling has run.
        base.OnExit(e);
        AppMutex?.Dispose();
        LocalDataService.Save();
    }
}
