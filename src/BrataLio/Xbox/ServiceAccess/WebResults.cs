using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Microsoft.Xbox;

namespace BrataLio.Xbox.ServiceAccess
{
    /// <summary>
    /// Provides support for caching and processing the response of a web request.
    /// </summary>
    /// <remarks>This class should not directly be derived from. Instead, consider
    /// deriving from the <see cref="WebResultBase{TSerializer,T}"/> class.</remarks>
    /// <seealso cref="WebResultBase{TSerializer,T}"/>
    public abstract class WebResultBase : ResultBase 
    {
        /// <summary>
        /// OnSuccess runs only if OnProcess returns without throwing, so a failed parse never marks
        /// the result for caching.
        /// </summary>
        internal void Process(IWebRequest options, WebResponse response)
        {
            OnProcess(options, response);
            OnSuccess();
        }

        /// <summary>
        /// Fake results skip the network entirely but still go through OnSuccess, so they are
        /// cached under the same content rule as real ones.
        /// </summary>
        internal void ProcessFake(IWebRequest options)
        {
            OnProcessFake(options);
            OnSuccess();
        }

        /// <summary>
        /// Not chained to OnSuccess; this hook runs whether the request succeeded or failed.
        /// </summary>
        internal void Completed(IWebRequest options)
        {
            OnCompleted(options);
        }

        /// <summary>
        /// Inheritors can override this method to get notified when the
        /// operation succeeds.  
        /// </summary>
        /// <remarks>Suitable for providing info to the user without going through the sync context</remarks>
        protected virtual void OnSuccess()
        {
        }

        /// <summary>
        /// Inheritors can override this method to get notified when
        /// the operation has been completed, regardless of success or failure.
        /// </summary>
        /// <param name="options"></param>
        protected virtual void OnCompleted(IWebRequest options)
        {
        }

        /// <summary>
        /// Called when the request has completed, and the results
        /// need to be processed.
        /// </summary>
        protected abstract void OnProcess(IWebRequest options, WebResponse response);

        /// <summary>
        /// Default does nothing, leaving Item unset; with no content OnSuccess then turns caching
        /// off.
        /// </summary>
        protected virtual void OnProcessFake(IWebRequest options)
        {
        }
    }

    /// <summary>
    /// Provides support for caching and handling a typed response item
    /// from a web request.
    /// </summary>
    /// <typeparam name="TSerializer">The serialization type to use for serializing the
    /// response object.</typeparam>
    /// <typeparam name="T">The type of the deserialized response object</typeparam>
    /// <seealso cref="IResultSerializer{T}"/>
    public abstract class WebResultBase<TSerializer, T> : WebResultBase
        where TSerializer : IResultSerializer<T>
    {
        public T Item { get; set; }

        /// <summary>
        /// Called when the request has completed, this deserializes the results from the
        /// web response using the serialization type <see cref="TSerializer"/>
        /// </summary>
        protected override void OnProcess(IWebRequest options, WebResponse response)
        {
            // Disposing the stream here releases the response body once deserialization finishes,
            // even when it throws.
            using (Stream s = response.GetResponseStream())
            {
                // A fresh serializer per call; TSerializer needs a public parameterless
                // constructor for Activator.CreateInstance.
                IResultSerializer<T> serializer = Activator.CreateInstance<TSerializer>();
                Item = serializer.Load(s);
                // Only null is rejected here; an empty list still counts as a parsed response and
                // is simply not cached later.
                if (Item == null)
                {
                    throw new Exception("Failed to parse response");
                }
            }
        }

        /// <summary>
        /// The version argument is not consulted; any cached stream is read with the current
        /// serializer.
        /// </summary>
        public override void OnLoad(string version, Stream s)
        {
            IResultSerializer<T> serializer = Activator.CreateInstance<TSerializer>();
            Item = serializer.Load(s);
            
            // Stricter than OnProcess: a cached entry that loads as null or empty is treated as
            // unusable rather than served.
            if (!HasContent())
            {
                throw new Exception("Loaded item does not have any content");
            }
        }

        public override void OnSave(Stream s)
        {
            IResultSerializer<T> serializer = Activator.CreateInstance<TSerializer>();
            serializer.Save(s, Item);
        }

        /// <summary>
        /// Determines whether or not the data should be cached.  This only
        /// happens if this is a cache result.
        /// </summary>
        protected override void OnSuccess()
        {
            // if enabled, cache only if we have content.  If we're not enabled,
            // making sure we cache isn't going to help.
            if( CacheManager.IsEnabled )
            {
                // Empty collections are never cached, so the next request goes back to the service
                // instead of replaying "no data".
                ShouldCache = HasContent();
            }
            else
            {
                ShouldCache = false;
            }
        }

        /// <summary>
        /// Null means no content; an IList needs Count above zero; any other enumerable needs at
        /// least one element; every other non-null value counts as content.
        /// </summary>
        protected bool HasContent()
        {
            bool hasContent = false;

            if (Item != null)
            {
                hasContent = true;

                // IList is checked first so Count can be used without enumerating.
                if (Item is IList)
                {
                    if (((IList)Item).Count == 0)
                    {
                        hasContent = false;
                    }
                }
                else if(Item is IEnumerable)
                {
                    IEnumerable enumerableItem = (IEnumerable) Item;
                    IEnumerator enumerator = enumerableItem.GetEnumerator();
                    if (enumerator != null)
                    {
                        // Reset on a freshly obtained enumerator is redundant for most
                        // collections, and iterator-based enumerators throw NotSupportedException
                        // from it.
                        enumerator.Reset();
                        // Only one MoveNext call is made, so a lazy sequence is evaluated just far
                        // enough to see a first element.
                        hasContent = enumerator.MoveNext();
                    }
                    else
                    {
                        hasContent = false;
                    }
                }
            }

            return hasContent;
        }
    }

    /// <summary>
    /// Use this for web requests that use the <see cref="XmlSerializer"/>
    /// for serializing the results.  This is the main case.
    /// </summary>
    public class WebXmlResult<T> : WebResultBase<XmlResultSerializer<T>, T>
    {
        
    }

    /// <summary>
    /// Derive from this class for web results that use the
    /// <see cref="JsonResultSerializer{T}"/> serializer class for serializing
    /// the results.
    /// </summary>
    /// <typeparam name="T">The type that the response is in</typeparam>
    public class WebJsonResult<T> : WebResultBase<JsonResultSerializer<T>, T>
    {
    }
}
