/*
 * Identifies a library element by four integers: a type, an array index, a channel and a mode, all
 * zero after construction. Copy overwrites all four from another instance. CompareWith returns
 * true only when all four are equal.
 */
using System;

namespace Shared
{
    /// <summary>ライブラリ機器情報</summary>
    public class LibraryElemInfo
    {
        /// <summary>ライブラリ種類</summary>
        public Int32 IDtype;
        /// <summary>ライブラリ配列index</summary>
        public Int32 idx;
        /// <summary>対象チャンネル</summary>
        public Int32 ch;
        /// <summary>機能モード</summary>
        public Int32 mode;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LibraryElemInfo()
        {
            IDtype = 0;
            idx = 0;
            ch = 0;
            mode = 0;
        }

        /// <summary>
        /// Structure Copy
        /// </summary>
        /// <param name="src">Copy Source Instance</param>
        public void Copy(LibraryElemInfo src)
        {
            IDtype = src.IDtype;
            idx = src.idx;
            ch = src.ch;
            mode = src.mode;
        }

        /// <summary>
        /// データの比較
        /// </summary>
        /// <param name="src">比較対象</param>
        /// <returns>比較結果</returns>
        public Boolean CompareWith(LibraryElemInfo src)
        {
            // The check stops at the first differing field and gives no hint of which one
            // differed, unlike FirmwareInfo.DataCompare. src must be non-null.
            if (IDtype != src.IDtype) { return false; }
            if (idx != src.idx) { return false; }
            if (ch != src.ch) { return false; }
            if (mode != src.mode) { return false; }
            return true;
        }
    }

}
