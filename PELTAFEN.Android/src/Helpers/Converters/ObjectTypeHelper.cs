/*
 * Reflection helper that reads a managed object from a Java object's "Instance" property, plus a
 * wrapper that holds one value in a Java.Lang.Object.
 */
using System;
using System.Reflection;

namespace PELTAFEN.Android.Helpers.Converters
{
	public static class ObjectTypeHelper
	{
		public static T Cast<T>(this Java.Lang.Object obj) where T : class
		{
			var propInfo = obj.GetType().GetProperty("Instance");
			// Returns null when the runtime type has no Instance property or its value is not a T.
			return propInfo == null ? null : propInfo.GetValue(obj, null) as T;
		}
	}

	public class JavaObjectWrapper<T> : Java.Lang.Object
	{
		public T Obj { get; set; }
	}
}
