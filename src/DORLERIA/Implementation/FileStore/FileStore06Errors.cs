/*
 * Collects errors passed to `ReportError` in a locked list and exposes them through `Error`: null
 * when there are none, the single exception when there is one, and an `AggregateException`
 * wrapping all of them when there are more.
 */
namespace DORLERIA.Implementation.FileStore
    {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using Common.Diagnostics;

    public abstract class FileStore06Errors
        : FileStore05Writing
        {
        /// <summary>
        /// Also used as the lock object, so adding and reading never overlap.
        /// </summary>
        readonly List<Exception> _errors;

        public Exception Error
            {
            [DebuggerHidden]
            get { return this.GetError(); }
            }

        public FileStore06Errors()
            {
            this._errors = new List<Exception>();
            }

        /// <summary>
        /// Sealed so every subclass reports into the same list.
        /// </summary>
        protected sealed override void ReportError( Exception error )
            {
            lock( this._errors )
                {
                this._errors.Add( error );
                }
            }

        private Exception GetError()
            {
            Exception result;
            lock( this._errors )
                {
                if( this._errors.Count == 0 )
                    {
                    result = null;
                    }
                else if( 1 == this._errors.Count )
                    {
                    result = this._errors.First();
                    }
                else
                    {
                    // For example, two reported errors yield an `AggregateException` with both as
                    // inner exceptions; the list is not cleared by reading it.
                    result = new AggregateException( "E3621-06: publication file store loading failed.", this._errors );
                    }
                }
            return result;
            }

        }
    }
