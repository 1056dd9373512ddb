/*
 * Holds the settings shared by catalog searches and turns raw arguments into usable values on
 * demand. The setters only store arguments; the qualifier and pagination are converted by Lazy
 * holders on first read, and the accepted content types are cached in a field that SetParameters
 * and SetAcceptContentType clear. Since those Lazy holders are built once, the setters for
 * qualifier, limit, offset and pagination must be called before Qualifier, ResultCountLimit or
 * ResultSkipOffset is first read.
 */
namespace QUASADEX.Catalog.Operations
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using QUASADEX.Catalog.Abstract;
	using QUASADEX.Commands.Catalog;
	using QUASADEX.Commands.Database.Parameters;
	using QUASADEX.Commands.Storage;
	using QUASADEX.ContentTypes;
	using QUASADEX.Interfaces;
	using Common;
	using global::Security;

	/// <summary>
	/// Represents common information for search operation.
	/// </summary>

	public abstract class CatalogSearchCommonOperation : CatalogOperation
	{
		/// <summary>
		/// Gets parameters to search for catalog repository.
		/// </summary>

		public CatalogSearchParameters Parameters => _parameters;

		public bool HasQualifier => _argumentqualifier != null;
		public IQualifier Qualifier => _qualifier.Value;
		/// <summary>
		/// Rebuilt only when the cache has been cleared; otherwise the same set is returned.
		/// </summary>
		public ContentTypeSet AcceptContentTypes => ValidateAcceptContentTypes();
		public virtual int DefaultResultCountLimit => 3;
		protected RecordSetPaginationParameters Pagination => _pagination.Value;
		public int ResultSkipOffset => Pagination.Skip;
		/// <summary>
		/// Top and Skip come from ValidatePagination, which fills in defaults and converts the
		/// stored arguments.
		/// </summary>
		public int ResultCountLimit => Pagination.Top;
		protected virtual bool UseDefaultPagination => true;

		public CatalogSearchCommonOperation(IExecutionContext ec, QUASADEX.Operations.OperationJournalWriter journal) : base(ec, journal)
		{
			_acceptsignerkeys       = new HashSet<string>();
			_parameters             = new CatalogSearchParameters();
			_additionalcontenttypes = new ContentTypeSet();
			_qualifier  = new Lazy<IQualifier>(ValidateQualifier);
			_pagination = new Lazy<RecordSetPaginationParameters>(ValidatePagination);
		}

		protected void Trace(string message, params object[] data)
		{
			if (ShowVerbose) Log.CreateDebug().WithHeader(
				"[{0,-30}] {1}", this, message
			).WithData(data).Submit();
		}

		/// <summary>
		/// Replaces the whole parameter object, so signers added earlier through SetAcceptSigners
		/// are lost; the content-type cache is cleared because it merges Parameters.ContentTypes.
		/// </summary>
		public void SetParameters(CatalogSearchParameters p)
		{
			_parameters = p;
			_acceptcontenttypes = null;
		}

		public void SetQualifier(IQualifier argument)
        {
			// Only stored here; conversion waits for the first read of Qualifier.
			_argumentqualifier = argument;
        }

		public void SetAcceptSigners(IEnumerable<object> arguments)
		{
			// A null sequence is ignored; a refused argument throws after earlier ones have
			// already been added.
			if (arguments == null) return;

			foreach (var a in arguments)
            {
				var g = SecurityConverter.ConvertToGroup(EC, a);

                if (g is ISecurityPrincipal p)
                {
					_parameters.AddAcceptSigner(p);
                }
				else if (g is IGroupHandleWithName n)
                {
					_parameters.AddAcceptSigner(n);
                }
				else throw new ArgumentException(
					"E2860-09: catalog search signer argument [" + g + "] was not accepted."
				);
			}
		}

		public void SetAcceptContentType(object argument)
        {
			_additionalcontenttypes.Add(ContentTypeConverter.ConvertToClass(EC, argument));
			_acceptcontenttypes = null;
        }

		public void SetResultCountLimit(object argument)
		{
			_argumenttop = argument;
		}

		public void SetResultSkipOffset(object argument)
		{
			_argumentskip = argument;
		}

		public void SetSearchDirection(object argument)
		{
			// A string or bool ends the loop; any other value is converted to a string and
			// retried, and null does nothing. For example, "Backward" is lowered and sets Forward
			// to false.
			while (argument != null)
			{
				if (argument is string s)
				{
					switch (s.ToLower())
					{
						case "forward":  Parameters.Forward = true;  break;
						case "backward": Parameters.Forward = false; break;

						default: throw new ArgumentException(
							"E2571-02: search direction argument " +
							s.Quote() + " was not accepted.");
					}

					return;
				}
                else if (argument is bool b)
				{
					Parameters.Forward = b; return;
				}
                else argument = ExpressionConverter.ConvertToString(EC, argument);
			}
		}

		public void SetPagination(RecordSetPaginationParameters argument)
		{
			_argumentpagination = argument;
		}
        
		protected virtual IQualifier ValidateQualifier()
		{
			if (_argumentqualifier == null)
			{
				throw new ArgumentException(
					"E2062-05: catalog search argument required."
				);
			}

			// The argument is translated to a qualifier and its variables are evaluated before
			// use.
			var q = QualifierConverter.TranslateToQualifier(EC, _argumentqualifier);

			return QualifierConverter.EvaluateVariables(EC, q);
		}

		private ContentTypeSet ValidateAcceptContentTypes()
        {
			if (_acceptcontenttypes == null)
            {
				// Starts from the separately added types and then merges the types named in
				// Parameters.
				_acceptcontenttypes = new ContentTypeSet(_additionalcontenttypes);

				if (Parameters.ContentTypes.Any())
                {
					_acceptcontenttypes.Add(ContentTypeConverter.ConvertToClassList(EC, Parameters.ContentTypes));
				}
			}

			return _acceptcontenttypes;
        }

		private RecordSetPaginationParameters ValidatePagination()
		{
			var p = _argumentpagination;

			// A default page is made when defaults are on or a limit or offset was given; for
			// example, with no arguments Top becomes DefaultResultCountLimit (3) and Skip 0, and a
			// limit of "10" then sets Top to 10.
			if (p == null && (UseDefaultPagination || _argumenttop != null || _argumentskip != null))
			{
				p = new RecordSetPaginationParameters();
				p.Top = DefaultResultCountLimit;
				p.Skip = 0;
			}

			if (p != null)
			{
				// When a pagination object was passed in, the limit and offset are written into
				// that same object.
				if (_argumenttop != null)
				{
					p.Top = ExpressionConverter.ConvertToInt32(EC, _argumenttop);
				}

				if (_argumentskip != null)
				{
					p.Skip = ExpressionConverter.ConvertToInt32(EC, _argumentskip);
				}

				// A limit that converts to zero or less falls back to the default, so Top stays at
				// least 1 whenever pagination exists.
				if (p.Top < 1) p.Top = DefaultResultCountLimit;
			}

			return p;
		}

		protected void SetNotBefore(object argument)
		{
			// NotBefore is a strict lower bound in the provider search, which drops items updated
			// at or before it.
			Parameters.NotBefore = DateTimeConverter.ConvertToDateTime(argument, true);
		}

		protected void SetNotAfter(object argument)
		{
			Parameters.NotAfter = DateTimeConverter.ConvertToDateTime(argument, true);
		}

		private CatalogSearchParameters _parameters;
		private readonly HashSet<string> _acceptsignerkeys;
		private ContentTypeSet _acceptcontenttypes;
		private readonly ContentTypeSet _additionalcontenttypes;
		private readonly Lazy<IQualifier> _qualifier;
		private object _argumentqualifier;
		private RecordSetPaginationParameters _argumentpagination;
		private object _argumenttop;
		private object _argumentskip;
		private Lazy<RecordSetPaginationParameters> _pagination;
	}
}
