/*
 * Message objects tagged with a GUIEventTypeEnum: each class derives from GUIMessage and adds the
 * fields one kind of event needs. Some constructors fix type themselves, and others take it as a
 * parameter so one class can carry several related events. Constructors preallocate four-byte IP
 * buffers, six-byte MAC buffers and empty lists so those fields start non-null. BlockingMessage
 * and KeepAliveMessageParams add copy helpers for reusing a message's contents.
 */
namespace Shared
{
	using CommonDefLibrary;
	using System;
	using System.Collections.Generic;

	public class GUIMessage
	{
		/// <summary>
		/// Event tag; every subclass constructor here assigns it, either to a fixed value or to the
		/// value passed in.
		/// </summary>
		public GUIEventTypeEnum type;
	}

	public class DiscoveryMessage : GUIMessage
	{
		public DiscoveryMode mode;

		public byte[] data;

		public byte[] myIP;

		public bool bUseDHCP;

		public bool bLockIPChange;

		public bool bMulticastPatch;

        public int manID;

		/// <summary>
		/// Always tags the request as Request_StartDiscovery whatever the mode; the byte arrays are
		/// kept by reference, so later changes by the caller show through.
		/// </summary>
		public DiscoveryMessage(DiscoveryMode _mode, int _manID, byte[] _myIP, byte[] _data, bool _bUseDHCP, bool _bLockIPChange, bool _bMulticastPatch)
		{
			type = GUIEventTypeEnum.Request_StartDiscovery;
			mode = _mode;
			data = _data;
			myIP = _myIP;
            manID = _manID;
			bUseDHCP = _bUseDHCP;
			bLockIPChange = _bLockIPChange;
			bMulticastPatch = _bMulticastPatch;
		}
	}

	public class FingerprintMessage : GUIMessage
	{
		public List<FingerprintInfoMsgMan> list;
		public FingerprintMessage()
		{
			type = GUIEventTypeEnum.NTF_FingerprinterList;
			list = new List<FingerprintInfoMsgMan>();
		}
	}

	public class DiscoveredIPMessage : GUIMessage
	{
		public List<DiscoverdDeviceInfoMsgMan> list;
		public DiscoveredIPMessage()
		{
			type = GUIEventTypeEnum.NTF_DiscoveryIPList;
			list = new List<DiscoverdDeviceInfoMsgMan>();
		}
	}

	public class DanteBrowsingMessage : GUIMessage
	{
		public byte[] myip;
		public string devname;
		public List<DeviceDanteInfoMan> list;
		public DeviceDanteInfoMan newdev;
		public byte[] msg;
		public string subscription_txdev;
		public string subscription_txch;
		public string newstring;
		public int err;

		/// <summary>
		/// Allocates every reference field except newdev: a zeroed four-byte IP, empty strings, an
		/// empty device list and a command buffer of CommonDef.DANTE_CMD_MAXLEN bytes.
		/// </summary>
		public DanteBrowsingMessage(GUIEventTypeEnum _type)
		{
			type = _type;
			myip = new byte[4];
			devname = string.Empty;
			subscription_txdev = string.Empty;
			subscription_txch = string.Empty;
			newstring = string.Empty;
			list = new List<DeviceDanteInfoMan>();
			msg = new byte[CommonDef.DANTE_CMD_MAXLEN];
			err = 0;
		}
	}

	public class BlockingMessage : GUIMessage
	{
		public SendMsg sndmsg;

		public RcvdMsg rcvmsg;

		/// <summary>
		/// Holds fresh objects built by the SendMsg and RcvdMsg copy constructors, which copy
		/// payload bytes into new arrays. A null argument gives default field values, so a null
		/// SendMsg leaves iSndPkg at 0 rather than -1.
		/// </summary>
		public BlockingMessage(GUIEventTypeEnum _type, SendMsg _sndmsg, RcvdMsg _rcvmsg)
		{
			type = _type;
			sndmsg = new SendMsg(_sndmsg);
			rcvmsg = new RcvdMsg(_rcvmsg);
		}

		/// <summary>
		/// Replaces both messages with new copies instead of writing into the current ones, so
		/// other references to the previous objects keep their old contents.
		/// </summary>
		public void Copy(BlockingMessage src)
		{
			type = src.type;
			sndmsg = new SendMsg(src.sndmsg);
			rcvmsg = new RcvdMsg(src.rcvmsg);
		}
	}

	public class NetworkInfoMessage : GUIMessage
	{
		public byte[] IP;
		public byte[] Gateway;
		public byte[] Submask;
		public byte[] MAC;
		public bool bUseDHCP;
		/// <summary>
		/// Copies the first 4 bytes of IP, Gateway and Submask and the first 6 of MAC; a shorter
		/// source array makes Array.Copy throw, and longer ones are cut.
		/// </summary>
		public NetworkInfoMessage(NetworkInfoMan param)
		{
			type = GUIEventTypeEnum.Init_NetworkInfo;
			IP = new byte[4];
			Array.Copy(param.IP, IP, IP.Length);
			Gateway = new byte[4];
			Array.Copy(param.Gateway, Gateway, Gateway.Length);
			Submask = new byte[4];
			Array.Copy(param.Submask, Submask, Submask.Length);
			MAC = new byte[6];
			Array.Copy(param.MAC, MAC, MAC.Length);
			bUseDHCP = param.bUseDHCP;
		}
	}

	public class ConnectionInfoMessage : GUIMessage
	{
		public int href; // if it is connected the handle, comming from the core.  If it's a requesting new connection, it is "-1"
		public byte[] srcIP;
		public byte[] dstIP;
		public int port;
		public int nAttempt;
		public ulong SN;
		public bool isNew; // it's connecting for the first time
		public bool bDisconnectFirst;
		public int[] ret_info;
		public UIntPtr handle_ret;
		public int err;
		public bool bResetTCP;
		public uint sm_opcode;

		public ConnectionInfoMessage(GUIEventTypeEnum _type, int _href)
		{
			type = _type;
			href = _href;
			srcIP = new byte[4];
			dstIP = new byte[4];
			port = 0;
			nAttempt = 0;
			SN = 0;
			isNew = false;
			handle_ret = UIntPtr.Zero;
			err = 0;
			bResetTCP = false;
			bDisconnectFirst = false;
			sm_opcode = 0;
			ret_info = new int[5];
		}
	}

	public class PingIPsMessage : GUIMessage
	{
		public List<byte[]> IPlist;
		public byte[] curr_IP;
		public double waitbarval;
		public PingIPsMessage(GUIEventTypeEnum _type)
		{
			type = _type;
			IPlist = new List<byte[]>();
			curr_IP = new byte[4];
			waitbarval = 0;
		}
	}

	public class KeepAliveMessageParams : GUIMessage
	{
		public int hRef;
		public uint timer;
		public int addr;
		public uint FWrev;
		public FWType FWtype;
		public AsyncModeMan async;
		public KeepAliveParamsMan uiparams;

		/// <summary>
		/// async and uiparams are allocated here because CopyFrom writes into them instead of
		/// replacing them.
		/// </summary>
		public KeepAliveMessageParams()
		{
			type = GUIEventTypeEnum.KeepAlive_SetParams;
			async = new AsyncModeMan(false, false, false);
			uiparams = new KeepAliveParamsMan();
		}

		/// <summary>
		/// Scalars are assigned while async and uiparams use their own CopyFrom, so this object
		/// keeps the instances made in its constructor.
		/// </summary>
		public void CopyFrom(KeepAliveMessageParams src)
		{
			type = src.type;
			hRef = src.hRef;
			timer = src.timer;
			addr = src.addr;
			FWrev = src.FWrev;
			FWtype = src.FWtype;
			async.CopyFrom(src.async);
			uiparams.CopyFrom(src.uiparams);
		}
	}

	public class RealTimeInfoMessage : GUIMessage
	{
		public RealTimeInfoMan info;
		public RealTimeInfoMessage()
		{
			type = GUIEventTypeEnum.KeepAlive_ReturnParams;
			info = new RealTimeInfoMan();
		}
	}

	public class DeviceCmdMananagerInfoMan : GUIMessage
	{
		public int handle;
		public int handle2;
		public bool isMock;
		/// <summary>
		/// Callers passing only a type and one handle get handle2 0 and isMock false.
		/// </summary>
		public DeviceCmdMananagerInfoMan(GUIEventTypeEnum _type, int _handle, int _handle2 = 0, bool _isMock = false)
		{
			type = _type;
			handle = _handle;
			handle2 = _handle2;
			isMock = _isMock;
		}
	}

	public class CoreDebugStringMan : GUIMessage
	{
		public string stringa;
		public CoreDebugStringMan(string _str)
		{
			type = GUIEventTypeEnum.NTF_Core;
			stringa = _str;
		}
	}

	public class BroadcastParamMsgMan : GUIMessage
	{
		public bool bOldMultiCastGroup;
		public BroadcastParamMsgMan(bool _bOldMultiCastGroup)
		{
			type = GUIEventTypeEnum.Request_StartBroadcasters;
			bOldMultiCastGroup = _bOldMultiCastGroup;
		}
	}

	public class TCPListeningParamMsgMan : GUIMessage
	{
		public byte[] ip;
		public int port;
		public TCPListeningParamMsgMan(byte[] _ip, int _port = 0)
		{
			type = GUIEventTypeEnum.Request_StartTCPListening;
			port = _port;

			ip = new byte[4];

			// A null address turns the message into Request_StopTCPListening, leaving ip as four
			// zero bytes and port as given.
			if (_ip == null)
			{
				type = GUIEventTypeEnum.Request_StopTCPListening;
				return;
			}

			// Copies exactly 4 bytes, so a shorter _ip makes Array.Copy throw.
			Array.Copy(_ip, ip, 4);
		}
	}

	public class FingerPrintSWParamMsgMan : GUIMessage
	{
		public uint manID;
		public uint swrev;

		public FingerPrintSWParamMsgMan(GUIEventTypeEnum _type, uint _manID, uint _swrev)
		{
			type = _type;
			manID = _manID;
			swrev = _swrev;
		}
	}

	public class NetworkListeningParamMsgMan : GUIMessage
	{
		public byte[] dstIPrange;
		public byte[] subMask;
		public byte[] macaddress;
		public string description;

		public NetworkListeningParamMsgMan(GUIEventTypeEnum _type)
		{
			type = _type;
			dstIPrange = new byte[4];
			subMask = new byte[4];
			macaddress = new byte[6];
			description = string.Empty;
		}
	}

	public class UpdateFWParamsMessage : GUIMessage
	{
		public int handle;
		public uint FWrev;
		public byte addr;
		public bool bAsync;
		public bool bDSP;
		public int idxFW;
		public List<FWRecordMan> record_list;
		public int err;
		public uint statemachineref;
		public ProtocolTypeMan protocol_type;

		/// <summary>
		/// Only handle, type and the state machine reference come from the caller; the rest starts
		/// zeroed, with an empty record list and the default ProtocolTypeMan.
		/// </summary>
		public UpdateFWParamsMessage(GUIEventTypeEnum _type, int _handle, uint sm_ref)
		{
			handle = _handle;
			type = _type;
			statemachineref = sm_ref;

			FWrev = 0;
			addr = 0;
			bAsync = false;
			bDSP = false;
			idxFW = 0;
			record_list = new List<FWRecordMan>();
			err = 0;
			protocol_type = default(ProtocolTypeMan);
		}
	}

	public class ProcEventMessage : GUIMessage
	{
		public int handle;
		public double value;
		public ProcEventMessage(int _handle, double val)
		{
			handle = _handle;
			type = GUIEventTypeEnum.NTF_ProcEvent;
			value = val;
		}
	}

	public class ProtoDataStructMan : GUIMessage
	{
		public byte rcv_addr;
		public byte snd_addr;
		public int len;
		public int idx_pkg;
		public bool bFirst;
		public byte[] payload;
		public int err;

		public ProtoDataStructMan()
		{
			// Only the tag is set; payload stays null and the numbers zero until assigned.
			this.type = GUIEventTypeEnum.NTF_RcvdMsg;
		}
	}
}
