/*
 * Holds the formatting choices for writing NBT as JSON-like text: whether list items get an index
 * prefix, and which quote string surrounds text. GetKeyStr uses IsBareKey to choose between a bare
 * key and a quoted one. Quoted keys pass through EscapeString, so both paths depend on the current
 * Quotation value.
 */
using System.Text;

namespace SilverNBTLibrary.Serialization
{
	/// <summary>
	/// NBTをJSON形式の文字列に書き出すときの書式を指定します
	/// </summary>
	public class JsonOptions
	{
		/// <summary>
		/// 既定の書式を持つ新しいインスタンスを取得します
		/// </summary>
		public static JsonOptions Default
		{
			// Each read builds a fresh instance, so changing properties on one Default result
			// never affects another.
			get { return new JsonOptions(); }
		}

		/// <summary>
		/// リストや配列の各要素の前に "0:" のような添字を書くかどうかを取得または設定します
		/// </summary>
		public bool UseArrayIndex { get; set; }

		/// <summary>
		/// 文字列の値を囲む引用符を取得または設定します
		/// </summary>
		public string Quotation { get; set; } = "\"";

		/// <summary>
		/// キーの文字列を返します。英数字と _ - . + だけの名前はそのまま、それ以外は引用符で囲みます
		/// </summary>
		/// <param name="name">キーの名前</param>
		/// <returns>名前と ':'</returns>
		public string GetKeyStr(string name)
		{
			if (IsBareKey(name))
			{
				return name + ":";
			}
			return Quotation + EscapeString(name) + Quotation + ":";
		}

		/// <summary>
		/// タグのIDに対応する型の接尾辞を返します
		/// </summary>
		/// <param name="id">タグのID</param>
		/// <returns>接尾辞。ないときは空文字列</returns>
		public string GetDigit(byte id)
		{
			switch (id)
			{
				case 1: return "b";
				case 2: return "s";
				case 4: return "L";
				case 5: return "f";
				case 6: return "d";
				default: return "";
			}
		}

		/// <summary>
		/// バックスラッシュと引用符の前にバックスラッシュを付けます
		/// </summary>
		/// <param name="s">元の文字列</param>
		/// <returns>エスケープした文字列</returns>
		public string EscapeString(string s)
		{
			var sb = new StringBuilder();
			foreach (char c in s)
			{
				// Every character that appears anywhere in Quotation gets a backslash, so a
				// multi-character quote string escapes each of its characters; with the default
				// quote, a"b becomes a\"b.
				if (c == '\\' || Quotation.IndexOf(c) >= 0)
				{
					sb.Append('\\');
				}
				sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// 引用符なしで書けるキーの文字かどうかを返します
		/// </summary>
		internal static bool IsKeyChar(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.' || c == '+';
		}

		private static bool IsBareKey(string name)
		{
			// An empty name cannot be written bare, so it comes out quoted, as "": with the
			// default quote.
			if (name.Length == 0)
			{
				return false;
			}
			foreach (char c in name)
			{
				if (!IsKeyChar(c))
				{
					return false;
				}
			}
			return true;
		}
	}
}
