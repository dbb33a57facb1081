/*
 * Holds the capability description of a DSP firmware: module, pin, preset and memory counts,
 * feature flags, supported sampling-rate flags, per-pin codec data, and nested lock, target and
 * multi-firmware records. The constructor builds the fixed-size parts. The per-pin codec arrays
 * stay null until InitAllocVect sizes them from num_pinin and num_pinout, so those counts must be
 * set before that call. Copy sets the pin counts first, calls InitAllocVect, then fills the
 * resized arrays. DataCompare checks the fields in a fixed order and reports only the first
 * mismatch through errstr.
 */
using CommonDefLibrary;
using System;
using System.Linq;
using static Shared.LogManager;


namespace Shared
{
    /// <summary>
    /// 機能情報クラス
    /// <remarks>DSPコンポーネントのFirmwareInfoクラスと等価</remarks>
    /// </summary>
    public class FirmwareInfo
    {
        /// <summary>機能情報バージョン</summary>
        public VersType version;
        /// <summary>DSP 機能情報タイプ</summary>
        public FWType type;    //DSP
        /// <summary>ファームウェアリビジョン</summary>
        public Int32 patch_rev;     //typeがBASEの場合にのみ有効
        /// <summary>ブートローダーリビジョン</summary>
        public Int32 bootloader_rev; //typeがBASEでゼロ以外のとき有効
        /// <summary>最大入力モジュール数</summary>
        public Int32 num_inmod;
        /// <summary>最大出力モジュール数</summary>
        public Int32 num_outmod;
        /// <summary>最大出力モジュール数 (軽量版)</summary>
        public Int32 num_outmod_light;
        /// <summary>最大入力モジュール数 (軽量版)</summary>
        public Int32 num_inmod_light;
        /// <summary>最大入力ピン数</summary>
        public Int32 num_pinin;
        /// <summary>最大出力ピン数</summary>
        public Int32 num_pinout;
        /// <summary>最大利用可能プリセット数</summary>
        public Int32 num_preset;
        /// <summary>最大利用可能ライブメモリ数</summary>
        public Int32 num_livemem;
        /// <summary>ライブデータプリセット機能</summary>
        public Boolean bLiveDataPreset;
        /// <summary>出荷時設定プリセット機能</summary>
        public Boolean bFactoryDefaultPreset;
        /// <summary>リンクブロックマネージャプリセット機能</summary>
        public Boolean bLinkBlockManPreset;
        /// <summary>FIR Editor取り込みプリセット機能</summary>
        public Boolean bFirEditorPreset;
        /// <summary>Firフィルタ最大次数</summary>
        public Int32 fir_ordermax;
        /// <summary>出力レベルのとり方([dB])</summary>
        public Double out_level_deprecated;
        /// <summary>入力ピンコーデック設定有無</summary>
        public CodecRefData[] incodec_ref;  //[num_in_pin] 
        /// <summary>出力ピンコーデック設定有無</summary>
        public CodecRefData[] outcodec_ref; //[num_out_pin]
        /// <summary>利用可能なサンプリングレートフラグベクトル</summary>
        public Boolean[] availableSR;   //[48k][96k][192k][44.1k][88.2K][176.4k]の利用可否
        /// <summary>利用可能なFreqDivisionPageレートフラグベクトル</summary>
        public Boolean[] availableFS;   //[48k][96k][192k][44.1k][88.2K][176.4k]の利用可否
        /// <summary>液晶表示機能の有無</summary>
        public Boolean available_LCD;
        /// <summary>手動スタンバイ機能の有無</summary>
        public Boolean available_standBy_manual;
        /// <summary>自動スタンバイ機能の有無</summary>
        public Boolean available_standBy_auto;
        /// <summary>自動スタンバイ機能(入力信号)の有無</summary>
        public Boolean available_amplistandBy_auto;
        /// <summary>低パワー実時間計測機能の有無</summary>
        public Boolean available_LowPowerRTInfo;
        /// <summary>熱・パワー監視機能の有無</summary>
        public Boolean available_thermalMonitor;
        /// <summary>DSPクロック</summary>
        public Int32 dspclock;
        /// <summary>機能制限情報</summary>
        public LockFeatures lock_features;
        /// <summary>対象機器</summary>
        public TargetFWInfo[] target;
        /// <summary>複数対象機器情報</summary>
        public MultiFWInfo multifw;
        /// <summary>最小ソフトウェアリビジョン(この機能情報を有するDSPで動作する)</summary>
        public UInt32 minSW_rev; //typeがBASE,OPTの場合に有効,UeditorDspCompの最低バージョンはFWType.BASE以外でも参照するので変更時注意
        /// <summary>最大入力内部遅延[msec]</summary>
        public Double delaymax_in;
        /// <summary>最大出力内部遅延[msec]</summary>
        public Double delaymax_out;
        /// <summary>外部変更を検出するか</summary>
        public Boolean bExternalChange;
        /// <summary>SRのDante対応可否</summary>
        public Boolean bSRDante;
        /// <summary>PathMicの片当て、前後２本化対応</summary>
        public Boolean bPathMicFrontRear;
        /// <summary>DMATが32bit化されているか</summary>
        public Boolean IsDMAT32;
        /// <summary>Eventログ対応</summary>
        public Boolean available_logevent;
        /// <summary>PerceptBlock対応</summary>
        public AvailablePerceptBlockClass available_perceptblock;
        /// <summary>ピン診断対応</summary>
        public Boolean bPinDiagnostics;
        /// <summary>診断記録長</summary>
        public Int32 diagnostics_reclen;
        /// <summary>RTA計測情報取得対応</summary>
        public Boolean bPinRTA;
        /// <summary>HLプロトコル対応</summary>
        public Boolean available_HLProtocol;
        /// <summary>最大グラフ生成サンプル数</summary>
        public Int32 maxsweep_len;
        /// <summary>パス/RTA取得データ数</summary>
        public Int32 testloopIO_maxpath;
        /// <summary>ソフトウェアデータメモリ（一般用途メモリ）対応の有無</summary>
        public Boolean available_swdatamemory;
        /// <summary>ソフトウェアデータメモリの追加サイズ [W]/4 の情報ビットです。</summary>
        public Int32 available_extraswdatamem;
        /// <summary>ゾーンEQ（3点固定バンド）の対応の有無</summary>
        public Boolean available_zoneeq;
        /// <summary>LED(全色発光)制御対応情報</summary>
        public Boolean available_ledRGB;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FirmwareInfo()
        {
            // Nested objects are created here so Copy and DataCompare can call into them straight
            // away. type and the numeric fields keep their default values. incodec_ref and
            // outcodec_ref stay null until InitAllocVect runs.
            version = new VersType();
            patch_rev = 0;
            bootloader_rev = 0;
            lock_features = new LockFeatures();
            multifw = new MultiFWInfo();
            // Both rate flag arrays get 20 entries. Copy and DataCompare walk as many entries as
            // this instance's array holds, so any source compared or copied must have at least
            // that many.
            availableSR = new Boolean[20];
            availableFS = new Boolean[20];
            available_perceptblock = new AvailablePerceptBlockClass();
            // There are exactly two target entries, each given a fresh TargetFWInfo, so Copy and
            // DataCompare can index both without meeting null.
            target = new TargetFWInfo[2];
            for (int i = 0; i < 2; i++)
            {
                target[i] = new TargetFWInfo();
            }

        }

        /// <summary>
        /// ベクタの確保
        /// </summary>
        public void InitAllocVect()
        {
            //初期化
            if ((incodec_ref == null) || (num_pinin != incodec_ref.Length))
            {
                // The array is reallocated only when it is missing or its length differs from
                // num_pinin. If the length already matches, the existing entries and their data
                // are kept. For example, with num_pinin 8 and an array of 4, a new array of 8
                // fresh entries replaces it and the old 4 are dropped. With num_pinin 0 the result
                // is an empty array.
                incodec_ref = new CodecRefData[num_pinin];
                // Each slot gets its own CodecRefData, so later CopyFrom and DataCompare calls on
                // the entries never meet a null slot.
                for (Int32 i = 0; i < num_pinin; i++)
                {
                    incodec_ref[i] = new CodecRefData();
                }
            }
            if ((outcodec_ref == null) || (num_pinout != outcodec_ref.Length))
            {
                // The same rule applies to output pins, keyed on num_pinout instead of num_pinin.
                outcodec_ref = new CodecRefData[num_pinout];
                for (Int32 i = 0; i < num_pinout; i++)
                {
                    outcodec_ref[i] = new CodecRefData();
                }
            }

        }

        /// <summary>
        /// Structure Copy
        /// </summary>
        /// <param name="src">Copy Source Instance</param>
        public void Copy(FirmwareInfo src)
        {
            // The data goes into this instance's existing version object rather than taking src's
            // reference, so the two instances keep separate nested objects. The same holds below
            // for lock_features, the target entries, multifw and available_perceptblock. src must
            // be non-null.
            version.Copy(src.version);
            patch_rev = src.patch_rev;
            bootloader_rev = src.bootloader_rev;

            type = src.type;
            num_inmod = src.num_inmod;
            num_outmod = src.num_outmod;
            num_inmod_light = src.num_inmod_light;
            num_outmod_light = src.num_outmod_light;
            // The pin counts must be copied before InitAllocVect is called below, because that
            // call sizes incodec_ref and outcodec_ref from them. Moving the call earlier would
            // leave the arrays sized to this instance's old counts.
            num_pinin = src.num_pinin;
            num_pinout = src.num_pinout;
            num_preset = src.num_preset;
            num_livemem = src.num_livemem;

            bLiveDataPreset = src.bLiveDataPreset;
            bFactoryDefaultPreset = src.bFactoryDefaultPreset;
            bLinkBlockManPreset = src.bLinkBlockManPreset;
            bFirEditorPreset = src.bFirEditorPreset;

            fir_ordermax = src.fir_ordermax;
            out_level_deprecated = src.out_level_deprecated;

            //初期化
            InitAllocVect();

            //コーデック情報
            Int32 len;
            // After InitAllocVect this array holds src.num_pinin entries, but src.incodec_ref may
            // differ from src's own count, so only the shorter length is copied. For example, 8
            // local slots and 6 source entries copy indexes 0 to 5 and leave 6 and 7 as they were.
            // src.incodec_ref must not be null.
            len = System.Math.Min(incodec_ref.Length, src.incodec_ref.Length);
            for (Int32 i = 0; i < len; ++i)
            {//pinin
                incodec_ref[i].CopyFrom(src.incodec_ref[i]);
            }
            // Output pins get the same bounded copy; src.outcodec_ref must not be null.
            len = System.Math.Min(outcodec_ref.Length, src.outcodec_ref.Length);
            for (Int32 i = 0; i < len; ++i)
            {//pinout
                outcodec_ref[i].CopyFrom(src.outcodec_ref[i]);
            }
            //サンプリング周波数情報
            Array.Copy(src.availableSR, availableSR, availableSR.Length);
            //サンプリング周波数情報(周波数分割ページ向け)
            Array.Copy(src.availableFS, availableFS, availableFS.Length);

            // The availableSR and availableFS copies just above take as many entries as this
            // instance's arrays hold (20 from the constructor). src's arrays must be at least that
            // long, or Array.Copy throws ArgumentException.
            available_LCD = src.available_LCD;
            available_standBy_auto = src.available_standBy_auto;
            available_standBy_manual = src.available_standBy_manual;
            available_amplistandBy_auto = src.available_amplistandBy_auto;
            available_thermalMonitor = src.available_thermalMonitor;
            available_swdatamemory = src.available_swdatamemory;
            available_extraswdatamem = src.available_extraswdatamem;
            available_LowPowerRTInfo = src.available_LowPowerRTInfo;
            available_HLProtocol = src.available_HLProtocol;

            dspclock = src.dspclock;
            lock_features.CopyFrom(src.lock_features);

            // The loop runs over this instance's two target entries and reads the same indexes
            // from src, so src.target needs at least as many entries.
            for (int i = 0; i < target.Length; ++i)
                target[i].Copy(src.target[i]);

            multifw.Copy(src.multifw);

            // minSW_rev is copied whatever the type is; the note on the field limits when the
            // value is meaningful, not when it is copied.
            minSW_rev = src.minSW_rev;
            delaymax_in = src.delaymax_in;
            delaymax_out = src.delaymax_out;
            bExternalChange = src.bExternalChange;
            bSRDante = src.bSRDante;

            bPathMicFrontRear = src.bPathMicFrontRear;
            IsDMAT32 = src.IsDMAT32;

            available_logevent = src.available_logevent;
            available_perceptblock.Copy(src.available_perceptblock);

            bPinDiagnostics = src.bPinDiagnostics;
            diagnostics_reclen = src.diagnostics_reclen;

            bPinRTA = src.bPinRTA;

            maxsweep_len = src.maxsweep_len;
            testloopIO_maxpath = src.testloopIO_maxpath;
            available_zoneeq = src.available_zoneeq;
            // This is the last field copied. A field added to the class has to be added here and
            // to DataCompare, or copies and comparisons will leave it out.
            available_ledRGB = src.available_ledRGB;

        }

        /// <summary>
        /// このインスタンスと渡されたインスタンスとのデータ比較を行う。
        /// </summary>
        /// <param name="src">比較対象</param>
        /// <param name="errstr">一致しなかった場合にエラー内容をセットする</param>
        /// <returns>渡されたインスタンスと、このインスタンスのデータが一致しているか。</returns>
        public bool DataCompare(FirmwareInfo src, ref string errstr)
        {
            // Checks run in a fixed order, and the first mismatch ends the method. errstr is
            // appended to, not cleared, so text already in it is kept and repeated calls
            // accumulate. Each failure adds the prefix and the name that
            // MemberInfoGetting.GetMemberName returns for the member. src must be non-null.
            if (this.type != src.type)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.type);
                return false;
            }

            // The version is compared part by part, Major, Minor, Build then Revision, so a
            // mismatch names the first part that differs. For example, versions that share Major
            // and Minor but differ in Build report Build.
            if (this.version.Major != src.version.Major)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.version.Major);
                return false;
            }

            if (this.version.Minor != src.version.Minor)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.version.Minor);
                return false;
            }

            if (this.version.Build != src.version.Build)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.version.Build);
                return false;
            }

            if (this.version.Revision != src.version.Revision)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.version.Revision);
                return false;
            }

            // patch_rev and bootloader_rev are compared whatever the type is, although the notes
            // on those fields limit when they are meaningful.
            if (this.patch_rev != src.patch_rev)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.patch_rev);
                return false;
            }

            if (this.bootloader_rev != src.bootloader_rev)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.bootloader_rev);
                return false;
            }

            if (this.num_inmod != src.num_inmod)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.num_inmod);
                return false;
            }

            if (this.num_outmod != src.num_outmod)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.num_outmod);
                return false;
            }
            if (this.num_inmod_light != src.num_inmod_light)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.num_inmod_light);
                return false;
            }
            if (this.num_outmod_light != src.num_outmod_light)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.num_outmod_light);
                return false;
            }

            // Equal pin counts here are what make the codec loops below line up. If both instances
            // sized their arrays through InitAllocVect, each holds exactly num_pinin and
            // num_pinout entries.
            if (this.num_pinin != src.num_pinin)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.num_pinin);
                return false;
            }

            if (this.num_pinout != src.num_pinout)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.num_pinout);
                return false;
            }

            if (this.num_preset != src.num_preset)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.num_preset);
                return false;
            }

            if (this.num_livemem != src.num_livemem)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.num_livemem);
                return false;
            }

            if (this.bLiveDataPreset != src.bLiveDataPreset)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.bLiveDataPreset);
                return false;
            }

            if (this.bFactoryDefaultPreset != src.bFactoryDefaultPreset)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.bFactoryDefaultPreset);
                return false;
            }

            if (this.bLinkBlockManPreset != src.bLinkBlockManPreset)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.bLinkBlockManPreset);
                return false;
            }

            if (this.bFirEditorPreset != src.bFirEditorPreset)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.bFirEditorPreset);
                return false;
            }

            if (this.fir_ordermax != src.fir_ordermax)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.fir_ordermax);
                return false;
            }

            // Doubles are compared exactly, so values that differ only by rounding count as a
            // mismatch. The same holds for delaymax_in and delaymax_out below.
            if (this.out_level_deprecated != src.out_level_deprecated)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.out_level_deprecated);
                return false;
            }

            // The loop walks this instance's array and indexes src's with the same i, so src needs
            // at least as many entries. A failing entry adds its own text to errstr through its
            // DataCompare before false is returned here, so no prefix is added at this level.
            for (int i = 0; i < incodec_ref.Length; ++i)
            {
                if (!incodec_ref[i].DataCompare(src.incodec_ref[i], ref errstr)) return false;
            }

            for (int i = 0; i < outcodec_ref.Length; ++i)
            {
                if (!outcodec_ref[i].DataCompare(src.outcodec_ref[i], ref errstr)) return false;
            }

            // Every entry must match. A difference reports only the array name, not the index that
            // differed. For example, flags that are equal except at index 2 still report just
            // availableSR.
            for (int i = 0; i < this.availableSR.Length; ++i)
            {
                if (this.availableSR[i] != src.availableSR[i])
                {
                    errstr += "FirmwareInfo: ";
                    errstr += MemberInfoGetting.GetMemberName(() => this.availableSR);
                    return false;
                }
            }

            // The frequency-division rate flags get the same entry-by-entry check, again bounded
            // by this instance's array length.
            for (int i = 0; i < this.availableFS.Length; ++i)
            {
                if (this.availableFS[i] != src.availableFS[i])
                {
                    errstr += "FirmwareInfo: ";
                    errstr += MemberInfoGetting.GetMemberName(() => this.availableFS);
                    return false;
                }
            }

            if (this.available_LCD != src.available_LCD)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.available_LCD);
                return false;
            }

            if (this.available_standBy_auto != src.available_standBy_auto)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.available_standBy_auto);
                return false;
            }

            if (this.available_standBy_manual != src.available_standBy_manual)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.available_standBy_manual);
                return false;
            }

            if (this.available_amplistandBy_auto != src.available_amplistandBy_auto)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.available_amplistandBy_auto);
                return false;
            }

            if (this.available_thermalMonitor != src.available_thermalMonitor)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.available_thermalMonitor);
                return false;
            }
            if (this.available_swdatamemory != src.available_swdatamemory)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.available_swdatamemory);
                return false;
            }
            if (this.available_extraswdatamem != src.available_extraswdatamem)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.available_extraswdatamem);
                return false;
            }

            if (this.available_LowPowerRTInfo != src.available_LowPowerRTInfo)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.available_LowPowerRTInfo);
                return false;
            }

            if (available_HLProtocol != src.available_HLProtocol)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.available_HLProtocol);
                return false;
            }

            if (this.dspclock != src.dspclock)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.dspclock);
                return false;
            }

            // Nested records write their own mismatch text into errstr, so no prefix is added
            // here; the same applies to target, multifw and available_perceptblock.
            if (!this.lock_features.DataCompare(src.lock_features, ref errstr)) return false;

            // Both target entries are checked in index order, and src.target needs at least as
            // many entries as this instance.
            for (int i = 0; i < target.Length; ++i)
            {
                if (!target[i].DataCompare(src.target[i], ref errstr)) return false;
            }

            if (!this.multifw.DataCompare(src.multifw, ref errstr)) return false;

            // minSW_rev is compared regardless of type, matching how Copy treats it.
            if (this.minSW_rev != src.minSW_rev)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.minSW_rev);
                return false;
            }

            if (this.delaymax_in != src.delaymax_in)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.delaymax_in);
                return false;
            }

            if (this.delaymax_out != src.delaymax_out)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.delaymax_out);
                return false;
            }

            if (this.bExternalChange != src.bExternalChange)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.bExternalChange);
                return false;
            }

            if (this.bSRDante != src.bSRDante)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.bSRDante);
                return false;
            }

            if (this.bPathMicFrontRear != src.bPathMicFrontRear)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.bPathMicFrontRear);
                return false;
            }

            if (this.IsDMAT32 != src.IsDMAT32)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.IsDMAT32);
                return false;
            }

            if (this.available_logevent != src.available_logevent)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.available_logevent);
                return false;
            }

            // From here the order departs from the field order: the zone EQ and RGB LED flags are
            // checked before the diagnostics, RTA, sweep and path fields. This order decides which
            // name is reported when several fields differ.
            if (!this.available_perceptblock.DataCompare(src.available_perceptblock, ref errstr)) return false;

            if (this.available_zoneeq != src.available_zoneeq)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.available_zoneeq);
                return false;
            }

            if (this.available_ledRGB != src.available_ledRGB)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.available_ledRGB);
                return false;
            }

            if (this.bPinDiagnostics != src.bPinDiagnostics)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.bPinDiagnostics);
                return false;
            }

            if (this.diagnostics_reclen != src.diagnostics_reclen)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.diagnostics_reclen);
                return false;
            }

            if (this.bPinRTA != src.bPinRTA)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.bPinRTA);
                return false;
            }

            if (this.maxsweep_len != src.maxsweep_len)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.maxsweep_len);
                return false;
            }

            if (this.testloopIO_maxpath != src.testloopIO_maxpath)
            {
                errstr += "FirmwareInfo: ";
                errstr += MemberInfoGetting.GetMemberName(() => this.testloopIO_maxpath);
                return false;
            }
            // This point is reached only when every check above has passed, and errstr is then
            // left unchanged.
            return true;
          }
    }
}
