// Stand-in for the platform's localization helper: reads the .resx strings named after a type from that type's assembly.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace Zenlelio.WELVIREL.PiWeb.Common.Localization
{
	public static class ResourceHelper
	{
		public static string Get(Type type, string key, CultureInfo culture = null)
		{
			var manager = new ResourceManager(type.FullName, type.Assembly);
			return manager.GetString(key, culture ?? CultureInfo.CurrentUICulture)
				?? throw new KeyNotFoundException($"The resource '{key}' of '{type.FullName}' is missing.");
		}

		public static string Get<T>(string key, CultureInfo culture = null) => Get(typeof(T), key, culture);

		public static string Format<T>(string key, params object[] args) => Format<T>(null, key, args);

		public static string Format<T>(CultureInfo culture, string key, params object[] args)
		{
			return string.Format(culture ?? CultureInfo.CurrentCulture, Get<T>(key, culture), args);
		}
	}
}
