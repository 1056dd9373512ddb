/*
 * Marker attribute without members, placed on MIComponent.TypeIdentifier and
 * MIProcess.CommandLine.
 */
using System;

namespace MIF.Data.Attributes
{
	public class MIColumnHiddenAttribute : Attribute
	{
	}
}
