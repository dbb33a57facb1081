using System;
using CommonDefLibrary;
using Shared;

namespace veltaVik
{
    /// <summary>
    /// 명령의 인터페이스
    /// </summary>
    public partial class MsgFactory
    {
        /// <summary>
        /// 마스터 볼륨 패킷을 만든다
        /// </summary>
        /// <param name="protocol">프로토콜 번호</param>
        /// <param name="p">마스터 볼륨 파라미터</param>
        /// <param name="bSlowlyUpdate">늦은 동작모드 여부를 결정한다.</param>
        /// <param name="send_data">보내는 데이터</param>
        /// <param name="len_send">보내는 패킷 사이즈</param>
        /// <param name="len_rcvd">받는 패킷 사이즈</param>
        /// <returns>TRUE : 성공, FALSE : 실패</returns>
        /// TESTED
        public static ErrorLog Create_SendMasterParams( ProtocolTypeMan protocol, 
            MasterLiveParams p, 
            bool bSlowlyUpdate,
            ref byte[] send_data, ref Int32 len_send, ref Int32 len_rcvd )
        {
            len_send = LenSend.MISC_SET_LIVEMASTERGAIN;
            len_rcvd = (int)protocol == (int)ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            send_data = new Byte[len_send];
            send_data[0] = DevOpcode.MISC_SET_LIVEMASTERGAIN;
            float gain = (float)Math.Pow( 10.0, p.gain / 20.0 );

            if( p.bMute || p.gain <= -72.0 )
                gain = (float)Math.Pow( 10.0, -5.0 );

            Array.Copy( BitConverter.GetBytes( gain ), 0, send_data, 1, 4 );
            send_data[5] = Convert.ToByte( bSlowlyUpdate );
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// TCP NEW IP 설정 패킷
        /// </summary>
        /// <param name="SN">Hardware SN</param>
        /// <param name="IP">새 IP 주소</param>
        /// <param name="submask">새 submask 주소</param>
        /// <param name="gateway">새 게이트웨이 주소</param>
        /// <param name="bDHCP">DHCP 수행 여부</param>
        /// <param name="bResetTCPSocket">TCP 연결 해제 여부</param>
        /// <param name="send_data">보내는 데이터</param>
        /// <param name="len_send">보내는 패킷 사이즈</param>
        /// <param name="len_rcvd">받는 패킷 사이즈</param>
        /// <returns>TRUE : 성공, FALSE : 실패</returns>
        /// TESTED
        public static ErrorLog Create_SendNewIP( ulong SN, Byte[] IP, Byte[] submask, Byte[] gateway, 
            bool bDHCP, bool bResetTCPSocket,
            ref byte[] send_data, ref Int32 len_send, ref Int32 len_rcvd )
        {
            if( SN == 0 )
                return ErrorLog.INVALIDSN;

            len_send = LenSend.BROADCAST_SET_ETHINFO;
            len_rcvd = LenRcvd.BROADCAST_ACK_ETHINFO;
            send_data = new Byte[len_send];
            send_data[0] = DevOpcode.BROADCAST_SET_ETHINFO;
            Array.Copy( BitConverter.GetBytes( SN ), 0, send_data, 1, 8 );
            send_data[09] = IP[0];
            send_data[10] = IP[1];
            send_data[11] = IP[2];
            send_data[12] = IP[3];
            send_data[13] = submask[0];
            send_data[14] = submask[1];
            send_data[15] = submask[2];
            send_data[16] = submask[3];

            if( (gateway[0] == 0 && gateway[1] == 0 && gateway[2] == 0 && gateway[3] == 0 ) 
                || (gateway[0] == 255 && gateway[1] == 255 && gateway[2] == 255 && gateway[3] == 255 ) 
                || (gateway[0] == 127 && gateway[1] == 0 && gateway[2] == 0 && gateway[3] == 1 ) )
            {
                send_data[17] = 10;
                send_data[18] = 1;
                send_data[19] = 1;
                send_data[20] = 1;
            }
            else
            {
                send_data[17] = gateway[0];
                send_data[18] = gateway[1];
                send_data[19] = gateway[2];
                send_data[20] = gateway[3];
            }

            send_data[21] = Convert.ToByte( ((bDHCP ? 1 : 0) & 0x1) );
            send_data[21] += Convert.ToByte( ((bResetTCPSocket ? 1 : 0) & 0x1) << 1 );
            send_data[22] = 255;		// admin lock 유저 0개
            send_data[23] = 0;			// admin
            send_data[24] = 0;			// admin lock
            send_data[25] = 0;			// is_password_set
            Array.Copy( BitConverter.GetBytes( (ushort)CommonDef.DEFAULT_SWPORT_DISC ), 0, send_data, 26, 2 );

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// 펌웨어정보 가져오는 패킷
        /// </summary>
        /// <param name="send_data">보내는 데이터</param>
        /// <param name="len_send">보내는 패킷 사이즈</param>
        /// <param name="len_rcvd">받는 패킷 사이즈</param>
        /// <returns>TRUE : 성공, FALSE : 실패</returns>
        /// TESTED
        public static ErrorLog Create_GetDeviceFWInfo( ref byte[] send_data, ref Int32 len_send, ref Int32 len_rcvd )
        {
            len_send = LenSend.DEVINFO_GET_FWINFO;
            len_rcvd = LenRcvd.DEVINFO_ACK_FWINFO;
            send_data = new Byte[len_send];
            send_data[0] = DevOpcode.DEVINFO_GET_FWINFO;
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// 보드정보 가져오는 패킷
        /// </summary>
        /// <param name="rev">보드의 펌웨어 번호</param>
        /// <param name="SWrev">HL2 프로그램에서 보드로 보내는 펌웨어 번호</param>
        /// <param name="manID">HL2 프로그램에서 운영중인 보드의 매너저 번호</param>
        /// <param name="ts">최종 타임 스탬프</param>
        /// <param name="send_data">보내는 데이터</param>
        /// <param name="len_send">보내는 패킷 사이즈</param>
        /// <param name="len_rcvd">받는 패킷 사이즈</param>
        /// <returns>TRUE : 성공, FALSE : 실패</returns>
        /// TESTED
        public static ErrorLog Create_GetDeviceBoardInfo(uint rev, int SWrev, int manID, SWAdminLevel swAdmin, ulong ts,	// 보드 버전이 SOURCESnMORE 이상이면 사용된다.
            ref Byte[] send_data, ref Int32 len_send, ref Int32 len_rcvd)
        {
            len_send = LenSend.DEVINFO_GET_BOARDINFO;
            len_rcvd = LenRcvd.DEVINFO_ACK_BOARDINFO;
            if ( rev < CommonDef.GetFWRevChange( RevChange.SOURCESnMORE ) )
            {
                len_send = 1;
            }
            send_data = new Byte[len_send];
            send_data[0] = DevOpcode.DEVINFO_GET_BOARDINFO;
            // 마지막 시간 보내는 부분
            if ( rev >= CommonDef.GetFWRevChange( RevChange.SOURCESnMORE ) )
            {
                Array.Copy( BitConverter.GetBytes( (ushort)SWrev ), 0, send_data, 1, 2 );
                Array.Copy( BitConverter.GetBytes( (ushort)manID ), 0, send_data, 3, 2 );
                ts >>= 0x10;
                Array.Copy( BitConverter.GetBytes( ts ), 0, send_data, 5, 8 );
            }

            // HW Preset Log를 위한 flag
            if ( rev >= CommonDef.GetFWRevChange( RevChange.HWPRESET ) )
            {
                send_data[11] = Convert.ToByte(  AdminSettingsManager.Instance.InfiniteDeviceTimeout ? 1 : 0 );
            }

            if ( rev >= CommonDef.GetFWRevChange( RevChange.EXTENDEDPEQGROUP ) )
            {
                send_data[12] = 1;
                send_data[13] = 0;
                send_data[13] += (byte)(((int)swAdmin & 0xF) << 4);
            }

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// IO정보 가져오는 패킷
        /// </summary>
        /// <param name="send_data">보내는 데이터</param>
        /// <param name="len_send">보내는 패킷 사이즈</param>
        /// <param name="len_rcvd">받는 패킷 사이즈</param>
        /// <returns>TRUE : 성공, FALSE : 실패</returns>
        /// TESTED
        public static ErrorLog Create_GetDeviceIOInfo( ref byte[] send_data, ref Int32 len_send, ref Int32 len_rcvd )
        {
            len_send = LenSend.DEVINFO_GET_IOINFO;
            len_rcvd = LenRcvd.DEVINFO_ACK_IOINFO;
            send_data = new Byte[len_send];
            send_data[0] = DevOpcode.DEVINFO_GET_IOINFO;
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// IO정보 가져오는 패킷(HL2)
        /// </summary>
        /// <param name="idMsg">수신 ID</param>
        /// <param name="iPg">페이지</param>
        /// <param name="send_data">보내는 데이터</param>
        /// <param name="len_send">보내는 패킷 사이즈</param>
        /// <param name="len_rcvd">받는 패킷 사이즈</param>
        public static ErrorLog Create_GetDeviceIOInfo_HL(int idMsg, int iPg, ref byte[] send_data, ref Int32 len_send, ref Int32 len_rcvd)
        {
            len_send = LenSend.DEVINFO_GET_IOINFO_HL;
            len_rcvd = LenRcvd.DEVINFO_ACK_IOINFO_HL;
            send_data = new Byte[len_send];
            send_data[0] = DevOpcode.DEVINFO_GET_IOINFO;
            Array.Copy( BitConverter.GetBytes( idMsg ), 0, send_data, 2, 4 );
            send_data[6] = (byte)iPg;
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// 보드이름과 ID를 가져오는 패킷
        /// </summary>
        /// <param name="send_data">보내는 데이터</param>
        /// <param name="len_send">보내는 패킷 사이즈</param>
        /// <param name="len_rcvd">받는 패킷 사이즈</param>
        /// <returns>TRUE : 성공, FALSE : 실패</returns>
        /// TESTED
        public static ErrorLog Create_GetDeviceNameAndID( ref byte[] send_data, ref Int32 len_send, ref Int32 len_rcvd )
        {
            len_send = LenSend.DEVINFO_GET_IDNAME;
            len_rcvd = LenRcvd.DEVINFO_ACK_IDNAME;
            send_data = new Byte[len_send];
            send_data[0] = DevOpcode.DEVINFO_GET_IDNAME;
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// 보드의 DSP 온도와 VREF_33 를 가져오는 패킷
        /// </summary>
        /// <param name="page_info">페이지 번호 ( 0 ~ 7 총 8페이지 )</param>
        /// <param name="send_data">보내는 데이터</param>
        /// <param name="len_send">보내는 패킷 사이즈</param>
        /// <param name="len_rcvd">받는 패킷 사이즈</param>
        /// <returns>TRUE : 성공, FALSE : 실패</returns>
        /// TESTED
        public static ErrorLog Create_GetDeviceAdvancedBoardInfo( Int32 page_info, ref byte[] send_data, ref Int32 len_send, ref Int32 len_rcvd )
        {
            len_send = LenSend.DEVINFO_GET_ADVBOARDINFO;
            len_rcvd = LenRcvd.DEVINFO_ACK_ADVBOARDINFO;
            send_data = new Byte[len_send];
            send_data[0] = DevOpcode.DEVINFO_GET_ADVBOARDINFO;
            send_data[1] = (Byte)(page_info & 0x07);
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// 확장보드의 temperature 값을 가져온다
        /// </summary>
        public static ErrorLog Create_GetDaughterBoardInfo( ref byte[] send_data, ref Int32 len_send, ref Int32 len_rcvd )
        {
            len_send = LenSend.DEVINFO_GET_ADVBOARDINFO;
            len_rcvd = LenRcvd.DEVINFO_ACK_ADVBOARDINFO;
            send_data = new Byte[len_send];
            send_data[0] = DevOpcode.DEVINFO_GET_ADVBOARDINFO;
            send_data[1] = 0x80;
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// 비밀번호 설정 가져오는 패킷
        /// </summary>
        /// <param name="send_data">보내는 데이터</param>
        /// <param name="len_send">보내는 패킷 사이즈</param>
        /// <param name="len_rcvd">받는 패킷 사이즈</param>
        /// <returns>TRUE : 성공, FALSE : 실패</returns>
        /// TESTED
        public static ErrorLog Create_GetPassword( ref byte[] send_data, ref Int32 len_send, ref Int32 len_rcvd )
        {
            len_send = LenSend.SECURITY_GET_PASSWORD;
            len_rcvd = LenRcvd.SECURITY_ACK_PASSWORD;
            send_data = new Byte[len_send];
            send_data[0] = DevOpcode.SECURITY_GET_PASSWORD;
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// LCD용 패스워드 가져오는 패킷
        /// </summary>
        /// <param name="send_data">보내는 데이터</param>
        /// <param name="len_send">보내는 패킷 사이즈</param>
        /// <param name="len_rcvd">받는 패킷 사이즈</param>
        /// <returns>TRUE : 성공, FALSE : 실패</returns>
        /// TESTED
        public static ErrorLog Create_GetLCDPassword( ref byte[] send_data, ref Int32 len_send, ref Int32 len_rcvd )
        {
            len_send = LenSend.SECURITY_GET_LCDPASSWORD;
            len_rcvd = LenRcvd.SECURITY_ACK_LCDPASSWORD;
            send_data = new Byte[len_send];
            send_data[0] = DevOpcode.SECURITY_GET_LCDPASSWORD;
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// 라이센스 정보를 가져오는 패킷
        /// </summary>
        /// <param name="send_data">보내는 데이터</param>
        /// <param name="len_send">보내는 패킷 사이즈</param>
        /// <param name="len_rcvd">받는 패킷 사이즈</param>
        /// <returns>TRUE : 성공, FALSE : 실패</returns>
        public static ErrorLog Create_GetLicenceArray( ref byte[] send_data, ref Int32 len_send, ref Int32 len_rcvd )
        {
            len_send = LenSend.LICENCE_GET_ARRAY;
            len_rcvd = LenRcvd.LICENCE_ACK_ARRAY;
            send_data = new Byte[len_send];
            send_data[0] = DevOpcode.LICENCE_GET_ARRAY;
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// MISC_GET_ETHINFO 메시지를 생성합니다.
        /// </summary>
        public static ErrorLog Create_GetEthernetInfo( 
            ref byte[] send_data, ref Int32 len_send, ref Int32 len_rcvd )
        {
            len_send = LenSend.MISC_GET_ETHINFO;
            len_rcvd = LenRcvd.MISC_ACK_ETHINFO;
            send_data = new Byte[len_send];
            send_data[0] = DevOpcode.MISC_GET_ETHINFO;
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// ANC 관련 파라미터를 보낸다
        /// </summary>
        /// <param name="protocol">프로토콜 번호</param>
        /// <param name="rev">보드의 펌웨어 정보</param>
        /// <param name="param">ANC의 파라미터</param>
        /// <param name="bReset">리셋 여부</param>
        /// <param name="bypass">바이패스 여부</param>
        /// <param name="send_data">보내는 데이터</param>
        /// <param name="len_send">보내는 패킷 사이즈</param>
        /// <param name="len_rcvd">받는 패킷 사이즈</param>
        /// TESTED
        public static ErrorLog Create_SendANCParams( ProtocolTypeMan protocol, uint rev,
            ANCChannelParams param, bool bReset,
            bool bypass,
            ref byte[] send_data, ref Int32 len_send, ref Int32 len_rcvd )
        {
            len_send = LenSend.INMOD_SET_ANC;
            len_rcvd = (int)protocol == (int)ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            if ( rev < CommonDef.GetFWRevChange( RevChange.SPLITANCMUTE ) )
            {
                len_rcvd = 16;
            }

            send_data = new Byte[len_send];
            send_data[0] = DevOpcode.INMOD_SET_ANC;
            send_data[1] = (byte)((bypass ? 0 : 1) & 0x1);
            send_data[1] += (Byte)(((param.bMute1 ? 1 : 0) & 0x1) << 1);
            send_data[1] += (Byte)(((param.bFeedBack ? 0 : 1) & 0x1) << 2);
            send_data[1] += (Byte)(((param.bFBackNeutralization ? 1 : 0) & 0x1) << 3);
            send_data[1] += (Byte)(((param.IRlen - 1 & 0x300) >> 8) << 4);
            send_data[1] += (Byte)(((param.FIRlen - 1 & 0x300) >> 8) << 6);
            send_data[2] = (Byte)((param.numANC * param.numIN & 0xf) + ((param.numANC * param.numOUT & 0xf) << 4));
            send_data[3] = (Byte)((param.bEnableFN ? 1 : 0) & 0x1);
            send_data[3] += (Byte)((param.numANC & 0x7) << 1);
            if ( rev < CommonDef.GetFWRevChange( RevChange.SPLITANCMUTE ) )
            {
                send_data[3] += (Byte)(((param.bMixerOnMute_deprecated ? 1 : 0) & 0x1) << 4);
            }
            send_data[3] += (Byte)((bReset ? 1 : 0) << 5);
            send_data[3] += (Byte)((param.bLockUpdate ? 1 : 0) << 6);
            
            if ( rev >= CommonDef.GetFWRevChange( RevChange.ANCEVALWMODE ) )
            {
                send_data[3] += (Byte)((param.bEvalWMode ? 1 : 0) << 7);
            }

            if ( rev < CommonDef.GetFWRevChange( RevChange.SPLITANCMUTE ) )
            {
                send_data[4] = (Byte)(((int)param.mixer_map_deprecated[0] & 0xF) + (((int)param.mixer_map_deprecated[1] & 0xF) << 4));
                send_data[5] = (Byte)(((int)param.mixer_map_deprecated[2] & 0xF) + (((int)param.mixer_map_deprecated[3] & 0xF) << 4));
            }
            send_data[6] = (Byte)(param.FIRlen - 1 & 0xFF);
            send_data[7] = (Byte)(param.IRlen - 1 & 0xFF);
            Array.Copy( BitConverter.GetBytes( (float)param.mu_anc ), 0, send_data, 8, 4 );
            Array.Copy( BitConverter.GetBytes( (float)Math.Pow( 10.0, param.input_th / 20.0 ) ), 0, send_data, 12, 4 );

            if ( rev >= CommonDef.GetFWRevChange( RevChange.SPLITANCMUTE ) )
            {
                send_data[16] += (Byte)((param.bMute2 ? 1 : 0) & 0x1 );
            }

            if ( rev >= CommonDef.GetFWRevChange( RevChange.ANC_XIR ) )
            {
                send_data[16] += (Byte)(( param.bDisableCrossIR ? 1 : 0 ) << 1);
            }

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// ANC 시스템 테스트용 하드웨어 명령
        /// </summary>
        /// <param name="rev">보드의 펌웨어 버전</param>
        /// <param name="idMsg">수신 ID</param>
        /// <param name="bWFilter">W 필터 여부</param>
        /// <param name="idxMic">마이크 인덱스</param>
        /// <param name="idxSpk">스피커 인덱스</param>
        /// <param name="iPkg">페이지</param>
        /// <param name="bLast">마지막 프레임 여부</param>
        /// <param name="IR">IR</param>
        /// <param name="delay">주파수 응답 딜레이</param>
        /// <param name="side">사이드 여부</param>
        /// <param name="send_data">보내는 데이터</param>
        /// <param name="len_send">보내는 패킷 사이즈</param>
        /// <param name="len_rcvd">받는 패킷 사이즈</param>
        /// TESTED
        public static ErrorLog Create_SetANCIdentPath(uint rev,
            int idMsg, bool bWFilter, int idxMic, int idxSpk, int iPkg, bool bLast, double[] IR, int delay, int side,
            ref byte[] send_data, ref Int32 len_send, ref Int32 len_rcvd)
        {
            len_send = LenSend.IDENT_SET_ANCPATH;
            len_rcvd = LenRcvd.IDENT_ACK_SETANCPATH;
            send_data = new Byte[len_send];
            send_data[0] = DevOpcode.IDENT_SET_ANCPATH;
            Array.Copy( BitConverter.GetBytes( idMsg ), 0, send_data, 2, 4 );
            send_data[7] = (byte)idxMic;
            send_data[8] = (byte)idxSpk;
            send_data[11] += (byte)(bWFilter ? 128 : 0);
            send_data[11] += (byte)(iPkg & 0x1F);
            send_data[12] += (byte)(bLast ? 1 : 0);
            if ( IR == null )
            {
                send_data[9] = (byte)(side & 0x0F);
            }
            else
            {
                send_data[11] += 64;
                Array.Copy( BitConverter.GetBytes( delay ), 0, send_data, 13, 4 );
                for ( int i = 0; i < 256; i++ )
                {
                    Array.Copy( BitConverter.GetBytes( (Single)IR[i + iPkg * 256] ), 0, send_data, 25 + i * 4, 4 );
                } // ~for(i)
            }
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// ANC 시스템 테스트용 하드웨어 명령
        /// </summary>
        /// <param name="idxMic">마이크 인덱스</param>
        /// <param name="idxSpk">스피커 인덱스</param>
        /// <param name="IR">주파수 응답 배열값</param>
        /// <param name="delay">주파수 응답 딜레이</param>
        /// <param name="side">사이드 여부</param>
        /// TESTED
        public static ErrorLog Create_SetANCIdentPath_deprecated( uint rev, 
            int idxMic, int idxSpk, double[] IR, int delay, 
            int side,
            ref byte[] send_data, ref Int32 len_send, ref Int32 len_rcvd )
        {
            len_send = 4103;
            len_rcvd = 16;
            if ( rev < CommonDef.GetFWRevChange( RevChange.IDENT_GETIRINFO ) )
            {
                len_rcvd = 3;
            }

            send_data = new Byte[len_send];
            send_data[0] = 156;
            send_data[1] = (byte)(((idxMic & 0x0F) + ((idxSpk & 0x0F) << 4)));

            if ( IR == null )
            {
                send_data[2] = (byte)(side & 0xF);
                len_send = 3;
            }
            else
            {
                send_data[2] = 0xf;
                Array.Copy( BitConverter.GetBytes( delay ), 0, send_data, 3, 4 );
                for ( int i = 0; i < 1024; i++ )
                {
                    Array.Copy( BitConverter.GetBytes( (Single)IR[i] ), 0, send_data, 7 + i * 4, 4 );
                } // ~for(i)
            }

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// ANC 시스템 테스트용 하드웨어 명력
        /// </summary>
        /// <param name="mic_idx">마이크 인덱스</param>
        /// <param name="spk_idx">스피커 인덱스</param>
        /// <param name="filter">적응 필터 배열값</param>
        /// TESTED
        public static ErrorLog Create_SendANCAdaptFilter_deprecated( ProtocolTypeMan protocol,
            int mic_idx, int spk_idx, double[] filter, int len,
            ref byte[] send_data, ref Int32 len_send, ref Int32 len_rcvd )
        {
            len_send = 2050;
            len_rcvd = (int)protocol == (int)ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new Byte[len_send];
            send_data[0] = 158;
            send_data[1] = (Byte)(((mic_idx & 0x0F) + ((spk_idx & 0x0F) << 4)));

            Int32 len_copy = Math.Min( len, 512 );
            for ( int i = 0; i < len_copy; i++ )
            {
                Array.Copy( BitConverter.GetBytes( (float)filter[i] ), 0, send_data, 2 + i * 4, 4 );
            } // ~for(i)

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// 출력모듈의 컴프레서 파라미터 설정 패킷
        /// </summary>
        /// <param name="protocol">프로토콜 번호</param>
        /// <param name="vch">채널의 사용 여부 배열</param>
        /// <param name="lench">사용 채널 갯수</param>
        /// <param name="param">컴프레서의 파라미터</param>
        /// <param name="send_data">보내는 데이터</param>
        /// <param name="len_send">보내는 패킷 사이즈</param>
        /// <param name="len_rcvd">받는 패킷 사이즈</param>
        /// <returns>TRUE : 성공, FALSE : 실패</returns>
        /// TESTED
        public static ErrorLog Create_SendCompressor( ProtocolTypeMan protocol,
            bool[] vch, Int32 lench,
            CompressorChannelParams param,
            ref byte[] send_data, ref Int32 len_send, ref Int32 len_rcvd )
        {
            len_send = LenSend.OUTMOD_SET_COMPRESSOR;
            len_rcvd = (int)protocol == (int)ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            send_data = new Byte[len_send];
            send_data[0] = DevOpcode.OUTMOD_SET_COMPRESSOR;

            send_data[1] = 0x0;
            Int32 len_copy = Math.Min( lench, 8 );
            for ( int i = 0; i < len_copy; i++ )
            {
                send_data[1] += (Byte)(((vch[i] ? 1 : 0) & 0x1) << i);
            }

            send_data[2] = (Byte)(param.bExpander ? 1 : 0);
            send_data[2] <<= 1;
            send_data[2] += (Byte)(param.bCompressor ? 1 : 0);
            Array.Copy( BitConverter.GetBytes( (Single)Math.Pow( 10.0, (param.compThreshold / 20.0) ) ), 0, send_data, 3, 4 );
            Array.Copy( BitConverter.GetBytes( (Single)Math.Pow( 10.0, (param.expThreshold / 20.0) ) ), 0, send_data, 7, 4 );
            Array.Copy( BitConverter.GetBytes( (Single)param.compRatio ), 0, send_data, 11, 4 );
            Array.Copy( BitConverter.GetBytes( (Single)param.expRatio ), 0, send_data, 15, 4 );
            // 릴리즈와 어택을 거꾸로 보내야한다.
            Array.Copy( BitConverter.GetBytes( (Single)param.release_time ), 0, send_data, 19, 4 );
            Array.Copy( BitConverter.GetBytes( (Single)param.attack_time ), 0, send_data, 23, 4 );

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// 출력모듈의 EQDynamic 파라미터 설정 패킷
        /// </summary>
        /// <param name="protocol">프로토콜 번호</param>
        /// <param name="vch">채널의 사용 여부 배열</param>
        /// <param name="bBypass">바이패스 여부</param>
        /// <param name="param">EQDynamic 파라미터</param>
        /// <param name="send_data">보내는 데이터</param>
        /// <param name="len_send">보내는 패킷 사이즈</param>
        /// <param name="len_rcvd">받는 패킷 사이즈</param>
        /// TESTED
        public static ErrorLog Create_SendEQDynamic( ProtocolTypeMan protocol, uint rev, 
            int idMsg, int iPg, bool[] vch, bool bBypass,
            EQDynamicChannelParams param,
            ref byte[] send_data, ref Int32 len_send, ref Int32 len_rcvd,
            ref PayloadVerMan msg_ver )
        {
            msg_ver = PayloadVerMan.wMsgID;
            len_send = LenSend.OUTMOD_SET_EQDYNAMIC;
            len_rcvd = (int)protocol == (int)ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            if ( rev < CommonDef.GetFWRevChange( RevChange.HLMSG ) )
            {
                // V0 version
                len_send = 149;
                msg_ver = PayloadVerMan.Standard;
            }

            send_data = new Byte[len_send];
            send_data[0] = DevOpcode.OUTMOD_SET_EQDYNAMIC;
            if ( rev < CommonDef.GetFWRevChange( RevChange.HLMSG ) )
            {
                // V0 version
                Int32 len_copy = Math.Min( 16, vch.Length );
                for ( int i = 0; i < len_copy; i++ )
                {
                    var b = i / CommonDef.NUMCHDSP_MAX;
                    var n = i % CommonDef.NUMCHDSP_MAX;
                    send_data[1 + b] += (Byte)((vch[i] ? 1 : 0) << n);
                }
                send_data[5] = (Byte)(param.sidech.ch & 0x3F);
                send_data[6] = (Byte)((bBypass ? 0 : 1) & 0x1);
                send_data[6] += (Byte)((((int)param.detect) & 0x1) << 1);
                send_data[6] += (Byte)((((int)param.trigger) & 0x1) << 2);
                if ( param.sidech.shape == FilterShape.BP )
                {
                    send_data[6] += 3 << 3;
                }
                else if ( param.sidech.shape == FilterShape.HP )
                {
                    send_data[6] += 2 << 3;
                }
                else if ( param.sidech.shape == FilterShape.LP )
                {
                    send_data[6] += 1 << 3;
                }
                send_data[6] += (Byte)(((int)param.sidech.type & 0x7) << 5);
                for ( int i = 0; i < CommonDef.NUMBAND_EQDYN; i++ )
                {
                    send_data[7] += (Byte)(((param.peq[i].enable ? 1 : 0) & 0x1) << i);
                }
                send_data[8] = (Byte)((((int)param.sidech.slope2 / 6 - 1 & 0xF) << 4) + ((int)param.sidech.slope1 / 6 - 1 & 0xF));
                Array.Copy( BitConverter.GetBytes( (Single)param.sidech.freq1 ), 0, send_data, 9, 4 );
                Array.Copy( BitConverter.GetBytes( (Single)param.sidech.freq2 ), 0, send_data, 13, 4 );
                Array.Copy( BitConverter.GetBytes( (Single)Math.Pow( 10.0, param.threshold / 20.0 ) ), 0, send_data, 17, 4 );
                Array.Copy( BitConverter.GetBytes( (Single)Math.Pow( 10.0, param.dynamics / 20.0 ) ), 0, send_data, 21, 4 );
                Array.Copy( BitConverter.GetBytes( (Single)param.lookahead_time ), 0, send_data, 25, 4 );
                Array.Copy( BitConverter.GetBytes( (Single)param.attack_time ), 0, send_data, 29, 4 );
                Array.Copy( BitConverter.GetBytes( (Single)param.release_time ), 0, send_data, 33, 4 );

                Int32 idx = 0;
                for ( int i = 0; i < CommonDef.NUMBAND_EQDYN; i++ )
                {
                    Array.Copy( BitConverter.GetBytes( (Single)Math.Pow( 10.0, param.peq[i].gain / 20.0 ) ), 0, send_data, 37 + idx, 4 );
                    Array.Copy( BitConverter.GetBytes( (Single)param.peq[i].Q ), 0, send_data, 65 + idx, 4);
                    Array.Copy( BitConverter.GetBytes( (Single)param.peq[i].freq ), 0, send_data, 93 + idx, 4 );
                    Array.Copy( BitConverter.GetBytes( (Single)Math.Pow( 10.0, param.peq[i].gain_target / 20.0 ) ), 0, send_data, 121 + idx, 4 );
                    idx += 4;
                }

            }
            else
            {
                // V1 이상 버전
                Array.Copy( BitConverter.GetBytes( idMsg ), 0, send_data, 2, 4 );
                send_data[6] = (Byte)iPg;

                Int32 len_copy = Math.Min(32, vch.Length);
                for ( int i = 0; i < len_copy; i++ )
                {
                    var b = i / CommonDef.NUMCHDSP_MAX;
                    var n = i % CommonDef.NUMCHDSP_MAX;
                    send_data[7 + b] += (Byte)((vch[i] ? 1 : 0) << n);
                }

                send_data[14] = (Byte)((bBypass ? 0 : 1) & 0x1);
                send_data[14] += (Byte)((((int)param.detect) & 0x1) << 1);
                send_data[14] += (Byte)((((int)param.trigger) & 0x1) << 2);
                if ( param.sidech.shape == FilterShape.BP )
                {
                    send_data[14] += 3 << 3;
                }
                else if ( param.sidech.shape == FilterShape.HP )
                {
                    send_data[14] += 2 << 3;
                }
                else if ( param.sidech.shape == FilterShape.LP )
                {
                    send_data[14] += 1 << 3;
                }
                send_data[14] += (Byte)(((int)param.sidech.type & 0x7) << 5);
                for ( int i = 0; i < CommonDef.NUMBAND_EQDYN; i++ )
                {
                    send_data[15] += (Byte)(((param.peq[i].enable ? 1 : 0) & 0x1) << i);
                }
                send_data[16] = (Byte)((((int)param.sidech.slope2 / 6 - 1 & 0xF) << 4) + ((int)param.sidech.slope1 / 6 - 1 & 0xF));
                Array.Copy( BitConverter.GetBytes( (Single)param.sidech.freq1 ), 0, send_data, 17, 4 );
                Array.Copy( BitConverter.GetBytes( (Single)param.sidech.freq2 ), 0, send_data, 21, 4 );
                Array.Copy( BitConverter.GetBytes( (Single)Math.Pow( 10.0, param.threshold / 20.0 ) ), 0, send_data, 25, 4 );
                Array.Copy( BitConverter.GetBytes( (Single)Math.Pow( 10.0, param.dynamics / 20.0 ) ), 0, send_data, 29, 4 );
                Array.Copy( BitConverter.GetBytes( (Single)param.lookahead_time ), 0, send_data, 33, 4 );
                Array.Copy( BitConverter.GetBytes( (Single)param.attack_time ), 0, send_data, 37, 4 );
                Array.Copy( BitConverter.GetBytes( (Single)param.release_time ), 0, send_data, 41, 4 );

                Int32 idx = 0;
                for ( int i = 0; i < CommonDef.NUMBAND_EQDYN; i++ )
                {
                    Array.Copy( BitConverter.GetBytes( (Single)Math.Pow( 10.0, param.peq[i].gain / 20.0 ) ), 0, send_data, 45 + idx, 4);
                    Array.Copy( BitConverter.GetBytes( (Single)param.peq[i].Q ), 0, send_data, 73 + idx, 4);
                    Array.Copy( BitConverter.GetBytes( (Single)param.peq[i].freq ), 0, send_data, 101 + idx, 4 );
                    Array.Copy( BitConverter.GetBytes( (Single)Math.Pow( 10.0, param.peq[i].gain_target / 20.0 ) ), 0, send_data, 129 + idx, 4 );
                    idx += 4;
                }

                Array.Copy( BitConverter.GetBytes( (short)param.sidech.ch ), 0, send_data, 157, 2 );
            }

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Input, Output 모듈의 이득과 딜레이 설정 패킷
        /// </summary>
        /// <param name="protocol">프로토콜 번호</param>
        /// <param name="vch">채널의 사용 여부 배열</param>
        /// <param name="lench">사용 채널의 길이</param>
        /// <param name="val">이득 혹은 딜레이 값</param>
        /// <param name="bGain">이득일 경우 true, 딜레이일 경우 false</param>
        /// <param name="direction">Input 모듈일 경우 0, Output 모듈일 경우 1</param>
        /// <param name="send_data">보내는 데이터</param>
        /// <param name="len_send">보내는 패킷 사이즈</param>
        /// <param name="len_rcvd">받는 패킷 사이즈</param>
        /// <returns>TRUE : 성공, FALSE : 실패</returns>
        /// TESTED
        public static ErrorLog Create_SendGainDelay( ProtocolTypeMan protocol, 
            bool[] vch, Int32 lench, double val, bool bGain, int direction,
            out byte[] send_data, out Int32 len_send, out Int32 len_rcvd )
        {
            len_send = LenSend.IOMOD_SET_GAINDELAY;
            len_rcvd = (int)protocol == (int)ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            
            send_data = new Byte[len_send];

            if ( direction == 0 )
            {
                send_data[0] = DevOpcode.INMOD_SET_GAINDELAY;
            }
            else
            {
                send_data[0] = DevOpcode.OUTMOD_SET_GAINDELAY;
            }

            send_data[1] = 0x0;
            Int32 len_copy = Math.Min( lench, 8 );
            for ( int i = 0; i < len_copy; i++ )
            {
                send_data[1] += (Byte)(((vch[i] ? 1 : 0) & 0x1) << i);
            }

            send_data[2] = (Byte)((bGain ? 1 : 0) & 0x1);
            Array.Copy( BitConverter.GetBytes( (Single)val ), 0, send_data, 3, 4 );

            return ErrorLog.SUCCESS;
        }

    } // ~class MsgFactory
} // ~namespace veltaVik
