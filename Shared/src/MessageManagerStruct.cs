/*
 * SendMsg describes an outgoing command with its addressing, level, paging, timeout and protocol
 * settings, and RcvdMsg holds a reply with its error code. Their copy constructors accept null and
 * then leave default values; otherwise they copy the payload bytes into a new array of msg.len
 * bytes, so the copy does not share the source's data buffer.
 */
namespace Shared
{
	using CommonDefLibrary;
	using System;

	public class SendMsg
	{
		public AtomicMsg msg;
		public uint coderef;
		public uint statemachineref;
		public uint FWrev;
		public uint unicast_addr;
		public int lv_curr;				            //current level
		public int ch_curr;				            //current ch
		public int lv_dst;				            //destination level
		public int lv_audio;				        //for amplifier with audio
		public DevicePauseStreaming pauseStreaming;    //whether to restore streaming during a get&set command sequence
		public int pg;
		public int href;
		public uint timeout;
		public byte addr;
		public AsyncModeMan async;
		public ProtocolTypeMan protocol_type;
		public PayloadVerMan payload_ver;
		public int iSndPkg;                             // package index for streaming commands
		public bool bSndFirst;                          // is this packages the first os a sending operation

		public SendMsg()
		{
			// -1 marks that no package index has been assigned; the copy constructor does not
			// apply this default when src is null.
			iSndPkg = -1;
			async = new AsyncModeMan(false, false, false);
		}

		public SendMsg(SendMsg src)
		{
			// Gives async a value even when src is null.
			async = new AsyncModeMan(false, false, false);

			if (src != null)
			{
				this.msg.len = src.msg.len;
				// With msg.len zero or negative no array is allocated; otherwise src.msg.data must
				// hold at least len bytes or Array.Copy throws.
				if (this.msg.len > 0)
				{
					this.msg.data = new byte[this.msg.len];
					Array.Copy(src.msg.data, this.msg.data, this.msg.len);
				}

				coderef = src.coderef;
				statemachineref = src.statemachineref;
				FWrev = src.FWrev;
				unicast_addr = src.unicast_addr;
				protocol_type = src.protocol_type;
				payload_ver = src.payload_ver;
				ch_curr = src.ch_curr;
				lv_curr = src.lv_curr;
				lv_dst = src.lv_dst;
				lv_audio = src.lv_audio;
				pauseStreaming = src.pauseStreaming;
				pg = src.pg;
				href = src.href;
				timeout = src.timeout;
				addr = src.addr;
				async = src.async;
				iSndPkg = src.iSndPkg;
				bSndFirst = src.bSndFirst;
			}
		}
	}

	public class RcvdMsg
	{
		public AtomicMsg msg;
		public int err;
		public ProtocolTypeMan protocol_type;

		public RcvdMsg()
		{
		}

		public RcvdMsg(RcvdMsg src)
		{
			if (src != null)
			{
				msg.len = src.msg.len;
				if (msg.len > 0)
				{
					msg.data = new byte[msg.len];
					Array.Copy(src.msg.data, msg.data, msg.len);
				}
				protocol_type = src.protocol_type;
				err = src.err;
			}
		}
	}
}
