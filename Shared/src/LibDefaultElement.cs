/*
 * Describes one library entry: the amplifier and board IDs it targets, a description, its display
 * index and channel, and auxiliary data for input, output and A/D pins. The constructor starts
 * with empty ID lists, an empty description and ch_ref of -1. It fills each of the three pin
 * arrays with 16 separate PinAuxInfo objects, so no slot is null.
 */
using System;
using System.Collections.Generic;
using CommonDefLibrary;

namespace Shared
{
    /// <summary>ライブラリ要素クラス</summary>
    public class LibDefaultElement
    {
        /// <summary>対象アンプ</summary>
        public List<Int32> ampli_id_list;
        /// <summary>対象ボード</summary>
        public List<Int32> board_id_list;
        /// <summary>説明文</summary>
        public String description;
        /// <summary>combobox表示indexインデックス</summary>
        public Int32 index;
        /// <summary>対応チャンネル</summary>
        public Int32 ch_ref;

        /// <summary>入力ピン情報</summary>
        public PinAuxInfo[] pin_aux_in;
        /// <summary>出力ピン情報</summary>
        public PinAuxInfo[] pin_aux_out;
        /// <summary>A/Dピン情報</summary>
        public PinAuxInfo[] pin_aux_ad;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LibDefaultElement()
        {
            ampli_id_list = new List<Int32>();
            board_id_list = new List<Int32>();
            description = String.Empty;
            index = 0;
            ch_ref = -1;

            // The three sizes are fixed at 16 here and do not come from any firmware pin count.
            // Code indexing these arrays must stay below 16.
            pin_aux_in = new PinAuxInfo[16];
            pin_aux_out = new PinAuxInfo[16];
            pin_aux_ad = new PinAuxInfo[16];
            for (int i = 0; i < 16; ++i)
            {
                pin_aux_in[i] = new PinAuxInfo();
                pin_aux_out[i] = new PinAuxInfo();
                pin_aux_ad[i] = new PinAuxInfo();
            }

        }
    }
}
