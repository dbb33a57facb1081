/*
 * Keeps per-block state for a grid of live memories by modules: five boolean grids (bypass,
 * hidden, hidden in app, shown in overview, UI lock) plus a link manager. All are sized from the
 * device when constructed, and the grids are reallocated whenever NumLive or NumMod is assigned.
 * Flag getters return false for any index outside the grid. The multi-cell setters treat -1 as
 * "every live" or "every module". Most parameter, file, table and hardware-preset members are
 * virtual stubs that return null, true, 0 or an empty value, for derived blocks to override. The
 * XML helpers write a block header, reading its bypass state through GetBypass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

using Shared;

using CommonDefLibrary;


using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;



namespace veltaVik
{
    /// <summary>
    /// Base for block parameter classes; one instance covers either the input side or the output
    /// side of a device, depending on direction.
    /// </summary>
    public class GenericBlockParams
    {
        #region CONSTRUCT/DESTRUCT

        public NUCoreApp nucore;
        public DeviceParams device;
        /// <summary>
        /// Written into the XML header as the tabID attribute through its ToString().
        /// </summary>
        public ApplicationTab my_tab;

        // 0: IN, 1: OUT
        public int direction;

        public GenericBlockParams(NUCoreApp obj, DeviceParams dev, ApplicationTab _my_tab, int _dir)
        {
            nucore = obj;
            device = dev;
            my_tab = _my_tab;

            direction = _dir;


            // The live count and the link manager both take the device's live-memory count, so
            // they start out matching.
            num_live = dev.NumLiveMem;
            linkman = new LinkBlockManager(dev.NumLiveMem, 4);

            //  Direction에 따라 Input/Output을 구분한다.
            num_mod = device.NumModIn; 
            // Only the value 1 picks the output module count; 0 and any other value keep the input
            // count.
            if (direction == 1)
                num_mod = device.NumModOut;


            // Allocated only after both dimensions are known; every flag starts false.
            bypass = new bool[num_live, num_mod];
            hidden = new bool[num_live, num_mod];
            hidden_inApp = new bool[num_live, num_mod];
            shown_inOverview = new bool[num_live, num_mod];
            lockUI = new bool[num_live, num_mod];
        }



        public int NumMod
        {
            get { return num_mod; }
            // Assigning a module count allocates fresh grids rather than resizing them, so every
            // existing flag is lost and reset to false.
            set
            {
                num_mod = value;

                bypass = new bool[num_live, num_mod];
                hidden = new bool[num_live, num_mod];
                hidden_inApp = new bool[num_live, num_mod];
                shown_inOverview = new bool[num_live, num_mod];
                lockUI = new bool[num_live, num_mod];

            }
        }



        public int NumLive
        {
            get { return num_live; }
            // Like NumMod, this clears all five grids. For example, NumLive = 3 with NumMod = 8
            // leaves five 3x8 grids of false. The link manager is not rebuilt here.
            set {
                num_live = value;

                bypass = new bool[num_live, num_mod];
                hidden = new bool[num_live, num_mod];
                hidden_inApp = new bool[num_live, num_mod];
                shown_inOverview = new bool[num_live, num_mod];
                lockUI = new bool[num_live, num_mod];
            }
        }
        #endregion


        #region PARAMETERS
        /// <summary>
        /// The base block has no parameter object and returns null.
        /// </summary>
        public virtual Object GetParams(int lv, int ch)
        {
            return null;
        }
        public virtual void LoadParams(int lv, int ch, int wParam, Object p, bool bSendDSP)
        {
        }

        public virtual void CopyParams(int dstlv, int dstch, Object lParam, Object p, bool bSendDSP)
        {
        }

        public virtual void SetDefaultParams(int lv, bool bSendDSP)
        {
        }

        public virtual void SetDefaultParams(int lv, int ch, bool bSendDSP)
        {
        }

        #endregion

        #region LIVEMEM-FILE
        /// <summary>
        /// The save/load stubs write nothing, and the loaders return true, so a block with no
        /// stored data does not fail a file load.
        /// </summary>
        public virtual void SaveLiveMemDataInFile(BinaryWriter fp, int lv, int ch)
        {

        }


        public virtual bool LoadLiveMemDataFromFile(int rev, BinaryReader fp, int lv, int ch, int NUMCH)
        {
            return true;
        }


        public virtual void SaveLiveMemDataInFile_Binary(BinaryWriter fp, int lv, int ch, int manid)
        {

        }


        public virtual bool LoadLiveMemDataFromFile_Binary(int rev, int manid, BinaryReader fp, int lv, int ch, int NumChMax)
        {
            return true;
        }
        #endregion

        #region LIVEMEM-TABLE
        /// <summary>
        /// 테이블에 그릴 파라메터 리스트를 가져온다...
        /// </summary>
        public virtual List<int> GetParamsToTableList(int lv, int ch)
        {
            // Id 0 stands for bypass. The base list holds only that entry, and derived blocks can
            // add their own ids after it.
            List<int> valueList = new List<int>();
            valueList.Add(0); // bypass

         

            return valueList;
        }

        public virtual string GetParamsToTableLabel(int id, int lv, int ch)
        {
            // Any id other than 0 gets an empty label here.
            if (id == 0) //bypass
                return "Bypass";

            return string.Empty;
        }



        /// <summary>
        /// No custom unit text by default.
        /// </summary>
        public virtual string GetParamsToTableCustomUM(int id)
        {
            return string.Empty;
        }

        public virtual List<ComboItem> GetParamsToTableComboboxList(int id, int lv, int ch)
        {

            // Empty by default, so the base block offers no combobox choices.
            List<ComboItem> combolist = new List<ComboItem>();

            return combolist;
        }



        public virtual Object GetParamsToTable(int lv, int ch, int id, ref ToTableDataType type)
        {
            // Returns null when lv or ch is at or above the current counts.
            if (lv >= NumLive) return null;
            if (ch >= NumMod) return null;

            // For id 0, sets type to bool and returns the bypass flag boxed as an object. Other
            // ids return null and leave type unchanged.
            if (id == 0)    // Bypass
            {
                type = ToTableDataType._bool;
                return bypass[lv, ch];
            }


            return null;
        }
        #endregion


        #region SAVE-OLD
        /// <summary>
        /// XML로 파라메터를 읽어낸다.
        /// 실제 파라메터 정보는 그 하부 블럭에 정의한다.
        /// </summary>
        public virtual bool SaveLiveMemDataInXML(XmlDocument xml, XmlNode pMain, int lv, int ch)
        {
            // Adds an empty Block element under pMain and returns false. Derived blocks fill in
            // their own content.
            XmlNode node = xml.CreateElement("Block");
            pMain.AppendChild(node);


            return false;
        }


        /// <summary>
        /// The header writes tabID, Name, Live, Channel and Bypass attributes in that order on the
        /// given node.
        /// </summary>
        protected void WriteXMLHeader(XmlDocument xml, XmlNode pBlockNode, string blockname, int lv, int ch)
        {
            XmlAttribute attr1 = xml.CreateAttribute("tabID");
            attr1.Value = my_tab.ToString();
            pBlockNode.Attributes.Append(attr1);

            attr1 = xml.CreateAttribute("Name");
            attr1.Value = blockname;
            pBlockNode.Attributes.Append(attr1);


            attr1 = xml.CreateAttribute("Live");
            // Live and Channel are written 1-based: lv 0 with ch 2 gives Live="1" and Channel="3".
            attr1.Value = (lv + 1).ToString();
            pBlockNode.Attributes.Append(attr1);

            attr1 = xml.CreateAttribute("Channel");
            attr1.Value = (ch + 1).ToString();
            pBlockNode.Attributes.Append(attr1);

            attr1 = xml.CreateAttribute("Bypass");
            // Goes through GetBypass, so an out-of-range lv or ch writes OFF instead of throwing.
            attr1.Value = GetBypass(lv, ch) == true ? "ON" : "OFF";
            pBlockNode.Attributes.Append(attr1);

        }


        /// <summary>
        /// Adds one child element whose Value attribute is val formatted with format, e.g. 1.5 with
        /// "0.00" gives "1.50" under the current culture.
        /// </summary>
        protected void WriteXMLParams(XmlDocument xml, XmlNode pNode, string name, string format, double val, string um = null)
        {
            XmlNode data = xml.CreateElement(name);
            XmlAttribute attr = xml.CreateAttribute("Value");
            attr.Value = val.ToString(format);
            data.Attributes.Append(attr);

            // The UM attribute is added only when um is neither null nor empty.
            if (um != null && um != string.Empty)
            {
                attr = xml.CreateAttribute("UM");
                attr.Value = um;
                data.Attributes.Append(attr);
            }



            pNode.AppendChild(data);
        }


        /// <summary>
        /// Writes the flag as "ON" or "OFF" in a Value attribute.
        /// </summary>
        protected void WriteXMLBool(XmlDocument xml, XmlNode pNode, string name, bool val)
        {
            XmlNode data = xml.CreateElement(name);
            XmlAttribute attr = xml.CreateAttribute("Value");
            attr.Value = (val == true ? "ON" : "OFF");
            data.Attributes.Append(attr);
            pNode.AppendChild(data);
        }
        #endregion

        #region CHANGE-MONITORING
        /// <summary>
        /// Sample Rate관련 파라메터 변경시 알림을 받음
        /// </summary>
        /// <param name="NewVal"></param>
        public virtual void OnSampleRateChange(int NewVal)
        {

        }

        /// <summary>
        /// No-op by default; derived blocks override it to react to a new frame size.
        /// </summary>
        public virtual void OnFrameSizeChange(int NewVal)
        {

        }

        #endregion


        // bypass
        #region QE-UI-MARKER
        private bool[,] bypass;
        /// <summary>
        /// These counts are the grid bounds that every getter and setter checks.
        /// </summary>
        private int num_mod;
        private int num_live;


        /// <summary>
        /// Any negative or too-large index returns false instead of indexing the grid.
        /// </summary>
        public virtual bool GetBypass(int lv, int ch)
        {
            if (lv < 0) return false;
            if (ch < 0) return false;

            if (lv >= num_live) return false;
            if (ch >= num_mod)  return false;

            return bypass[lv, ch];
        }

        /// <summary>
        /// An out-of-range index is ignored silently.
        /// </summary>
        public virtual void SetBypass(int lv, int ch, bool _bypass)
        {
            if (lv < 0) return;
            if (ch < 0) return;

            if (lv >= num_live) return;
            if (ch >= num_mod)  return;

            
            bypass[lv, ch] = _bypass;
        }


        // Hidden - UI 숨김기능
        private bool[,] hidden;
        public virtual bool GetHidden(int lv, int ch)
        {
            if (lv < 0) return false;
            if (ch < 0) return false;

            if (lv >= num_live) return false;
            if (ch >= num_mod) return false;

            return hidden[lv, ch];
        }

        /// <summary>
        /// Only the upper bounds are checked here. An lv or ch of -1 widens that axis to cover
        /// every index.
        /// </summary>
        public virtual void SetHidden(int lv, int ch, bool _hidden)
        {
            //UI가 동시에 숨겨지면 GetBypass 실행시 Index Outof Bound Exception이 발생하여 아래 코드 추가 
            if (lv >= num_live) return;
            if (ch >= num_mod) return;

            int lv_Start = lv;
            int lv_End = lv_Start + 1;
            int ch_Start = ch;
            int ch_End = ch_Start + 1;

            // Example: lv = -1 with ch = 2 sets column 2 in every live memory.
            if (lv == -1)
            {
                lv_Start = 0;
                lv_End = num_live;
            }

            if (ch == -1)
            {
                ch_Start = 0;
                ch_End = num_mod;
            }


            int _l;
            int _c;
            for (_l = lv_Start; _l < lv_End; _l++)
            {
                for (_c = ch_Start; _c < ch_End; _c++)
                {
                    // Setting hidden to true also sets hidden_inApp to true. Clearing hidden
                    // leaves hidden_inApp as it was, so SetHidden_inApp is needed to clear that
                    // flag.
                    hidden[_l, _c] = _hidden;

                    //Hidden이 on 인경우만 실행 - Overview에서 숨기는 경우(2020.05.31)
                    if (_hidden) hidden_inApp[_l, _c] = _hidden;

                }
            }
        }



        // Hidden - UI 숨김기능
        private bool[,] hidden_inApp;
        /// <summary>
        /// A separate flag from hidden. It is set both by SetHidden(true) and directly by
        /// SetHidden_inApp.
        /// </summary>
        public virtual bool GetHidden_inApp(int lv, int ch)
        {
            if (lv < 0) return false;
            if (ch < 0) return false;

            if (lv >= num_live) return false;
            if (ch >= num_mod) return false;

            return hidden_inApp[lv, ch];
        }

        /// <summary>
        /// Uses the same -1 wildcard as SetHidden, but writes only hidden_inApp and leaves hidden
        /// untouched.
        /// </summary>
        public virtual void SetHidden_inApp(int lv, int ch, bool _hidden)
        {
            //UI가 동시에 숨겨지면 GetBypass 실행시 Index Outof Bound Exception이 발생하여 아래 코드 추가 
            if (lv >= num_live) return;
            if (ch >= num_mod) return;

            int lv_Start = lv;
            int lv_End = lv_Start + 1;
            int ch_Start = ch;
            int ch_End = ch_Start + 1;

            if (lv == -1)
            {
                lv_Start = 0;
                lv_End = num_live;
            }

            if (ch == -1)
            {
                ch_Start = 0;
                ch_End = num_mod;
            }


            int _l;
            int _c;
            for (_l = lv_Start; _l < lv_End; _l++)
            {
                for (_c = ch_Start; _c < ch_End; _c++)
                {
                    hidden_inApp[_l, _c] = _hidden;
                }
            }
        }



        //Overview 에서 해당 Mod 블럭 노출하는 기능
        private bool[,] shown_inOverview;
        /// <summary>
        /// Returns false for out-of-range indices, as the other getters do.
        /// </summary>
        public virtual bool GetShown_inOverview(int lv, int ch)
        {
            if (lv < 0) return false;
            if (ch < 0) return false;

            if (lv >= num_live) return false;
            if (ch >= num_mod) return false;

            return shown_inOverview[lv, ch];
        }

        /// <summary>
        /// Same range and -1 wildcard rules as SetHidden. Only shown_inOverview changes.
        /// </summary>
        public virtual void SetShown_inOverview(int lv, int ch, bool _shown)
        {
            //UI가 동시에 숨겨지면 GetBypass 실행시 Index Outof Bound Exception이 발생하여 아래 코드 추가 
            if (lv >= num_live) return;
            if (ch >= num_mod) return;

            int lv_Start = lv;
            int lv_End = lv_Start + 1;
            int ch_Start = ch;
            int ch_End = ch_Start + 1;

            if (lv == -1)
            {
                lv_Start = 0;
                lv_End = num_live;
            }

            if (ch == -1)
            {
                ch_Start = 0;
                ch_End = num_mod;
            }


            int _l;
            int _c;
            for (_l = lv_Start; _l < lv_End; _l++)
            {
                for (_c = ch_Start; _c < ch_End; _c++)
                {
                    shown_inOverview[_l, _c] = _shown;
                }
            }
        }




        // Lock
        private bool[,] lockUI;

        /// <summary>
        /// Same bounds as the other getters, only checked in a different order.
        /// </summary>
        public virtual bool GetLockUI(int lv, int ch)
        {
            if (lv < 0) return false;
            if (lv >= num_live) return false;
            if (ch >= num_mod) return false;
            if (ch < 0) return false;

            return lockUI[lv, ch];
        }

        /// <summary>
        /// Same -1 wildcard as the hidden setters. Each selected cell is set to _lock.
        /// </summary>
        public virtual void SetLockUI(int lv, int ch, bool _lock)
        {
            if (lv >= num_live) return;
            if (ch >= num_mod) return;

            int lv_Start = lv;
            int lv_End = lv_Start + 1;
            int ch_Start = ch;
            int ch_End = ch_Start + 1;

            if (lv == -1)
            {
                lv_Start = 0;
                lv_End = num_live;
            }

            if (ch == -1)
            {
                ch_Start = 0;
                ch_End = num_mod;
            }


            int _l;
            int _c;
            for (_l = lv_Start; _l < lv_End; _l++)
            {
                for (_c = ch_Start; _c < ch_End; _c++)
                {
                    lockUI[_l, _c] = _lock;
                }
            }
        }
        #endregion






        #region LINK-MODE
        /// <summary>
        /// Created once in the constructor; assigning NumLive or NumMod does not replace it.
        /// </summary>
        public LinkBlockManager linkman;

        #endregion



        #region HWPRESET
        /// <summary>
        /// Preset hooks are no-ops in the base block.
        /// </summary>
        public virtual void InitHWPreset(byte[] prmask)
        {

        }

        public virtual void UpdateHWPreset(byte[] prmask)
        {

        }

        /// <summary>
        /// Without an override, every preset lookup returns null.
        /// </summary>
        public virtual object GetHWPreset(int ch, int hwpr)
        {

            return null;
        }

        public virtual object GetHWPreset(int ch, int[] curr_sel)
        {

            return null;
        }

        public virtual object GetAllHWPreset(int ch)
        {

            return null;
        }


        /// <summary>
        /// The base block reports zero hardware presets for any channel.
        /// </summary>
        public virtual int GetNumHWPreset(int ch)
        {

            return 0;
        }

        public virtual bool[] GetHWPresetUsedList(int ch)
        {
            // Always eight entries, all false, whatever ch is.
            bool[] retlist = new bool[8]; // MAX

            return retlist;
        }

        public virtual void LoadHWPreset(int lv, int ch, int[] curr_sel)
        {

        }

        public virtual void LoadHWPreset(int ch, int hwpr, int wParam, object p)
        {

        }


        /// <summary>
        /// No-op unless a derived block copies preset data.
        /// </summary>
        public virtual void CopyHWPreset(int dstch, object p)
        {

        }

        public virtual void SetDefaultHWPreset()
        {

        }


        public virtual void SetDefaultHWPreset(int ch, int hwpr)
        {
            
        }

        /// <summary>
        /// Writes nothing by default.
        /// </summary>
        public virtual void SaveHWPresetDataInFile(BinaryWriter fp, int ch)
        {

        }


        /// <summary>
        /// Returns true without reading, so the preset load goes on for blocks with no preset data.
        /// </summary>
        public virtual bool LoadHWPresetDataFromFile(int rev, BinaryReader fp, int ch)
        {

            return true;
        }


        public virtual void SaveHWPresetDataInFile_Binary(BinaryWriter fp, int ch, int manid)
        {

        }


        /// <summary>
        /// Reads nothing from fp and returns true, like the other base loaders.
        /// </summary>
        public virtual bool LoadHWPresetDataFromFile_Binary(int rev, int manid, BinaryReader fp, int ch)
        {

            return true;
        }



        #endregion
    }
}
