/*
 * Sets logging on or off from a DWORD in the local-machine registry and registers a
 * RegistryWatcher callback that changes the setting when that value changes. It then parses the
 * command-line arguments. With -driverhub it shows a notification or a EULA dialog, depending on
 * the task flag. Without it, it opens a web address in the default handler and shuts the
 * application down. Before the notification is built, GetEmbeddedResourceDLL extracts a DLL from
 * the assembly's resources into the executable's folder.
 */
using SolmeRio.Util;
using LogsSpace;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;

namespace SolmeRio
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The startup read and the watcher both use this key and value name, so the initial state
        /// and later changes come from the same DWORD.
        /// </summary>
        const string RegistryKeyPath = @"SOFTWARE\BRIVERIA\DriverHub";
        const string RegistryValueName_EnableLog = "EnableLog";

        /// <summary>
        /// The logger state is set before the first log call, so the "App_Startup enter" line is
        /// written only when the registry enables logging.
        /// </summary>
        private void App_Startup(object sender, StartupEventArgs e)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryKeyPath))
            {
                if (key != null)
                {
                    object value = key.GetValue(RegistryValueName_EnableLog);
                    // Only a value that reads back as an int counts. A string value "1" or a
                    // missing value falls to the else branch and disables logging. Any int other
                    // than 1, such as 0 or 2, also disables it.
                    if (value is int intValue)
                    {
                        Console.WriteLine($"讀到 DWORD 整數值：{intValue}");
                        if (1 == intValue)
                        {
                            logs.Instance.setLoggerEnabled(true);
                        }
                        else
                        {
                            logs.Instance.setLoggerEnabled(false);
                        }
                    }
                    else
                    {
                        Console.WriteLine("該值不是 DWORD 或不存在。");
                        logs.Instance.setLoggerEnabled(false);
                    }
                }
                else
                {
                    Console.WriteLine("找不到指定的註冊表鍵。");
                    logs.Instance.setLoggerEnabled(false);
                }
            }
            log("App_Startup enter");
            // Any new value other than int 1, including null or a non-int, disables logging.
            // "Disable Log" is logged while the logger may still be on, so that line can still be
            // recorded. "Enable Log" is logged after enabling.
            RegistryWatcher watcher = new RegistryWatcher(Registry.LocalMachine, RegistryKeyPath, RegistryValueName_EnableLog, newValue =>
            {
                Console.WriteLine($"偵測到新值：{newValue}");
                if (newValue is int intValue)
                {
                    if (1 == intValue)
                    {
                        logs.Instance.setLoggerEnabled(true);
                        log("Enable Log");
                        return;
                    }
                }
                log("Disable Log");
                logs.Instance.setLoggerEnabled(false);
            });
            watcher.Start();

            UIMode mode = UIMode.NONE;
            string task = "";
            string language = "";
            string version = "1.0.0.0";
            string status = "";
            string errorCode = "0";
            string dllName = "Microsoft.Toolkit.Uwp.Notifications.dll";
            string location = System.Reflection.Assembly.GetExecutingAssembly().Location;
            log($"location = {location}");
            // Options that take a value advance i past it. If such an option is the last argument,
            // it is ignored. Example: "-driverhub -version 2.1 -eula" gives mode CHECK_LIENCE,
            // version "2.1" and task "EULA".
            for (int i = 0; i!= e.Args.Length; i++)
            {
                log($"e.Args[{i}] = {e.Args[i]}");
                // Comparisons are exact and case-sensitive. When several task flags are given, the
                // last one wins.
                if ("-driverhub" == e.Args[i])
                {
                    mode = UIMode.CHECK_LIENCE;
                }
                else if ("-notifyinfo" == e.Args[i])
                {
                    task = "NotifyInfo";
                }
                else if ("-eula" == e.Args[i])
                {
                    task = "EULA";
                }
                else if ("-progressbar" == e.Args[i])
                {
                    task = "ProgressBar";
                }
                else if ("-version" == e.Args[i])
                {
                    if (e.Args.Length > i + 1)
                    {
                        string tmpVer = e.Args[i + 1];
                        if (tmpVer.Contains("."))
                        {
                            version = tmpVer;
                        }
                        i++;
                        log($"e.Args[{i}] = {e.Args[i]}");
                    }


                }
                else if ("-status" == e.Args[i])
                {
                    if (e.Args.Length > i + 1)
                    {
                        string tmpStatus = e.Args[i + 1];
                        // Status is kept only if it contains "finish" or "error"; any other value
                        // is consumed and leaves status empty.
                        if (tmpStatus.Contains("finish"))
                        {
                            status = tmpStatus;
                        }
                        else if (tmpStatus.Contains("error"))
                        {
                            status = tmpStatus;
                        }
                        i++;
                        log($"e.Args[{i}] = {e.Args[i]}");
                    }
                }
                else if ("-errorcode" == e.Args[i])
                {
                    if (e.Args.Length > i + 1)
                    {
                        // The error code is taken as given, with no check of its form.
                        errorCode = e.Args[i + 1];
                        i++;
                        log($"e.Args[{i}] = {e.Args[i]}");
                    }
                }
                else if ("-forcelang" == e.Args[i])
                {
                    if (e.Args.Length > i + 1)
                    {
                        language = e.Args[i + 1];
                        i++;                        
                    }
                }
            }
            // The mode leaves NONE only when -driverhub appears anywhere in the arguments.
            if (UIMode.NONE != mode)
            {
                if (UIMode.CHECK_LIENCE == mode)
                {
                    
                    if ("NotifyInfo" == task)
                    {
                        log("Create Notifyinfo");
                        // The notification depends on the DLL being present next to the
                        // executable. If extraction fails, the handler returns early and the exit
                        // log line is not written.
                        if (!GetEmbeddedResourceDLL(dllName))
                        {
                            return;
                        }
                         
                        NotifyInfo _notifyInfo = new NotifyInfo();
                        _notifyInfo.Notify(language);
                        log("NotifyInfo successfully created");
                        
                    }
                    else if ("EULA" == task)
                    {
                        log("Create EULA");
                        // ShowDialog blocks until the dialog closes, so the closing log line
                        // follows the user's action.
                        EULADialog _eulaDialog = new EULADialog(language, version, status, errorCode);
                        _eulaDialog.ShowDialog();
                        log("EULA successfully created");
                    }
                }
            }
            else
            {
                // Without -driverhub, the default address is used unless this ini file exists and
                // gives a non-empty Url in section Info.
                string iniFile = @"C:\ProgramData\BRIVERIA\SolmeRio\setup.ini";
                string redirectUrl = @"https://updates.example";
                if (File.Exists(iniFile))
                {
                    string customUrl = IniFile.ReadIniFile(iniFile, "Info", "Url");
                    if ("" != customUrl) {
                        redirectUrl = customUrl;
                    }
                }  
                // UseShellExecute is set so the address is opened by its registered handler rather
                // than started as an executable, which .NET Core would otherwise attempt.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(redirectUrl)
                {
                    UseShellExecute = true
                });
                // Shutdown only requests the exit, so the "App_Startup exit" line below still
                // runs.
                App.Current.Shutdown();
            }
            log("App_Startup exit");
        }

        /// <summary>
        /// This copies the embedded resource "SolmeRio.Lib.&lt;name&gt;" into the executable's
        /// folder. It returns false if the resource is absent or any file operation throws, and
        /// true only after the copy has finished.
        /// </summary>
        private bool GetEmbeddedResourceDLL(string resourceDllName)
        {
            log($"{System.Reflection.MethodBase.GetCurrentMethod().Name} Start");
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // The resource must be embedded under exactly this name, for example
            // "SolmeRio.Lib.Microsoft.Toolkit.Uwp.Notifications.dll", or the stream is null.
            string embeddedResourcePath = $"SolmeRio.Lib.{resourceDllName}";
            using (Stream stream = assembly.GetManifestResourceStream(embeddedResourcePath))
            {
                if (stream == null)
                {
                    log($"Could not find embedded resource");
                    return false;
                }

                try
                {
                    string resourceDllPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + $@"\{resourceDllName}";
                    log($"ResourceDllName = {resourceDllPath}");
                    // An existing copy is deleted first. If that file is locked, Delete throws,
                    // and the catch below returns false.
                    if (File.Exists(resourceDllPath))
                    {
                        log($"{embeddedResourcePath}is existed and delete it.");
                        File.Delete(resourceDllPath);
                    }
                    log($"Start to create file");
                    using (var fileStream = new FileStream(resourceDllPath, FileMode.Create))
                    {
                        stream.CopyTo(fileStream);
                        log($"{embeddedResourcePath} CopyTo Success");
                    }
                    log($"{System.Reflection.MethodBase.GetCurrentMethod().Name} End");
                }
                catch (Exception e)
                {
                    log($"Error Message : {e.Message}");
                    return false;
                }
                // True is reached only when the copy block finished without an exception.
                return true;
            }
        }

        /// <summary>
        /// Each message is prefixed with the runtime type name, such as "[App] App_Startup enter".
        /// </summary>
        public void log(string msg) {
            logs.Instance.log($"[{GetType().Name}] {msg}");
        }

        /// <summary>
        /// NONE stays in effect unless -driverhub is seen, and that case leads to the browser path.
        /// </summary>
        enum UIMode
        {
            NONE,
            PROGRESS_BAR,
            CHECK_LIENCE,
        }
    }
}
