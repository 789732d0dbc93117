// Stand-in for the small Android namespaces the launcher touches: Android.OS, Android.Runtime,
// Android.Util, Android.Text and Android.Net.
using System;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>
    /// Names the app's resource class (Resource), whose constants are the ids of its resources.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// The app's ids are constants and no library adds resources, so there is nothing to update.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }

    /// <summary>
    /// Raised for an exception thrown on the Java side; there is none on the desktop.
    /// </summary>
    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        ClassNumber = 2
    }

    public class TextChangedEventArgs : EventArgs
    {
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _uri;

        private Uri(string uri)
        {
            _uri = uri;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return _uri;
        }
    }
}
