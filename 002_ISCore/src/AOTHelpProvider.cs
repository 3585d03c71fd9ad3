/*
 * Provides F1 context help for WPF elements. Two inheritable attached properties, HelpId and Link,
 * tag elements with a help topic id or a URL. The static constructor registers a Help command
 * binding and an F1 key gesture for every FrameworkElement. When Help runs, HelpExecuted reads the
 * help id of the focused element, using a fixed default when none is set, and resolves the help
 * file path from the registry or from the assembly folder. It then passes a file URL with a cshid
 * fragment to Html5Helper, or opens the topic through Windows Forms Help when Html5Helper is null
 * or the file is missing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Media;
using System.Reflection;
using Microsoft.Win32;
using System.Windows.Forms;
using IS.Helper;
using AspenTech.HtmlHelp.HelpIntegration;
using System.IO;

namespace IS.Core
{
    /// <summary>
    /// For set HelpID and help link
    /// </summary>
    public class AOTHelpProvider
    {
        #region Properties

        /// <summary>
        /// HelpID, to support the F1 event.
        /// </summary>
        public static readonly DependencyProperty HelpIdProperty = DependencyProperty.RegisterAttached(
                "HelpId",
                typeof(String),
                typeof(AOTHelpProvider),
                new FrameworkPropertyMetadata((string)null, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// The property is registered with Inherits, so this returns the value from the nearest
        /// ancestor that set it; tagging a container gives every element inside it the same topic.
        /// </summary>
        public static String GetHelpId(DependencyObject obj)
        {
            return (String)obj.GetValue(HelpIdProperty);
        }

        public static void SetHelpId(DependencyObject obj, String value)
        {
            obj.SetValue(HelpIdProperty, value);
        }

        /// <summary>
        /// Use for HTML5 helper(Help control)
        /// </summary>
        public static IHtmlHelpHelper Html5Helper
        {
            // Stays null unless the host assigns it. HelpExecuted, ExecuteHelpByID and the
            // parameterless ShowHelp fall back to Windows Forms Help while it is null.
            get;
            set;
        }

        /// <summary>
        /// Whether the control has contextual help.
        /// </summary>
        /// <param name="scope"></param>
        /// <returns></returns>
        public static bool HasContextualHelp(DependencyObject scope)
        {
            // Uses logical focus within the given scope, not keyboard focus, and counts inherited
            // Link or HelpId values.
            DependencyObject focusedDepObj = FocusManager.GetFocusedElement(scope) as DependencyObject;
            if (focusedDepObj != null)
            {
                return !String.IsNullOrEmpty(GetLink(focusedDepObj)) ||
                       !String.IsNullOrEmpty(GetHelpId(focusedDepObj));
            }
            else
            {
                // When nothing is focused, the scope itself qualifies only if it is a focus scope
                // and carries a link or an id.
                return FocusManager.GetIsFocusScope(scope) && 
                      (!String.IsNullOrEmpty(GetLink(scope)) || !String.IsNullOrEmpty(GetHelpId(scope)));
            }
        }

        /// <summary>
        /// Global Property: online help url & help id
        /// </summary>
        public static readonly DependencyProperty OnlineHelpURLProperty = DependencyProperty.RegisterAttached(
            "Link",
            typeof(String),
            typeof(AOTHelpProvider),
            new FrameworkPropertyMetadata((string)null, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Get the help id by the dependency object
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static String GetContextualHelpId(DependencyObject scope)
        {
            // Logical focus in the scope is the first candidate, but keyboard focus replaces it
            // whenever any element has keyboard focus, even one outside the scope.
            DependencyObject focusedDepObj = FocusManager.GetFocusedElement(scope) as DependencyObject;
            //not get from key navigation since it only return wrapper control.
            IInputElement focusedElement = Keyboard.FocusedElement;  
            if (focusedElement != null)
            {
                focusedDepObj = focusedElement as DependencyObject;
            }
            if (focusedDepObj != null)
            {
                // May be null when no ancestor set a HelpId; HelpExecuted treats null and empty
                // alike.
                return GetHelpId(focusedDepObj);
            }
            return string.Empty;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="orginctrl">Original ctrl, it may be new instance</param>
        /// <param name="parenttype">Parent type</param>
        /// <returns>Instance of type, or null if no instance found</returns>
        public static DependencyObject GetParentByType(DependencyObject orginctrl, Type parenttype)
        {
            // Walks up the visual tree one parent per recursive call and returns the first
            // ancestor whose type equals or derives from parenttype. The starting object is never
            // tested. For example, a TextBox in a Grid in a Window searched for Window skips the
            // Grid and returns the Window; reaching the root without a match gives null.
            if (orginctrl == null)
            {
                return null;
            }
            // VisualTreeHelper.GetParent only accepts Visual or Visual3D objects, so other
            // objects, such as content elements, end the search with null.
            if (!(orginctrl is Visual || orginctrl is System.Windows.Media.Media3D.Visual3D))
            {
                return null;
            }
            DependencyObject parentobj = VisualTreeHelper.GetParent(orginctrl);
            if (parentobj == null)
            {
                return null;
            }
            // Check the parentobj type
            if (parentobj.GetType().IsSubclassOf(parenttype) ||
                parentobj.GetType().Equals(parenttype))
            {
                return parentobj;
            }
            else
            {
                return GetParentByType(parentobj, parenttype);
            }
        }

        /// <summary>
        /// Get the a url by the dependency object
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static String GetContextualOnlineHelpURL(DependencyObject scope)
        {
            // Unlike GetContextualHelpId, this reads only logical focus within the scope and
            // ignores keyboard focus.
            DependencyObject focusedDepObj = FocusManager.GetFocusedElement(scope) as DependencyObject;
            if (focusedDepObj != null)
            {
                return GetLink(focusedDepObj);
            }
            return string.Empty;
        }

        /// <summary>
        /// The attached property is registered under the name "Link", so markup sets it as Link
        /// even though the field is named OnlineHelpURLProperty.
        /// </summary>
        public static String GetLink(DependencyObject obj)
        {
            return (String)obj.GetValue(OnlineHelpURLProperty);
        }

        public static void SetLink(DependencyObject obj, String value)
        {
            obj.SetValue(OnlineHelpURLProperty, value);
        }

        public static string HelpId { get; set; }

        private static string onlineHelpURL { get; set; }
        #endregion

        #region Constructor
        static AOTHelpProvider()
        {
            // A class binding on FrameworkElement makes every element handle the routed Help
            // command with HelpExecuted, and CanExecuteHelp keeps the command enabled.
            CommandManager.RegisterClassCommandBinding(
                typeof(FrameworkElement),
                new CommandBinding(
                        ApplicationCommands.Help,
                        new ExecutedRoutedEventHandler(HelpExecuted),
                        new CanExecuteRoutedEventHandler(CanExecuteHelp)));

            // Pressing F1 on any FrameworkElement raises ApplicationCommands.Help, which reaches
            // the binding above.
            CommandManager.RegisterClassInputBinding(
                typeof(FrameworkElement),
                new InputBinding(
                        ApplicationCommands.Help,
                        new KeyGesture(Key.F1)));
            // Relative file name under an HtmlHelp subfolder; GetHtmlHelpFilePath joins it to the
            // assembly folder when the registry does not yield an existing file.
            AOTHelpProvider.Html5HelpName = System.IO.Path.Combine("HtmlHelp", "AspenOperatorTraining.htm");
        }
        #endregion

        #region HTML5 ExecuteHelp Methods
        /// <summary>
        /// Excute the help
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void HelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The sender is the element whose class binding handled the command, normally the
            // focused element or one of its ancestors.
            FrameworkElement element = sender as FrameworkElement;
            String strHelpId = string.Empty;
            string strHelpUrl = string.Empty;
            if (element != null)
            {
                strHelpId = GetContextualHelpId(element);
                // When no focused element carries an id, a fixed default topic id is used, so
                // strHelpId is never empty from here on.
                if (string.IsNullOrEmpty(strHelpId))
                    strHelpId = "91";

                strHelpUrl = GetContextualOnlineHelpURL(element);
                if (strHelpId != null)
                {
                    var chmhelpfilepath = GetHtmlHelpFilePath();
                    // The Windows Forms path opens the help file with HelpNavigator.TopicId and
                    // the id as the topic parameter.
                    if (Html5Helper == null || !File.Exists(chmhelpfilepath))
                    {
                        System.Windows.Forms.Help.ShowHelp(null, GetHtmlHelpFilePath(), HelpNavigator.TopicId, strHelpId);
                        return;
                    }
                    var m = "file:///" + chmhelpfilepath + "#cshid=" + strHelpId.ToString();
                    Html5Helper.HtmlHelpDisplayF1Link(m);
                }
                else if(strHelpUrl != null)
                {
                    Process.Start(strHelpUrl.ToString());
                }
            }
        }

        /// <summary>
        /// An empty id, a null Html5Helper or a missing help file all open the default help page
        /// through ShowHelp instead of a topic.
        /// </summary>
        public static void ExecuteHelpByID(string helpID)
        {
            if (string.IsNullOrEmpty(helpID))
            {
                ShowHelp();
                return;
            } 

            var chmhelpfilepath = GetHtmlHelpFilePath();
            if (Html5Helper == null || !File.Exists(chmhelpfilepath))
            {
                ShowHelp();
                return;
            }
            var m = "file:///" + chmhelpfilepath + "#cshid=" + helpID;
            Html5Helper.HtmlHelpDisplayF1Link(m);
        }

        public static void CanExecuteHelp(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Show the help
        /// </summary>
        public static void ShowHelp()
        {
            // Does not check that the file exists; Windows Forms Help is given whatever path
            // GetHtmlHelpFilePath returns.
            if (Html5Helper == null)
            {
                System.Windows.Forms.Help.ShowHelp(null, AOTHelpProvider.GetHtmlHelpFilePath());
                return;
            }
            // A URL with no cshid fragment, so the helper shows the file's default page.
            var m = "file:///" + AOTHelpProvider.GetHtmlHelpFilePath();
            Html5Helper.HtmlHelpDisplayF1Link(m);
        }

        /// <summary>
        /// Excute the help
        /// </summary>
        /// <param name="page"></param>
        public static void ShowHelp(string page)
        {
            // Always uses Windows Forms Help, with page passed as the keyword argument, whatever
            // Html5Helper holds.
            System.Windows.Forms.Help.ShowHelp(null, AOTHelpProvider.GetHtmlHelpFilePath(), page);
        }
        #endregion

        #region HTML5 Help Path
        public static string GetHtmlHelpFilePath()
        {
            string temp = string.Empty;
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            string regPath = @"Software\Wow6432Node\AspenTech\Aspen Operator Training";
            // A 64-bit process reads the key without the Wow6432Node segment; a 32-bit process
            // uses the path that includes it.
            if (Environment.Is64BitProcess)
                regPath = @"Software\AspenTech\Aspen Operator Training";
            RegistryKey rk = Registry.LocalMachine;
            RegistryKey sk1 = rk.OpenSubKey(regPath);
            if (sk1 == null)
            {
                return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Html5HelpName);
            }
            RegistryKey aimst = sk1.OpenSubKey(String.Concat(version.Major, ".", version.Minor));
            if (aimst != null)
            {
                object temp_helppath = aimst.GetValue("HtmlHelpRoot");
                if (temp_helppath != null && temp_helppath.ToString().Contains("file:///"))
                {
                    temp = temp_helppath.ToString().Replace("file:///", string.Empty);
                }
                else if (temp_helppath != null)
                {
                    temp = temp_helppath.ToString();
                }
                aimst.Close();
                sk1.Close();
                // An empty or missing path fails File.Exists, so the fallback below is used.
                if (File.Exists(temp))
                {
                    return temp;
                }
            }
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Html5HelpName);
        }

        /// <summary>
        /// Set by the static constructor; a host can assign another relative name before help is
        /// shown.
        /// </summary>
        public static string Html5HelpName { get; set; }

        #endregion
    }
}
