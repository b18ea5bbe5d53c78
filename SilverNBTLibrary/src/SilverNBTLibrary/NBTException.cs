using System;

namespace SilverNBTLibrary
{
    /// <summary>
    /// SilverNBTにおいて発生した例外クラス
    /// </summary>
    public class NBTException : Exception
    {
        /// <summary>
        /// 新規のインスタンスを初期化します
        /// </summary>
        public NBTException() : base() { }
        /// <summary>
        /// 新規のインスタンスを初期化します
        /// </summary>
        /// <param name="message">メッセージ</param>
        public NBTException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// 新規のインスタンスを初期化します
        /// </summary>
        /// <param name="message">メッセージ</param>
        /// <param name="inner">内部例外</param>
        public NBTException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// 新規のインスタンスを初期化します
        /// </summary>
        /// <param name="message">メッセージ</param>
        /// <param name="str">処理中の文字列</param>
        /// <param name="index">発生位置</param>
        public NBTException(string message, string str, int index)
            : base(string.Format("{0} (position at : {2})", message, str, index))
        {

        }
    }
}
