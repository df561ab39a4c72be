/*
 * Caches IResult objects in a storage container and keeps an index from key to file path and write
 * time in a metadata file. It also holds a memory copy of each item whose save is still pending.
 * Loads, saves and deletes are queued onto pool threads, where an auto-reset event lets one
 * container open proceed at a time. OnCacheContainerOpened reads the index on the first open, runs
 * the queued action with the open container, disposes the container and releases the event.
 * BeginLoad hands its result to the caller's callback through the UI dispatcher, and errors travel
 * in the result's Error instead of being thrown.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

using BrataLio.Xbox.ServiceAccess.Helpers;

using Microsoft.Xna.Framework.Storage;
using Microsoft.Xbox.Core;

namespace BrataLio.Xbox.ServiceAccess
{
    public class CacheManager
    {
        private static CacheManager _instance = null;
        /// <summary>
        /// Counter appended to new file names after the tick count, so two items created within the
        /// same tick still get distinct paths; it is static and shared by every instance.
        /// </summary>
        private static int _saveIndex = 0;

        /// <summary>
        /// Index from cache key to file path and write time, guarded by _cacheItemsLock. It stays
        /// null until the first successful container open fills it from the metadata file, and
        /// Save, Load and Delete treat null as nothing cached yet.
        /// </summary>
        private Dictionary<string, CacheItemData>   _cacheItems = null;

        /// <summary>
        /// Holds items from BeginSave until their storage write is done, so a BeginLoad for the
        /// same key in the meantime is answered from memory. Locked on itself, not on
        /// _cacheItemsLock.
        /// </summary>
        private Dictionary<string, IResult>         _inMemoryCache = new Dictionary<string, IResult>();

        /// <summary>
        /// Set to false by the static constructor, so BeginSave does nothing and Load reports an
        /// error until callers turn it on.
        /// </summary>
        public static bool IsEnabled { get; set; }

        private object _cacheItemsLock = new object();
        /// <summary>
        /// Gate that lets one pool thread at a time open and use the container.
        /// CacheContainerWorker takes it, and OnCacheContainerOpened releases it after the callback
        /// has run or the open has failed.
        /// </summary>
        private EventWaitHandle _storageOpenEvent;

        /// <summary>
        /// Created lazily on first access; the constructor is public, so other instances can exist,
        /// but they share the static _saveIndex and IsEnabled.
        /// </summary>
        public static CacheManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CacheManager();
                }

                return _instance;
            }
        }

        static CacheManager()
        {
            IsEnabled = false;
        }

        public CacheManager()
        {
            // Created signaled so the first queued open passes WaitOne at once; being auto-reset,
            // each Set lets exactly one waiting thread through.
            _storageOpenEvent = new AutoResetEvent(true);
        }

        /// <summary>
        /// Starts true and is only ever set to false, in OnCacheContainerOpened; volatile because
        /// the UI thread and pool threads read it without a lock.
        /// </summary>
        private volatile bool _isAbleToCache = true;

        #region Public API

        public void Clear()
        {
            // Every file in the container is deleted, the metadata file included, so the emptied
            // index is not written back; a later session then finds no metadata and starts empty.
            OpenSafeContainer(
                null,
                (obj, container) =>
                {
                    if (container != null)
                    {
                        string[] fileNames = container.GetFileNames();
                        foreach (var file in fileNames)
                        {
                            container.DeleteFile(file);
                        }

                        lock (_cacheItemsLock)
                        {
                            if (_cacheItems != null)
                            {
                                _cacheItems.Clear();
                            }
                        }
                    }
                });
        }

        public void Delete(string key)
        {
            OpenSafeContainer(
                key,
                (obj, container) =>
                {
                    if (container == null)
                    {
                        return;
                    }

                    // Runs on a pool thread once the container is open; the key passed as state is
                    // not read, the captured key is used instead.
                    Delete(container, key);
                });
        }

        public IRequestItem BeginLoad<T>(string key, TimeSpan? maxLifeTime, object userState, Action<object, T> callback)
            where T : IResult
        {
            IResult result = null;
            // A copy still waiting for its storage write takes precedence over disk and is
            // returned without opening the container.
            lock (_inMemoryCache)
            {
                if (!_inMemoryCache.TryGetValue(key, out result))
                {
                    result = null;
                }
            }

            if (result != null)
            {
                // Even a memory hit is reported through the dispatcher, so the callback runs later
                // on the UI thread, not inside this call.
                Deployment.Current.Dispatcher.BeginInvoke(callback, userState, (T)result);
                return new CacheLoadRequestItem();
            }

            // Once caching has been turned off, a fresh T carrying an error is sent back without
            // queuing storage work; Activator.CreateInstance<T> requires T to have a public
            // parameterless constructor.
            if (!_isAbleToCache)
            {
                var finalResult = Activator.CreateInstance<T>();
                finalResult.Error = new ErrorInfo { Exception = new Exception("Cache could not be opened"), AdditionalInfo = key };
                Deployment.Current.Dispatcher.BeginInvoke(callback, userState, finalResult);
                return new CacheLoadRequestItem();
            }

            var loadData = new LoadData<T> { Callback = callback, Key = key, UserState = userState, MaxLifeTime = maxLifeTime };
            OpenSafeContainer(
                loadData,
                (obj, container) =>
                {
                    var data = (LoadData<T>)obj;

                    try
                    {
                        // Load reports most problems through result.Error, including a null
                        // container, so the catch below only sees exceptions that escape it.
                        var loadResult = Load<T>(container, data.Key, data.MaxLifeTime);
                        Deployment.Current.Dispatcher.BeginInvoke(data.Callback, data.UserState, loadResult);
                    }
                    catch
                    {
                        // An entry whose load threw is removed from the index and its file
                        // deleted, so later loads report it as not found instead of failing the
                        // same way.
                        Delete(container, key);
                        var failResult = Activator.CreateInstance<T>();
                        failResult.Error = new ErrorInfo { Exception = new Exception("Item could not be loaded"), AdditionalInfo = key };
                        Deployment.Current.Dispatcher.BeginInvoke(data.Callback, data.UserState, failResult);
                    }
                });

            return new CacheLoadRequestItem();
        }

        public void BeginSave(string key, IResult item)
        {
            if (!IsEnabled || !_isAbleToCache)
            {
                return;
            }

            lock (_inMemoryCache)
            {
                // Remove comes before Add because Add throws on an existing key; a newer save of
                // the same key replaces the older pending copy.
                _inMemoryCache.Remove(key);
                _inMemoryCache.Add(key, item);
            }

            var saveData = new SaveData { Item = item, Key = key };
            OpenSafeContainer(
                saveData,
                (obj, container) =>
                {
                    var data = (SaveData)obj;

                    try
                    {
                        Save(container, data.Key, data.Item);
                    }
                    catch (Exception)
                    {
                        // On a failed write the key is dropped from the index and its file
                        // deleted, so a later load reports not found instead of reading whatever
                        // the write left.
                        Delete(container, data.Key);
                    }

                    // The memory copy is dropped once storage handles it, whether the write
                    // succeeded or not, unless a newer save of the key has replaced it.
                    lock (_inMemoryCache)
                    {
                        IResult pending;
                        if (_inMemoryCache.TryGetValue(key, out pending) && pending == data.Item)
                        {
                            _inMemoryCache.Remove(key);
                        }
                    }
                });
        }

        #endregion

        #region Save/Load helpers

        private void Save(StorageContainer container, string key, IResult item)
        {
            // Returns quietly when the container could not be opened or the index was never
            // loaded; BeginSave still drops the memory copy afterwards.
            if (container == null ||
                _cacheItems == null)
            {
                return;
            }

            CacheItemData data = null;
            lock (_cacheItemsLock)
            {
                // An existing key keeps its path, so a re-save overwrites the same file. A new key
                // gets a path such as Save_1000_3 for tick count 1000 and index 3.
                if (!_cacheItems.TryGetValue(key, out data))
                {
                    data = new CacheItemData();
                    data.Path = "Save_" + DateTime.Now.Ticks + "_" + _saveIndex;
                    data.Key = key;
                    _cacheItems[key] = data;
                    _saveIndex++;
                }
            }

            data.WriteTimeUtc = DateTime.UtcNow;

            // Generated names like Save_1000_3 have no directory part, so this branch only matters
            // for a path that contains a separator.
            string directoryPath = System.IO.Path.GetDirectoryName(data.Path);
            if (!string.IsNullOrEmpty(directoryPath))
            {
                if (!container.DirectoryExists(directoryPath))
                {
                    container.CreateDirectory(directoryPath);
                }
            }

            using (var stream = container.CreateFile(data.Path))
            {
                var writer = new System.IO.BinaryWriter(stream);
                // The CacheVersion goes first; Load reads it back with ReadString and passes it to
                // the item's Load along with the same stream.
                writer.Write(item.CacheVersion);
                item.Save(stream);
            }

            // The whole index is rewritten after every save so a later session can find the file
            // and its write time.
            SaveCacheMetadata(container);
        }

        private T Load<T>(StorageContainer container, string key, TimeSpan? maxLifeTime) where T : IResult
        {
            T result = Activator.CreateInstance<T>();

            if (container == null)
            {
                result.Error = new ErrorInfo { Exception = new Exception("Cache could not be opened"), AdditionalInfo = key };
                return result;
            }

            if (_cacheItems == null ||
                !IsEnabled)
            {
                result.Error = new ErrorInfo { Exception = new Exception("Cache not enabled"), AdditionalInfo = key };
                return result;
            }

            lock (_cacheItemsLock)
            {
                string path = null;
                CacheItemData data;
                // The lock is held for the whole read, so index updates wait; Delete below takes
                // the same lock again, which the same thread is allowed to do.
                if (!_cacheItems.TryGetValue(key, out data))
                {
                    result.Error = new ErrorInfo { Exception = new Exception("Can't find item to load"), AdditionalInfo = key };
                    return result;
                }

                path = data.Path;

                // Expiry is inclusive: with a one-hour limit, an item written 90 minutes ago fails
                // because 90 >= 60, and so does one written exactly 60 minutes ago. A null
                // maxLifeTime means no limit.
                if (maxLifeTime.HasValue &&
                    DateTime.UtcNow - data.WriteTimeUtc >= maxLifeTime.Value)
                {
                    result.Error = new ErrorInfo { Exception = new Exception("Item has expired"), AdditionalInfo = key };
                    // Expired items are removed from storage and the index here, so the next load
                    // reports not found.
                    Delete(container, key);
                    return result;
                }

                try
                {
                    if (container.FileExists(path))
                    {
                        using (var stream = container.OpenFile(path, System.IO.FileMode.Open))
                        {
                            var reader = new System.IO.BinaryReader(stream);
                            string currentVersion = reader.ReadString();
                            result.Load(currentVersion, stream);
                        }
                    }
                    else
                    {
                        // The index lists the key but its file is gone; this is reported as an
                        // error and the entry is kept.
                        result.Error = new ErrorInfo { Exception = new InvalidOperationException("Cache file not found"), AdditionalInfo = key };
                    }
                }
                catch (Exception ex)
                {
                    result.Error = new ErrorInfo { Exception = ex, AdditionalInfo = key };
                }
            }

            return result;
        }

        /// <summary>
        /// Unknown keys and a null index do nothing. A failed file delete is only logged, and the
        /// entry is still removed from the index.
        /// </summary>
        private void Delete(StorageContainer container, string key)
        {
            lock (_cacheItemsLock)
            {
                CacheItemData data;
                if (_cacheItems != null &&
                    _cacheItems.TryGetValue(key, out data))
                {
                    try
                    {
                        if (container.FileExists(data.Path))
                        {
                            container.DeleteFile(data.Path);
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerHelper.Error("Failed to delete " + ex.ToString());
                    }

                    _cacheItems.Remove(key);
                    SaveCacheMetadata(container);
                }
            }
        }

        /// <summary>
        /// Metadata layout: the string 1.0, an entry count, then key, path and UTC write-time ticks
        /// for each entry; LoadCacheMetadata reads them back in that order.
        /// </summary>
        private void SaveCacheMetadata(StorageContainer container)
        {
            lock (_cacheItemsLock)
            {
                if (_cacheItems != null)
                {
                    using (var stream = container.CreateFile("___$metadata$___"))
                    {
                        var writer = new System.IO.BinaryWriter(stream);
                        writer.Write("1.0");
                        writer.Write(_cacheItems.Values.Count);

                        foreach (var item in _cacheItems)
                        {
                            writer.Write(item.Key);
                            writer.Write(item.Value.Path);
                            writer.Write(item.Value.WriteTimeUtc.Ticks);
                        }
                    }
                }
            }
        }

        #endregion

        #region Container open helpers

        class OpenContainerData
        {
            public object UserState { get; set; }
            public Action<object, StorageContainer> Callback { get; set; }
        }

        private void OpenSafeContainer(object userState, Action<object, StorageContainer> callback)
        {
            // With caching off, the callback runs at once on the calling thread with a null
            // container; each callback passed in this class checks for null.
            if (!_isAbleToCache)
            {
                callback(userState, null);
                return;
            }

            System.Threading.ThreadPool.QueueUserWorkItem(
                CacheContainerWorker,
                new OpenContainerData { UserState = userState, Callback = callback });
        }

        private void CacheContainerWorker(object obj)
        {
            if (ServiceStartupInfo.AllowMultipleHardwareThreads)
            {
                Thread.CurrentThread.SetThreadProcessorAffinity(5);
            }
            // Blocks this pool thread until the previous open has finished and released the gate,
            // which puts all container work in sequence.
            _storageOpenEvent.WaitOne();

            var data = (OpenContainerData)obj;
            // Caching may have been turned off while this request waited; the gate is released
            // first so the other waiters pass through the same way.
            if (!_isAbleToCache)
            {
                _storageOpenEvent.Set();

                data.Callback(data.UserState, null);
                return;
            }

            // The gate stays taken across this asynchronous open; OnCacheContainerOpened releases
            // it on each of its paths.
            CacheContainer.BeginOpenCacheContainer(OnCacheContainerOpened, data);
        }

        private void OnCacheContainerOpened(IAsyncResult ar)
        {
            var openData = (OpenContainerData)ar.AsyncState;
            // Records whether the caller's callback has begun, so an InvalidOperationException
            // thrown from inside it is not treated as a failed open.
            bool isCallbackStarted = false;

            try
            {
                using (var container = CacheContainer.EndOpenCacheContainer(ar))
                {
                    lock (_cacheItemsLock)
                    {
                        // The metadata file is read once per instance, on the first successful
                        // open; later opens reuse the in-memory index.
                        if (_cacheItems == null)
                        {
                            _cacheItems = new Dictionary<string, CacheItemData>();
                            LoadCacheMetadata(container);
                        }
                    }

                    isCallbackStarted = true;
                    // The callback runs while the container is open; the container is disposed
                    // when the using block ends, before the gate is released.
                    openData.Callback(openData.UserState, container);
                }

                _storageOpenEvent.Set();
            }
            catch (InvalidOperationException) when (!isCallbackStarted)
            {
                // InvalidOperationException from opening the container is taken to mean storage
                // cannot be used at all, so caching stays off for the rest of the session.
                _isAbleToCache = false;

                _storageOpenEvent.Set();
                openData.Callback(openData.UserState, null);
            }
            catch
            {
                // Any other failure releases the gate and reports a null container for this
                // request only, leaving caching on.
                _storageOpenEvent.Set();
                openData.Callback(openData.UserState, null);
            }
        }

        private void LoadCacheMetadata(StorageContainer container)
        {
            try
            {
                if (container.FileExists("___$metadata$___"))
                {
                    using (var stream = container.OpenFile("___$metadata$___", System.IO.FileMode.Open))
                    {
                        var reader = new System.IO.BinaryReader(stream);
                        // The version string is read to move past it but is not compared with
                        // anything.
                        string version = reader.ReadString();
                        int count = reader.ReadInt32();
                        for (int i = 0; i < count; ++i)
                        {
                            var key = reader.ReadString();
                            var path = reader.ReadString();
                            var time = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
                            // Add throws on a repeated key; that and any read error are swallowed
                            // by the empty catch, keeping the entries read so far.
                            _cacheItems.Add(key, new CacheItemData { Path = path, Key = key, WriteTimeUtc = time });
                        }
                    }
                }
            }
            catch
            {
            }
        }

        #endregion

        class WaitItem
        {
            public object State { get; set; }
            public Action<object> Callback { get; set; }
        }

        private Queue<OpenContainerData> _currentOpens = new Queue<OpenContainerData>();
        class LoadData<T>
            where T : IResult
        {
            public Action<object, T> Callback { get; set; }
            public string Key { get; set; }
            public object UserState { get; set; }
            public TimeSpan? MaxLifeTime { get; set; }
        }

        /// <summary>
        /// State for one BeginSave; Item is compared by reference afterwards to decide whether the
        /// memory copy can be dropped.
        /// </summary>
        class SaveData
        {
            public IResult Item { get; set; }
            public string Key { get; set; }
        }

        /// <summary>
        /// One index entry; WriteTimeUtc is stored as ticks in the metadata and drives expiry in
        /// Load.
        /// </summary>
        class CacheItemData
        {
            public DateTime WriteTimeUtc { get; set; }
            public string Path { get; set; }
            public string Key { get; set; }
        }
    }
}
