/*
 * Parses NBT text in a JSON-like form into an NBTTagCompound by recursive descent over one string.
 * Parse makes a strict Reader and calls ReadRoot. ReadValue dispatches on the next character to
 * ReadCompound, ReadList, ReadString, or a bare token handed to ParseNumber, and the compound and
 * list readers call ReadValue for each element. All readers share the cursor _pos, and Peek skips
 * whitespace before looking. ReadList turns a single-type list into an int, byte or long array
 * tag, using the _plainLong flag that ReadValue leaves after a number. Errors throw NBTException
 * carrying the string and the cursor position.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SilverNBTLibrary.Serialization
{
	/// <summary>
	/// JSON形式の文字列を厳密に構文解析してNBTTagCompoundに変換します (JsonEngine.Accurate)
	/// </summary>
	public static class ColoredJsonToNBT
	{
		/// <summary>
		/// JSON形式の文字列を構文解析します。書式の誤りはNBTExceptionになります
		/// </summary>
		/// <param name="json">JSONの文字列</param>
		/// <returns>ルートのNBTTagCompound</returns>
		public static NBTTagCompound Parse(string json)
		{
			// false selects strict mode: a bare token that isn't a number throws instead of
			// becoming a string.
			return new Reader(json, false).ReadRoot();
		}

		/// <summary>
		/// 数値の書式: 符号、整数部、小数部、指数部、型の接尾辞
		/// </summary>
		private static readonly Regex NumberPattern = new Regex(
			@"^[-+]?(\d+(\.\d*)?|\.\d+)([eE][-+]?\d+)?([bBsSlLfFdD])?$");

		/// <summary>
		/// 文字列を先頭から読み進める構文解析器です。fuzzyのときは読めない値を文字列として読みます
		/// </summary>
		internal class Reader
		{
			private readonly string _str;
			private readonly bool _fuzzy;
			/// <summary>
			/// Index of the next unread character.
			/// </summary>
			private int _pos;
			// The last number read was a suffix-less integer beyond an int.
			private bool _plainLong;

			internal Reader(string str, bool fuzzy)
			{
				_str = str;
				_fuzzy = fuzzy;
			}

			internal NBTTagCompound ReadRoot()
			{
				SkipWhitespace();
				// A named root is written as key:{...}.
				string name = Peek() == '{' ? "" : ReadKey();
				NBTTagCompound root = ReadCompound();
				root.Name = name;
				SkipWhitespace();
				// Anything but whitespace after the root's closing brace is an error, so "{}x"
				// fails.
				if (_pos < _str.Length)
				{
					throw Error("Unexpected text after the root compound");
				}
				return root;
			}

			private NBTException Error(string message)
			{
				return new NBTException(message, _str, _pos);
			}

			private void SkipWhitespace()
			{
				while (_pos < _str.Length && char.IsWhiteSpace(_str[_pos]))
				{
					_pos++;
				}
			}

			private char Peek()
			{
				SkipWhitespace();
				// Returns '\0' at the end of input, which matches none of the characters the
				// callers test for.
				return _pos < _str.Length ? _str[_pos] : '\0';
			}

			private void Expect(char c)
			{
				if (Peek() != c)
				{
					throw Error("'" + c + "' expected");
				}
				_pos++;
			}

			private string ReadKey()
			{
				string key;
				char c = Peek();
				// A quoted key may hold any character; a bare key ends at the first character
				// IsKeyChar rejects.
				if (c == '"' || c == '\'')
				{
					key = ReadString();
				}
				else
				{
					int start = _pos;
					while (_pos < _str.Length && JsonOptions.IsKeyChar(_str[_pos]))
					{
						_pos++;
					}
					// No key characters at all, as at a ':', is an error rather than an empty key.
					if (_pos == start)
					{
						throw Error("Key expected");
					}
					key = _str.Substring(start, _pos - start);
				}
				Expect(':');
				return key;
			}

			private NBTTagCompound ReadCompound()
			{
				Expect('{');
				var compound = new NBTTagCompound();
				// {} is handled before the loop, because the loop requires a key.
				if (Peek() == '}')
				{
					_pos++;
					return compound;
				}
				while (true)
				{
					string key = ReadKey();
					compound.Add(key, ReadValue());
					if (Peek() == ',')
					{
						_pos++;
						continue;
					}
					Expect('}');
					return compound;
				}
			}

			private NBTBase ReadList()
			{
				Expect('[');
				var items = new List<NBTBase>();
				bool plainLong = false;
				if (Peek() == ']')
				{
					_pos++;
					// [] gives a plain NBTTagList, never an array tag.
					return new NBTTagList();
				}
				while (true)
				{
					// Lets [0:7b,1:8b], written with UseArrayIndex, read the same as [7b,8b].
					SkipIndex();
					items.Add(ReadValue());
					// Read right after each ReadValue, so any item that was a suffix-less long
					// sets plainLong.
					plainLong |= _plainLong;
					if (Peek() == ',')
					{
						_pos++;
						continue;
					}
					Expect(']');
					break;
				}

				// All ints make an int array and all bytes a byte array, as the array tags write them.
				// Suffix-less integers, one of them beyond an int, make a long array.
				if (plainLong && items.TrueForAll(t => t is NBTTagInt || t is NBTTagLong))
				{
					// [1, 3000000000] has a plain long and only integer items, so it becomes a
					// long array. [1, 3000000000l] has no plain long and fails below as mixed
					// types (ids 3 and 4).
					return new NBTTagLongArray(items.ConvertAll(t => t is NBTTagInt ? ((NBTTagInt)t).Value : ((NBTTagLong)t).Value).ToArray());
				}
				// items holds at least one element here, since [] returned early.
				byte id = items[0].GetId();
				if (items.Exists(t => t.GetId() != id))
				{
					throw Error("List elements of different types");
				}
				// NBT type 3 is int and 1 is byte, so [1,2] becomes an NBTTagIntArray and [1b,2b]
				// an NBTTagByteArray; such lists never come back as an NBTTagList.
				if (id == 3)
				{
					return new NBTTagIntArray(items.ConvertAll(t => ((NBTTagInt)t).Value).ToArray());
				}
				if (id == 1)
				{
					return new NBTTagByteArray(items.ConvertAll(t => ((NBTTagByte)t).Value).ToArray());
				}
				var list = new NBTTagList() { ListTagType = id };
				foreach (NBTBase tag in items)
				{
					list.Add(tag);
				}
				return list;
			}

			/// <summary>
			/// UseArrayIndexで書かれた "0:" のような添字を読み飛ばします
			/// </summary>
			private void SkipIndex()
			{
				SkipWhitespace();
				// Looks ahead with p and moves _pos only when digits and optional whitespace end
				// in ':', so a plain value such as 12 stays to be read.
				int p = _pos;
				while (p < _str.Length && char.IsDigit(_str[p]))
				{
					p++;
				}
				if (p == _pos)
				{
					return;
				}
				while (p < _str.Length && char.IsWhiteSpace(_str[p]))
				{
					p++;
				}
				if (p < _str.Length && _str[p] == ':')
				{
					_pos = p + 1;
				}
			}

			private string ReadString()
			{
				// Called with _pos on the opening quote; only that same character closes the
				// string, so a single quote needs no escape inside double quotes.
				char quote = _str[_pos++];
				var sb = new StringBuilder();
				while (_pos < _str.Length)
				{
					char c = _str[_pos++];
					if (c == quote)
					{
						return sb.ToString();
					}
					// A backslash takes the next character literally: \" gives " and \n gives n,
					// not a newline.
					if (c == '\\' && _pos < _str.Length)
					{
						c = _str[_pos++];
					}
					sb.Append(c);
				}
				throw Error("Unterminated string");
			}

			private NBTBase ReadValue()
			{
				char c = Peek();
				if (c == '{')
				{
					return ReadCompound();
				}
				if (c == '[')
				{
					return ReadList();
				}
				if (c == '"' || c == '\'')
				{
					return new NBTTagString("", ReadString());
				}

				int start = _pos;
				// A bare token runs to the next ',', '}' or ']' without regard to quotes or
				// nesting, then is trimmed, so "1b }" yields "1b".
				while (_pos < _str.Length && _str[_pos] != ',' && _str[_pos] != '}' && _str[_pos] != ']')
				{
					_pos++;
				}
				string token = _str.Substring(start, _pos - start).Trim();
				NBTBase number = ParseNumber(token);
				// A long whose last character is a digit came from the suffix-less path, as
				// "3000000000"; "5l" ends in 'l' and doesn't count. For a null result, the is-test
				// fails first, so an empty token is never indexed.
				_plainLong = number is NBTTagLong && char.IsDigit(token[token.Length - 1]);
				if (number != null)
				{
					return number;
				}
				if (_fuzzy && token.Length > 0)
				{
					return new NBTTagString("", token);
				}
				// Moves back to the token's start so the error reports where the bad value begins.
				_pos = start;
				throw Error(token.Length > 0 ? "Unknown value '" + token + "'" : "Value expected");
			}

			/// <summary>
			/// 数値を接尾辞の型で読みます。数値でなければnullを返します
			/// </summary>
			private static NBTBase ParseNumber(string token)
			{
				Match m = NumberPattern.Match(token);
				if (!m.Success)
				{
					return null;
				}
				CultureInfo inv = CultureInfo.InvariantCulture;
				// Group 4 is the optional suffix, lower-cased so 1B and 1b both make a byte.
				string suffix = m.Groups[4].Value.ToLowerInvariant();
				string digits = suffix.Length > 0 ? token.Substring(0, token.Length - 1) : token;
				sbyte b; short s; int i; long l; float f; double d;
				switch (suffix)
				{
					case "b":
						// A value out of the suffix type's range, such as 200b, or a decimal such
						// as 1.5b, fails TryParse and gives null rather than wrapping.
						return sbyte.TryParse(digits, NumberStyles.Integer, inv, out b) ? new NBTTagByte("", b) : null;
					case "s":
						return short.TryParse(digits, NumberStyles.Integer, inv, out s) ? new NBTTagShort("", s) : null;
					case "l":
						return long.TryParse(digits, NumberStyles.Integer, inv, out l) ? new NBTTagLong("", l) : null;
					case "f":
						return float.TryParse(digits, NumberStyles.Float, inv, out f) ? new NBTTagFloat("", f) : null;
					case "d":
						return double.TryParse(digits, NumberStyles.Float, inv, out d) ? new NBTTagDouble("", d) : null;
				}
				// Without a suffix, a decimal point or an exponent makes a double, else an int, or a
				// long where the value doesn't fit in an int.
				if (digits.IndexOfAny(new[] { '.', 'e', 'E' }) >= 0)
				{
					// 1e3 becomes the double 1000.
					return double.TryParse(digits, NumberStyles.Float, inv, out d) ? new NBTTagDouble("", d) : null;
				}
				// 2147483647 stays an int, while 2147483648 falls through to a long.
				if (int.TryParse(digits, NumberStyles.Integer, inv, out i))
				{
					return new NBTTagInt("", i);
				}
				// A value beyond long as well, such as 10000000000000000000, gives null.
				return long.TryParse(digits, NumberStyles.Integer, inv, out l) ? new NBTTagLong("", l) : null;
			}
		}
	}
}
