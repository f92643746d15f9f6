// Stand-in for the Java side of Mono.Android (Java.Lang, Java.IO, Java.Net, Java.Interop, Java.Util):
// plain .NET objects with just the members the Android heads call. There is no Java VM here.
using System;

namespace Java.Lang
{
    public interface ICharSequence
    {
    }

    public interface IRunnable
    {
        void Run();
    }

    /// <summary>The root of every bound Java type; a .NET string converts to a Java string.</summary>
    public class Object : IDisposable
    {
        public static implicit operator Object(string value) => value == null ? null : new String(value);

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string _value;

        public String(string value)
        {
            _value = value;
        }

        public override bool Equals(object obj) => obj is String other && other._value == _value;

        public override int GetHashCode() => _value?.GetHashCode() ?? 0;

        public override string ToString() => _value;
    }

    public sealed class Boolean : Object
    {
        readonly bool _value;

        public Boolean(bool value)
        {
            _value = value;
        }

        public bool BooleanValue() => _value;

        public override string ToString() => _value ? "true" : "false";
    }

    public class Exception : System.Exception
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }

    public class ClassNotFoundException : Exception
    {
        public ClassNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>A Java class looked up by name; no Java classes are loaded here, so every look-up fails.</summary>
    public sealed class Class : Object
    {
        Class()
        {
        }

        public static Class ForName(string className) => throw new ClassNotFoundException(className);

        public Reflect.Method GetMethod(string name, params Class[] parameterTypes) => throw new NotSupportedException(name);
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Method : Java.Lang.Object
    {
        Method()
        {
        }

        public Java.Lang.Object Invoke(Java.Lang.Object receiver, params Java.Lang.Object[] args) => throw new NotSupportedException();
    }
}

namespace Java.IO
{
    /// <summary>A file path on the device.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public File(string parent, string child)
        {
            Path = System.IO.Path.Combine(parent, child);
        }

        public string Path { get; }

        public override string ToString() => Path;
    }
}

namespace Java.Net
{
    public sealed class URI : Java.Lang.Object
    {
        readonly string _uri;

        public URI(string uri)
        {
            _uri = new Uri(uri).ToString();
        }

        public override string ToString() => _uri;
    }
}

namespace Java.Util
{
    /// <summary>Imported by the heads; nothing of it is used.</summary>
    public sealed class Locale : Java.Lang.Object
    {
    }
}

namespace Java.Interop
{
    /// <summary>Exposes a method to Java under the given name.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = false)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute()
        {
        }

        public ExportAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
