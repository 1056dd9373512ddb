/*
 * Name-only principal with no key, certificate or key ID, and an untrusted name by default.
 */
using System;

namespace Security.Principals
{
	internal class BasicPrincipal : ISecurityPrincipal, IServiceProvider
	{
		public string KeyID
		{
			get { return null; }
		}
		public string Name { get; private set; }

		public virtual bool IsTrustedName
		{
			get { return false; }
		}

		public bool HasPrivateKey
		{
			get { return false; }
		}

		public ICertificate Certificate
		{
			get { return null; }
		}

        public BasicPrincipal(string name)
		{
			Name = name;
		}

        public object GetProperty(string name)
        {
            throw new NotImplementedException();
        }

		/// <summary>
		/// Returns itself for any type it is assignable to, such as ISecurityPrincipal or object,
		/// and null otherwise; stype must not be null.
		/// </summary>
		public object GetService(Type stype)
		{
			if (stype.IsAssignableFrom(GetType()))
				return this;

			return null;
		}
	}
}
