using System;
using QUASADEX.Commands.Catalog;

using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Security.Permissions;
using QUASADEX.StereoTypes;
using Common;
using Security;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace QUASADEX.Security.Abstract
{
	/// <summary>
	/// operation to perform service permission set.
	/// </summary>
	internal abstract class ServicePermissionOperation : StandardOperation
	{
		#region private fields

		private object _subjectargument;
		private object _serviceidentityargument;
		private IPrincipalHandle _serviceidentity;
		private string _subjectkey;

		#endregion

		#region constructors

		/// <summary>
		/// constructs the operation
		/// </summary>
		/// <param name="ec">the execution context.</param>
        /// <param name="journal">the optional journal writer.</param>
		public ServicePermissionOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
		{
		}
		#endregion

        #region protected properties

        /// <summary>
        /// gets the subject key.
        /// </summary>
        protected string SubjectKey
		{
			// The key is validated once and cached, so later SetSubject calls do not change an
			// already computed key.
			get { return _subjectkey ?? (_subjectkey = ValidateSubjectKey()); }
		}

		/// <summary>
		/// gets the service identity.
		/// </summary>
		protected IPrincipalHandle ServiceIdentity
		{
			// The service identity is converted on first access and cached; a null result is not
			// cached, so the conversion is tried again on the next access.
			get { return _serviceidentity ?? (_serviceidentity = SecurityConverter.ConvertToPrincipalHandle(EC, _serviceidentityargument, false, null)); }
		}

		/// <summary>
		/// gets the manager.
		/// </summary>
		protected IServicePermissionManager Manager { get; private set; }
		#endregion

		#region protected methods

		/// <summary>
		/// sets the current manager.
		/// </summary>
		/// <param name="manager">the manager.</param>
		protected void SetManager(IServicePermissionManager manager)
		{
			Manager = manager;
		}

		/// <summary>
		/// sets the subject argument.
		/// </summary>
		/// <param name="argument">the argument.</param>
		protected void SetSubject(object argument)
		{
			_subjectargument = argument;
		}

		/// <summary>
		/// sets the service identity argument to the given value.
		/// </summary>
		/// <param name="argument">the service identity argument.</param>
		protected void SetServiceIdentity(object argument)
		{
			_serviceidentityargument = argument;
		}

		/// <summary>
		/// validates the current subject key.
		/// </summary>
		/// <returns>the subject key.</returns>
		protected string ValidateSubjectKey()
		{
            // A principal handle is reduced to its name and then checked again by the loop, so a
            // handle and a plain string produce the same key.
            string subjectkey = null;
			object serviceid = _subjectargument;
			while (subjectkey == null)
			{
				if (serviceid is string ie)
				{
                    subjectkey = ie;
				}
				else if (serviceid == null)
				{
					// A null subject, or a principal whose name is null, ends here rather than
					// looping forever.
					throw new ArgumentException("E2627-08: service permission subject required.");
				}
				else if (serviceid is IPrincipalHandle ip)
				{
					serviceid = ip.Name;
			    }
		        else
		        {
                    // Any type other than a string or a principal handle is rejected.
                    throw new ArgumentException("E2627-07: service permission subject [" + serviceid + "] was not accepted.");
                }
			}
		    return subjectkey;
		}
		#endregion
	}
}
