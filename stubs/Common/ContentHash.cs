// Stand-in for the platform's content hash (Common.Security.Cryptography).
using System;
using System.Linq;
using System.Security.Cryptography;

namespace Zenlelio.WELVIREL.PiWeb.Common.Security.Cryptography
{
	public sealed class ContentHash : IEquatable<ContentHash>
	{
		private readonly byte[] _Hash;

		private ContentHash(byte[] hash)
		{
			_Hash = hash;
		}

		public static ContentHash MakeMd5Hash(byte[] content)
		{
			using (var md5 = MD5.Create())
				return new ContentHash(md5.ComputeHash(content ?? new byte[0]));
		}

		public bool Equals(ContentHash other) => other != null && _Hash.SequenceEqual(other._Hash);

		public override bool Equals(object obj) => Equals(obj as ContentHash);

		public override int GetHashCode() => BitConverter.ToInt32(_Hash, 0);

		public override string ToString() => string.Concat(_Hash.Select(b => b.ToString("x2")));
	}
}
