/*
 * Names a level file by a Guid key with an optional explicit filename. Equality and hashing use
 * only the key, so identifiers that differ only in filename still match.
 */
using System;
using System.Text.RegularExpressions;

using Yuzu;

namespace Match {
    public class LevelIdentifier :
            IEquatable<LevelIdentifier> {
        public static readonly LevelIdentifier Dummy = new LevelIdentifier();

		/// <summary>
		/// Serialized as text under the name "Key"; the setter's new Guid throws on null or
		/// malformed strings.
		/// </summary>
		[YuzuMember("Key")]
		public string KeyReader {
			get { return Key.ToString(); }
			set { Key = new Guid(value); }
		}
		public Guid Key { get; private set; }

		[YuzuMember]
		public string Filename = "";

		public LevelIdentifier(Guid levelKey) {
			Key = levelKey;
		}
		public LevelIdentifier() : this(Guid.Empty) { }

		/// <summary>
		/// A null, empty or whitespace Filename falls back to "&lt;key&gt;.txt".
		/// </summary>
		public string GetFilename() {
			return string.IsNullOrWhiteSpace(Filename)
				? string.Format("{0}.txt", Key)
				: Filename;
		}

		public bool Equals(LevelIdentifier other) {
			return ReferenceEquals(this, other)
				|| !ReferenceEquals(other, null) && Key.Equals(other.Key);
		}

		/// <summary>
		/// Also requires the same runtime type, so a derived instance never equals a base one
		/// through this overload.
		/// </summary>
		public override bool Equals(object other) {
			return !ReferenceEquals(other, null)
				&& GetType() == other.GetType()
				&& Equals(other as LevelIdentifier);
		}

		public override int GetHashCode() {
			return Key.GetHashCode();
		}
	}
}
