/*
 * Creates conversion templates from a template type, through the shared static Instance or a new
 * instance.
 */
using QUASADEX.Interfaces;
using System;
using System.Collections.Generic;

namespace QUASADEX.Converter.Manager
{
	/// <summary>
	/// The conversion rule manager factory.
	/// </summary>
	public class ConversionRuleManager
	{
		#region static-properties
		static ConversionRuleManager _instance = new ConversionRuleManager();
		public static ConversionRuleManager Instance => _instance;
		#endregion

		#region constructor/destructor
		public ConversionRuleManager()
		{
			_crtmap = new Dictionary<Type, Type>();
		}
		#endregion

		#region methods
		public CompositeCRT CreateTemplate(Type templatetype, object[] parameters)
		{
			// ObjectFactory maps the requested type to the concrete type to build, and no mapping
			// throws; the parameters must fit one of that type's constructors, and the result is
			// cast to CompositeCRT.
			Type mtype = Common.ObjectFactory.TryGetInstanceType(templatetype) ?? throw new ArgumentException("E2060-02: conversion template [" + templatetype.FullName + "] instance missing.");
			CompositeCRT crt = (CompositeCRT)Activator.CreateInstance(mtype, parameters);
			return crt;
		}
		#endregion

		#region private-fields
		private readonly Dictionary<Type, Type> _crtmap;
		#endregion
	}
}
