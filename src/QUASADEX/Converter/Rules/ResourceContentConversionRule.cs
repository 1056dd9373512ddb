/*
 * Turns a resource content specifier into text content by reading the named resource from the
 * resolved assembly.
 */
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.RuntimeTypes;
using Common;
using System;
using System.IO;
using QUASADEX.Commands;

namespace QUASADEX.Converter.Rules
{
    public class ResourceContentConversionRule : ARConversionRule<ResourceContentSpecifier, ContentSpecifier>
    {
		#region methods
		protected override ContentSpecifier OnApplyAR(IExecutionContext ec, ResourceContentSpecifier argument)
		{
			System.Reflection.Assembly assembly = CommonConverters.RuntimeTypeConverter.ConvertToAssembly(ec, argument.Assembly);

			// Stream and reader are both disposed once the whole resource has been read as a
			// string; an explicit content type on the specifier wins, otherwise one is looked up
			// from the resource name's extension.
			using (Stream stream = assembly.GetResourceStream(argument.ResourceName))
			using (StreamReader reader = new StreamReader(stream))
			{
				return new TextContentSpecifier()
				{
					Text = reader.ReadToEnd(),
					ContentType = argument.ContentType ?? ec.Target.GetContentTypeByExtension(argument.ResourceName),

				};
			}
		}
		#endregion
	}
}
