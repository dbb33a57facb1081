/*
 * Builds the byte requests sent to the DSP device for input-module mixing, crossover filters,
 * noise masking, virtual bass, phase inversion and several device and pin queries. Each static
 * method allocates send_data at a length it picks, puts an opcode in byte 0, packs flags, bit
 * masks, integers and floats at fixed offsets, and reports the reply length to expect through
 * len_rcvd. The firmware revision, compared against CommonDef.GetFWRevChange thresholds, selects
 * shorter or differently laid out messages for older devices. The methods share no state. Bit
 * fields are built with += on a freshly zeroed array, which acts like OR only while each bit is
 * set once.
 */
using CommonDefLibrary;
using DSPComponent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace veltaVik
{
  public partial class MsgFactory
  {
    //ささる→送る
    //len_send = 送るデータ数
    //len_rcvd = 予想される応答

    /* 2016.12.13 fw rev03 ここから */
    public static ErrorLog Create_SendInModuleEnableAndConfig_deprecated(
      ProtocolTypeMan protocol, uint rev,
      int iCh,
      Shared.MixerMap mixer, Shared.MixerMap xoverin,
      Shared.GenericModuleParam param,
      bool[] bypass,
      List<int> link_list, List<bool> hidden_list,
      out byte[] send_data, out int len_send, out int len_rcvd)
    {
      // 101 bytes is the full layout for the newest firmware. The ladder below shortens it for
      // older revisions, so the thresholds must rise from _16CHANNEL to MIXOVER to MATRIX_MOD.
      len_send = 101;
      // Only the expected reply length depends on the protocol; the request bytes are the same for
      // both.
      if (protocol == ProtocolTypeMan.HighLevel) { len_rcvd = LenRcvd.MISC_SEND_ACKOK_HL; }
      else { len_rcvd = LenRcvd.MISC_SEND_ACKOK; }

      if (rev < CommonDef.GetFWRevChange(RevChange._16CHANNEL)) { len_send = 10; }
      else if (rev < CommonDef.GetFWRevChange(RevChange.MIXOVER)) { len_send = 34; }
      else if (rev < CommonDef.GetFWRevChange(RevChange.MATRIX_MOD)) { len_send = 75; }

      // bypass must hold at least five entries. A true entry means the stage is bypassed, so each
      // enable flag is its inverse.
      bool bLocalEQ = !bypass[0];
      bool bPolarityInv = !bypass[1];
      bool bTimeAlign = !bypass[2];
      bool bHWEQ = !bypass[3];
      bool bMixEQ = !bypass[4];

      send_data = new byte[len_send];


      // Byte 1 packs the module line number into bits 0–3, with polarity inversion in bit 5, time
      // alignment in bit 6 and local EQ in bit 7. For example, iCh 3 with only local EQ enabled
      // gives 0x83.
      send_data[0] = DevOpcode.INMOD_SET_ENABLEANDCONFIG;
      send_data[1] = (byte)(iCh & 0x0F); //Bit0~3:ModuleLine
      send_data[1] += (byte)(((bPolarityInv ? 1 : 0) & 1) << 5);
      send_data[1] += (byte)(((bTimeAlign ? 1 : 0) & 1) << 6);
      send_data[1] += (byte)(((bLocalEQ ? 1 : 0) & 1) << 7);
      if (rev >= CommonDef.GetFWRevChange(RevChange.HWPRESET))
      {
        // Byte 38 is a shared flag byte. HW EQ uses bit 4, the mix-in valid flag bit 0, mute bit 1
        // and mix EQ bit 5. Each is added in its own revision block.
        send_data[38] += (byte)(((bHWEQ ? 1 : 0) & 1) << 4); //EnableHWEQ@send_data[38] 2016.07.04
      }

      //Mixer In
      int nMIXIN_NUM_Mixer = 32;
      // The number of mixer inputs sent grows with firmware: 8 before _16CHANNEL, 16 before
      // _32CHANNEL, otherwise 32. Every loop below also stops at the shorter of this count and the
      // array length.
      if (rev < CommonDef.GetFWRevChange(RevChange._16CHANNEL)) { nMIXIN_NUM_Mixer = 8; }
      else if (rev < CommonDef.GetFWRevChange(RevChange._32CHANNEL)) { nMIXIN_NUM_Mixer = 16; }



      if (mixer != null)
      {
        for (int i = 0; i < Math.Min(nMIXIN_NUM_Mixer, mixer.mixer_val.Length); i++)
        {
          // Each gain is doubled, truncated to int and stored as one byte from byte 2 on. For
          // example, a value of 10.25 becomes 20.
          int v = (int)(mixer.mixer_val[i] * 2.0);
          send_data[2 + i] = (byte)v;
        }
      }


      if (rev >= CommonDef.GetFWRevChange(RevChange.MIXOVER))
      {
        //MixIn valid flag
        bool validmixin = false;
        if (mixer != null)


        {
          // Input-enable flags are packed one bit per input. Bit q of byte 34+p holds input i,
          // with p and q taken from i divided by CommonDef.NUMCHDSP_MAX.
          int max = Math.Min(nMIXIN_NUM_Mixer, mixer.input.Length);
          for (int i = 0; i < max; i++)
          {
            int p = i / CommonDef.NUMCHDSP_MAX;
            int q = i % CommonDef.NUMCHDSP_MAX;
            send_data[34 + p] += (byte)(((mixer.input[i] ? 1 : 0) & 1) << q); //input34~37
            // Marks the mix input as valid if at least one input is enabled. With a null mixer or
            // no inputs enabled, bit 0 of byte 38 stays clear.
            if (mixer.input[i]) { validmixin = true; }
          }
        }
        // param is read here, so it must not be null once rev reaches MIXOVER.
        send_data[38] += (byte)(((validmixin ? 1 : 0) & 1) + (((param.bMute ? 1 : 0) & 1) << 1)); //@send_data[38] //InSelect & Mute

        //xo in
        if (xoverin != null)
        {
          // The crossover input map repeats the mixer layout. Doubled gains go from byte 39 and
          // input bits from byte 71, each capped by its own array length.
          int nMax = Math.Min(nMIXIN_NUM_Mixer, xoverin.mixer_val.Length);
          for (int i = 0; i < nMax; i++)
          {
            int v = (int)(xoverin.mixer_val[i] * 2.0);
            send_data[39 + i] = (byte)v;
          }
          nMax = Math.Min(nMIXIN_NUM_Mixer, xoverin.input.Length);
          for (int i = 0; i < nMax; i++)
          {
            int p = i / CommonDef.NUMCHDSP_MAX;
            int q = i % CommonDef.NUMCHDSP_MAX;
            send_data[71 + p] += (byte)(((xoverin.input[i] ? 1 : 0) & 1) << q); //input71~
          }
        }
      }

      if (rev >= CommonDef.GetFWRevChange(RevChange.MATRIX_MOD))
      {
        // The zone id takes four bytes (75–78) in host byte order, little-endian on the usual .NET
        // platforms. Byte 79 keeps only the low 6 bits of the zone type.
        Array.Copy(BitConverter.GetBytes(param.zone_id), 0, send_data, 75, 4); //ZoneID
        send_data[79] = (byte)((int)param.zone_type & 0x3F); //ZoneType
      }

      if (rev >= CommonDef.GetFWRevChange(RevChange.MIXER_SUBTRACT_andMORE))
      {
        // A null map sends no subtract bits, because max becomes 0. Eight flags go in each byte:
        // for mixer_sub index 10, p = 1 and q = 2, so bit 2 of byte 81 is set.
        int max = mixer != null ? Math.Min(nMIXIN_NUM_Mixer, mixer.mixer_sub.Length) : 0;
        for (int i = 0; i < max; i++)
        {
          int p = i / 8;
          int q = i % 8;
          send_data[80 + p] += (byte)(((mixer.mixer_sub[i] ? 1 : 0)) << q);
        }
        // Crossover subtract flags use the same packing starting at byte 84.
        max = xoverin != null ? Math.Min(nMIXIN_NUM_Mixer, xoverin.mixer_sub.Length) : 0;
        for (int i = 0; i < max; i++)
        {
          int p = i / 8;
          int q = i % 8;
          send_data[84 + p] += (byte)(((xoverin.mixer_sub[i] ? 1 : 0)) << q);
        }
      }

      if (rev >= CommonDef.GetFWRevChange(RevChange.EQIN2))
      {
        send_data[38] += (byte)(((bMixEQ ? 1 : 0) & 1) << 5); //EnableMixEQ
      }


      if(rev >= CommonDef.GetFWRevChange(RevChange.LINKBLOCK))
      {
        // Link entries take 4 bits each, two per byte, in bytes 88–95, with even indices in the
        // low nibble. For example, entry 3 goes into the high nibble of byte 89. Up to 16 entries
        // are sent, and link_list must be non-null at this revision.
        int loffset = 88;
        int max = Math.Min(16, link_list.Count);
        for(int i = 0; i < max; i++)
        {
          int p = i / 2;
          int q = i % 2;
          send_data[loffset + p] += (byte)((link_list[i] & 15) << (q * 4));
        }

        if(rev >= CommonDef.GetFWRevChange(RevChange.HIDDENBLOCKS))
        {
          // Hidden-block flags follow the link bytes at offset 96, one bit each. For example,
          // entry 9 sets bit 1 of byte 97.
          loffset += 8;
          max = Math.Min(16, hidden_list.Count);
          for (int i = 0; i < max; i++)
          {
            //各chあたりのブロック数 8
            int p = i / 8;
            int q = i % 8;
            send_data[loffset + p] += (byte)((hidden_list[i] ? 1 : 0) << q);
          }
        }
      }




      return ErrorLog.SUCCESS;
    }

    /// <summary>
    /// Sends up to 32 mixer or crossover lines of one map, starting at first_line, with a message
    /// id and a channel header.
    /// </summary>
    public static ErrorLog Create_SendInModuleMixerXoMap(
      ProtocolTypeMan protocol, uint rev,
      int idMsg, int ch,
      int first_line,
      bool bXover,
      Shared.MixerMap map,
      out byte[] send_data, out int len_send, out int len_rcvd, out PayloadVerMan msg_ver)
    {
      // The wMsgID payload version tells the caller this message carries the id header written at
      // bytes 2 onward.
      msg_ver = PayloadVerMan.wMsgID;
      len_send = LenSend.INMOD_SET_MIXERXOMAP;
      if (protocol == ProtocolTypeMan.HighLevel) len_rcvd = LenRcvd.MISC_SEND_ACKOK_HL;
      else len_rcvd = LenRcvd.MISC_SEND_ACKOK;

      send_data = new byte[len_send];

      send_data[0] = DevOpcode.INMOD_SET_MIXERXOMAP;
      Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
      Array.Copy(BitConverter.GetBytes((short)ch), 0, send_data, 7, 2);
      Array.Copy(BitConverter.GetBytes(first_line), 0, send_data, 10, 4);
      send_data[12] = (byte)(bXover ? 1 : 0);

      // The count follows mixer_val.Length only. input and mixer_sub must be at least as long, or
      // indexing throws. If first_line is at or past the end, nSize is zero or negative and no
      // lines are sent. For example, a length of 48 with first_line 32 sends 16 lines.
      int nSize = Math.Min(32, map.mixer_val.Length - first_line); //32
      for (int i = 0; i < nSize; i++)
      {
        // The gain is doubled and truncated, as in the full config message, and goes one byte per
        // line from byte 13.
        int v = (int)(map.mixer_val[first_line + i] * 2.0); //coefficient : 0~1
        send_data[13 + i] = (byte)v;
      }
      for (int i = 0; i < nSize; i++)
      {
        int p = i / CommonDef.NUMCHDSP_MAX;
        int q = i % CommonDef.NUMCHDSP_MAX;
        // Input flags are packed into bytes 45 onward and subtract flags into bytes 49 onward, one
        // bit per line, both relative to first_line.
        send_data[45 + p] += (byte)(((map.input[first_line + i] ? 1 : 0) & 1) << q);
      }
      for (int i = 0; i < nSize; i++)
      {
        int p = i / CommonDef.NUMCHDSP_MAX;
        int q = i % CommonDef.NUMCHDSP_MAX;
        send_data[49 + p] += (byte)(((map.mixer_sub[first_line + i] ? 1 : 0)) << q);
      }


      return ErrorLog.SUCCESS;
    }

    /// <summary>
    /// Builds the matching read request. It has no payload beyond the header, and the level is in
    /// byte 9. The rev argument is not consulted.
    /// </summary>
    public static ErrorLog Create_GetInModuleMixerXoMap(
     uint rev,
     int idMsg, int lv, int ch,
     int first_line,
     bool bXover,
     ref byte[] send_data, ref int len_send, ref int len_rcvd, ref PayloadVerMan msg_ver)
    {
      msg_ver = PayloadVerMan.wMsgID;
      len_send = LenSend.INMOD_GET_MIXERXOMAP;
      len_rcvd = LenRcvd.INMOD_ACK_MIXERXOMAP;

      send_data = new byte[len_send];

      send_data[0] = DevOpcode.INMOD_GET_MIXERXOMAP;
      Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
      Array.Copy(BitConverter.GetBytes((short)ch), 0, send_data, 7, 2);
      send_data[9] = (byte)lv;
      Array.Copy(BitConverter.GetBytes(first_line), 0, send_data, 10, 4);
      send_data[12] = (byte)(bXover ? 1 : 0);


      return ErrorLog.SUCCESS;
    }


    public static ErrorLog Create_SendInModuleSettings(
      ProtocolTypeMan protocol, uint rev,
      int iPg,
      Shared.MixerMap[] map, Shared.GenericModuleParam[] param,
      out byte[] send_data, out int len_send, out int len_rcvd)
    {
      // Before _16CHANNEL the message is 11 bytes. Otherwise the LenSend constant sets the size.
      len_send = LenSend.INMOD_SET_CONFIG;
      if (protocol == ProtocolTypeMan.HighLevel) len_rcvd = LenRcvd.MISC_SEND_ACKOK_HL;
      else len_rcvd = LenRcvd.MISC_SEND_ACKOK;

      if (rev < CommonDef.GetFWRevChange(RevChange._16CHANNEL)) len_send = 11;

      send_data = new byte[len_send];

      send_data[0] = DevOpcode.INMOD_SET_CONFIG;
      // Byte 1 is fixed at 0xFF. Byte 2 collects mute bits and bytes 3 onward the routing matrix.
      send_data[1] = 0xFF;


      //Mix
      for (int iPos = 0; iPos < CommonDef.NUMCHDSP_MAX; iPos++)
      {
        // map must have at least NUMCHDSP_MAX entries. A null entry leaves its routing bits clear,
        // but its mute bit is still written.
        if (map[iPos] != null)
        {
          if (rev < CommonDef.GetFWRevChange(RevChange._16CHANNEL))
          {
            for (int i = 0; i < CommonDef.NUMCHDSP_MAX; i++)
            {
              // In the old layout, byte 3+iPos holds one bit per input channel for output position
              // iPos.
              send_data[3 + iPos] += (byte)(((map[iPos].input[i] ? 1 : 0) & 1) << i);
            }
          }
          else
          {
            //check direction
            DSPWrapper.SumVect_Wrapper(map[iPos].input, map[iPos].input.Length);

            int nMAX = 32; //2014.11.24 F4Kにあわせて変更
            if (rev < CommonDef.GetFWRevChange(RevChange._32CHANNEL)) nMAX = 16;
            nMAX = Math.Min(nMAX, map[iPos].input.Length);
            for (int i = 0; i < nMAX; i++)
            {
              //in ch loop

              int p = i / CommonDef.NUMCHDSP_MAX; //line
              int q = i % CommonDef.NUMCHDSP_MAX; //INPOS

              // In the newer layout the matrix is interleaved: input i goes to byte 3 +
              // p*NUMCHDSP_MAX + iPos, bit q, where p = i / NUMCHDSP_MAX and q = i % NUMCHDSP_MAX.
              // Each block of NUMCHDSP_MAX bytes covers one group of inputs.
              send_data[3 + p * CommonDef.NUMCHDSP_MAX + iPos] += (byte)(((map[iPos].input[i] ? 1 : 0) & 1) << q);

            }
          }
        }

        // Mute flags are paged. Position iPos on page iPg reads param[iPos + iPg*NUMCHDSP_MAX],
        // and indices past the array end leave the bit clear.
        int nParamPos = iPos + iPg * CommonDef.NUMCHDSP_MAX;
        if (nParamPos < param.Length)
        {
          send_data[2] += (byte)(((param[nParamPos].bMute ? 1 : 0) & 1) << iPos);
        }
      }

      return ErrorLog.SUCCESS;

    }



    public static ErrorLog Create_SendXOVERFilter(
      ProtocolTypeMan protocol,
      int ch,
      Shared.XOVERBandParams xo,
      ref byte[] send_data, ref int len_send, ref int len_rcvd)
    {
      len_send = LenSend.OUTMOD_SET_XOVER;
      if (protocol == ProtocolTypeMan.HighLevel) len_rcvd = LenRcvd.MISC_SEND_ACKOK_HL;
      else len_rcvd = LenRcvd.MISC_SEND_ACKOK;

      // A negative channel returns INVALIDDATA before send_data is allocated, so the caller's
      // array is left as passed in.
      if (ch < 0)
      {
        return ErrorLog.INVALIDDATA;
      }
      send_data = new byte[len_send];


      send_data[0] = DevOpcode.OUTMOD_SET_XOVER;
      // The channel is sent as a one-bit mask, for example ch 2 → 0x04.
      send_data[1] = (byte)(0x01 << ch);

      // Slopes are sent as slope/6 − 1 in 4-bit fields, slope2 high and slope1 low. For example,
      // 24 and 12 give (3<<4)+1 = 0x31.
      send_data[2] = (byte)(((((int)xo.slope2 / 6 - 1) & 0x0F) << 4) + (((int)xo.slope1 / 6 - 1) & 0x0F));

      // Byte 3 carries the protection settings chosen by shape. HP sends prot2 in bits 0–2, LP
      // sends prot1 in bits 3–5, BP sends both, and any other shape sends neither. Phase inversion
      // is always bit 6.
      if (xo.shape == FilterShape.HP) send_data[3] = (byte)((((xo.phase_inv ? 1 : 0) & 1) << 6) + ((int)xo.prot2 & 0x07));
      else if (xo.shape == FilterShape.LP) send_data[3] = (byte)((((xo.phase_inv ? 1 : 0) & 1) << 6) + (((int)xo.prot1 & 0x07) << 3));
      else if (xo.shape == FilterShape.BP) send_data[3] = (byte)((((xo.phase_inv ? 1 : 0) & 1) << 6) + (((int)xo.prot1 & 0x07) << 3) + ((int)xo.prot2 & 0x07));
      else send_data[3] = (byte)(((xo.phase_inv ? 1 : 0) & 1) << 6);
      send_data[3] += (byte)(((xo.xolink ? 1 : 0) & 1) << 7);
      
      // The cutoff frequencies are sent as 4-byte floats at bytes 4 and 8 for every shape.
      Array.Copy(BitConverter.GetBytes((float)xo.freq1), 0, send_data, 4, 4); //CutOffFreq1
      Array.Copy(BitConverter.GetBytes((float)xo.freq2), 0, send_data, 8, 4); //CutOffFreq2





      return ErrorLog.SUCCESS;
    }


    public static ErrorLog Create_SendNoiseMaskingParams(
      ProtocolTypeMan protocol, uint rev, 
      Shared.NMaskingChannelParams param, bool bypass,
      ref byte[] send_data, ref int len_send, ref int len_rcvd)
    {
      len_send = LenSend.INMOD_SET_NMASKING;
      if (protocol == ProtocolTypeMan.HighLevel) len_rcvd = LenRcvd.MISC_SEND_ACKOK_HL;
      else len_rcvd = LenRcvd.MISC_SEND_ACKOK;

      send_data = new byte[len_send];

      send_data[0] = DevOpcode.INMOD_SET_NMASKING;
      // Older firmware takes per-channel enables for 8 channels. Byte 1 holds each channel's
      // on/off from the low bit of its TriState, and byte 2 marks which channels are set at all. A
      // Disable entry leaves both bits clear. Newer firmware uses byte 2 for the zone id instead.
      if (rev < CommonDef.GetFWRevChange(RevChange.NOISEMASKING_ADAPT))
      {
        for (int i = 0; i < 8; i++)
        {
          if (param.enableCH_deprecated[i] != Shared.TriState.Disable)
          {
            //enable (TriState:ON=1, OFF=0)
            send_data[1] += (byte)(((int)param.enableCH_deprecated[i] & 1) << i);
            //valid
            send_data[2] += (byte)(1 << i);
          }
        }
      }
      else
      {
        send_data[2] = (byte)(param.zone_id & 0x3F);
      }

      //bypass
      send_data[3] = (byte)(((bypass ? 0 : 1) & 0x01) + (((int)param.algo & 0x01) << 1) + (((param.enableATH ? 1 : 0) & 0x01) << 3));
      // Decibel settings are converted to linear amplitude with 10^(dB/20) before being packed as
      // floats. For example, 0 dB → 1.0 and −20 dB → 0.1. timeavg, frequency range and smoothing
      // values are sent unconverted.
      Array.Copy(BitConverter.GetBytes((float)Math.Pow(10.0, param.rationMN / 20.0)), 0, send_data, 4, 4);
      Array.Copy(BitConverter.GetBytes((float)Math.Pow(10.0, param.maxgain_banda / 20.0)), 0, send_data, 8, 4);
      Array.Copy(BitConverter.GetBytes((float)Math.Pow(10.0, param.maxgain_oscura / 20.0)), 0, send_data, 12, 4);
      Array.Copy(BitConverter.GetBytes((float)param.timeavg), 0, send_data, 16, 4);
      Array.Copy(BitConverter.GetBytes((float)Math.Pow(10.0, param.musicTH / 20.0)), 0, send_data, 20, 4);
      Array.Copy(BitConverter.GetBytes((float)Math.Pow(10.0, param.ATHval / 20.0)), 0, send_data, 24, 4);
      Array.Copy(BitConverter.GetBytes((float)param.freqrange_min), 0, send_data, 28, 4);
      Array.Copy(BitConverter.GetBytes((float)param.freqrange_max), 0, send_data, 32, 4);
      Array.Copy(BitConverter.GetBytes((float)param.smooth_attack), 0, send_data, 36, 4);
      Array.Copy(BitConverter.GetBytes((float)param.smooth_release), 0, send_data, 40, 4);
      Array.Copy(BitConverter.GetBytes((float)param.smooth_inc), 0, send_data, 44, 4);



      return ErrorLog.SUCCESS;




    }

    public static ErrorLog Create_SendNMIdentPath(
      ProtocolTypeMan protocol, uint rev, 
      int ch,
      double[] path,
      int delay,
      ref byte[] send_data, ref int len_send, ref int len_rcvd)
    {
      // Sends the identified path curve for one channel plus a delay.
      len_send = LenSend.IDENT_SEND_NMPATH_DLY;
      if (protocol == ProtocolTypeMan.HighLevel) len_rcvd = LenRcvd.MISC_SEND_ACKOK_HL;
      else len_rcvd = LenRcvd.MISC_SEND_ACKOK;

      send_data = new byte[len_send];

      send_data[0] = DevOpcode.IDENT_SEND_NMPATH_DLY;
      //FW_REV02以前はLVL0限定のためデータを変更する
      if(rev < CommonDef.GetFWRevChange(RevChange.EQIN2) )
      {
        // Only the opcode byte changes for these revisions; the rest of the layout is the same.
        send_data[0] = 184; 

      }
      // The channel is a one-bit mask. path must hold at least CommonDef.BARKCURVE_LEN values,
      // packed as floats from byte 2 with 4 bytes each.
      send_data[1] = (byte)(0x01 << ch);
      for (int i = 0; i < CommonDef.BARKCURVE_LEN; i++)
      {
        Array.Copy(BitConverter.GetBytes((float)path[i]), 0, send_data, 2 + i * 4, 4);
      }
      //FW_REV03 delay追加
      Array.Copy(BitConverter.GetBytes(delay), 0, send_data, 98, 4);





      return ErrorLog.SUCCESS;

    }

    public static ErrorLog Create_SendVirtualBassParams(
      ProtocolTypeMan protocol, bool[] vch,
      Shared.VBassChannelParams param, bool bypass, bool bLinkLR,
      ref byte[] send_data, ref int len_send, ref int len_rcvd)
    {
      // vch must hold at least NUMCHDSP_MAX flags. Byte 1 becomes a bit mask of the channels the
      // settings apply to.
      len_send = LenSend.INMOD_SET_VBASS;
      if (protocol == ProtocolTypeMan.HighLevel) len_rcvd = LenRcvd.MISC_SEND_ACKOK_HL;
      else len_rcvd = LenRcvd.MISC_SEND_ACKOK;

      send_data = new byte[len_send];

      send_data[0] = DevOpcode.INMOD_SET_VBASS;
      for (int i = 0; i < CommonDef.NUMCHDSP_MAX; i++)
      {
        send_data[1] += (byte)(((vch[i] ? 1 : 0) & 1) << i);
      }

      // Byte 2 bit 0 is the enable flag, the inverse of bypass. Bits 1–4 select the output signals
      // and bit 5 links left and right.
      send_data[2] = (byte)(((bypass ? 0 : 1) & 0x01));
      send_data[2] += (byte)(((param.bOut_VirtualBass ? 1 : 0) & 1) << 1);
      send_data[2] += (byte)(((param.bOut_Original ? 1 : 0) & 1) << 2);
      send_data[2] += (byte)(((param.bOut_LowSignal ? 1 : 0) & 1) << 3);
      send_data[2] += (byte)(((param.bOut_HighSignal ? 1 : 0) & 1) << 4);
      send_data[2] += (byte)(((bLinkLR ? 1 : 0) & 1) << 5); //FW_VER3追加
      // The filter slopes use the same slope/6 − 1 nibble encoding as the crossover, with the high
      // slope in the upper nibble. The gain is converted from dB to linear before packing.
      send_data[3] = (byte)(((((int)param.slopehigh / 6 - 1) & 0x0F) << 4) + (((int)param.slopelow / 6 - 1) & 0x0F));
      Array.Copy(BitConverter.GetBytes((float)param.alpha), 0, send_data, 4, 4);
      Array.Copy(BitConverter.GetBytes((float)param.beta), 0, send_data, 8, 4);
      Array.Copy(BitConverter.GetBytes((float)Math.Pow(10.0, param.gain / 20.0)), 0, send_data, 12, 4);
      Array.Copy(BitConverter.GetBytes((float)param.freqlow), 0, send_data, 16, 4);
      Array.Copy(BitConverter.GetBytes((float)param.freqhigh), 0, send_data, 20, 4);
    

      return ErrorLog.SUCCESS;

    }

    public static ErrorLog Create_SendPhaseInv(
      ProtocolTypeMan protocol,
      bool[] phase_vect,
      ref byte[] send_data, ref int len_send, ref int len_rcvd)
    {
      len_send = LenSend.OUTMOD_SET_PHASEINV;
      if (protocol == ProtocolTypeMan.HighLevel) len_rcvd = LenRcvd.MISC_SEND_ACKOK_HL;
      else len_rcvd = LenRcvd.MISC_SEND_ACKOK;

      send_data = new byte[len_send];

      send_data[0] = DevOpcode.OUTMOD_SET_PHASEINV;
      // phase_vect must hold at least NUMCHDSP_MAX entries, one bit each in byte 1.
      for(int i = 0; i < CommonDef.NUMCHDSP_MAX; i++)
      {
        send_data[1] += (byte)(((phase_vect[i] ? 1 : 0) & 1) << i);
      }


      return ErrorLog.SUCCESS;
    }




    /* 2016.12.13 fw rev03 ここまで */
    public static ErrorLog Create_GetAudioDataInfo(
      uint rev,
      ref byte[] send_data, ref int len_send, ref int len_rcvd)
    {

      len_send = LenSend.DEVINFO_GET_AUDIODATA;
      len_rcvd = LenRcvd.DEVINFO_ACK_AUDIODATA;
      // Older firmware returns shorter replies: 3 bytes before SOURCESnMORE and 15 before
      // STANDBY_PARAMS. The request itself is just the opcode.
      if (rev < CommonDef.GetFWRevChange(RevChange.SOURCESnMORE)){ len_rcvd = 3; }
      else if (rev < CommonDef.GetFWRevChange(RevChange.STANDBY_PARAMS)) { len_rcvd = 15; }

      send_data = new byte[len_send];

      send_data[0] = DevOpcode.DEVINFO_GET_AUDIODATA;

      return ErrorLog.SUCCESS;
    }

    public static ErrorLog Create_GetAmplifierListInfo(
      ref byte[] send_data, ref int len_send, ref int len_rcvd)
    {

      len_send = LenSend.AMPLI_GET_AVAILABLE;
      len_rcvd = LenRcvd.AMPLI_ACK_AVAILABLE;

      send_data = new byte[len_send];

      send_data[0] = DevOpcode.AMPLI_GET_AVAILABLE;

      return ErrorLog.SUCCESS;
    }

    public static ErrorLog Create_GetDeviceMasterGain(
     ref byte[] send_data, ref int len_send, ref int len_rcvd)
    {

      len_send = LenSend.DEVICE_GET_BOARDGAIN;
      len_rcvd = LenRcvd.DEVICE_ACK_BOARDGAIN;

      send_data = new byte[len_send];

      // This request uses a two-byte opcode: a secondary-message marker followed by the board-gain
      // query.
      send_data[0] = DevOpcode.SECONDARY_MSG_SET;
      send_data[1] = DevOpcode.DEVICE_GET_BOARDGAIN;

      return ErrorLog.SUCCESS;
    }

    public static ErrorLog Create_GetPinInputDataFromDSP(
      uint rev,
      int idMsg, int lv, int ch, int iCh,
      ref byte[] send_data, ref int len_send, ref int len_rcvd, ref PayloadVerMan msg_ver)
    {
      msg_ver = PayloadVerMan.wMsgID;
      len_send = LenSend.PININ_GET_DATA;
      len_rcvd = LenRcvd.PININ_ACK_DATA;
      // Before HLMSG, requests are two bytes with no message id (Standard version). Reply lengths
      // grow with firmware: 23, then 24, then 65.
      if (rev < CommonDef.GetFWRevChange(RevChange.SOURCESnMORE))
      {
        msg_ver = PayloadVerMan.Standard;
        len_send = 2;
        len_rcvd = 23;
      }
      else if (rev < CommonDef.GetFWRevChange(RevChange.MATRIX_MOD))
      {
        msg_ver = PayloadVerMan.Standard;
        len_send = 2;
        len_rcvd = 24;
      }
      else if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
      {
        msg_ver = PayloadVerMan.Standard;
        len_send = 2;
        len_rcvd = 65;
      }
      send_data = new byte[len_send];

      send_data[0] = DevOpcode.PININ_GET_DATA;
      if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
      {
        // In the short form, the level goes in bits 4–6 and the channel index in bits 0–3. For
        // example, lv 2 and iCh 5 give 0x25.
        send_data[1] = (byte)((((lv & 7) << 4) + (iCh & 0x0f)));
      }
      else
      {
        // In the HLMSG form, the id, the 16-bit channel and the level are written at the same
        // offsets as in the mixer map requests.
        Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
        Array.Copy(BitConverter.GetBytes((short)ch), 0, send_data, 7, 2);
        send_data[9] = (byte)lv;
      }


      return ErrorLog.SUCCESS;
    }

    public static ErrorLog Create_GetPinOutputDataFromDSP(
      uint rev,
      int idMsg, int lv, int ch, int iCh,
      ref byte[] send_data, ref int len_send, ref int len_rcvd, ref PayloadVerMan msg_ver)
    {
      len_send = LenSend.PINOUT_GET_DATA;
      len_rcvd = LenRcvd.PINOUT_ACK_DATA;
      msg_ver = PayloadVerMan.wMsgID;
      // Reply lengths for older firmware are 31, then 35, then 81. Every revision below HLMSG also
      // gets the Standard version in the branch that follows.
      if (rev < CommonDef.GetFWRevChange(RevChange.ATTACKTIME))
      {
        len_send = 2;
        len_rcvd = 31;
      }
      else if (rev < CommonDef.GetFWRevChange(RevChange.MATRIX_MOD))
      {
        len_send = 2;
        len_rcvd = 35;
      }
      else if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
      {
        len_send = 2;
        len_rcvd = 81;
      }
      send_data = new byte[len_send];

      send_data[0] = DevOpcode.PINOUT_GET_DATA;
      if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
      {
        msg_ver = PayloadVerMan.Standard;
        send_data[1] = (byte)(((lv & 7) << 4) + (iCh & 0x0f));
      }
      else
      {
        Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
        Array.Copy(BitConverter.GetBytes((short)ch), 0, send_data, 7, 2);
        send_data[9] = (byte)lv;
      }
      return ErrorLog.SUCCESS;
    }

    public static ErrorLog Create_GetInModuleConfFromDSP(
      uint rev,
      int lv,
      ref byte[] send_data, ref int len_send, ref int len_rcvd)
    {
      len_send = LenSend.INMOD_GET_CONF;
      len_rcvd = LenRcvd.INMOD_ACK_CONF;
      if (rev < CommonDef.GetFWRevChange(RevChange._16CHANNEL)) { len_rcvd = 11; }
      else if (rev < CommonDef.GetFWRevChange(RevChange.MIXOVER)) { len_rcvd = 35; }

      send_data = new byte[len_send];

      send_data[0] = DevOpcode.INMOD_GET_CONF;
      // Only the level is sent, in bits 4–6. The reply is 11 bytes before _16CHANNEL and 35 before
      // MIXOVER.
      send_data[1] = (byte)((lv & 7) << 4);

      return ErrorLog.SUCCESS;
    }

    public static ErrorLog Create_GetOutModuleConfigFromDSP(
      uint rev,
      int lv,
      ref byte[] send_data, ref int len_send, ref int len_rcvd)
    {
      len_send = LenSend.OUTMOD_GET_CONF;
      len_rcvd = LenRcvd.OUTMOD_ACK_CONF;
      // Older output-module replies are 11 bytes before _16CHANNEL and 19 before
      // CHANNELSOLO_ONDSP. The request layout is the same as for the input module.
      if (rev < CommonDef.GetFWRevChange(RevChange._16CHANNEL))
      {
        len_rcvd = 11;
      }
      else if (rev < CommonDef.GetFWRevChange(RevChange.CHANNELSOLO_ONDSP))
      {
        len_rcvd = 19;
      }

      send_data = new byte[len_send];

      send_data[0] = DevOpcode.OUTMOD_GET_CONF;
      send_data[1] = (byte)((lv & 7) << 4);

      return ErrorLog.SUCCESS;
    }
  }
}
