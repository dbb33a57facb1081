using CommonDefLibrary;
using NUCoreCommunication;
using Shared;
using System;
using System.Windows;
using System.Windows.Threading;

namespace veltaVik.DataManager.StateMachine
{
    public class StateMachineReturnState
    {
        public uint opcode;
        public int state;
        public DeviceParams dev;

        public StateMachineReturnState(uint _opcode, int _state, DeviceParams _dev = null)
        {
            opcode = _opcode;
            state = _state;
            dev = _dev;
        }
    }
    public class StateMachineManager
    {
        // statemachineref of the requests whose replies go to NUCoreApp's machines
        public const uint SM_CHECK_ASTERISKPOSITION = 0xE03E;
        public const uint SM_DEVOP_AFTERINITINFO = 0xE048;
        public const uint SM_CHANGEPASSWORD = 0xE0FE;

        // reply timeouts (ms) of the long reads (logs, factory reset) and of the sync requests
        protected const uint MAX_WAIT_RETURN = 10000;
        protected const uint DropDebugTime = 5000;

        public NUCoreApp nucore;
        public DeviceParams device;

        public uint opcode; // OPCODE of the THIS state machine
        public int state; // current state of the SM
        public int idx_pg;
        public int idx_lv;
        public int idx_dsplv;
        public int idx_ch;
        public int last_pg;
        public bool bProcess;

        public StateMachineReturnState retstate;
        public Window ref_hWnd;

        protected DispatcherTimer timer;

        public StateMachineManager(NUCoreApp obj, DeviceParams dev, uint _opcode)
        {
            nucore = obj; // NUCoreApp where msg routing are handled 
            device = dev; // DeviceParams to be manage by this SM
            opcode = _opcode;
            state = (int)GeneralBroadcastState.Init; // first state is "Init" where state machine is setup and virgin
            idx_pg = 0;
            last_pg = -1;
            idx_lv = 0;
            idx_dsplv = 0;
            idx_ch = 0;
            bProcess = false;

            timer = null;
            ref_hWnd = null;

            retstate = new StateMachineReturnState(0, 0); 
        }

        public virtual void Process(byte[] rcvd, int len)
        {
            // to be overidden
        }


        public ErrorLog Init(Window hWnd, StateMachineReturnState _state, uint whatchdog_timeout)
        {
            nucore.logman.Log(32826,
                            (ulong)(device != null ? device.SN : 0), 0,
                            (byte)0, 0, (int)0, state, opcode);

            if (state != (int)GeneralBroadcastState.Init)     // this means that state machine is on-going and was never reinit
            {
                return ErrorLog.THEREISANOTHERONE;
            }
            ref_hWnd = hWnd;
            retstate = _state;
            
            Stop();
            bProcess = true;

            StartWatchDog(whatchdog_timeout);

            // virtual Process(...) must be called in child state machine after initial controls
            // because state machine may redirect Process() calls immediately

            return ErrorLog.SUCCESS;
        }

        public virtual ErrorLog End(ErrorLog err)
        {

            Stop();

            nucore.logman.Log(32827, (ulong)(device != null ? device.SN : 0), (uint)err, (byte)0, 0, (int)0, 0, opcode);

            // jump to the return state when one is required
            if (retstate.opcode > 0)
            {
                nucore.logman.OutDebugString("... and jump to" + retstate.state.ToString("X4") + " [" + retstate.opcode.ToString("X4") + "]");

                if (retstate.dev != null)
                {
                    retstate.dev.StateMachine_GoTo(retstate.opcode, retstate.state, (int)err);
                }
                else
                {
                    device.StateMachine_GoTo(retstate.opcode, retstate.state, (int)err);
                }
            }

            return ErrorLog.SUCCESS;
        }

        #region "watchdog"

        private void StartWatchDog(uint whatchdog_timeout)
        {
            timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, (int)whatchdog_timeout);
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        /// <summary>
        /// A reply or progress came: the watchdog counts again from now.
        /// </summary>
        public void KickWatchDog()
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Start();
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // a machine that waits for one it started is not stuck
            foreach (DeviceParams dev in nucore.devices_list)
            {
                foreach (StateMachineManager sm in dev.sm_list)
                {
                    if (sm != this && sm.bProcess && sm.retstate.opcode == opcode && (device == null || (sm.retstate.dev ?? sm.device) == device))
                        return;
                }
            }
            timer.Stop();
            timer = null;
            End(ErrorLog.STATEMACHINE_TIMEOUT);
        }

        #endregion

        public int Stop()
        {
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }

            bProcess = false;
            state = (int)GeneralBroadcastState.Init;
            idx_pg = 0;
            last_pg = -1;
            idx_lv = 0;
            idx_dsplv = 0;
            idx_ch = 0;

            return 0;
        }

        public void GoToNextStep(byte[] rcvd = null, int len = 0)
        {
            KickWatchDog();
            state++;
            Process(rcvd, len);
        }

        public virtual void ProcessInterruptedByTheUser()
        {
            // to be overridden if needed
        }

    }
}
