// Stand-in for XNA's Microsoft.Xna.Framework.Storage, which MonoGame does not have. The device is
// always there and the selector picks it at once; a container is a folder under RootPath (the
// user's local data folder unless a test points it elsewhere), with real file I/O. The game's
// paths use backslashes; they are turned into this system's separators, and names come back with
// '/' so that System.IO.Path reads them.
using System;
using System.IO;
using System.Linq;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        public static string RootPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "ALightStart");

        public static event EventHandler<EventArgs> DeviceChanged;

        public bool IsConnected { get { return true; } }

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return Completed(new StorageDevice(), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((StandInResult)result).Value;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return Completed(new StorageContainer(Path.Combine(RootPath, displayName)), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((StandInResult)result).Value;
        }

        static IAsyncResult Completed(object value, AsyncCallback callback, object state)
        {
            StandInResult result = new StandInResult(value, state);
            result.Complete();
            if (callback != null)
                callback(result);
            return result;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        internal StorageContainer(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
        }

        public bool IsDisposed { get; private set; }

        public void Dispose() { IsDisposed = true; }

        public Stream OpenFile(string file, FileMode fileMode)
        {
            return File.Open(Full(file), fileMode);
        }

        public void CreateDirectory(string directory) { Directory.CreateDirectory(Full(directory)); }
        public void CreateFile(string file) { File.Create(Full(file)).Dispose(); }
        public void DeleteDirectory(string directory) { Directory.Delete(Full(directory), true); }
        public void DeleteFile(string file) { File.Delete(Full(file)); }
        public bool DirectoryExists(string directory) { return Directory.Exists(Full(directory)); }
        public bool FileExists(string file) { return File.Exists(Full(file)); }

        public string[] GetDirectoryNames() { return GetDirectoryNames("*"); }
        public string[] GetDirectoryNames(string searchPattern) { return List(searchPattern, Directory.GetDirectories); }
        public string[] GetFileNames() { return GetFileNames("*"); }
        public string[] GetFileNames(string searchPattern) { return List(searchPattern, Directory.GetFiles); }

        /// <summary>Names relative to the container, for a pattern such as "UserLevels\*.lvl".</summary>
        string[] List(string searchPattern, Func<string, string, string[]> list)
        {
            string pattern = Full(searchPattern);
            string directory = Path.GetDirectoryName(pattern);
            string namePattern = Path.GetFileName(pattern);
            if (!Directory.Exists(directory))
                return new string[0];
            return list(directory, namePattern.Length == 0 ? "*" : namePattern)
                .Select(name => Path.GetRelativePath(folder, name).Replace(Path.DirectorySeparatorChar, '/'))
                .ToArray();
        }

        string Full(string name)
        {
            return Path.Combine(folder, name.Replace('\\', Path.DirectorySeparatorChar));
        }

        readonly string folder;
    }
}
