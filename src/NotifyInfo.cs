/*
 * Runs the tray side of the driver tool: Notify sets the language, lets only one instance run
 * through a named mutex, loads or seeds the assistant URL in setup.ini, and builds the tray icon,
 * tooltip, menu and toast from the replies of the "SolmeRio" pipe server. Two DispatcherTimers ask
 * that server again later and stop themselves after one tick; the reminder timer shows the update
 * toast first. Meanwhile TaskPipeFunction serves a "SolmeRioUI" pipe whose messages change the
 * reminder interval, the URL, the update count and the language. availableUpdateCount,
 * Assistant_url, toastContent and _notifyIcon are shared by the startup code, the pipe handler,
 * the timers and the menu handlers.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Drawing;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.Toolkit.Uwp.Notifications;
using Timer = System.Timers.Timer;
using System.Threading;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SolmeRio
{
    class NotifyInfo
    {
        /// <summary>
        /// Owned by this class; ExitApplication hides and disposes it.
        /// </summary>
        private System.Windows.Forms.NotifyIcon _notifyIcon;
        /// <summary>
        /// Reminder timer. It is created at startup only when the service reports updates, or
        /// otherwise on the first NotifyTimer message. Timer_Tick stops it after one tick, so only
        /// a new NotifyTimer message starts it again.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Asks the service for its latest items once, then stops itself in UpdateTimer_Tick.
        /// </summary>
        private DispatcherTimer _updateTimer;
        /// <summary>
        /// Toast shown by Timer_Tick. It is replaced whenever a non-zero update count arrives, so
        /// its text matches the newest count.
        /// </summary>
        ToastContentBuilder toastContent = new ToastContentBuilder();
        /// <summary>
        /// Pipe client to the service; each call opens a new connection.
        /// </summary>
        readonly Util.Util mPipe = new Util.Util();
        /// <summary>
        /// Fallback address, used until setup.ini holds a non-empty Url under [Info].
        /// </summary>
        private string Assistant_url = "https://driverhub.example";
        private string iniFilePath = @"C:\ProgramData\BRIVERIA\SolmeRio\setup.ini";
        private string supportTempPath = @"C:\ProgramData\BRIVERIA\SolmeRio\SupportTemp";
        /// <summary>
        /// Holds the count as the text the service sent. Every check compares it with "0", so any
        /// other reply counts as updates available, including "none" from an empty reply.
        /// </summary>
        private string availableUpdateCount;
        // Kept for the whole run: the named mutex marks the running instance only while a handle
        // to it is open.
        private Mutex mutex;

        public void Notify(string forcelang)
        {
            log("Start " + MethodBase.GetCurrentMethod().Name);
            bool mutexCreated;
            // With initiallyOwned true, mutexCreated is false when another process already has
            // "SolmeRioUI" open, which is how a second copy detects the first.
            mutex = new Mutex(true, "SolmeRioUI", out mutexCreated);
            log("Set Mutex");
            // This must run before any Application.Current.Resources lookup below, because the
            // tooltip, toast and menu texts come from the dictionary it merges.
            Util.MultiLang.SetLanguageDictionary(null, forcelang); // here set language
            if (!mutexCreated)
            {
                log("Another instance is already running.");
                Application.Current.Shutdown();
                return;
            }
            else
            {
                log("This is the only instance, continuing execution.");
                // Ownership is not needed past this check; the open handle in the field is what
                // later instances find.
                mutex.ReleaseMutex();
                log("ReleaseMutex");
            }

            // A missing file is created empty and then given the default Url. An existing file
            // with an empty Url is rewritten with the default, and a non-empty one replaces the
            // default in memory.
            if (!File.Exists(iniFilePath))
            {
                using (var streamWriter = new StreamWriter(iniFilePath))
                {
                    Thread.Sleep(500);
                }

                Util.IniFile.WriteIniFile(iniFilePath, "Info", "Url", Assistant_url);
            }
            else
            {
                string iniUrl = Util.IniFile.ReadIniFile(iniFilePath, "Info", "Url");
                if (iniUrl != "")
                {
                    Assistant_url = iniUrl;
                }
                else
                {
                    Util.IniFile.WriteIniFile(iniFilePath, "Info", "Url", Assistant_url);
                }
            }

            //create notify icon
            _notifyIcon = new System.Windows.Forms.NotifyIcon(); //new instance
            _notifyIcon.Icon = new Icon(Application.GetResourceStream(new Uri("pack://application:,,,/BRIVERIA DriverHub;component/Image/48.ico")).Stream);
            _notifyIcon.Visible = true; //notify icon visable

            // The reply is the delay in seconds before UpdateTimer_Tick. The call blocks the UI
            // thread until the server answers. A non-numeric reply, including "none", is treated
            // as 0.
            string getUpdateTimer = mPipe.UsingNamePipe("NotifyInfo_GetLastestItems", "SolmeRio");
            log(getUpdateTimer);
            if (!Int32.TryParse(getUpdateTimer, out _))
            {
                log(getUpdateTimer + " is not integer");
                getUpdateTimer = "0";
                log("getUpdateTimer = " + getUpdateTimer);
            }
            _updateTimer = new DispatcherTimer();
            // Seconds become milliseconds. Above 2147483 the product would overflow Int32 (2147484
            // * 1000 = 2,147,484,000 > 2,147,483,647), so the interval is clamped to
            // Int32.MaxValue ms, about 24.8 days. Zero or less also gets that longest interval and
            // switches the icon to the news variant.
            if (Int32.Parse(getUpdateTimer) > 0)
            {
                if (Int32.Parse(getUpdateTimer) > 2147483)
                {
                    _updateTimer.Interval = TimeSpan.FromMilliseconds(Int32.MaxValue);
                }
                else
                {
                    _updateTimer.Interval = TimeSpan.FromMilliseconds(Int32.Parse(getUpdateTimer) * 1000);
                }
            }
            else
            {
                _notifyIcon.Icon = new Icon(Application.GetResourceStream(new Uri("pack://application:,,,/BRIVERIA DriverHub;component/Image/48_news.ico")).Stream);
                _updateTimer.Interval = TimeSpan.FromMilliseconds(Int32.MaxValue);

            }
            _updateTimer.Tick += UpdateTimer_Tick;
            _updateTimer.Start();
            log("Start Update Timer");

            availableUpdateCount = mPipe.UsingNamePipe("NotifyInfo_GetAvailalbeUpate", "SolmeRio");
            log(availableUpdateCount);
            // A reply of "3" gives a two-line tooltip: the product name and the formatted count. A
            // reply of "0" leaves only the name, because appending null adds nothing.
            _notifyIcon.Text = "BRIVERIA DriverHub" + (availableUpdateCount != "0" ? " \n" + string.Format((string)Application.Current.Resources["Notify_Available_Update_Count"], availableUpdateCount) : null);
            if (availableUpdateCount != "0")
            {
                // This text goes into the builder created with the field. When the count is "0"
                // the builder holds no text until a pipe message or a menu check replaces it.
                toastContent.AddText(string.Format((string)Application.Current.Resources["Notify_Available_Update_Count_Information"], availableUpdateCount));
                _notifyIcon.Icon = new Icon(Application.GetResourceStream(new Uri("pack://application:,,,/BRIVERIA DriverHub;component/Image/48_news.ico")).Stream);

                // Same rules as the update delay above: seconds from the service, non-numeric or
                // non-positive meaning the longest interval, and values over 2147483 clamped. For
                // example, "3600" gives 3,600,000 ms, one hour.
                string TimeGiveNotify = mPipe.UsingNamePipe("NotifyInfo_GetTimer", "SolmeRio");
                log(TimeGiveNotify);
                if (!Int32.TryParse(TimeGiveNotify, out _))
                {
                    log(TimeGiveNotify + " is not integer");
                    TimeGiveNotify = "0";
                    log("getTimer = " + TimeGiveNotify);
                }
                _timer = new DispatcherTimer();
                if (Int32.Parse(TimeGiveNotify) > 0)
                {
                    if (Int32.Parse(TimeGiveNotify) > 2147483)
                    {
                        _timer.Interval = TimeSpan.FromMilliseconds(Int32.MaxValue);
                    }
                    else
                    {
                        _timer.Interval = TimeSpan.FromMilliseconds(Int32.Parse(TimeGiveNotify) * 1000);
                    }
                }
                else
                {
                    _timer.Interval = TimeSpan.FromMilliseconds(Int32.MaxValue);
                }
                _timer.Tick += Timer_Tick;
                _timer.Start();
                log("Start Timer");

            }
            // Items go in a fixed order: check (index 0), support (1), separator (2), quit (3).
            // The NotifyLanguage handler relabels items by these indexes, so any reordering must
            // be matched there.
            _notifyIcon.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            _notifyIcon.ContextMenuStrip.BackColor = System.Drawing.Color.Transparent;
            _notifyIcon.ContextMenuStrip.Items.Add((string)Application.Current.Resources["Notify_Check_Available_Update"], null, CheckAvailalbeUpate);
            _notifyIcon.ContextMenuStrip.Items.Add((string)Application.Current.Resources["Notify_BRIVERIA_Support"], null, BRIVERIASupport);
            _notifyIcon.ContextMenuStrip.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            _notifyIcon.ContextMenuStrip.Items.Add((string)Application.Current.Resources["Notify_Quit"], null, ExitApplication);

            // Started on the UI thread, so each await resumes there and the pipe messages change
            // the tray icon, timers and fields on the thread that owns them.
            _ = TaskPipeFunction();

            _notifyIcon.DoubleClick += ShowWindow;
            log("DoubleClick set event");

            // This must match the pair the activation handler below looks for; a click on the
            // toast reaches ShowWindow only through this argument.
            toastContent.AddArgument("action", "openUrl");
            ToastNotificationManagerCompat.OnActivated += toastArgs =>
            {
                // Each action=openUrl pair in the clicked toast's arguments calls ShowWindow.
                ToastArguments args = ToastArguments.Parse(toastArgs.Argument);

                if (args.Count > 0)
                {
                    foreach (var arg in args)
                    {
                        if (arg.Key == "action" && arg.Value == "openUrl")
                        {
                            ShowWindow(null, null);
                        }
                    }
                }
            };
            log("End " + MethodBase.GetCurrentMethod().Name);


        }
        /// <summary>
        /// Opens the assistant page. If no process named ADU is running, it first launches ADU.exe.
        /// It then rereads Url from setup.ini, so a value written by a NotifyUrl message or by hand
        /// is used, and opens it in the default browser only if IsWebUrl accepts it.
        /// </summary>
        private void ShowWindow(object sender, EventArgs e)
        {
            log("Start " + MethodBase.GetCurrentMethod().Name);
            if (!IsProcessRunning("ADU"))
            {
                log("ADU.exe is not existed");
                RestartAsAdministrator();
            }
            //Check setup.ini
            if (File.Exists(iniFilePath))
            {
                string iniUrl = Util.IniFile.ReadIniFile(iniFilePath, "Info", "Url");
                if (iniUrl != "")
                {
                    Assistant_url = iniUrl;
                }
            }
            if (IsWebUrl(Assistant_url))
            {
                Process.Start(new ProcessStartInfo(Assistant_url) { UseShellExecute = true });
            }
            log("End " + MethodBase.GetCurrentMethod().Name);

        }

        /// <summary>
        /// Serves one client at a time. Each pass makes a new server instance, waits for a
        /// connection and handles it until the client closes or an error occurs. The instance is
        /// disposed before the next wait. The loop has no exit, so the task ends only if an
        /// exception escapes, such as one from the wait.
        /// </summary>
        public async Task TaskPipeFunction()
        {
            // Create named pipe server
            while (true)
            {
                using (var server = new NamedPipeServerStream("SolmeRioUI", PipeDirection.InOut))
                {
                    Console.WriteLine("Waiting for client connection...");
                    await server.WaitForConnectionAsync();
                    Console.WriteLine("Client connected.");
                    await HandleClientAsync(server);
                }
            }
        }

        /// <summary>
        /// Each read takes up to 1024 bytes and is treated as one whole UTF-8 message of the form
        /// command_argument. The reply is "OK" for each message that completes, including unknown
        /// commands and messages without '_'. NotifyTimer and NotifyLanguage errors are only
        /// logged; any other exception ends the connection through the outer catch with no reply.
        /// </summary>
        private async Task HandleClientAsync(NamedPipeServerStream server)
        {
            byte[] buffer = new byte[1024];

            try
            {
                while (true)
                {
                    int bytesRead = await server.ReadAsync(buffer, 0, buffer.Length);
                    // A read of 0 bytes means the client closed its end, which ends this
                    // connection.
                    if (bytesRead <= 0)
                        break;

                    string message = Encoding.UTF8.GetString(buffer, 0, bytesRead);
                    log("[" + MethodBase.GetCurrentMethod().Name + "] Received: " + message);

                    string feedback = "OK";
                    string[] components = message.Split('_', 2);
                    if (components.Length > 1)
                    {
                        if (components[0] == "NotifyTimer")
                        {
                            try
                            {
                                // A NotifyTimer message can arrive before any reminder timer
                                // exists, which happens when the service reported no updates at
                                // startup.
                                if (_timer == null)
                                {
                                    _timer = new DispatcherTimer();
                                    _timer.Tick += Timer_Tick;
                                }
                                if (components[1] != "Never")
                                {
                                    // Same clamp as at startup: "NotifyTimer_60" gives 60,000 ms
                                    // and "NotifyTimer_Never" the longest interval. A non-numeric
                                    // argument throws in Int32.Parse and is logged by the catch
                                    // below; the interval stays as it was and the timer is not
                                    // restarted.
                                    if (Int32.Parse(components[1]) > 2147483)
                                    {
                                        _timer.Interval = TimeSpan.FromMilliseconds(Int32.MaxValue);
                                    }
                                    else
                                    {
                                        _timer.Interval = TimeSpan.FromMilliseconds(Int32.Parse(components[1]) * 1000);
                                    }
                                    log("Change Timer to " + Int32.Parse(components[1]));
                                }
                                else
                                {
                                    _timer.Interval = TimeSpan.FromMilliseconds(Int32.MaxValue);
                                    log("Change Timer to Never." + TimeSpan.FromMilliseconds(Int32.MaxValue));
                                }
                                // Start after setting the interval arms the timer again, including
                                // a reminder that already fired and stopped itself.
                                _timer.Start();

                            }
                            catch (Exception ex)
                            {
                                log("An error occurred while set timer：" + ex.Message);
                            }
                            feedback = "OK";
                        }
                        else if (components[0] == "NotifyUrl")
                        {
                            // Keeps the new address in memory and writes it under [Info] Url,
                            // creating setup.ini first if it is missing.
                            Assistant_url = components[1];
                            //Check setup.ini
                            if (!File.Exists(iniFilePath))
                            {
                                using (var streamWriter = new StreamWriter(iniFilePath))
                                {
                                    Thread.Sleep(500);
                                }
                                Util.IniFile.WriteIniFile(iniFilePath, "Info", "Url", Assistant_url);
                            }
                            else
                            {
                                Util.IniFile.WriteIniFile(iniFilePath, "Info", "Url", Assistant_url);
                            }
                        }
                        else if (components[0] == "AvailableUpdate")
                        {
                            availableUpdateCount = components[1];
                            log("availableUpdateCount = " + availableUpdateCount);
                            // Mirrors the startup tooltip and icon logic. A count of "0" restores
                            // the plain icon. Any other count replaces the toast builder, so the
                            // next reminder shows the current count, and switches to the news
                            // icon.
                            _notifyIcon.Text = "BRIVERIA DriverHub" + (availableUpdateCount != "0" ? " \n" + string.Format((string)Application.Current.Resources["Notify_Available_Update_Count"], availableUpdateCount) : null);
                            if (availableUpdateCount == "0")
                            {
                                _notifyIcon.Icon = new Icon(Application.GetResourceStream(new Uri("pack://application:,,,/BRIVERIA DriverHub;component/Image/48.ico")).Stream);
                            }
                            else
                            {
                                toastContent = new ToastContentBuilder().AddText(string.Format((string)Application.Current.Resources["Notify_Available_Update_Count_Information"], availableUpdateCount)).AddArgument("action", "openUrl");
                                toastContent.AddArgument("action", "openUrl");
                                _notifyIcon.Icon = new Icon(Application.GetResourceStream(new Uri("pack://application:,,,/BRIVERIA DriverHub;component/Image/48_news.ico")).Stream);
                            }
                            log("Change Available Update Count to " + components[1]);

                        }
                        else if (components[0] == "NotifyLanguage")
                        {
                            try
                            {
                                string lang = components[1];
                                // Merges the new language dictionary, whose texts win over earlier
                                // ones on later Resources lookups. The menu items were given plain
                                // strings at startup, so they are relabeled here by index.
                                Util.MultiLang.SetLanguageDictionary(null, lang); // here set language
                                for (int i = 0; i < _notifyIcon.ContextMenuStrip.Items.Count; i++)
                                {
                                    if (i == 0)
                                    {
                                        _notifyIcon.ContextMenuStrip.Items[i].Text = (string)Application.Current.Resources["Notify_Check_Available_Update"];
                                    }
                                    else if (i == 1)
                                    {
                                        _notifyIcon.ContextMenuStrip.Items[i].Text = (string)Application.Current.Resources["Notify_BRIVERIA_Support"];
                                    }
                                    else if (i == 3)
                                    {
                                        _notifyIcon.ContextMenuStrip.Items[i].Text = (string)Application.Current.Resources["Notify_Quit"];
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                log("An error occurred while set timer：" + ex.Message);
                            }
                            feedback = "OK";
                        }
                    }

                    byte[] echoBytes = Encoding.UTF8.GetBytes(feedback);
                    server.Write(echoBytes, 0, echoBytes.Length);
                }
            }
            catch (Exception ex)
            {
                log("An error occurred while get buffer：" + ex.Message);
            }


        }

        /// <summary>
        /// Queries the service once, logs the reply and stops, so it runs only once per Start.
        /// </summary>
        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            string getUpdateTimer = mPipe.UsingNamePipe("NotifyInfo_GetLastestItems", "SolmeRio");
            log(getUpdateTimer);
            _updateTimer.Stop();
        }
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Shows the toast only when updates are counted, but sends NotifyInfo_IsShown to the
            // service on every tick.
            if (availableUpdateCount != "0")
            {
                toastContent.Show();
            }
            string TimeGiveNotifyIsShown = mPipe.UsingNamePipe("NotifyInfo_IsShown", "SolmeRio");
            log(TimeGiveNotifyIsShown);
            // Only a NotifyTimer pipe message starts the timer again.
            _timer.Stop();
        }

        static bool IsProcessRunning(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            return processes.Length > 0;
        }

        /// <summary>
        /// Kills each process with the given name. It returns false if a Kill throws, and true when
        /// every process found, or none, was killed.
        /// </summary>
        static bool KillProcess(string processName)
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(processName);
                foreach (Process process in processes)
                {
                    process.Kill();
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred while terminating the process：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Starts ADU.exe from its fixed install path with the runas verb. Any start failure is
        /// caught and written to the console only.
        /// </summary>
        static void RestartAsAdministrator()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = @"C:\Program Files\BRIVERIA\SolmeRio\ADU.exe";
            startInfo.Verb = "runas";

            try
            {
                // Start process
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to restart application as administrator：" + ex.Message);
            }
        }

        static bool IsWebUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Asks the service for a new check and updates the tooltip, icon and toast the same way an
        /// AvailableUpdate message does. It then opens the assistant page the same way ShowWindow
        /// does.
        /// </summary>
        private void CheckAvailalbeUpate(object sender, EventArgs e)
        {
            log("Start " + MethodBase.GetCurrentMethod().Name);
            if (!IsProcessRunning("ADU"))
            {
                log("ADU.exe is not existed");
                RestartAsAdministrator();
            }
            // Blocks the UI thread until the service replies.
            availableUpdateCount = mPipe.UsingNamePipe("NotifyInfo_CheckAvailalbeUpate", "SolmeRio");
            log(availableUpdateCount);
            _notifyIcon.Text = "BRIVERIA DriverHub" + (availableUpdateCount != "0" ? " \n" + string.Format((string)Application.Current.Resources["Notify_Available_Update_Count"], availableUpdateCount) : null);
            if (availableUpdateCount == "0")
            {
                _notifyIcon.Icon = new Icon(Application.GetResourceStream(new Uri("pack://application:,,,/BRIVERIA DriverHub;component/Image/48.ico")).Stream);
            }
            else
            {
                toastContent = new ToastContentBuilder().AddText(string.Format((string)Application.Current.Resources["Notify_Available_Update_Count_Information"], availableUpdateCount)).AddArgument("action", "openUrl");
                toastContent.AddArgument("action", "openUrl");
                _notifyIcon.Icon = new Icon(Application.GetResourceStream(new Uri("pack://application:,,,/BRIVERIA DriverHub;component/Image/48_news.ico")).Stream);
            }

            //Check setup.ini
            if (File.Exists(iniFilePath))
            {
                string iniUrl = Util.IniFile.ReadIniFile(iniFilePath, "Info", "Url");
                if (iniUrl != "")
                {
                    Assistant_url = iniUrl;
                }
            }
            if (IsWebUrl(Assistant_url))
            {
                Process.Start(new ProcessStartInfo(Assistant_url) { UseShellExecute = true });
            }
            log("End " + MethodBase.GetCurrentMethod().Name);

        }
        private void BRIVERIASupport(object sender, EventArgs e)
        {
            log("Start " + MethodBase.GetCurrentMethod().Name);
            Process.Start(new ProcessStartInfo("https://www.vendor.example/support/Download-Center/") { UseShellExecute = true });
            log("End " + MethodBase.GetCurrentMethod().Name);
        }
        private void FAQ(object sender, EventArgs e)
        {
            log("Start " + MethodBase.GetCurrentMethod().Name);
            Process.Start(new ProcessStartInfo("https://www.vendor.example/support/Download-Center/") { UseShellExecute = true });
            log("End " + MethodBase.GetCurrentMethod().Name);
        }
        /// <summary>
        /// Hides and disposes the tray icon before shutting down, so the icon leaves the tray with
        /// the process.
        /// </summary>
        private void ExitApplication(object sender, EventArgs e)
        {
            log("Start " + MethodBase.GetCurrentMethod().Name);
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
            Application.Current.Shutdown();

            log("End " + MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Prefixes each message with the runtime class name, as in "[NotifyInfo] Start Notify",
        /// and passes it to the shared logger.
        /// </summary>
        public void log(string msg)
        {
            LogsSpace.logs.Instance.log("[" + GetType().Name + "] " + msg);
        }
    }
}
