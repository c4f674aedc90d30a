// Stand-in for the platform's Common helpers the in-memory library uses: null-tolerant sequences, dictionary look-up, file system path types, password hashes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Zenlelio.WELVIREL.PiWeb.Common.Extensions
{
	public static class NullTolerantEnumerableExtensions
	{
		public static IEnumerable<T> OrEmpty<T>(this IEnumerable<T> source) => source ?? Enumerable.Empty<T>();

		public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	public static class DictionaryExtensions
	{
		/// <summary>The value for the key, or the default when the key is absent.</summary>
		public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) => dictionary.TryGetValue(key, out var value) ? value : default;
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Common.IO.Interop
{
	public enum PathType { Local, Network }

	public static class FileSystemHelper
	{
		/// <summary>A UNC path (\\server\share or //server/share) is on the network.</summary>
		public static PathType GetPathType(string path) => path != null && (path.StartsWith(@"\\") || path.StartsWith("//")) ? PathType.Network : PathType.Local;
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Common.Strings
{
	public static class StringHashTools
	{
		/// <summary>The SHA-1 of the UTF-8 text, as hex digits.</summary>
		public static string ComputeSHA1BinHex(string text)
		{
			using (var sha1 = SHA1.Create())
				return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")).Select(b => b.ToString("X2")));
		}
	}
}
