/*
 * Runs an input/output self-test: the start command is sent with the input and output pin lists,
 * and the machine parks in WaitRecEnd until an outside step moves it on. It then requests one test
 * report per entry of pin_in, indexed from 0, and collects copies of the replies in report for the
 * caller to read. With an empty pin_in, no report is requested.
 */
using System.Collections.Generic;
using CommonDefLibrary;
using Shared;

namespace veltaVik.DataManager.StateMachine
{
    /// <summary>
    /// The input/output diagnostics: the device records its test paths; when the keep-alive tells
    /// that the recording ended (StateMachine_IODiagnostics_RecEnd), the report of every path is
    /// read.
    /// </summary>
    public class StateMachine_IODiagnostics : StateMachineManager
    {
        private enum IODiagnostics
        {
            StartRec,
            ReturnStartRec,
            WaitRecEnd,
            ReqReport,
            ReturnReport,
            EndSuccess,
            NumState
        }

        /// <summary>
        /// Held as passed, not copied; only the count of pin_in drives the report loop.
        /// </summary>
        private List<int> pin_in;
        private List<int> pin_out;
        /// <summary>
        /// One entry per non-null reply, in request order, so it can hold fewer entries than
        /// pin_in.
        /// </summary>
        public List<byte[]> report;

        public StateMachine_IODiagnostics(NUCoreApp obj, DeviceParams dev, uint _opcode) : base(obj, dev, _opcode)
        {
        }

        public ErrorLog Init(List<int> _pin_in, List<int> _pin_out, StateMachineReturnState _state)
        {
            Init(null, _state, 60000);
            pin_in = _pin_in;
            pin_out = _pin_out;
            report = new List<byte[]>();
            idx_i = 0;
            Process();
            return ErrorLog.SUCCESS;
        }

        public override void Process(byte[] rcvd = null, int len = 0)
        {
            switch ((IODiagnostics)state)
            {
                case IODiagnostics.StartRec:
                    {
                        byte[] msg; int len_send, len_rcvd; PayloadVerMan ver;
                        // The payload version comes back from the message factory and is used for
                        // this send, whereas the report requests use Standard.
                        MsgFactory.Create_StartAutoTest(device.Protocol, device.FWRevision, device.count_msg, pin_in, pin_out, null, false, out msg, out len_send, out len_rcvd, out ver);
                        nucore.EnqueueMsg(device, opcode, ver, msg, len_send, len_rcvd, device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg));
                    }
                    break;

                case IODiagnostics.ReturnStartRec:
                    // the keep-alive flag bDiagnosticsRecEnd moves on to WaitRecEnd's next step
                    state = (int)IODiagnostics.WaitRecEnd;
                    break;

                case IODiagnostics.WaitRecEnd:
                    break;

                // Example: with three input pins, reports 0, 1 and 2 are requested in turn, and at
                // idx_i 3 the machine ends.
                case IODiagnostics.ReqReport:
                    if (idx_i >= pin_in.Count)
                    {
                        state = (int)IODiagnostics.EndSuccess;
                        Process();
                        break;
                    }
                    {
                        byte[] msg; int len_send, len_rcvd;
                        MsgFactory.Create_GetTestReport(idx_i, out msg, out len_send, out len_rcvd);
                        nucore.EnqueueMsg(device, opcode, PayloadVerMan.Standard, msg, len_send, len_rcvd, device.IDaddr,
                                          new AsyncModeMan(device.devinfo.async.bAllMsg, device.devinfo.async.bMultiPkg));
                    }
                    break;

                case IODiagnostics.ReturnReport:
                    if (rcvd != null)
                        report.Add((byte[])rcvd.Clone());
                    idx_i++;
                    state = (int)IODiagnostics.ReqReport;
                    Process();
                    break;

                case IODiagnostics.EndSuccess:
                    End(ErrorLog.SUCCESS);
                    break;
            }
        }

        /// <summary>
        /// Index of the next report to request; Init resets it to 0.
        /// </summary>
        private int idx_i;
    }
}
