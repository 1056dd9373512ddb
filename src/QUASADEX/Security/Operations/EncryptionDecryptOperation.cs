/*
 * Turns an encrypted argument into decrypted content by converting it step by step until it
 * becomes an encapsulated content specifier. Each pass of the loop rewrites the value once: a
 * content specifier becomes an object, a namespace path becomes a handle, a handle becomes a
 * specifier, and an asset identifier is reduced to an encryption result. Any other value ends the
 * loop with an argument exception.
 */
using System;

using QUASADEX.Commands;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Security;
using QUASADEX.Converter.Rules;
using QUASADEX.Interfaces;
using QUASADEX.Operations;

namespace QUASADEX.Security.Operations
{
	internal class EncryptionDecryptOperation : StandardOperation
	{
		private object	_encrypted;

		public EncryptionDecryptOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
		{
		}

		public EncryptionDecryptOperation WithEncryptedContent(object argument)
		{
			_encrypted	= argument;
			return this;
		}

		public object Execute()
		{
			try
			{
				object content	= _encrypted;

				while(true)
				{
					// This test comes first, so an encapsulated specifier leaves the loop before
					// the broader ContentSpecifier test could apply.
					if(content is EncapsulatedContentSpecifier specifier)
					{
						return SecurityConverter.UnEncapsulateContent(EC, specifier);
					}
					if(content is ContentSpecifier)
					{
						content	= ContentConverter.ConvertToObject(EC, content);
					}
					else if(content is NamespacePathSpecifier pathspec)
					{
						content	= NamespaceResolver.ResolveNamespace(EC, pathspec, false);
					}
					else if(content is INamespaceHandle iasset)
					{
						content	= ContentConverter.ConvertToSpecifier(EC, iasset);
					}
					else if(content is IAssetIdentifier iassetid)
					{
						// Extraction is limited to EncryptionResult types, and what it returns
						// goes through the loop again.
						content	= new AssetIdentifierMultiExtractionRule(new[] { typeof(EncryptionResult) }).Apply(EC, iassetid);
					}
					else
					{
						throw new ArgumentException("E2173-44: unable to decrypt [" + content + "].");
					}
				}
			}
			finally
			{

			}
		}
	}
}
