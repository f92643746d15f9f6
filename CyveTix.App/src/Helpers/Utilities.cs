/*
 * Collects static helpers for value conversion, text and URL cleanup, validation, platform handler
 * lookup, dialogs and exception reporting. Maps and mail handlers are resolved from the shared IoC
 * container. A handler flagged as current default is preferred; otherwise the one flagged as
 * default is promoted to current default. Every dialog helper calls DisplayAlert on
 * Application.Current.MainPage, so it needs a running app with a main page. HandleException
 * reports to analytics first and then either hands authentication errors to the connection,
 * silently drops offline errors, or shows an alert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using System.Diagnostics;

using DryIoc;

using Xamarin.Essentials;
using Xamarin.Forms;

using CyveTix.Exceptions;
using CyveTix.Diagnostics;
using CyveTix.Helpers;
using CyveTix.DataSources.Interfaces;
using CyveTix.App.Constants;
using CyveTix.App.Interfaces;

namespace CyveTix.App.Helpers
{
    public static class Utilities
    {

        /// <summary>
        /// Converts the value with Convert.ToString and parses it as a double in the current
        /// culture, so "12.5" gives 12.5 while null, empty or non-numeric input gives defaultValue.
        /// </summary>
        public static double ConvertToHeight(object value, double defaultValue)
        {
            if (double.TryParse(Convert.ToString(value), out double height))
            {
                return height;
            }

            return defaultValue;
        }

        public static string StripUglyStrings(string uglyString)
        {
            // Only the whole string is trimmed, so " Title — extra " returns "Title " with its
            // trailing space kept; a string without an em dash comes back trimmed; null input
            // throws.
            string[] splits = uglyString.Trim().Split('—');
            if (splits.Any()) return splits[0];
            return string.Empty;
        }

        /// <summary>
        /// Adds only the braces that are missing: "abc" becomes "{abc}", "{abc" becomes "{abc}",
        /// "{abc}" is unchanged and an empty string becomes "{}".
        /// </summary>
        public static string EnsureBraces(string value)
        {
            StringBuilder builder = new StringBuilder();
            if (!value.StartsWith("{")) builder.Append('{');

            builder.Append(value);

            if (!value.EndsWith("}")) builder.Append('}');

            return builder.ToString();
        }

        public static byte[] StreamToByteArray(Stream input)
        {

            try
            {
                // Rewinding lets an already-read stream be copied in full; if setting the position
                // throws, copying continues from wherever the stream currently is.
                input.Position = 0;
            }
            catch (Exception) { }  //Some xamarin streams don't support this

            // Copies in 16 KB chunks until Read returns 0, so the input length need not be known
            // in advance.
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;

                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        public static List<IMapsHandler> GetDefinedMapsClients()
        {

            List<IMapsHandler> supportedHandlers = new List<IMapsHandler>();
            // Returns null, not an empty list, when the container is not set; otherwise returns
            // every registered maps handler in resolution order.
            return IoC.Container?.ResolveMany<IMapsHandler>().ToList();
        }

        public static IMapsHandler GetSelectedMapsClient()
        {

            IEnumerable<IMapsHandler> allHandlers = IoC.Container?.ResolveMany<IMapsHandler>();
            if (allHandlers != null && allHandlers.Count() > 0)
            {
                // Selection order is the first handler marked IsCurrentDefault, then the first
                // marked IsDefault.
                IMapsHandler handler = allHandlers.FirstOrDefault(m => m.IsCurrentDefault);

                if (handler == null)
                {
                    handler = allHandlers.FirstOrDefault(m => m.IsDefault);
                    // Marking the fallback as current default means a later lookup on this same
                    // instance finds it in the first step.
                    if (handler != null) handler.IsCurrentDefault = true;
                }

                if (handler != null) return handler;
            }

            // Null means no container, no registered handlers, or none flagged as default;
            // NavigateToAddress relies on this to do nothing.
            return null;
        }

        public static List<IMailClientHandler> GetSupportedMailClients()
        {

            List<IMailClientHandler> supportedHandlers = new List<IMailClientHandler>();

            foreach (IMailClientHandler client in IoC.Container?.ResolveMany<IMailClientHandler>())
            {
                // Handlers whose CanSendEmail is false are filtered out, so the list can be empty
                // even when handlers are registered.
                if (client.CanSendEmail)
                    supportedHandlers.Add(client);
            }

            return supportedHandlers;
        }

        public static IMailClientHandler GetSelectedMailClient()
        {

            IEnumerable<IMailClientHandler> allHandlers = IoC.Container?.ResolveMany<IMailClientHandler>();
            if (allHandlers != null && allHandlers.Count() > 0)
            {
                // Uses the same two-step selection as GetSelectedMapsClient.
                IMailClientHandler handler = allHandlers.FirstOrDefault(m => m.IsCurrentDefault); ;

                if (handler == null)
                {
                    handler = allHandlers.FirstOrDefault(m => m.IsDefault);
                    if (handler != null) handler.IsCurrentDefault = true;
                }

                if (handler != null) return handler;
            }

            // Unlike the maps lookup, this falls back to a new DefaultMailClientHandler instead of
            // null, so callers always get a handler.
            return new DefaultMailClientHandler();
        }

        public static ImageSource LoadImageFromManifest(string filename)
        {
            // Embedded images are looked up in the assembly that contains CoreImageEngine.
            Assembly assembly = typeof(CyveTix.App.DataSources.CoreImageEngine).GetTypeInfo().Assembly;
            string resourceName = $"CyveTix.Assets.DefaultImages.{filename}";

            // The resource name is the fixed folder prefix plus the file name, for example
            // "CyveTix.Assets.DefaultImages.logo.png". The factory opens a new stream each
            // time it is called.
            return ImageSource.FromStream(() => assembly.GetManifestResourceStream(resourceName));
        }

        public static void NavigateToAddress(string address)
        {

            IMapsHandler handler = GetSelectedMapsClient();
            // With no selected maps handler, the address is silently ignored.
            if (handler != null) handler.NavigateToAddress(address);


        }

        public static Color GetHexColor(string colorValue)
        {

            int hexValue = 0;

            try
            {
                // The text is parsed as a decimal integer, not hex digits: "16711680" is 0xFF0000
                // and gives red 255, green 0, blue 0.
                hexValue = int.Parse(colorValue);
            }
            catch
            {
                // Null, empty or non-numeric text gives black instead of throwing.
                return Color.Black; //Let's not make a big thing out of it
            }

            return Color.FromRgb(
            hexValue >> 16 & 0xFF,
            hexValue >> 8 & 0xFF,
            hexValue & 0xFF
            );
        }

        public static string HIdStringFromInt(int value)
        {
            // Pads to eight digits and groups them 2.3.3, so 1234567 becomes "01234567" and then
            // "01.234.567"; only the first eight characters are used, so 123456789 gives
            // "12.345.678".
            string formattedValue = value.ToString("D8");
            return $"{formattedValue.Substring(0, 2)}.{formattedValue.Substring(2, 3)}.{formattedValue.Substring(5, 3)}";
        }

        public static bool IsValidWebsite(string text)
        {
            // Needs at least one dot between word segments, so "localhost" fails. The scheme is
            // optional, and because IsMatch is not anchored, a URL anywhere in the text counts, as
            // in "see example.com now".
            string pattern = "((http|https):\\/\\/)?[\\w\\-_]+(\\.[\\w\\-_]+)+([\\w\\-\\.,@?^=%&amp;:/~\\+#]*[\\w\\-\\@?^=%&amp;/~\\+#])?";

            return Regex.IsMatch(text, pattern);
        }

        public static bool IsValidEmailAddress(string text)
        {
            try
            {
                MailAddress address = new MailAddress(text);
                return true;
            }
            catch (System.FormatException)
            {
                return false;
            }
            catch (System.ArgumentException)
            {
                return false;
            }
        }

        [Obsolete("This method is obsolete. Please use ShowMessage when you only want to show an error message, use HandleException if you want the error to be logged in analytics.")]
        public static Task ShowErrorMessage(string message)
        {
            Exception ex = new Exception(message);

            // Frame 1 is the method that called this one, so analytics records which caller still
            // uses it.
            System.Reflection.MethodBase caller = new StackTrace().GetFrame(1)?.GetMethod();
            AnalyticsCore.SendException(ex, caller?.ReflectedType?.Name, caller?.Name, "Obsolete ShowErrorMessage Used");

            return Application.Current.MainPage.DisplayAlert(Translator.Translate("4467", "Error"), message, Translator.Translate("9830", "Ok"));
        }

        /// <summary>
        /// The compiler fills memberName, sourceFilePath and sourceLineNumber from the call site,
        /// so callers pass only the exception and an optional label.
        /// </summary>
        public static Task HandleException(Exception exception, string label = null, [CallerMemberName] string memberName = "",
                                                                                [CallerFilePath] string sourceFilePath = "",
                                                                                [CallerLineNumber] int sourceLineNumber = 0)
        {
            AnalyticsCore.SendException(exception, memberName, sourceFilePath, sourceLineNumber, label);

            if(exception is CalvetroAuthenticationException authEx)  //We want to convert unhandled exceptions nevertheless
            {
                // Authentication errors are reported but not shown here; the caller awaits the
                // connection's own handling instead.
                return IoC.Container.Resolve<IConnection>().HandleAuthenticationException(authEx);
            }

            CalvetroApplication appCurrent = Application.Current as CalvetroApplication;
            // Offline errors are swallowed silently only when the running app is an
            // CalvetroApplication whose settings ask for it.
            if(exception is CalvetroOfflineException offlineEx && appCurrent != null && appCurrent.ApplicationInfo.IgnoreConnectionOfflineErrors)
            {
                return Task.CompletedTask;
            }

            
            // While debugging, the alert shows ToString, with type and stack trace; otherwise only
            // the message is shown.
            if (DebugFunctions.IsDebugging) {
                return Application.Current.MainPage.DisplayAlert(Translator.Translate("4467", "Error"), exception.ToString(), Translator.Translate("9830", "Ok"));
            }

            return Application.Current.MainPage.DisplayAlert(Translator.Translate("4467", "Error"), exception.Message, Translator.Translate("9830", "Ok"));
        }
        public static Task ShowMessage(string title, string message)
        {
            return Application.Current.MainPage.DisplayAlert(title, message, Translator.Translate("9830", "Ok"));
        }

        public static Task ShowMessage(string message)
        {
            // Shows the message with an empty title and a single translated Ok button.
            return ShowMessage("", message);
        }

        public static Task<bool> ShowDialog(string title, string message, string accept, string cancel)
        {
            // The task resolves to true when the accept button is tapped and false for cancel.
            return Application.Current.MainPage.DisplayAlert(title, message, accept, cancel);
        }

        public static Stream GetRandomNoDataIcon()
        {
            Random rnd = new Random();
            // The upper bound is exclusive, so values run from 0 to 18, one per case, and each of
            // those 19 icons is equally likely.
            int rndIcon = rnd.Next(0, 19);

            string iconStream = string.Empty;

            switch (rndIcon)
            {
                case 0:
                    iconStream = CoreIcons.Banana;
                    break;
                case 1:
                    iconStream = CoreIcons.Bone;
                    break;
                case 2:
                    iconStream = CoreIcons.Bug;
                    break;
                case 3:
                    iconStream = CoreIcons.Carrot;
                    break;
                case 4:
                    iconStream = CoreIcons.Catfoot;
                    break;
                case 5:
                    iconStream = CoreIcons.Clover;
                    break;
                case 6:
                    iconStream = CoreIcons.Dino;
                    break;
                case 7:
                    iconStream = CoreIcons.Drama;
                    break;
                case 8:
                    iconStream = CoreIcons.EasterEgg;
                    break;
                case 9:
                    iconStream = CoreIcons.Facepalm;
                    break;
                case 10:
                    iconStream = CoreIcons.Frankenstein;
                    break;
                case 11:
                    iconStream = CoreIcons.Ghost;
                    break;
                case 12:
                    iconStream = CoreIcons.Ninja;
                    break;
                case 13:
                    iconStream = CoreIcons.Rabbit;
                    break;
                case 14:
                    iconStream = CoreIcons.Signpost;
                    break;
                case 15:
                    iconStream = CoreIcons.Sock;
                    break;
                case 16:
                    iconStream = CoreIcons.Trumpet;
                    break;
                case 17:
                    iconStream = CoreIcons.Unicorn;
                    break;
                case 18:
                    iconStream = CoreIcons.NoEntry;
                    break;
                default:
                    iconStream = CoreIcons.Warning;
                    break;
            }

            // The chosen icon constant is turned into a stream by SvgIconLoader.
            return SvgIconLoader.GetStream(iconStream);
        }

        public static bool IsVersionHigher(string oldVersion, string newVersion)
        {
            // Null or blank versions count as "0", so any real version is higher than a missing
            // one.
            if(string.IsNullOrWhiteSpace(oldVersion))
            {
                oldVersion = "0";
            }
            
            if(string.IsNullOrWhiteSpace(newVersion))
            {
                newVersion = "0";
            }

            // A pre-release or build suffix ("-beta", "+5") is not compared.
            string[] arrValues = oldVersion.Split('-', '+')[0].Split('.');
            string[] arrNewValues = newVersion.Split('-', '+')[0].Split('.');

            for (int i = 0; i < 3; i++)
            {
                int iVersion = (arrValues.Length <= i) ? 0 : Convert.ToInt32(arrValues[i]);
                int iNewVersion = (arrNewValues.Length <= i) ? 0 : Convert.ToInt32(arrNewValues[i]);

                if (iNewVersion > iVersion)
                {
                    return true;
                }

                if (iNewVersion < iVersion)
                {
                    return false;
                }
            }

            // Equal versions return false, so the result means strictly higher.
            return false;
        }

        public static string CleanUpUrl(string url)
        {
            // The whole URL is lowercased, including any path or query.
            url = url.Trim().ToLowerInvariant();

            //Make sure we remove illegal url references from along the way
            if (url.Contains("/docs") && !url.Contains("://docs"))
            {
                // Everything from the first "/docs" onward is cut, so "Example.com/docs/api/"
                // becomes "example.com". A URL containing "://docs" is left whole.
                url = url.Split(new string[] { "/docs" }, System.StringSplitOptions.None)[0];
            }

            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                url = "https://" + url;

            if (url.EndsWith("/"))
                url = url.Remove(url.Length - 1);

            return url;
        }

        #region Deprecated Methods

        [Obsolete("This method is obsolete. This functionality will also be handled in the generic HandleException method.")]
        public static Task HandleAuthenticationException(CalvetroAuthenticationException authEx)
        {
            // Reports the calling method from the stack, then performs the same connection
            // handling as the authentication branch of HandleException.
            System.Reflection.MethodBase caller = new StackTrace().GetFrame(1)?.GetMethod();
            AnalyticsCore.SendException(authEx, caller?.ReflectedType?.Name, caller?.Name, null);

            return IoC.Container.Resolve<IConnection>().HandleAuthenticationException(authEx);
        }
        #endregion
    }
}
