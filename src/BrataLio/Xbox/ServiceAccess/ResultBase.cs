/*
 * Shared state for results: an error, a cancel flag and caching metadata. Save and Load pass
 * through to OnSave and OnLoad, which do nothing unless a subclass overrides them.
 */
using System.IO;
using BrataLio.Xbox.ServiceAccess.Helpers;

namespace BrataLio.Xbox.ServiceAccess
{
    public abstract class ResultBase : IResult
    {
        public ResultBase()
        {
            // Every result starts at cache version "1.0" unless a subclass or caller sets another.
            this.CacheVersion = "1.0";
        }

        public virtual void OnSave(Stream s)
        {
        }

        public virtual void OnLoad(string version, Stream s) 
        {
        }


        #region IResult Members

        public void Save(Stream s)
        {
            this.OnSave(s);
        }

        public void Load(string version, Stream s) 
        {
            this.OnLoad(version, s);
        }

        public bool HasError
        {
            get
            {
                return this.Error != null;
            }
        }

        public bool IsSuccessful
        {
            get
            {
                // A result counts as successful only with no error and no cancel, so a cancelled
                // result with no error is neither successful nor in error.
                return this.Error == null && (!this.IsCanceled) ;
            }
        }

        public ErrorInfo Error
        {
            get;
            set;
        }

        public bool IsCanceled
        {
            get;
            set;
        }

        public string CacheVersion
        {
            get;
            set;
        }

        public bool ShouldCache
        {
            get;
            set;
        }

        #endregion
    }
}
