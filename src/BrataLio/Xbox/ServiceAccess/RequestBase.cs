/*
 * Declares the contracts shared by requests, results and their handles. Results save and load
 * themselves with a cache version. The request kinds describe the body, Invoke is the entry point
 * that returns an IRequestItem, and the retry interface is used by the request workers.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace BrataLio.Xbox.ServiceAccess
{
    public interface IResult
    {
        void Save(Stream s);
        void Load(string version, Stream s);
       
        ErrorInfo Error { get;set;}

        bool HasError { get; }
        
        bool IsSuccessful{ get;}

        string CacheVersion { get; }

        bool IsCanceled { get; set; }
    }

    public interface IResultSerializer<T>
    {
        T Load(Stream s);
        void Save(Stream s, T item);
    }

    /// <summary>
    /// WebRequestWorker sends None as a plain request and every other kind as a POST with the
    /// matching content type.
    /// </summary>
    public enum RequestStreamKind { None, UrlEncoded, MultiPartForm, RawText }

    public interface IRequestBase
    {
        IRequestItem Invoke<T>(Action<IRequestBase, T> callback)
            where T : ResultBase;
        object UserState { get; set; }
        string FriendlyName { get; set; }
        bool IsPromptingRetry { get; set; }
        int AutoRetryCount { get; set; }
        TimeSpan? Timeout { get; set; }
    }
    public interface IWebRequest : IRequestBase { }

    public interface IRetryItem
    {
        string FriendlyName { get; }
        void Retry();
        void Cancel();
    }
   
}
