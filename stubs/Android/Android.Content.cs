// Stand-in for Android.Content: the context every view and activity lives in, intents to other apps,
// the package manager's manifest values and the app's resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content.Res;
using Android.Runtime;
using Android.Views.InputMethods;
using Uri = Android.Net.Uri;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";

        // The device has one soft keyboard, whichever context asks for it.
        private static readonly InputMethodManager InputMethods = new InputMethodManager();

        public Resources Resources { get; } = new Resources();

        public Java.Lang.Object GetSystemService(string name)
        {
            return name == InputMethodService ? InputMethods : null;
        }

        /// <summary>
        /// No other app runs here to take the intent, so it is written to the console.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            Console.WriteLine("StartActivity: " + intent);
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        private readonly string _action;
        private readonly Uri _data;
        private string _type;
        private ActivityFlags _flags;
        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            _action = action;
        }

        public Intent(string action, Uri uri) : this(action)
        {
            _data = uri;
        }

        public void PutExtra(string name, string value)
        {
            _extras[name] = value;
        }

        public void PutExtra(string name, string[] value)
        {
            _extras[name] = string.Join(",", value);
        }

        public void SetType(string type)
        {
            _type = type;
        }

        public void AddFlags(ActivityFlags flags)
        {
            _flags |= flags;
        }

        /// <summary>
        /// An intent that lets the user pick the app that takes the target intent.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent("android.intent.action.CHOOSER");
            chooser._extras["android.intent.extra.INTENT"] = target;
            chooser._extras["android.intent.extra.TITLE"] = title;
            return chooser;
        }

        public override string ToString()
        {
            return _action + (_data == null ? "" : " " + _data) + (_type == null ? "" : " type=" + _type)
                   + (_flags == 0 ? "" : " flags=" + _flags)
                   + string.Concat(_extras.Select(e => " {" + e.Key + "=" + e.Value + "}"));
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    public class DialogClickEventArgs : EventArgs
    {
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        SingleInstance = 3
    }

    public enum ScreenOrientation
    {
        FullUser = 13
    }

    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenLayout = 0x100,
        ScreenSize = 0x400,
        LayoutDirection = 0x2000
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The app's resources are the files under Resources/ beside it, e.g. Resources/drawable/Icon.png;
    /// an id is the constant of that name in the resource class the app's ResourceDesignerAttribute
    /// names (Resource.Drawable.Icon).
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        internal string GetFile(int id)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var designer = assembly.GetCustomAttribute<ResourceDesignerAttribute>();
                if (designer == null || !designer.IsApplication)
                    continue;
                foreach (var type in assembly.GetType(designer.FullName).GetNestedTypes())
                    foreach (var field in type.GetFields().Where(f => f.IsLiteral && (int)f.GetRawConstantValue() == id))
                        return Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", type.Name.ToLowerInvariant()), field.Name + ".*").Single();
            }
            throw new FileNotFoundException("Resource ID #0x" + id.ToString("x"));
        }
    }
}
