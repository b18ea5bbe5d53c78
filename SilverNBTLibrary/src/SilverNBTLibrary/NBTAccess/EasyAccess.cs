/*
 * Adds typed reads to NBTTagList and a depth-first search to NBTTagCompound. The Get methods index
 * the list and cast the element to the expected tag class, so an element of another class throws
 * InvalidCastException. Every Search overload ends in the private SearchImpl pair, which call each
 * other as they meet lists and compounds and yield each descendant of type T that passes the rule.
 * GetSearch runs the same search and collects the results into a List. Search is lazy: nothing is
 * visited until the result is enumerated, and each enumeration walks the tree again.
 */
using System;
using System.Collections.Generic;

namespace SilverNBTLibrary.NBTAccess
{
    /// <summary>
    /// Extension methods only; the class holds no state.
    /// </summary>
    public static class EasyAccess
    {
        /// <summary>
        /// NBTTagList.GetByIndexから型キャストして返却需要度が多い機能を補完
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static int GetInt(this NBTTagList tag, int index)
        {
            // The element must be an NBTTagInt itself; an NBTTagShort or NBTTagByte at that index
            // is not converted and the cast throws.
            return ((NBTTagInt)tag[index]).Value;
        }
        /// <summary>
        /// NBTTagList.GetByIndexから型キャストして返却需要度が多い機能を補完
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static long GetLong(this NBTTagList tag, int index)
        {
            return ((NBTTagLong)tag[index]).Value;
        }

        /// <summary>
        /// NBTTagList.GetByIndexから型キャストして返却需要度が多い機能を補完
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static byte GetByte(this NBTTagList tag, int index)
        {
            return ((NBTTagByte)tag[index]).Value;
        }

        /// <summary>
        /// NBTTagList.GetByIndexから型キャストして返却需要度が多い機能を補完
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static short GetShort(this NBTTagList tag, int index)
        {
            return ((NBTTagShort)tag[index]).Value;
        }

        /// <summary>
        /// NBTTagList.GetByIndexから型キャストして返却需要度が多い機能を補完
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static double GetDouble(this NBTTagList tag, int index)
        {
            return ((NBTTagDouble)tag[index]).Value;
        }

        /// <summary>
        /// NBTTagList.GetByIndexから型キャストして返却需要度が多い機能を補完
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static float GetFloat(this NBTTagList tag, int index)
        {
            return ((NBTTagFloat)tag[index]).Value;
        }

        /// <summary>
        /// NBTTagList.GetByIndexから型キャストして返却需要度が多い機能を補完
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static string GetString(this NBTTagList tag, int index)
        {
            return ((NBTTagString)tag[index]).Value;
        }

        /// <summary>
        /// NBTTagList.GetByIndexから型キャストして返却需要度が多い機能を補完
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static NBTTagCompound GetCompound(this NBTTagList tag, int index)
        {
            // Unlike the value readers, this returns the child compound object itself, so changes
            // to it are changes to the list's content.
            return (NBTTagCompound)tag[index];
        }
        
        /// <summary>
        /// 指定した型のNBTタグを取得するメソッドです。
        /// CompoundおよびListを対象に含みます。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="c"></param>
        /// <returns></returns>
        public static List<T> GetSearch<T>(this NBTTagCompound c)
            where T : NBTBase => GetSearch<T>(c, t => true);

        /// <summary>
        /// 指定した型のNBTタグを取得するメソッドです。
        /// CompoundおよびListを対象に含みます。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="c"></param>
        /// <param name="rule"></param>
        /// <returns></returns>
        public static List<T> GetSearch<T>(this NBTTagCompound c, Func<T, bool> rule)
            where T : NBTBase => GetSearch(c, rule, true, true);

        /// <summary>
        /// 指定した型のNBTタグを取得するメソッドです。
        /// CompoundおよびListを対象に含みます。
        /// </summary>
        /// <typeparam name="T">検索するクラスの型</typeparam>
        /// <param name="c"></param>
        /// <param name="rule">検索時に入れるルール</param>
        /// <param name="searchChildren">子タグを対象に含めるかどうか</param>
        /// <param name="searchList">Listタグを対象に含めるかどうか</param>
        /// <returns></returns>
        public static List<T> GetSearch<T>(this NBTTagCompound c, Func<T, bool> rule, bool searchChildren, bool searchList)
            where T : NBTBase
        {
            // Copies the lazy sequence into a list, so the whole tree is walked once, up front,
            // and later changes to the tree do not alter the result.
            List<T> list = new List<T>();
            foreach(T a in Search(c, rule, searchChildren, searchList))
            {
                list.Add(a);
            }
            return list;
        }

        /// <summary>
        /// 指定した型のNBTタグを検索するメソッドです。
        /// CompoundおよびListを対象に含みます。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="c"></param>
        /// <param name="rule"></param>
        /// <returns></returns>
        public static IEnumerable<T> Search<T>(this NBTTagCompound c, Func<T, bool> rule)
            where T : NBTBase => Search<T>(c, rule, true, true);

        /// <summary>
        /// 指定した型のNBTタグを検索するメソッドです。
        /// CompoundおよびListを対象に含みます。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="c"></param>
        /// <returns></returns>
        public static IEnumerable<T> Search<T>(this NBTTagCompound c)
            where T : NBTBase => Search<T>(c, t => true);

        /// <summary>
        /// 指定した型のNBTタグを検索するメソッドです。
        /// </summary>
        /// <typeparam name="T">検索するクラスの型</typeparam>
        /// <param name="c"></param>
        /// <param name="rule">検索時に入れるルール</param>
        /// <param name="searchChildren">子タグを対象に含めるかどうか</param>
        /// <param name="searchList">Listタグを対象に含めるかどうか</param>
        /// <returns></returns>
        public static IEnumerable<T> Search<T>(this NBTTagCompound c, Func<T, bool> rule, bool searchChildren, bool searchList)
            where T : NBTBase => SearchImpl(c, rule, searchChildren, searchList);

        // 以下を参考にほぼ書き換えました。
        // http://stackoverflow.com/questions/142317/how-can-i-implement-a-generic-depth-first-tree-traversal-using-net-iterators
        private static IEnumerable<T> SearchImpl<T>(NBTTagCompound tag, Func<T, bool> rule, bool child, bool list) where T : NBTBase
        {
            // The order is depth-first pre-order: a tag is tested before its own children, and
            // keys are taken in the order tag.Keys gives them. The root compound passed in is
            // never yielded itself, only what it contains.
            foreach(string key in tag.Keys)
            {
                NBTBase nbt = tag[key];
                // The rule is called only for tags that are already of type T, so it can use T's
                // members without checking; tags that fail the rule are still descended into.
                if(nbt is T && rule((T)nbt))yield return (T)nbt;
                if(child)
                {
                    // With list false, a list tag can still be yielded as a match, but its
                    // elements are not visited; compounds are still entered.
                    if(list && nbt is NBTTagList)
                        foreach(T v in SearchImpl(nbt as NBTTagList, rule, child, list))
                            yield return v;
                }
                // With child false, neither lists nor compounds are entered, so only the root's
                // direct entries are tested.
                if(child && nbt is NBTTagCompound)
                    foreach(T v in SearchImpl(nbt as NBTTagCompound, rule, child, list))
                        yield return v;
            }
        }

        /// <summary>
        /// Same steps as the compound version, applied to the elements of a list; the static type
        /// of each "as" expression picks which overload runs next, so lists inside lists and
        /// compounds inside lists are both handled.
        /// </summary>
        private static IEnumerable<T> SearchImpl<T>(NBTTagList tag, Func<T, bool> rule, bool child, bool list) where T : NBTBase
        {
            foreach(NBTBase nbt in tag)
            {
                // Example: searching for NBTTagInt in a compound holding a list of three NBTTagInt
                // yields the three elements in index order, after the list itself has been tested
                // and skipped.
                if(nbt is T && rule((T)nbt))yield return (T)nbt;
                if(child)
                    if(list && nbt is NBTTagList)
                        foreach(T i in SearchImpl(nbt as NBTTagList, rule, child, list))
                            yield return i;
                // Results from deep levels are passed up through one iterator per level, so each
                // yield costs more the deeper the tag sits.
                if(child && nbt is NBTTagCompound)
                    foreach(T i in SearchImpl(nbt as NBTTagCompound, rule, child, list))
                        yield return i;
            }
        }
    }
}
