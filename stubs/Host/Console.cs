// Stand-in for the console's app platform: console settings and string tables, the cache partition,
// storage, gamer services and the sign-in token. Sign-in itself is not rebuilt: nobody is signed in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Storage;

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        /// <summary>
        /// No design tool runs here.
        /// </summary>
        public static bool IsInDesignTool
        {
            get { return false; }
        }
    }
}

namespace Microsoft.Xbox
{
    public static class RuntimeHelpers
    {
        static RuntimeHelpers()
        {
            Language = 1;
            Locale = 36;
        }

        /// <summary>
        /// The console's language setting: 1 is English.
        /// </summary>
        public static uint Language { get; set; }

        /// <summary>
        /// The console's locale setting: 36 is USA.
        /// </summary>
        public static uint Locale { get; set; }

        public static uint GetLanguage()
        {
            return Language;
        }

        public static uint GetLocale()
        {
            return Locale;
        }

        /// <summary>
        /// The string tables are files "baseName.culture.resx"; GAME:\ is the program's folder.
        /// </summary>
        public static ResourceManager CreateFileBasedResourceManager(string baseName, string resourceDir, Type usingResourceSet)
        {
            string dir = resourceDir.Replace("GAME:\\", AppContext.BaseDirectory);
            return new FileResourceManager(Path.Combine(dir, baseName));
        }

        public static CultureInfo CreateCustomCultureInfoForResources(string name)
        {
            return new CultureInfo(name);
        }

        private class FileResourceManager : ResourceManager
        {
            private readonly string _basePath;

            public FileResourceManager(string basePath)
            {
                _basePath = basePath;
            }

            /// <summary>
            /// Only the file for exactly this culture is read, and a missing file or name gives
            /// null; the .NET ResourceManager instead falls back through parent cultures to the
            /// neutral resources.
            /// </summary>
            public override string GetString(string name, CultureInfo culture)
            {
                string path = _basePath + "." + culture.Name + ".resx";
                if (!File.Exists(path))
                    return null;
                return XDocument.Load(path).Root.Elements("data")
                    .Where(d => (string)d.Attribute("name") == name)
                    .Select(d => (string)d.Element("value"))
                    .FirstOrDefault();
            }
        }
    }
}

namespace Microsoft.Xbox.Core
{
    public static class ThreadExtensions
    {
        /// <summary>
        /// Pins a thread to one of the console's hardware threads; the operating system schedules threads here.
        /// </summary>
        public static void SetThreadProcessorAffinity(this Thread thread, int hardwareThread)
        {
        }
    }

    /// <summary>
    /// The console's cache partition, a folder here.
    /// </summary>
    public static class CacheContainer
    {
        static CacheContainer()
        {
            Folder = Path.Combine(Path.GetTempPath(), "console-cache-partition");
        }

        public static string Folder { get; set; }

        public static IAsyncResult BeginOpenCacheContainer(AsyncCallback callback, object state)
        {
            string folder = Folder;
            var task = Task.Factory.StartNew(s =>
            {
                Directory.CreateDirectory(folder);
                return new StorageContainer(folder);
            }, state);
            task.ContinueWith(t => callback(t));
            return task;
        }

        public static StorageContainer EndOpenCacheContainer(IAsyncResult result)
        {
            return ((Task<StorageContainer>)result).GetAwaiter().GetResult();
        }
    }
}

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageContainer : IDisposable
    {
        private readonly string _folder;

        internal StorageContainer(string folder)
        {
            _folder = folder;
        }

        private string PathOf(string file)
        {
            return Path.Combine(_folder, file);
        }

        public string[] GetFileNames()
        {
            return Directory.GetFiles(_folder).Select(Path.GetFileName).ToArray();
        }

        public void DeleteFile(string file)
        {
            File.Delete(PathOf(file));
        }

        public bool DirectoryExists(string directory)
        {
            return Directory.Exists(PathOf(directory));
        }

        public void CreateDirectory(string directory)
        {
            Directory.CreateDirectory(PathOf(directory));
        }

        public Stream CreateFile(string file)
        {
            return File.Create(PathOf(file));
        }

        public bool FileExists(string file)
        {
            return File.Exists(PathOf(file));
        }

        public Stream OpenFile(string file, FileMode mode)
        {
            return File.Open(PathOf(file), mode);
        }

        /// <summary>
        /// Dispose does nothing here and the container stays usable; in XNA, disposing a
        /// StorageContainer closes it and commits its changes.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

namespace Microsoft.Xna.Framework.GamerServices
{
    public class Gamer
    {
        private static readonly List<SignedInGamer> _signedIn = new List<SignedInGamer>();

        /// <summary>
        /// Sign-in is not rebuilt here: nobody is signed in.
        /// </summary>
        public static IReadOnlyList<SignedInGamer> SignedInGamers
        {
            get { return _signedIn; }
        }
    }

    public class SignedInGamer : Gamer
    {
        public bool IsSignedInToLive { get; private set; }
    }
}

namespace Microsoft.Xbox.Security.XAuth
{
    public class XAuthToken
    {
        private readonly byte[] _bytes;

        public XAuthToken(byte[] bytes)
        {
            _bytes = bytes;
        }

        public byte[] GetBytes()
        {
            return _bytes;
        }
    }
}
