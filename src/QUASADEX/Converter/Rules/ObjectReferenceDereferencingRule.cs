/*
 * Dereferences an object reference by handing the argument and execution context to the shared
 * ObjectReferenceConverter.
 */
using QUASADEX.RuntimeTypes;
using System;
using Common;

namespace QUASADEX.Converter.Rules
{
    public class ObjectReferenceDereferencingRule : ConversionRule
    {
		#region methods
		protected override object OnApply(QUASADEX.IExecutionContext ec, object argument)
		{
			return CommonConverters.ObjectReferenceConverter.FromObjectReference(ec, argument);			
		}
		#endregion
	}
}
