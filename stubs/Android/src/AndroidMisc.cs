// Stand-in for the smaller namespaces of Mono.Android that the heads call: Android.Text,
// Android.Util, Android.Webkit, Android.Database, Android.Animation, Android.Manifest,
// Android.Resource, and the namespaces they only import (Android.Media, Android.Provider).
using System;
using System.Net;
using System.Text.RegularExpressions;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        NumberFlagDecimal = 0x2000,
    }

    public enum FromHtmlOptions
    {
        ModeLegacy = 0,
    }

    public static class TextUtils
    {
        public enum TruncateAt
        {
            None,
            Start,
            Middle,
            End,
        }
    }

    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    /// <summary>Turns HTML into the plain text it shows: tags dropped, breaks and paragraphs as new lines, entities decoded.</summary>
    public static class Html
    {
        sealed class SpannedString : Java.Lang.Object, ISpanned
        {
            readonly string _text;

            public SpannedString(string text)
            {
                _text = text;
            }

            public override string ToString() => _text;
        }

        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var text = Regex.Replace(source ?? string.Empty, @"\s+", " ");
            text = Regex.Replace(text, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</(p|div|h[1-6]|li)>", "\n\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", string.Empty);
            return new SpannedString(WebUtility.HtmlDecode(text).Trim());
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    /// <summary>The device log; written to standard error, apart from the screen on standard output.</summary>
    public static class Log
    {
        public static int Info(string tag, string msg) => Write("I", tag, msg);

        public static int Error(string tag, string msg) => Write("E", tag, msg);

        static int Write(string level, string tag, string msg)
        {
            Console.Error.WriteLine($"{level}/{tag}: {msg}");
            return 0;
        }
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit switch
        {
            ComplexUnitType.Dip => value * metrics.Density,
            ComplexUnitType.Sp => value * metrics.ScaledDensity,
            _ => value,
        };
    }
}

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    /// <summary>A web view with no browser engine: it keeps its client and the objects given to page scripts.</summary>
    public class WebView : Android.Views.View
    {
        readonly System.Collections.Generic.Dictionary<string, Java.Lang.Object> _interfaces = new System.Collections.Generic.Dictionary<string, Java.Lang.Object>();

        public WebView(Android.Content.Context context) : base(context)
        {
        }

        public WebViewClient WebViewClient { get; private set; }

        public void SetWebViewClient(WebViewClient client) => WebViewClient = client;

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => _interfaces[interfaceName] = obj;

        public void RemoveJavascriptInterface(string interfaceName) => _interfaces.Remove(interfaceName);

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
        }
    }

    /// <summary>The web views' cookies, by host: what pages set and what they would send back.</summary>
    public sealed class CookieManager : Java.Lang.Object
    {
        readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> _cookies =
            new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        CookieManager()
        {
        }

        public static CookieManager Instance { get; } = new CookieManager();

        static string Host(string url) => new Uri(url).Host;

        /// <summary>The cookies for the url as "name=value; name=value", or null when there are none.</summary>
        public string GetCookie(string url)
        {
            lock (_cookies)
            {
                return _cookies.TryGetValue(Host(url), out var cookies) && cookies.Count > 0
                    ? string.Join("; ", System.Linq.Enumerable.Select(cookies, c => c.Key + "=" + c.Value))
                    : null;
            }
        }

        /// <summary>Sets one cookie ("name=value; attributes"); one that has expired is removed.</summary>
        public void SetCookie(string url, string value)
        {
            var parts = value.Split(';');
            var pair = parts[0].Split(new[] { '=' }, 2);
            var name = pair[0].Trim();
            bool expired = System.Linq.Enumerable.Any(parts, p => p.Trim().StartsWith("Expires=", StringComparison.OrdinalIgnoreCase)
                && DateTime.TryParse(p.Trim().Substring("Expires=".Length), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out var expires)
                && expires <= DateTime.UtcNow);
            lock (_cookies)
            {
                if (!_cookies.TryGetValue(Host(url), out var cookies))
                {
                    cookies = _cookies[Host(url)] = new System.Collections.Generic.Dictionary<string, string>();
                }

                if (expired)
                {
                    cookies.Remove(name);
                }
                else
                {
                    cookies[name] = pair.Length > 1 ? pair[1].Trim() : string.Empty;
                }
            }
        }

        /// <summary>The store is in memory, so there is nothing to write.</summary>
        public void Flush()
        {
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }
}

namespace Android.Database
{
    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged()
        {
        }
    }
}

namespace Android.Animation
{
    /// <summary>Animates a property of a view; with no frames to draw here, it takes its end value at once.</summary>
    public class ObjectAnimator : Java.Lang.Object
    {
        readonly object _target;
        readonly string _propertyName;
        readonly float[] _values;

        ObjectAnimator(object target, string propertyName, float[] values)
        {
            _target = target;
            _propertyName = propertyName;
            _values = values;
        }

        public long Duration { get; private set; }

        public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values) => new ObjectAnimator(target, propertyName, values);

        public ObjectAnimator SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        public void Start() => End();

        public void End()
        {
            if (_values.Length > 0)
            {
                _target.GetType().GetProperty(_propertyName)?.SetValue(_target, _values[_values.Length - 1]);
            }
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }

    public static class Resource
    {
        public static class Color
        {
            public const int Transparent = 17170445;
        }
    }
}

namespace Android.Media
{
    /// <summary>Imported by the heads; nothing of it is used.</summary>
    public static class RingtoneManager
    {
    }
}

namespace Android.Provider
{
    /// <summary>Imported (with using static) by the heads; nothing of it is used.</summary>
    public static class Settings
    {
    }
}
