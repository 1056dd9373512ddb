/*
 * Abstract base for location elements that collect any number of purposes. Subclass grammars call
 * AddPurpose, which appends to the Purposes list created with each instance.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using QUASADEX.Attributes;
using QUASADEX.Serialization;
using Common;

namespace QUASADEX.Commands.Publication.Elements
	{
    public abstract class  NaturalLocationElement : PublicationElement
		{
		#region Public Fields

		/// <summary>
		/// Adds a purpose to the digital asset.
		/// </summary>
		[GeneratorIgnore]
		protected void AddPurpose( object purpose)
			{
			Purposes.Add( purpose );
			}

		public List<object> Purposes = new List<object>();
		#endregion Public Fields
		}
	}
