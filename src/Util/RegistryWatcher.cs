/*
 * Watches one registry key on a background thread and passes a named value to a callback each time
 * Windows reports a change under that key. WatchLoop opens the subkey read-only and loops. On each
 * pass WaitForChange builds a RegistryMonitorHelper, which ties a new event to
 * RegNotifyChangeKeyValue, and blocks until that event fires. The value is then reread and handed
 * to onChanged.
 */
using Microsoft.Win32;
using System;
using System.Threading;

namespace SolmeRio.Util
{
    class RegistryWatcher
    {
        private readonly string keyPath;
        private readonly string valueName;
        private readonly RegistryKey baseKey;
        /// <summary>
        /// May be null; changes are then still waited on but not reported.
        /// </summary>
        private readonly Action<object> onChanged; // 用來通知外部的 callback

        private Thread watcherThread;
        /// <summary>
        /// Cleared by Stop. The loop only sees the cleared flag after its current wait ends, so a
        /// stopped watcher stays blocked until one more change arrives.
        /// </summary>
        private bool keepRunning = true;

        public RegistryWatcher(RegistryKey baseKey, string keyPath,
            string valueName, Action<object> onChanged)
        {
            this.baseKey = baseKey;
            this.keyPath = keyPath;
            this.valueName = valueName;
            this.onChanged = onChanged;
        }

        public void Start()
        {
            watcherThread = new Thread(WatchLoop) { IsBackground = true };
            watcherThread.Start();
        }

        public void Stop()
        {
            keepRunning = false;
        }

        private void WatchLoop()
        {
            try
            {
                // The key stays open for the whole loop, so every notification is registered
                // against the same handle; a missing key ends the thread.
                using (RegistryKey key = baseKey.OpenSubKey(keyPath, false))
                {
                    if (key == null)
                    {
                        Console.WriteLine("無法開啟註冊表鍵！");
                        return;
                    }

                    while (keepRunning)
                    {
                        // 1) 若檢測到變更 -> WaitForChange 會 return true
                        if (WaitForChange(key))
                        {
                            // 讀取新值
                            object newValue = key.GetValue(valueName);

                            // 2) 呼叫 callback，通知外面有變更
                            onChanged?.Invoke(newValue);
                        }
                        else
                        {
                            // 若 WaitForChange() 回傳 false，表示出錯或已停止
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from opening, reading or the callback end the watcher thread here and
                // are not rethrown.
                Console.WriteLine("錯誤：" + ex.Message);
            }
        }

        /// <summary>
        /// 若偵測到有變化( RegNotifyChangeKeyValue 事件發生 )就回傳 true，
        /// 否則(例如錯誤 / 手動中斷)回傳 false。
        /// </summary>
        private bool WaitForChange(RegistryKey key)
        {
            AutoResetEvent notifyEvent = new AutoResetEvent(false);

            try
            {
                // 建立 helper 並向系統註冊
                RegistryMonitorHelper helper =
                    new RegistryMonitorHelper(key, notifyEvent);
                // A change notification fires once per registration, so it is registered again on
                // every wait.
                helper.RegisterChangeNotification();

                // 等待 (阻塞) 直到偵測到註冊表有更動
                notifyEvent.WaitOne();

                // 執行到這裡代表就是註冊表有更動了
                // 可藉此字旗檢查 keepRunning 是否還要繼續
                return keepRunning;
            }
            catch
            {
                // 若發生例外，回傳 false
                return false;
            }
        }
    }

    class RegistryMonitorHelper
    {
        private readonly RegistryKey key;
        private readonly AutoResetEvent notifyEvent;

        public RegistryMonitorHelper(RegistryKey key, AutoResetEvent notifyEvent)
        {
            this.key = key;
            this.notifyEvent = notifyEvent;
        }

        /// <summary>
        /// Makes the native call asynchronous, watching the whole subtree for value changes, so it
        /// signals notifyEvent instead of blocking; the thread-pool wait on the same event sets it
        /// again once.
        /// </summary>
        public void RegisterChangeNotification()
        {
            // 當事件發生時，自動 callback，把 notifyEvent.Set()
            ThreadPool.RegisterWaitForSingleObject(
                notifyEvent,
                (state, timedOut) =>
                {
                    // timedOut永遠是 false
                    notifyEvent.Set();
                },
                null,
                -1,
                true
            );

            // 向 Windows 註冊要監聽的 registry 變動
            NativeMethods.RegNotifyChangeKeyValue(
                key.Handle,
                true,
                4, // REG_NOTIFY_CHANGE_LAST_SET
                notifyEvent.SafeWaitHandle,
                true
            );
        }
    }
}
