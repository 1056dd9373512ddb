/*
 * A base for service credentials whose catalog anchor is a credential keyword built from the
 * owner's name and the subclass's Service and Instance. The anchor is built lazily on first read
 * and then cached. Invalidate discards the cached value so the next read rebuilds it. The
 * constructor calls Invalidate to set up the first one.
 */
using System;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Publication;
using QUASADEX.Interfaces;
using QUASADEX.Serialization;

namespace QUASADEX.Security.Credentials
{
	/// <summary> Base class for service credentials. </summary>
	internal abstract class ServiceCredentialObject : PrincipalCredentialObject, IServiceCredentialObject
	{
		private Lazy<IQualifier> _cataloganchor;

		protected abstract string Instance { get; }

		public override IQualifier CatalogAnchor
		{
			get { return _cataloganchor.Value; }
		}

		string IServiceCredentialObject.Instance
		{
			get { return Instance; }
		}

		public ServiceCredentialObject(IPrincipalHandle owner, IExecutionTarget target) : base(owner, target)
		{
			Invalidate();
		}

		public override string ToString()
		{
			return GetType().Name + "(" + Target.TargetIdentifier.To7String() + ", " + ID + ")";
		}

		protected void Invalidate()
		{
			// Deferring through Lazy means the abstract Instance and Service are not read during
			// the base constructor, before the subclass has set its fields.
			_cataloganchor = new Lazy<IQualifier>(CreateCatalogAnchor);
		}

		private IQualifier CreateCatalogAnchor()
		{
			return QUASADEX.Converter.CommonConverters.QualifierFactory.CreateCredentialKeyword(
				Owner.Name, Service, Instance);
		}
	}
}
