namespace QUASADEX.Extensions
{
	using System;
	using QUASADEX.Converter;
	using static QUASADEX.Converter.CommonConverters;
	using QUASADEX.Converter.Manager;
	using QUASADEX.Interfaces;

	/// <summary>
	/// Provides extensions that utilize the conversion constrainer.
	/// </summary>
	public static class IExecutionContextConversionExtensions
	{
		/// <summary>
		/// Gets the conversion rule from the execution context.
		/// </summary>
		/// <param name="ec">The execution context.</param>
		/// <param name="keytype">The key type of the rule.</param>
		/// <param name="p">The param.</param>
		/// <returns>The composite conversion rule.</returns>
		public static IConversionRule GetConversionRule(this IExecutionContext ec, Type keytype, params object[] p)
		{
			// The rule comes from the shared ConversionRuleManager instance, built from the key
			// type and the parameters.
			return ConversionRuleManager.Instance.CreateCompositeRule(keytype, p);
		}
	}
}
