using System;

namespace FENREREN.Core.Storage
{
	/// <summary>
	/// SkipSerialization attribute. Fields or properties marked with this attribute are not serialized.
	/// </summary>
	[AttributeUsage (AttributeTargets.Field | AttributeTargets.Property, AllowMultiple=false)]
	internal class SkipSerializationAttribute : Attribute
	{
	}
}
