/*
 * Converts objects of type T to NBT tag trees and back by reflection. Serialize hands the value to
 * GetValueTag, which picks a tag from the runtime type. Enums and primitives become scalar tags,
 * and strings and byte or int arrays become their matching tags. Dictionaries and lists recurse
 * through the two collection helpers, and other classes and structs become compounds of their
 * readable and writable, non-indexer properties. Deserialize goes the other way: a list root fills
 * a new T that implements IList, and a compound root fills a dictionary or sets matching
 * properties through SetTagValue. Nested compound or list values are read by a second
 * NBTSerializer closed over the member's type and invoked by reflection, and exceptions in these
 * paths end as default(T).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace SilverNBTLibrary.Serialization
{
	/// <summary>
	/// 任意のクラスをNBTにシリアライズ・デシリアライズするヘルパークラス
	/// </summary>
	public class NBTSerializer<T>
	{
		/// <summary>
		/// シリアライズを行います。
		/// </summary>
		public NBTBase Serialize(T target, string rootName = "")
		{
			// rootName becomes the root tag's name; a null target gives null instead of a tag.
			return GetValueTag(rootName, target);
		}

		/// <summary>
		/// IListからシリアライズを行います。
		/// </summary>
		private NBTTagList SerializeTypeList(IList src, string name = "")
		{
			NBTTagList ret = new NBTTagList(name);

			// Each element is converted on its own with an empty name, and elements that convert
			// to null are dropped, so the tag list can be shorter than src.
			foreach (var v in src)
			{
				NBTBase result = GetValueTag(string.Empty, v);
				if (result != null)
				{
					ret.Add(result);
				}
			}
			return ret;
		}

		/// <summary>
		/// IDictionaryからシリアライズを行います。
		/// </summary>
		private NBTTagCompound SerializeTypeDictionary(System.Collections.IDictionary src, string name = "")
		{
			NBTTagCompound ret = new NBTTagCompound(name);

			foreach (var k in src.Keys)
			{
				// Keys that are not strings are skipped, so a dictionary keyed by int serializes
				// to an empty compound.
				if (k is string)
				{
					//辞書のキーが文字列の場合のみ、コンパウンドを作る。
					NBTBase result = GetValueTag((string)k, src[k]);
					if (result != null)
					{
						ret.Add(result);
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// 分解可能な任意のクラスからシリアライズを行います。
		/// </summary>
		private NBTTagCompound SerializeTypeClass(object src, string name = "")
		{
			NBTTagCompound ret = new NBTTagCompound(name);
			// The runtime type is used, so properties declared on a derived class are written even
			// when T is its base type.
			Type t = src.GetType();

			foreach (PropertyInfo pi in t.GetProperties())
			{
				// Only properties with both a getter and a setter are written, which is the same
				// set DeserializeTypeClass can fill back in.
				if (pi.CanRead && pi.CanWrite)
				{
					// indexerならば読み込まない。
					var parames = pi.GetIndexParameters();
					if (parames == null || parames.Length <= 0)
					{
						object propertyValue = pi.GetValue(src, null);
						// A null property value makes GetValueTag return null, which Add skips.
						ret.Add(GetValueTag(pi.Name, propertyValue));
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// シリアライズ用のタグを返します。
		/// </summary>
		private NBTBase GetValueTag(string name, object value)
		{
			if (value == null)
			{
				return null;
			}

			if (name == null)
			{
				name = string.Empty;
			}

			Type vt = value.GetType();
			NBTBase ret = null;

			//プリミティブ型は予め処理を書く。
			if (vt.IsEnum)
			{//Enum
				// Enums become int tags, whatever their underlying type.
				ret = new NBTTagInt(name, Convert.ToInt32(value));
			}
			else if (vt.IsPrimitive)
			{	//ジェネリックに処理できない型をswitchで捌く
				// A bool becomes a byte of 1 or 0, and SetTagValue turns it back into true only
				// when the byte equals 1.
				if (value is Boolean)
				{//Bool
					ret = new NBTTagByte(name, (Boolean)value ? (byte)1 : (byte)0);
				}
				else if (value is Byte) { ret = new NBTTagByte(name, (Byte)value); }
				else if (value is Int16) { ret = new NBTTagShort(name, (short)value); }
				else if (value is Int32) { ret = new NBTTagInt(name, (int)value); }
				else if (value is Int64) { ret = new NBTTagLong(name, (long)value); }
				else if (value is Single) { ret = new NBTTagFloat(name, (float)value); }
				else if (value is Double) { ret = new NBTTagDouble(name, (double)value); }
				else if (value is Char) { ret = new NBTTagString(name, value.ToString()); }
			}
			else if (vt.IsValueType)
			{//Struct
				// A non-primitive struct is broken into a compound of its properties, the same way
				// as a class.
				ret = SerializeTypeClass(value, name);
			}
			else
			{//Class
				// string, byte[] and int[] are tested before IList because arrays implement IList
				// and would otherwise become tag lists; IDictionary is tested before IList for the
				// same reason.
				if (value is string) {
					ret = new NBTTagString(name, (string)value);
				}
				else if (value is byte[]) {
					ret = new NBTTagByteArray(name, (byte[])value);
				}
				else if (value is int[]) {
					ret = new NBTTagIntArray(name, (int[])value);
				}
				else if (value is IDictionary) {
					ret = SerializeTypeDictionary((IDictionary)value, name);
				}
				else if (value is IList) {
					ret = SerializeTypeList((IList)value, name);
				}
				else {
					ret = SerializeTypeClass(value, name);
				}
			}

			if (ret != null)
			{
				// Name is set once more here so that every branch ends with the requested name.
				ret.Name = name;
			}
			
			return ret;
		}

		/// <summary>
		/// デシリアライズを行います。
		/// </summary>
		/// <param name="tag">デシリアライズするルート</param>
		/// <returns>デシリアライズしたインスタンス</returns>
		public T Deserialize(NBTBase tag)
		{
			// A list root is read as a collection. Any other root that is not a compound is passed
			// as null; the null dereference is caught and default(T) is returned.
			if (tag is NBTTagList)
			{
				return DeserializeTypeList((NBTTagList)tag);
			}
			return DeserializeTypeClass(tag as NBTTagCompound);
		}
		
		/// <summary>
		/// NBTListのコレクション系デシリアライズを行います。
		/// </summary>
		/// <param name="src">デシリアライズするリスト</param>
		/// <returns>デシリアライズしたインスタンス</returns>
		private T DeserializeTypeList(NBTTagList src)
		{
			try
			{
				// T needs a public parameterless constructor; without one the exception is caught
				// and default(T) is returned.
				T ret = Activator.CreateInstance<T>();

				Type genericType = typeof(Object);

				IList addableCollection = ret as IList;
				
				// A T that does not implement the non-generic IList, such as a plain class, gives
				// default(T).
				if (addableCollection == null)
				{
					return default(T);
				}

				bool coreCollection = false;

				// For a generic collection such as List<Foo>, the first generic argument is the
				// element type used for nested elements; a non-generic IList leaves coreCollection
				// false, so compound and list elements are skipped.
				if (ret.GetType().IsGenericType)
				{
					var gen = ret.GetType().GetGenericArguments();
					if (gen != null && gen.Length > 0)
					{
						genericType = gen[0];
						Type otherSerializer;
						CreateAnotherInstance(genericType, out otherSerializer);
						coreCollection = true;
					}
				}

				for (int i = 0; i < src.Count; i++)
				{
					// NBTListの内容がプリミティブ型ならば添字で要素アクセス。
					if (src[i] == null || (src[i].TagType != NBTTagType.TAG_Compound && src[i].TagType != NBTTagType.TAG_List))
					{
						if (src[i] != null)
						{
							// The boxed tag value is added as is; a typed list rejects a value of
							// another type, such as an int into a List<long>, and the exception
							// makes the method return default(T).
							addableCollection.Add(GetTagValue(src[i]));
						}
					}
					else if (coreCollection)
					{
						// 複合・リストの要素は要素型のNBTSerializerで読み込む。
						addableCollection.Add(InvokeDeserializeOfOtherInstance(genericType, src[i]));
					}
				}

				return ret;
			}
			catch (Exception) { }
			return default(T);
		}

		/// <summary>
		/// NBTTagCompoundから、クラスのデシリアライズを行います。
		/// </summary>
		/// <param name="src">デシリアライズするNBTTagCompound</param>
		/// <returns>生成したインスタンス</returns>
		private T DeserializeTypeClass(NBTTagCompound src)
		{
			try
			{
				T ret = Activator.CreateInstance<T>();
				Type t = ret.GetType();

				// 辞書はキーごとに値を読み込む。複合・リストの値は値型のNBTSerializerで読み込む。
				IDictionary dictionary = ret as IDictionary;
				if (dictionary != null)
				{
					// Keys are always the tag names, and the second generic argument, the value
					// type, drives nested reads; a non-generic dictionary reads nested values as
					// object.
					Type valueType = t.IsGenericType ? t.GetGenericArguments()[1] : typeof(object);
					foreach (NBTBase tag in src.Values)
					{
						bool nested = tag.TagType == NBTTagType.TAG_Compound || tag.TagType == NBTTagType.TAG_List;
						dictionary.Add(tag.Name, nested ? InvokeDeserializeOfOtherInstance(valueType, tag) : GetTagValue(tag));
					}
					return ret;
				}

				foreach (PropertyInfo pi in t.GetProperties())
				{
					if (pi.CanRead && pi.CanWrite)
					{
						// indexerならば読み込まない。
						var parames = pi.GetIndexParameters();
						if (parames == null || parames.Length <= 0)
						{
							//プロパティ名のキーを持っているかどうか、ないならスキップ。
							if (src.ContainsKey(pi.Name))
							{
								// ret is passed by ref because for a struct T the property is set
								// on a boxed copy, which must be copied back.
								SetTagValue(pi, ref ret, src[pi.Name]);
							}
						}
					}
				}
				return ret;
			}
			catch (Exception) { }
			return default(T);
		}

		/// <summary>
		/// CLR変数の型からNBTTagTypeを返します。
		/// </summary>
		/// <param name="_t">取得したい変数の型</param>
		private NBTTagType ToNBTType(Type _t)
		{
			// Enums map to TAG_Int to match GetValueTag. The result only decides whether
			// SetTagValue reads nested, skips, or sets the value directly.
			if (_t.IsEnum) {
				return NBTTagType.TAG_Int;
			} else if (_t.IsPrimitive) {
				if (_t == typeof(Boolean)) {
					return NBTTagType.TAG_Byte;
				}else if (_t == typeof(byte)) {
					return NBTTagType.TAG_Byte;
				}else if (_t == typeof(short)) {
					return NBTTagType.TAG_Short;
				}else if (_t == typeof(int)) {
					return NBTTagType.TAG_Int;
				}else if (_t == typeof(long)) {
					return NBTTagType.TAG_Long;
				}else if (_t == typeof(float)) {
					return NBTTagType.TAG_Float;
				}else if (_t == typeof(double)) {
					return NBTTagType.TAG_Double;
				}else if (_t == typeof(char)) {
					return NBTTagType.TAG_String;
				}
			}else {
				if (_t == typeof(byte[])) {
					return NBTTagType.TAG_Byte_Array;
				}
				if (_t == typeof(int[])) {
					return NBTTagType.TAG_Int_Array;
				}
				// Value types that are neither enum nor primitive, such as a user struct or
				// decimal, are read as compounds by a nested serializer.
				if (_t.IsValueType) { //構造体、コンパイル不能な原始型
					//構造体やそれに属するもの
					return NBTTagType.TAG_Compound;
				}
				if (_t == typeof(String)) {
					return NBTTagType.TAG_String;
				}
				// Exact type equality: a concrete List<T> or Dictionary<K,V> is not matched here
				// and falls through to TAG_Compound, whose nested serializer reads a list root as
				// a collection and a compound root into a dictionary.
				if (_t == typeof (IDictionary)) {
					return NBTTagType.TAG_Compound;
				}
				if (_t == typeof (IList)) {
					return NBTTagType.TAG_List;
				}
				return NBTTagType.TAG_Compound;
			}
			// Primitive types not listed above, such as uint, fall out of the inner chain and are
			// treated as compounds.
			return NBTTagType.TAG_Compound;
		}
		
		/// <summary>
		/// ジェネリック型を指定して、新しいNBTSerializerのインスタンスを返します。
		/// </summary>
		/// <param name="genericType">別のジェネリック型</param>
		/// <param name="generic">別のジェネリック型を実体化したジェネリック型</param>
		/// <returns>ジェネリック型から生成したインスタンス</returns>
		private object CreateAnotherInstance(Type genericType, out Type generic)
		{
			Type serializerBase = typeof(NBTSerializer<>);
			// MakeGenericType closes NBTSerializer<> over the given type; the closed type is
			// returned through generic so callers can look up its methods.
			Type newType = serializerBase.MakeGenericType(genericType);					
			object obj = Activator.CreateInstance(newType);
			
			generic = newType;
			
			return obj;
		}
		
		/// <summary>
		/// ジェネリック型を指定した別のNBTSerializerのDeserializeを呼び出します。
		/// </summary>
		/// <param name="genericType">別のジェネリック型</param>
		/// <param name="tag">渡すNBTタグ</param>
		/// <returns>別のNBTSerializerのDeserializeを呼んだ返り値</returns>
		private object InvokeDeserializeOfOtherInstance(Type genericType, NBTBase tag)
		{
			Type generic;
			object obj = CreateAnotherInstance(genericType, out generic);

			// This GetMethod overload finds only public methods, so it resolves the public
			// Deserialize(NBTBase) of the closed serializer.
			MethodInfo mi = generic.GetMethod("Deserialize");
			object retValue = mi.Invoke(obj, new object[]{ tag });

			return retValue;
		}

		/// <summary>
		/// プロパティとNBTを元に値をセットします。
		/// </summary>
		private void SetTagValue(PropertyInfo property, ref T instance, NBTBase tag)
		{
			NBTTagType propertyTagType = ToNBTType(property.PropertyType);
			// Boxing here lets SetValue change a struct instance; for a class the box is the same
			// reference, and the unboxing at the end writes the struct back.
			object newT = instance;
			
			if (propertyTagType == NBTTagType.TAG_Compound) {
				// 構造体、その他型変数	
				try
				{
					// A failure here is caught for this property alone, so the other properties
					// are still set.
					object retValue = InvokeDeserializeOfOtherInstance(property.PropertyType, tag);
					property.SetValue(newT, retValue, null);
				}
				catch (Exception) { }
			} else if (propertyTagType == NBTTagType.TAG_List) {
				//リストは値をセットしない。
			} else {
				//原始型を特別捌き。
				if (property.PropertyType == typeof(bool)) {
					//ブーリアンはバイトから変換
					property.SetValue(newT, (((byte)GetTagValue(tag)) == 1), null);
				} else if (property.PropertyType == typeof(char)) {
					char result;
					// Chars are stored as one-character strings, and any other length fails
					// TryParse and leaves the property unchanged.
					if (Char.TryParse((string)GetTagValue(tag), out result)) {
						property.SetValue(newT, result, null);
					}
				} else {	//文字列は文字列。
					// The boxed value must match the property type exactly, since an int tag
					// cannot be set into a long property, and the exception reaches
					// DeserializeTypeClass, which then returns default(T).
					property.SetValue(newT, GetTagValue(tag), null);
				}
			}
			instance = (T)newT;
		}
		
		/// <summary>
		/// NBTタグが保持する値を返します。
		/// </summary>
		private object GetTagValue(NBTBase b, int indexer = 0)
		{
			// Each tag class is unwrapped to its payload; a compound returns its Value, and list
			// tags or unknown tags give null.
			if (b is NBTTagByte) {
				return ((NBTTagByte)b).Value;
			}
			if (b is NBTTagShort) {
				return ((NBTTagShort)b).Value;
			}
			if (b is NBTTagInt) {
				return ((NBTTagInt)b).Value;
			}
			if (b is NBTTagLong) {
				return ((NBTTagLong)b).Value;
			}
			if (b is NBTTagFloat) {
				return ((NBTTagFloat)b).Value;
			}
			if (b is NBTTagDouble) {
				return ((NBTTagDouble)b).Value;
			}
			
			if (b is NBTTagString) {
				return ((NBTTagString)b).Value;
			}
			if (b is NBTTagByteArray) {
				return ((NBTTagByteArray)b).Value;
			}
			if (b is NBTTagIntArray) {
				return ((NBTTagIntArray)b).Value;
			}
			if (b is NBTTagCompound) {
				return ((NBTTagCompound)b).Value;
			}
			
			return null;
		}
	}
}
