/*
 * An I/O context that keeps a list of repository locators and adds them to every download request
 * it processes. Locators can be added one at a time, from a sequence, or from a binding source.
 * Each of these methods returns the same context, so calls can be chained.
 */
using System.Collections.Generic;
using Common;
using DORLERIA;
using DORLERIA.Diagnostics;
using DORLERIA.Streams;
using DORLERIA.Streams.IO.Read;

namespace DORLERIA.Streams.IO.Contexts
    {
	/// <summary>
	/// RepositoryReadContext
	/// </summary>

	public class RepositoryReadContext : IoContext
		{		
		#region Public construction

		public RepositoryReadContext
                (
                string    label  = null, 
                IoContext parent = null
                ) : 
                base(label, parent)
			{
			this.Repositories = new RepositoryLocatorList(true);
			}

		#endregion
        #region Public attributes

        public RepositoryLocatorList Repositories  { get; }

        #endregion
		#region Public operations

        public RepositoryReadContext WithRepository(IRepositoryLocator repository) 
            {
            AddRepository(repository);
            return this;
            }

        public RepositoryReadContext WithRepositories(IEnumerable<IRepositoryLocator> repositories)
            {
            // A null sequence adds nothing instead of throwing, and a null binding source below is
            // treated the same way.
            if (repositories is not null)
                {
                foreach(IRepositoryLocator repository in repositories)
                    {
                    AddRepository(repository);                
                    }
                }

            return this;
            }

        public RepositoryReadContext WithRepositoryBindings(IRepositoryBindingSource bs)
            {
            if (bs is not null)
                {
                this.Repositories.AddRange(bs.GetRepositories());
                }

            return this;
            }

        protected override void ProcessDownloadRequest(DownloadRequestEventArgs result) 
            {
            // The base handling runs first, so this context's locators are appended after anything
            // it put into the request.
            base.ProcessDownloadRequest(result);

            result.Repositories.AddRange(Repositories.Locators);
            }
		#endregion
		#region Private operations

        private void AddRepository(IRepositoryLocator repository)
            {
            this.Repositories.Add(repository);
            }

		#endregion
		}
	}
