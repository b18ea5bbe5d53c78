namespace SilverNBTLibrary.Serialization
{
	/// <summary>
	/// JSON形式の文字列を緩やかに構文解析してNBTTagCompoundに変換します (JsonEngine.Fuzzy)。
	/// 数値でも文字列でもない値は、次の ',' '}' ']' までを文字列として読みます
	/// </summary>
	public static class JsonToNBT
	{
		/// <summary>
		/// JSON形式の文字列を構文解析します
		/// </summary>
		/// <param name="json">JSONの文字列</param>
		/// <returns>ルートのNBTTagCompound</returns>
		public static NBTTagCompound Parse(string json)
		{
			return new ColoredJsonToNBT.Reader(json, true).ReadRoot();
		}
	}
}
