/*
 * Attribute carrying a template key string, such as "segment-name" or "tag-list" on fields in this
 * document.
 */
using System;

namespace MIF.Data.Attributes
{
	public class MICellTemplateAttribute : Attribute
	{
		public string TemplateKey { get; }
		public MICellTemplateAttribute(string templatekey)
		{
			TemplateKey = templatekey;
		}
	}
}
