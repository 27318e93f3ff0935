// Stand-in for Mono.Android's Java.Lang, Java.IO and Java.Util bindings (over System.IO and .NET globalization).
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        internal object Value;
        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
        /// <summary>
        /// The handle is always IntPtr.Zero here, because no Java peer exists; in Mono.Android,
        /// Handle is the JNI reference of the wrapped Java object.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;
        public static implicit operator Object(string value) => value == null ? null : new Object { Value = value };
        public static implicit operator Object(int value) => new Object { Value = value };
        public static explicit operator int(Object value) => Convert.ToInt32(value.Value);
        public static explicit operator string(Object value) => value?.ToString();
        public override string ToString() => Value != null ? Value.ToString() : base.ToString();
        public override bool Equals(object obj) => Value != null && obj is Object o && o.Value != null ? Value.Equals(o.Value) : ReferenceEquals(this, obj);
        public override int GetHashCode() => Value != null ? Value.GetHashCode() : base.GetHashCode();
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        readonly string path;
        public File(string pathname) { path = pathname; }
        public File(File parent, string child) : this(System.IO.Path.Combine(parent.AbsolutePath, child)) { }
        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child)) { }
        public string AbsolutePath => System.IO.Path.GetFullPath(path);
        public string Path => path;
        public string Name => System.IO.Path.GetFileName(path.TrimEnd('/', '\\'));
        public string Parent => System.IO.Path.GetDirectoryName(AbsolutePath);
        public File ParentFile => Parent == null ? null : new File(Parent);
        public bool IsDirectory => Directory.Exists(path);
        public bool IsFile => System.IO.File.Exists(path);
        public bool Exists() => IsFile || IsDirectory;
        public long Length() => IsFile ? new FileInfo(path).Length : 0;
        public bool Mkdir() { if (Exists() || !Directory.Exists(Parent)) return false; Directory.CreateDirectory(path); return true; }
        public bool Mkdirs() { if (Exists()) return false; Directory.CreateDirectory(path); return true; }
        public string[] List() => IsDirectory ? Directory.EnumerateFileSystemEntries(path).Select(System.IO.Path.GetFileName).ToArray() : null;
        public File[] ListFiles() => IsDirectory ? Directory.EnumerateFileSystemEntries(path).Select(p => new File(p)).ToArray() : null;
        public Task<File[]> ListFilesAsync() => Task.Run(ListFiles);
        public bool Delete()
        {
            if (IsFile) { System.IO.File.Delete(path); return true; }
            if (IsDirectory && !Directory.EnumerateFileSystemEntries(path).Any()) { Directory.Delete(path); return true; }
            return false;
        }
        /// <summary>
        /// The argument is ignored and only existence is reported; java.io.File.setReadable changes
        /// the owner's read permission. CanRead below likewise checks existence only, not
        /// permissions.
        /// </summary>
        public bool SetReadable(bool readable) => Exists();
        public bool CanRead() => Exists();
        public override string ToString() => path;
        public override bool Equals(object obj) => obj is File f && f.AbsolutePath == AbsolutePath;
        public override int GetHashCode() => AbsolutePath.GetHashCode();
    }

    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal string Path;
        internal FileDescriptor(string path) { Path = path; }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    public abstract class InputStream : Java.Lang.Object
    {
        internal Stream Inner;
        public virtual int Read(byte[] b) { int n = Inner.Read(b, 0, b.Length); return n == 0 && b.Length > 0 ? -1 : n; }
        public virtual int Read(byte[] b, int off, int len) { int n = Inner.Read(b, off, len); return n == 0 && len > 0 ? -1 : n; }
        public virtual void Close() => Inner?.Dispose();
        protected override void Dispose(bool disposing) => Close();
    }

    public class FileInputStream : InputStream
    {
        public FileInputStream(string name)
        {
            if (!System.IO.File.Exists(name)) throw new FileNotFoundException(name + " (No such file or directory)");
            Inner = System.IO.File.OpenRead(name);
        }
        public FileInputStream(File file) : this(file.AbsolutePath) { }
    }

    public abstract class OutputStream : Java.Lang.Object
    {
        internal Stream Inner;
        public virtual void Write(byte[] buffer) => Inner.Write(buffer, 0, buffer.Length);
        public virtual void Write(byte[] buffer, int offset, int count) => Inner.Write(buffer, offset, count);
        public virtual void Flush() => Inner.Flush();
        public virtual void Close() => Inner?.Dispose();
        protected override void Dispose(bool disposing) => Close();
    }

    public class FileOutputStream : OutputStream
    {
        public FileOutputStream(string name) { Inner = System.IO.File.Create(name); }
        public FileOutputStream(File file) : this(file.AbsolutePath) { }
        /// <summary>
        /// The descriptor is reopened by its stored path and truncated, whereas Java's
        /// FileOutputStream writes to the already open descriptor.
        /// </summary>
        public FileOutputStream(FileDescriptor fdObj) : this(fdObj.Path) { }
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        readonly System.Globalization.CultureInfo culture;
        Locale(System.Globalization.CultureInfo c) { culture = c; }
        public static Locale Default => new Locale(string.IsNullOrEmpty(System.Globalization.CultureInfo.CurrentCulture.Name) ? new System.Globalization.CultureInfo("en-US") : System.Globalization.CultureInfo.CurrentCulture);
        public string Language => culture.TwoLetterISOLanguageName;
        public override string ToString() => culture.Name.Replace('-', '_');
    }

    public abstract class TimeZone : Java.Lang.Object
    {
        sealed class Local : TimeZone { }
        public static TimeZone Default => new Local();
        /// <summary>
        /// This is TimeZoneInfo.Local.Id, which on Windows is a Windows zone name rather than an
        /// IANA ID such as Java reports.
        /// </summary>
        public string ID => TimeZoneInfo.Local.Id;
    }
}

namespace Java.Util.Concurrent
{
    public class TimeoutException : Exception
    {
        public TimeoutException() { }
        public TimeoutException(string message) : base(message) { }
    }
}
