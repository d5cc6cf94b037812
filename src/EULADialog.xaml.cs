using LogsSpace;
using System;
using System.Linq;
using System.Windows.Media.Effects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Diagnostics;
using SolmeRio.Util;
using Microsoft.Win32;

namespace SolmeRio
{
    /// <summary>
    /// Interaction logic for EULADialog.xaml
    /// </summary>
    public partial class EULADialog : Window
    {
        /// <summary>
        /// status chooses one of three views: "finish", "error", or anything else, which keeps the
        /// licence text with Decline and Accept shown.
        /// </summary>
        public EULADialog(String forcelang, String version, String status, String errorCode)
        {
            log("Start EULA");
            InitializeComponent();

            MultiLang.SetLanguageDictionary(this, forcelang);
            TextBlock_Version.Text = (String)this.Resources["EULA_Version"] + ": " + version;
            if(status == "finish")
            {
                log("finish");
                Grid_EULA_Content.Visibility = Visibility.Collapsed;
                Grid_EULA_Finish.Visibility = Visibility.Visible;
                Grid_EULA_Error.Visibility = Visibility.Collapsed;

                Button_Accept.Visibility = Visibility.Collapsed;
                Button_Deline.Visibility = Visibility.Collapsed;
                Button_Finish.Visibility = Visibility.Visible;
                Button_Close.Visibility = Visibility.Collapsed;
            }
            else if(status == "error")
            {
                log("error");
                Grid_EULA_Content.Visibility = Visibility.Collapsed;
                Grid_EULA_Finish.Visibility = Visibility.Collapsed;
                Grid_EULA_Error.Visibility = Visibility.Visible;

                Button_Accept.Visibility = Visibility.Collapsed;
                Button_Deline.Visibility = Visibility.Collapsed;
                Button_Finish.Visibility = Visibility.Collapsed;
                Button_Close.Visibility = Visibility.Visible;

                // Only code "2" shows the support link; an unknown code reuses the not-supported
                // text.
                if(errorCode == "1")
                {
                    log("1 : not support");
                    Error_Content.Text = (String)this.Resources["EULA_Error_Not_Support"];
                }
                else if(errorCode == "2")
                {
                    log("2 : not support but BRIVERIA");
                    Error_Content.Text = (String)this.Resources["EULA_Error_Not_Support_But_BRIVERIA"];
                    Error_Hyperlink.Visibility = Visibility.Visible;
                }
                else if(errorCode == "3")
                {
                    log("3 : smaller than Win10");
                    Error_Content.Text = (String)this.Resources["EULA_Error_Smaller_Than_Win10"];
                }
                else
                {
                    log("unknow error");
                    Error_Content.Text = (String)this.Resources["EULA_Error_Not_Support"];
                }
            }
        }
        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            // Resource strings hold a literal backslash-n; it is turned into a real line break
            // once the block loads.
            if (tb != null && tb.Text.Contains(@"\n"))
            {
                tb.Text = tb.Text.Replace(@"\n", "\n");
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer sv = sender as ScrollViewer;
            // Accept is enabled only once the licence is scrolled to the bottom; text short enough
            // to need no scrolling has a scrollable height of 0, which the first change event
            // matches.
            if (sv.VerticalOffset == sv.ScrollableHeight)
            {
                Button_Accept.IsEnabled = true;
            }
        }

        /// <summary>
        /// Each button quits with its own exit code (21845 to 21848) so the calling process can
        /// tell which one was pressed.
        /// </summary>
        private void Button_Deline_Click(object sender, RoutedEventArgs e)
        {
            log("Click Deline");
            Application.Current.Shutdown(21845);
        }
        
        private void Button_Accept_Click(object sender, RoutedEventArgs e)
        {
            log("Click Accept");
            Application.Current.Shutdown(21846);
        }

        private void Button_Finish_Click(object sender, RoutedEventArgs e)
        {
            log("Click Finish");
            Application.Current.Shutdown(21847);
        }

        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            log("Click Close");
            Application.Current.Shutdown(21848);
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The link target comes from NavigateUri and opens in the default browser.
            Process.Start(new ProcessStartInfo((sender as Hyperlink).NavigateUri.AbsoluteUri) { UseShellExecute = true });
        }
        /// <summary>
        /// Prefixes each message with the class name so lines from different windows can be told
        /// apart in the shared log.
        /// </summary>
        public void log(string msg)
        {
            logs.Instance.log("[" + this.GetType().Name + "] " + msg);
        }
    }
}
