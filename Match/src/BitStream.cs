/*
 * Packs and unpacks values as single bits, least significant bit first, over a growable BitArray
 * with one shared cursor for both reading and writing. Each reader must be called in the same
 * order and with the same widths as the writer that made the stream, because no value carries a
 * marker of where it ends.
 */
using System.Collections;

namespace Match
{
	public class BitStream
	{
		private BitArray bits;
		private int offset;

		public BitStream(int initialCapacity)
		{
			bits = new BitArray(initialCapacity);
		}

		public BitStream(byte[] bytes)
		{
			bits = new BitArray(bytes);
		}

		public byte[] GetBytes()
		{
			// Truncates to the bits written so far, dropping the doubling slack; the byte count
			// rounds up, so 10 bits need 2 bytes.
			bits.Length = offset;
			var result = new byte[(bits.Length + 7) / 8];
			bits.CopyTo(result, 0);
			return result;
		}

		public bool ReadBool()
		{
			return bits[offset++];
		}

		public void WriteBool(bool value)
		{
			if (offset >= bits.Length) {
				// Grows to twice the needed size so that sequential writes rarely resize: at
				// offset 8 the length becomes 18.
				bits.Length = (offset + 1) * 2;
			}
			bits[offset++] = value;
		}

		public int ReadInt(int numBits)
		{
			var result = 0;
			// Bit i of the result comes from the i-th bit read, matching the order WriteInt uses.
			for (var i = 0; i < numBits; i++) {
				if (ReadBool()) {
					result = result | (1 << i);
				}
			}
			return result;
		}

		public void WriteInt(int value, int numBits)
		{
			for (var i = 0; i < numBits; i++) {
				WriteBool((value & (1 << i)) != 0);
			}
		}

		/// <summary>
		/// 0 and 1 take 2 bits, 2..8 take 4 bits (code 0..6), and 9 and up take 12 bits (code 7,
		/// then value-9 in 8 bits); for example, 20 writes true, 7, 11.
		/// </summary>
		public void WriteDimension(int value)
		{
			if (value == 0 || value == 1) {
				WriteBool(false);
				WriteBool(value == 1);
			} else {
				WriteBool(true);
				if (value < 9) {
					WriteInt(value - 2, 3);
				} else {
					WriteInt(7, 3);
					WriteInt(value - 9, 8);
				}
			}
		}

		public int ReadDimension()
		{
			if (!ReadBool()) {
				return ReadBool() ? 1 : 0;
			}
			var value = ReadInt(3);
			if (value < 7) {
				return value + 2;
			}
			return ReadInt(8) + 9;
		}

		public void Write012(int value)
		{
			if (value == 0) {
				WriteBool(false);
			} else {
				WriteBool(true);
				WriteBool(value == 2);
			}
		}

		public int Read012()
		{
			return ReadBool() ? (ReadBool() ? 2 : 1) : 0;
		}

		/// <summary>
		/// Encodes a value in 0..max as 2-bit chunks where code 3 means "add 3 and continue" while
		/// more than 3 remains. The last step uses 1 bit for max 1 or Write012 for max 2. For value
		/// 5 and max 7, it writes 3, and then with value 2 and max 4 it writes 2.
		/// </summary>
		public void WriteFlexible(int value, int max)
		{
			while (max > 0) {
				if (max == 1) {
					WriteBool(value == 1);
					break;
				}
				if (max == 2) {
					Write012(value);
					break;
				}
				if (max == 3 || value < 3) {
					WriteInt(value, 2);
					break;
				}
				// max > 3
				WriteInt(3, 2);
				value -= 3;
				max -= 3;
			}
		}

		public int ReadFlexible(int max)
		{
			var result = 0;
			while (max > 0) {
				if (max == 1) {
					return result + (ReadBool() ? 1 : 0);
				}
				if (max == 2) {
					return result + Read012();
				}
				var value = ReadInt(2);
				if (max == 3 || value < 3) {
					return result + value;
				}
				result += 3;
				max -= 3;
			}
			return result;
		}
	}
}
