// Stand-in for the Java runtime as Mono.Android binds it (Java.Lang, Java.IO) and for
// Android.Runtime: objects, strings, threads and files over System.IO.
using System;
using System.IO;
using System.Linq;

namespace Java.Lang
{
    public interface ICharSequence
    {
    }

    public interface IRunnable
    {
        void Run();
    }

    /// <summary>Base of every bound object; it can carry a .NET value, as a Tag does.</summary>
    public class Object : Android.Runtime.IJavaObject, IDisposable
    {
        internal object Value;

        public virtual void Dispose()
        {
        }

        public override string ToString()
        {
            return Value != null ? Value.ToString() : base.ToString();
        }

        public static implicit operator Object(string value)
        {
            return value == null ? null : new String(value);
        }

        public static implicit operator Object(Object[] value)
        {
            return value == null ? null : new Object { Value = value };
        }

        public static explicit operator string(Object value)
        {
            return value == null ? null : value.ToString();
        }
    }

    public sealed class String : Object, ICharSequence
    {
        public String(string s)
        {
            Value = s;
        }
    }

    public class Runnable : Object, IRunnable
    {
        private readonly Action handler;

        public Runnable(Action handler)
        {
            this.handler = handler;
        }

        public void Run()
        {
            handler();
        }
    }

    /// <summary>
    /// The stand-in host has one thread: Start runs the work at once, so whatever it posts
    /// back with RunOnUiThread is done when Start returns.
    /// </summary>
    public class Thread : Object
    {
        private readonly Action run;

        public Thread(IRunnable runnable)
        {
            run = runnable.Run;
        }

        public Thread(Action runHandler)
        {
            run = runHandler;
        }

        public void Start()
        {
            run();
        }
    }
}

namespace Java.IO
{
    /// <summary>A path on the device, read through System.IO.</summary>
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            if (pathname == null)
            {
                throw new ArgumentNullException(nameof(pathname));
            }
            Path = pathname;
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public string Name => System.IO.Path.GetFileName(Path.TrimEnd('/'));

        public bool IsDirectory => Directory.Exists(Path);

        public bool IsFile => System.IO.File.Exists(Path);

        public bool IsHidden => Name.StartsWith(".");

        public long Length()
        {
            return IsFile ? new FileInfo(Path).Length : 0;
        }

        /// <summary>Null when the path is no readable folder, as on Android.</summary>
        public File[] ListFiles()
        {
            try
            {
                return IsDirectory ? Directory.GetFileSystemEntries(Path).OrderBy(p => p, StringComparer.Ordinal).Select(p => new File(p)).ToArray() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override string ToString()
        {
            return Path;
        }
    }
}

namespace Android.Runtime
{
    public interface IJavaObject
    {
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            return (TResult)instance;
        }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>Ids are the designer's constants here; nothing to renumber.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

// Namespaces the picker imports without using a member of them.
namespace Java.Net { public class Placeholder { } }
namespace Java.Util.Logging { public class Placeholder { } }
namespace Android.Util { public class Placeholder { } }
namespace Android.Text { public class Placeholder { } }
namespace Android.Hardware { public class Placeholder { } }
namespace Android.Media.Projection { public class Placeholder { } }
