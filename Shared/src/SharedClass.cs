using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Linq.Expressions;
using System.IO;
using CommonDefLibrary;

namespace Shared
{
    /// <summary>
    /// Daughter board information
    /// </summary>
    public class DaughterBoardInfo
    {
        public byte BoardVer;
        public ulong SN;
        public int manufacturer_id;
        public bool bValid;

        public DaughterBoardInfo()
        {
            BoardVer = 0xFF;//255
            SN = 0xFFFFFFFFFFFFFFFF;   // 16, 'F'
            manufacturer_id = -1;
            bValid = false;

        }

        public void CopyFrom(BoardInfo src)
        {
            BoardVer = (byte)src.BoardVer;
            SN = (ulong)src.daughterSN;
            manufacturer_id = src.manufacturer_id;
            bValid = true;
        }
    }

    /// <summary>
    /// Simple preset list with mapping
    /// </summary>
    public class PresetConnectionInfo
    {
        public MixerMap mixer;
        public XoverMap xo_out;
        public MixerMap xo_in;
        public int pinout_split;//all pout equal (!=-1) or distinct (==-1)

        //dimensions of represents mixer and xo
        public int mixer_dim;
        public int xout_dim;
        public int xoin_dim;

        public PresetConnectionInfo(int npin, int nmodin, int nmodout)
        {
            mixer_dim = npin;
            xout_dim = nmodout;
            xoin_dim = nmodin;

            mixer = new MixerMap(mixer_dim, null);
            xo_out = new XoverMap(xout_dim, null);
            xo_in = new MixerMap(xoin_dim, null);
            pinout_split = -1;
        }

        public void Copy(PresetConnectionInfo src)
        {
            mixer.Copy(src.mixer, false);
            xo_out.Copy(src.xo_out);
            xo_in.Copy(src.xo_in, false);
            pinout_split = src.pinout_split;
        }
    }

    /// <summary>
    /// Simple preset list wizard info
    /// </summary>
    public class PresetInfo
    {
        public uint id;
        public string label;
        public bool bEmpty;   //<--- 20101009 add
        public bool IsWizardDataValid = false; //[20101031] add
        public int map_size;   //<---20130116 add
        public PresetConnectionInfo[] map;    //<--- 20130117 add

        public PresetInfo()
        {
            label = string.Empty;
        }

        public void Copy(PresetInfo src)
        {
            this.id = src.id;
            this.label = src.label;
            this.bEmpty = src.bEmpty;
            this.IsWizardDataValid = src.IsWizardDataValid;
            this.map_size = src.map_size;
            this.map = new PresetConnectionInfo[src.map.Length];
            for (int i = 0; i < src.map.Length; i++)
            {
                this.map[i] = new PresetConnectionInfo(src.map[i].mixer_dim, src.map[i].xoin_dim, src.map[i].xout_dim);

                this.map[i].Copy(src.map[i]);
            }
        }
    
    }

    /// <summary>
    /// Simple preset list live info
    /// </summary>
    public class LiveInfo
    {
        public int preset;               //current preset number
        public bool bModified = false;   //has preset been modified
        public bool bEmpty = true;     //<---20101006	
        public bool IsWizardDataValid = false;

        public LiveInfo()
        {
            preset = 0;
        }

        public void Copy(LiveInfo src)
        {
            this.preset = src.preset;
            this.bModified = src.bModified;
            this.bEmpty = src.bEmpty;
            this.IsWizardDataValid = src.IsWizardDataValid;
        }
    }

	
    public class ReconnectionFlag
    {
        public bool bReconnectWithSync;

        public bool bLastReconnectionFailed;
        //20130717 For group setting
        public bool bGroupChanged;
        public FWType fwtype;
    }

    public class StandbyParams
    {
        public bool bEnable;
        public double tostandby_time;
        public double wakeup_time;
        public double threshold;
        public bool wakeup_available;
        public int wakeup_thre;

        public StandbyParams()
        {
            bEnable = false;
            tostandby_time = 20.0 * 60;
            wakeup_time = 1;
            threshold = -80;
            wakeup_available = true;
            wakeup_thre = 5;
        }

        public void Copy(StandbyParams src)
        {
            this.bEnable = src.bEnable;
            this.tostandby_time = src.tostandby_time;
            this.wakeup_time = src.wakeup_time;
            this.threshold = src.threshold;
            this.wakeup_available = src.wakeup_available;
            this.wakeup_thre = src.wakeup_thre;

        }
        public bool DataCompare(StandbyParams src, ref string errstr)
        {
            if (bEnable != src.bEnable)
            {
                errstr += "StandbyParams: ";
                errstr += LogManager.MemberInfoGetting.GetMemberName(() => bEnable);//"bEnable;
                return false;
            }
            if (tostandby_time != src.tostandby_time)
            {
                errstr += "StandbyParams: ";
                errstr += LogManager.MemberInfoGetting.GetMemberName(() => tostandby_time);//"tostandby_time;
                return false;
            }
            if (wakeup_time != src.wakeup_time)
            {
                errstr += "StandbyParams: ";
                errstr += LogManager.MemberInfoGetting.GetMemberName(() => wakeup_time);//"wakeup_time;
                return false;
            }
            if (threshold != src.threshold)
            {
                errstr += "StandbyParams: ";
                errstr += LogManager.MemberInfoGetting.GetMemberName(() => threshold);//"threshold;
                return false;
            }
            if (wakeup_available != src.wakeup_available)
            {
                errstr += "StandbyParams: ";
                errstr += LogManager.MemberInfoGetting.GetMemberName(() => wakeup_available);//"wakeup_available;
                return false;
            }
            if (wakeup_thre != src.wakeup_thre)
            {
                errstr += "StandbyParams: ";
                errstr += LogManager.MemberInfoGetting.GetMemberName(() => wakeup_thre);//"wakeup_thre;
                return false;
            }
            return true;
        }
		// standby
        public void SaveInFile(BinaryWriter bw)
        {
            bw.Write((int)(bEnable == true ? 1 : 0));
		    bw.Write(tostandby_time);
		    bw.Write(wakeup_time);
		    bw.Write(threshold);
            bw.Write((int)(wakeup_available == true ? 1 : 0));
            bw.Write(wakeup_thre);
        }
        public void LoadFromFile(BinaryReader br, int rev)
        {
            bEnable = (br.ReadInt32() == 1 ? true : false);
            tostandby_time = br.ReadDouble();
            wakeup_time = br.ReadDouble();
            threshold = br.ReadDouble();
            if (rev >= RevChange.LOGDEVICEEVENT)
            {
                wakeup_available = (br.ReadInt32() == 1 ? true : false);
            }
            if (rev >= RevChange.WAKEUP_THRE)
            {
                wakeup_thre = br.ReadInt32();
            }
        }
    }
    public class DataPosition_inFile
    {
        public Int64 pin_amplifier;
        public Int64 device_name;
    }

    /// <summary>
    /// Audio data setting
    /// </summary>
    public class AudioDataSettings
    {
        public bool bMicFront;
        public bool bSRDante;
        public SampleRateEnum SampleRate;
        public FrameSizeEnum FrameSize;
        public StandbyParams standby;
        public StandbyParams amplistandby;

        public AudioDataSettings()
        {
		    bMicFront = false;
		    bSRDante = false;
		    SampleRate = SampleRateEnum._48000;
		    FrameSize = FrameSizeEnum._128;
            standby = new StandbyParams();
            amplistandby = new StandbyParams();
        }

        public void Copy(AudioDataSettings src)
        {
            this.bMicFront = src.bMicFront;
            this.bSRDante = src.bSRDante;
            this.SampleRate = src.SampleRate;
            this.FrameSize = src.FrameSize;
            this.standby.Copy(src.standby);
            this.amplistandby.Copy(src.amplistandby);
        }
        public bool DataCompare(AudioDataSettings src, ref string errstr)
        {
            if (bMicFront != src.bMicFront)
            {
                errstr += "AudioDataSettings: ";
                errstr += LogManager.MemberInfoGetting.GetMemberName(() => bMicFront);//"bMicFront;
                return false;
            }
            if (bSRDante != src.bSRDante)
            {
                errstr += "AudioDataSettings: ";
                errstr += LogManager.MemberInfoGetting.GetMemberName(() => bSRDante);//"bSRDante;
                return false;
            }
            if (SampleRate != src.SampleRate)
            {
                errstr += "AudioDataSettings: ";
                errstr += LogManager.MemberInfoGetting.GetMemberName(() => SampleRate);//"SampleRate;
                return false;
            }
            if (FrameSize != src.FrameSize)
            {
                errstr += "AudioDataSettings: ";
                errstr += LogManager.MemberInfoGetting.GetMemberName(() => FrameSize);//"FrameSize;
                return false;
            }
            if (standby.DataCompare(src.standby, ref errstr) == false)
            {
                return false;
            }
            if (amplistandby.DataCompare(src.amplistandby, ref errstr) == false)
            {
                return false;
            }
            return true;
        }
    }
    /// <summary>
    /// Library device info
    /// </summary>
    /// 
    public class LibraryDeviceInfo
    {
        public DeviceInfo devinfo;
        //20130619 add
        public List<int> available_man_list;
		public List<int> excluding_man_list;

        public LibraryDeviceInfo()
        {
            this.devinfo = new DeviceInfo();
            //20130619 add
            this.available_man_list = new List<int>();
            this.excluding_man_list = new List<int>();
        }
    }

    /// <summary>
    /// Discovery params
    /// </summary>
    /// 
    public class DiscoveryDevParams
    {
        public DiscoveryMode mode = DiscoveryMode.ALL;
        public UInt64 SN = 0;
        public List<byte[]> ip_list;
        public int current_count = 0;          //current device count    
        public bool bFromUI = false;          //Discovery is from UI or not?	
        public int n_pre = -1;
        public bool bFirstSearch = true;

        public DiscoveryByIPEnum ipMode = DiscoveryByIPEnum.Single;
        public List<UInt64> discoveredSN;

        public bool bSilent = false;
        //ipc search mode add port
        public int port = 0;

        public DiscoveryDevParams(DiscoveryMode _mode, bool _bFromUI, int _n_pre)
        {
            this.bFirstSearch = true;
            mode = _mode;
            bFromUI = _bFromUI;
            n_pre = _n_pre;

            this.ipMode = DiscoveryByIPEnum.Single;

            this.bSilent = false;
            this.Reset();
        }

        public void Reset()
        {
            this.SN = 0;
            this.port = 0;
            this.discoveredSN = new List<UInt64>();

            ip_list = new List<byte[]>();
            current_count = 0;
        }
    };

   
    /// <summary>
    /// Initialize device params
    /// </summary>
    /// 
    public class InitDevParams
    {
        public List<UInt64> dev_doing;
        public List<UInt64> dev_tosync;
        public InitDevParams()
        {
            dev_doing = new List<UInt64>();
            dev_tosync = new List<UInt64>();
        }
    }

    /// <summary>
    /// FW updating structures
    /// </summary>
    /// 
    public class FWRecordMan
    {
        public byte len;
        public UInt16 address;
        public byte type;
        public byte[] data;
        public byte checksum;

        public FWRecordMan()
        {
            data = new byte[256];
            len = 0;
            address = 0;
            type = 0;
            checksum = 0;
        }

        public void Copy(FWRecordMan src)
        {
            Array.Copy(src.data, this.data, data.Length);
            this.len = src.len;
            this.address = src.address;
            this.type = src.type;
            this.checksum = src.checksum;
        }
    }

    /// <summary>
    /// Additional structures for manufacturer resources
    /// </summary>
    /// 
    public class RECT
    {
        public uint left;//RECT.left : x-offset of the left Bitmap pin on the Splash screen
        public uint top;//RECT.top : y-offset of the upper Bitmap pin on the Splash screen
        public uint right;//RECT.right : x-offset of the right Bitmap pin on the Splash screen
        public uint bottom;//bottom of the Bitmap pin on the Splash screen

        public RECT(uint l, uint t, uint r, uint b)
        {
            left = l;
            top = t;
            right = r;
            bottom = b;
        }
    }


    //20130214 add        //Additional structures for manufacturer resources
    public class ManSplashScreenInfo
    {
        public uint ID_SPLASH;       //Bitmap resource ID of the Splash Screen
        public uint ID_SPLASH_BIG;      //Bitmap resource ID of the Splash Screen for full screen display (If the resource ID is not the same as above)
        public int font_size; //Version Point Size
        public RECT RText_ver;  //RECT.left : x-offset of the left Bitmap pin on the Splash screen
        //RECT.top : y-offset of the upper Bitmap pin on the Splash screen
        //RECT.right : x-offset of the right Bitmap pin on the Splash screen
        //bottom : bottom of the Bitmap pin on the Splash screen
        public uint alignment;	  //Alignment specifications for devices version portion	
        //DT_LEFT (Left justify), DT_CENTER (Align centered), DT_RIGHT (Right justify)
        public string font_name;    //Version font name to be used
        public ManSplashScreenInfo()
        {
            ID_SPLASH = 1;       //Bitmap resource ID of the Splash Screen
            ID_SPLASH_BIG = 2;      //Bitmap resource ID of the Splash Screen for full screen display (If the resource ID is not the same as above)
            font_size = 14; //Version Point Size
            RText_ver = new RECT(213, 137, 213 + 158, 137 + 15);  //RECT.left : x-offset of the left Bitmap pin on the Splash screen
            //RECT.top : y-offset of the upper Bitmap pin on the Splash screen
            //RECT.right : x-offset of the right Bitmap pin on the Splash screen
            //bottom : bottom of the Bitmap pin on the Splash screen
            alignment = 2;	  //Alignment specifications for devices version portion	
            //DT_LEFT (Left justify), DT_CENTER (Align centered), DT_RIGHT (Right justify)
            font_name = "Verdana";//Version font name to be used
        }
    }	     //Additional structures for manufacturer resources

    //20130214 add        //Additional structures for manufacturer resources
    public class ManResourcesInfo
    {
        public ManSplashScreenInfo splash;
        public uint ID_ICON; // Application icon Resource ID

        public ManResourcesInfo()
        {
            ID_ICON = 0;
            splash = new ManSplashScreenInfo();
        }
    }
    
    public class CopyDeviceInfo
    {
        public bool bCopy;
        public UInt64 SN;
        public String model;
        public FWType fw_type;
    }

    public class BlockCoords
    {
        public object dev;
        public int lv; //0:chip, 1:ch, 2:pin
        public int ch;
        public ApplicationTab tab;
        public int pindir;
        public BlockCoords()
        {
            ch = -1;
        }
    }

    //Add by	20100208;	begin
	public class DevStatisticsSessionInfo
    {
        public int timeOn;
        public int tempMax;
        public int tempMin;
        public int powerOnTemp;
        public int powerOffTemp;

        public  void CreateRandomValue()
        {
            System.Random rand = new System.Random();

            timeOn = (int)(rand.NextDouble() * 100);
            tempMax = (int)(rand.NextDouble() * 100);
            tempMin = (int)(rand.NextDouble() * 100);
            powerOnTemp = (int)(rand.NextDouble() * 100);
            powerOffTemp = (int)(rand.NextDouble() * 100);
        }
	
	public  void SaveInFile(BinaryWriter bw)
        {
		    bw.Write(timeOn);
		    bw.Write(tempMax);
		    bw.Write(tempMin);
		    bw.Write(powerOnTemp);
		    bw.Write(powerOffTemp);
	    }
	    public  bool LoadFromFile(int rev, BinaryReader br)
        {
            timeOn = br.ReadInt32();
            tempMax = br.ReadInt32();
            tempMin = br.ReadInt32();
            powerOnTemp = br.ReadInt32();
            powerOffTemp = br.ReadInt32();

            return true;
        }
	}
    //Add by	20100208;	end


    //Add by	20100208;	begin
    public class DevLogEntryInfo
    {
        public bool bValid;
        public byte nPage;
        public UInt32 idPage;
        public byte[] data;

        public DevLogEntryInfo()
        {
            bValid = false;
            nPage = 0;
            idPage = 0;
            data = new byte[CommonDef.DEVLOG_VECTDATALEN];
        }

	    public  void SaveInFile(BinaryWriter bw)
        {
		    bw.Write((int)(bValid == true ? 1 : 0));
		    bw.Write((int)nPage);
		    bw.Write(idPage);
		    for( int i=0; i<CommonDef.DEVLOG_VECTDATALEN; i++ )
		    {
			    bw.Write(data[i]);
            }
	    }
        public  void LoadFromFile(BinaryReader br)
        {
            bValid = (((br.ReadInt32() == 1 ? true : false)) == true) ? true : false;
            nPage = (byte)br.ReadInt32();
            idPage = br.ReadUInt32();

            for (int i = 0; i < CommonDef.DEVLOG_VECTDATALEN; i++)
            {
                data[i] = br.ReadByte();
            }
        }
    }
    //Add by	20100208;	end

    //20130324 add enter password dialog
    public class EnterPasswordParams
    {
        public EnterPasswordType type;
        public char[] password;

        public EnterPasswordParams()
        {
            this.type = EnterPasswordType.FromUnlockDevice;
            this.password = new char[6]; //<-- 20130310 change from 5 to 6
        }

        public void CopyFrom(EnterPasswordParams src)
        {
            this.type = src.type;
            Array.Copy(src.password, this.password, 6);
        }
    }
    //20140127
    public class DontShowInfo
    {
        public int ID;
        public int ret;

        public DontShowInfo()
        {
            this.ID = -1;
            this.ret = -1;
        }
    }

    //20140715
    public class TestReportBool
    {
        public bool bPhase = false;
        public bool gain = false;
        public bool dev = false;
        public bool SNR = false;
        public bool INnoise = false;
        public bool delay = false;
        public bool thd = false;
        public bool volt = false;
        public bool temp = false;
        public bool bSPDIF_datapresent = false;
        public bool bIdentify = false;

        public bool out_level = false;
        public bool? bOutLvl_dB = null;
        public bool bump_peak_on = false;
        public bool bump_peak_off = false;
        public bool bump_rms_on = false;
        public bool bump_rms_off = false;
    }
}
