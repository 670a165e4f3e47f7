using System;

namespace FENREREN.Core.Utils
{
	/// <summary>
	/// Lifecycle listener attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	internal class LifecycleListenerAttribute: Attribute { }
}
