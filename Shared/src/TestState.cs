/*
 * Manufacturing test states and test kinds, each member carrying a Description attribute with its
 * display text.
 */
using System;
using System.ComponentModel;

namespace Shared
{
    /// <summary>
    /// Manufacturing configuration test state.
    /// </summary>
    public enum ManTestState
    {
        [Description("TEST TO DO")]
        ToDo,

        [Description("TEST IN PROGRESS")]
        Progress,

        [Description("TEST DONE")]
        Done,

        [Description("TEST ERROR")]
        Error,
    }

    /// <summary>
    /// Manufacturing configuration test types.
    /// </summary>
    public enum ManTestType
    {
        /// <summary>
        /// Nope is 0, so a default ManTestType means no test.
        /// </summary>
        [Description("NO TEST")]
        Nope,

        [Description("Test 1 - LED")]
        LED,

        [Description("Test 2 - DSP finalize")]
        Finalize,

        [Description("Test 3 - F/W update")]
        Update,
        
        [Description("Test Standby")]
        Standby,

        [Description("FINE TUNING")]
        FineTuning,

        [Description("SPEAKER S/N")]
        SpeakerSN,
        
        /// <summary>
        /// Description numbering skips other members, so AirLeakage is Test 4 though it comes after
        /// Test 3 by several positions.
        /// </summary>
        [Description("Test 4 - AIR LEAKAGE")]
        AirLeakage,
    }
}
