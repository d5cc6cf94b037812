/*
 * Picks a string-resource dictionary for a language and merges it into the application's or a
 * window's resources. The language is the current thread's culture name unless forceLang is
 * non-empty. It is matched by prefix in a fixed order: Chinese splits between traditional and
 * simplified files, and English is the fallback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

namespace SolmeRio.Util
{
    class MultiLang
    {
        /// <summary>
        /// A null win targets the application-wide resources, which is how NotifyInfo calls it.
        /// </summary>
        public static void SetLanguageDictionary(Window win, String forceLang = "")
        {
            ResourceDictionary dict = new ResourceDictionary();
            // For example, "de-DE" with an empty forceLang selects StringResource.de.xaml, while
            // forceLang "ja" selects the Japanese file whatever the culture.
            String lang = System.Threading.Thread.CurrentThread.CurrentCulture.ToString();
            if (forceLang.Length > 0)
            {
                lang = forceLang;
            }
            // This test runs first and includes the hyphen, so only zh- tags enter here.
            // "zh-Hant", Hong Kong, Macau and Taiwan get the traditional file; the listed
            // "zh-Hans" tags and any other zh- tag get the simplified one.
            if (lang.StartsWith("zh-"))
            {
                switch (lang)
                {
                    case "zh-Hant":
                    case "zh-HK":
                    case "zh-MO":
                    case "zh-TW":
                        dict.Source = new Uri(@"..\lang\StringResource.zh-TW.xaml", UriKind.Relative);
                        break;
                    case "zh-Hans":
                    case "zh-CN":
                    case "zh-SG":
                    case "zh-Hans-HK":
                    case "zh-Hans-MO":
                        dict.Source = new Uri(@"..\lang\StringResource.zh-CN.xaml", UriKind.Relative);
                        break;
                    default:
                        dict.Source = new Uri(@"..\lang\StringResource.zh-CN.xaml", UriKind.Relative);
                        break;
                }
            }//self-lang
            else if (lang.StartsWith("ja"))
            {
                // This and the following branches compare only the leading letters, so the region
                // does not matter: "pt-BR" and "pt-PT" both load StringResource.pt.xaml.
                dict.Source = new Uri(@"..\lang\StringResource.ja-JP.xaml", UriKind.Relative);
            }
            else if (lang.StartsWith("de"))
            {
                dict.Source = new Uri(@"..\lang\StringResource.de.xaml", UriKind.Relative);
            }
            else if (lang.StartsWith("fr"))
            {
                dict.Source = new Uri(@"..\lang\StringResource.fr.xaml", UriKind.Relative);
            }
            else if (lang.StartsWith("es"))
            {
                dict.Source = new Uri(@"..\lang\StringResource.es.xaml", UriKind.Relative);
            }
            
            else if (lang.StartsWith("ko"))
            {
                dict.Source = new Uri(@"..\lang\StringResource.ko.xaml", UriKind.Relative);
            }
            else if (lang.StartsWith("ru"))
            {
                dict.Source = new Uri(@"..\lang\StringResource.ru.xaml", UriKind.Relative);
            }
            else if (lang.StartsWith("it"))
            {
                dict.Source = new Uri(@"..\lang\StringResource.it.xaml", UriKind.Relative);
            }
            else if (lang.StartsWith("cs"))
            {
                dict.Source = new Uri(@"..\lang\StringResource.cs.xaml", UriKind.Relative);
            }
            else if (lang.StartsWith("pt"))
            {
                dict.Source = new Uri(@"..\lang\StringResource.pt.xaml", UriKind.Relative);
            }
            else if (lang.StartsWith("tr"))
            {
                dict.Source = new Uri(@"..\lang\StringResource.tr.xaml", UriKind.Relative);
            }
            else if (lang.StartsWith("nl"))
            {
                dict.Source = new Uri(@"..\lang\StringResource.nl.xaml", UriKind.Relative);
            }
            else if (lang.StartsWith("fi"))
            {
                dict.Source = new Uri(@"..\lang\StringResource.fi.xaml", UriKind.Relative);
            }
            else if (lang.StartsWith("nb"))
            {
                dict.Source = new Uri(@"..\lang\StringResource.nb.xaml", UriKind.Relative);
            }
            else if (lang.StartsWith("sv"))
            {
                dict.Source = new Uri(@"..\lang\StringResource.sv.xaml", UriKind.Relative);
            }
            else if (lang.StartsWith("uk"))
            {
                dict.Source = new Uri(@"..\lang\StringResource.uk.xaml", UriKind.Relative);
            }
            else if (lang.StartsWith("th"))
            {
                dict.Source = new Uri(@"..\lang\StringResource.th.xaml", UriKind.Relative);
            }
            else if (lang.StartsWith("pl"))
            {
                dict.Source = new Uri(@"..\lang\StringResource.pl.xaml", UriKind.Relative);
            }
            else if (lang.StartsWith("da"))
            {
                dict.Source = new Uri(@"..\lang\StringResource.da.xaml", UriKind.Relative);
            }
            else if (lang.StartsWith("ro"))
            {
                dict.Source = new Uri(@"..\lang\StringResource.ro.xaml", UriKind.Relative);
            }
            else if (lang.StartsWith("id"))
            {
                dict.Source = new Uri(@"..\lang\StringResource.id.xaml", UriKind.Relative);
            }
            else//default self-lang
            {
                // Any language not matched above, such as "en-GB" or an empty culture name, loads
                // the en-US file.
                dict.Source = new Uri(@"..\lang\StringResource.en-US.xaml", UriKind.Relative);
            }

            // Each call adds a dictionary rather than replacing one. WPF searches merged
            // dictionaries starting from the last added, so a later call's texts override earlier
            // ones for shared keys.
            if (win == null)
                Application.Current.Resources.MergedDictionaries.Add(dict);
            else
                win.Resources.MergedDictionaries.Add(dict);
        }
        
    }
}
