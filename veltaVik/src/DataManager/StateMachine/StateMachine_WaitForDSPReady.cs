/*
 * Polls a device's power status until the supply reports ok or shutdown. Init creates two
 * DispatcherTimers and records a start time. It ends at once for virtual, admin or demo devices,
 * or for devices without board info. Otherwise Process sends a power-status request and
 * ReturnPowerStatus parses the reply. While the supply is neither ok nor shut down, timer_sleep
 * re-enters ReqPowerStatus after 500 ms, until 120000 ms have passed. Bootloader firmware passes
 * without a query, and firmware older than the WAITDSPREADY revision waits on timer_restart
 * instead.
 */
using System;
using System.Windows.Threading;

using Shared;
using CommonDefLibrary;

namespace veltaVik.DataManager.StateMachine
{
    public class StateMachine_WaitForDSPReady : StateMachineManager
    {
        #region VARIABLE - ENUM STATE
        private enum WaitForDSPReady
        { 
            ReqPowerStatus = 0,
            ReturnPowerStatus,
            EndSuccess,
            NumState
        }
        #endregion
        #region VARIABLE
        public class InitData
        {
            public uint timeout;
        }
        InitData init_data = null;

        /// <summary>
        /// Start of the wait, read from GetMicroSec_Wrapper in Init; ReturnPowerStatus measures the
        /// elapsed time against it.
        /// </summary>
        double tStart_powerstatus = 0;

        /// <summary>
        /// timer_restart serves the fixed wait for older firmware and timer_sleep the 500 ms gap
        /// between polls. Their Tick handlers drive the machine from outside Process.
        /// </summary>
        protected DispatcherTimer timer_restart = null;
        protected DispatcherTimer timer_sleep = null;
        #endregion
        #region CONSTRUCTION
        public StateMachine_WaitForDSPReady(NUCoreApp obj, DeviceParams dev, uint _opcode) : base(obj, dev, _opcode)
        {
            init_data = new InitData();
            tStart_powerstatus = 0;
            timer_restart = null;
            timer_sleep = null;
        }
        #endregion
        #region PUBLIC FUNCTION
        public ErrorLog Init(uint timeout, StateMachineReturnState _state)
        {
            base.Init(null, _state, 126000);
            init_data = new InitData();
            init_data.timeout = timeout;

            timer_restart = new DispatcherTimer();
            timer_restart.Interval = new TimeSpan(0, 0, 0, 0, (int)init_data.timeout);
            timer_restart.Tick += new EventHandler(TimerRestart_Tick);

            timer_sleep = new DispatcherTimer();
            timer_sleep.Interval = new TimeSpan(0, 0, 0, 0, 500);
            timer_sleep.Tick += new EventHandler(TimerSleep_Tick);

            tStart_powerstatus = NativeUtility.GetMicroSec_Wrapper();

            // These devices end with SUCCESS before any request is sent, so the timers are created
            // but never started.
            if (device.IsVirtual_or_Admin || device.IsDemoDevice || !device.devinfo.bBoardInfoDone)
            { 
                End(ErrorLog.SUCCESS);
            }
            else
            {
                this.Process();
            }

            return ErrorLog.SUCCESS;
        }
        public override void Process(byte[] rcvd = null, int len = 0)
        {
            WaitForDSPReady usr_state = (WaitForDSPReady)state;
            switch (usr_state)
            { 
                case WaitForDSPReady.ReqPowerStatus:
                    {
                        if (device.FWType == FWType.Bootloader)
                        {
                            this.GoToNextStep();
                        }
                        else if (device.FWRevision < CommonDef.GetFWRevChange(RevChange.WAITDSPREADY))
                        {
                            // The interval set in Init from timeout is replaced by 5000 ms here,
                            // so older firmware gets a fixed 5 s wait without the device being
                            // queried.
                            this.timer_restart.Interval = new TimeSpan(0, 0, 0, 0, 5000);
                            this.timer_restart.Start();
                        }
                        else
                        { 
                            byte[] msg = null;
                            int msg_len = 0;
                            int len_rcvd = 0;
                            MsgFactory.Create_GetDevicePowerStatus(ref msg, ref msg_len, ref len_rcvd);
                            // Sent to DEV_BROADCAST_ADDRESS rather than device.IDaddr, with the
                            // first async flag forced to false.
                            nucore.EnqueueMsg(device, this.opcode, PayloadVerMan.Standard, msg, msg_len, len_rcvd, CommonDef.DEV_BROADCAST_ADDRESS, new AsyncModeMan(false, device.devinfo.async.bMultiPkg, false), -1, -1, DevicePauseStreaming.Nope, 30000);
                        }
                        break;
                    }
                case WaitForDSPReady.ReturnPowerStatus:
                    {
                        Boolean bPwrsupplyOk = false;
                        Boolean bPwrsupplyShutdown = false;
                        bool bok = true;
                        // With no reply data, as on the bootloader path, bok stays true and
                        // GoToNextStep leads on to EndSuccess.
                        if (rcvd != null && len != 0)
                        {
                            int lockoutreason = 0;
                            // Parsing also writes the DSP clock straight into
                            // device.devinfo.fwInfo.dspclock, and the lockout reason is passed on
                            // to the IO test state machine.
                            MsgParser.Parse_GetDevicePowerStatus(device.FWRevision, rcvd, len, ref bPwrsupplyOk, ref bPwrsupplyShutdown, ref device.devinfo.fwInfo.dspclock, ref lockoutreason);
                            device.StateMachine_IOTest_SetValue(lockoutreason);// hook state machine
                            
                            if (!bPwrsupplyOk && !bPwrsupplyShutdown)
                            {
                                // wait for ok
                                if ((NativeUtility.GetMicroSec_Wrapper() - tStart_powerstatus) / 1000 > 120000)
                                {
                                    // timeout
                                    this.End(ErrorLog.STATEMACHINE_TIMEOUT);
                                    return;
                                }
                                else
                                {
                                    bok = false;
                                }
                            }
                            // A shutdown report still counts as finished: bok stays true and the
                            // machine ends with SUCCESS. A device not in standby is first set
                            // offline, with Inconsistent gender and the Protection state.
                            if (bPwrsupplyShutdown)
                            {
                                if (!device.IsInStandBy)
                                {
                                    device.DevMsg_SetOffline(opcode);// special case
                                    device.devinfo.Gender = DeviceGender.Inconsistent;
                                    device.devinfo.Inconsistent = InconsistentState.Protection;
                                }
                            }
                        }
                        if (bok)
                        {
                            this.GoToNextStep();
                        }
                        else
                        {
                            this.timer_sleep.Start();
                        }
                        break;
                    }
                case WaitForDSPReady.EndSuccess:
                    {
                        this.End(ErrorLog.SUCCESS);
                    }
                    break;
            }
        }
        /// <summary>
        /// base.End runs before the error handling. Timeout or ACKBUSY sends DEVICE_CONNECTIONERROR
        /// with the device's inconsistent state, but only when retstate.opcode is 0 and the
        /// production test UI is hidden.
        /// </summary>
        public override ErrorLog End(ErrorLog err)
        {
            base.End(err);

            switch (err)
            {
                case ErrorLog.SUCCESS:
                    break;
                case ErrorLog.STATEMACHINE_TIMEOUT:
                case ErrorLog.ACKBUSY:
                    {
                        if (this.retstate.opcode == 0 && !nucore.MainWin.ProductionTestUI_IsVisible)
                        {
                            nucore.DSPSendCommand(0, true, (int)Opcode.DEVICE_CONNECTIONERROR, (uint)0, 0, (int)device.Inconsistent, null, device);
                        }
                    }
                    break;
            }
            return ErrorLog.SUCCESS;
        }
        #endregion
        #region TIMER
        /// <summary>
        /// The timer is stopped and dropped on each tick, so a created instance fires no more than
        /// once.
        /// </summary>
        private void TimerRestart_Tick(object sender, EventArgs e)
        {
            if (this.timer_restart == null)
            {
                this.End(ErrorLog.STATEMACHINE_TIMEOUT);
            }
            else
            {
                this.timer_restart.Stop();
            }
            this.timer_restart = null;

            // If the state is still ReqPowerStatus, the fixed wait for older firmware has run out.
            // ReturnPowerStatus + 1 is 2, which is EndSuccess, so the machine ends with SUCCESS.
            // In any other state the tick ends it with a timeout.
            if (this.state == (int)WaitForDSPReady.ReqPowerStatus)
            {
                this.state = (int)WaitForDSPReady.ReturnPowerStatus + 1;
                this.Process();
            }
            else
            { 
                this.End(ErrorLog.STATEMACHINE_TIMEOUT);
            }
        }
        private void TimerSleep_Tick(object sender, EventArgs e)
        {
            if (this.timer_sleep == null)
            {
                this.End(ErrorLog.STATEMACHINE_TIMEOUT);
                return;
            }
            this.timer_sleep.Stop();
            // Going back to ReqPowerStatus sends a fresh request, so polling repeats every 500 ms
            // plus the reply time.
            this.state = (int)WaitForDSPReady.ReqPowerStatus;
            this.Process();
        }
        #endregion
    }
}
