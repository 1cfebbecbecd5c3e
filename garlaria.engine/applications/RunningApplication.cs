/*
 * Base for a platform-specific view of one running process. Subclasses supply loaders for the
 * description, image and 64-bit flag. The matching properties call a loader on first access and
 * cache any non-null result in the protected fields, so later reads skip the loader.
 */
using garlaria.engine.monitors.process;

namespace garlaria.engine.applications
{
    public abstract class RunningApplication
    {
        protected string _description;
        protected string _image;
        /// <summary>
        /// Nullable so that a cached false can be told apart from a flag not yet loaded.
        /// </summary>
        protected bool? _is64Bit;
        
        public abstract string LoadImage();
        public abstract string LoadDescription();
        public abstract bool Load64BitFlag();

        public RunningApplication(ProcessInfo process)
        {
            this.Process = process;
        }
        
        /// <summary>
        /// The process snapshot this view wraps; subclasses read its id, file name and full path.
        /// </summary>
        public ProcessInfo Process { get; protected set; }

        public string Description
        {
            get
            {
                if (this._description == null)
                {
                    this._description = this.LoadDescription();
                }

                return this._description;
            }
        }

        public string Image
        {
            get
            {
                if (this._image == null)
                {
                    this._image = this.LoadImage();
                }

                return this._image;
            }
        }

        public bool Is64Bit
        {
            get
            {
                if (!this._is64Bit.HasValue)
                {
                    this._is64Bit = this.Load64BitFlag();
                }

                return this._is64Bit.Value;
            }
        }

        /// <summary>
        /// Set by the platform subclass constructors; the properties for the other platform stay
        /// null.
        /// </summary>
        public string OsxAppName { get; set; } = null;
            
        public string OsxProcess { get; set; } = null;

        public string Windows32BitExecutable { get; set; } = null;
        
        public string Windows64BitExecutable { get; set; } = null;
    }
}
