/*
 * Plain data holders for an element mode and its channels. A mode keeps an ID, a name that starts
 * empty and a channel list. Each channel kind gets the channel number and disabled flag from the
 * base class and adds its own settings. Every object-typed field is created with its owner, so
 * none is null right after construction.
 */
using System.Collections.Generic;

namespace Shared
{
    // one mode of a product-library element (LibraryElement.mode) with its channels
    public class ElementModeParams
    {
        public int ID;
        public string name = string.Empty;
        /// <summary>
        /// Typed as the base class, so one list can hold any of the four derived kinds; reaching
        /// their own fields needs a cast.
        /// </summary>
        public List<ElementChannelParams> channel = new List<ElementChannelParams>();
    }

    public class ElementChannelParams
    {
        public int ch;
        public bool isDisabled;
    }

    public class AmplifierChannelParams : ElementChannelParams
    {
        public LibParams temp = new LibParams();
        public LibParams curr = new LibParams();
        public LibParams volt = new LibParams();
        public LibParams power = new LibParams();
        public SignalParams clip = new SignalParams();
        public SignalParams prot = new SignalParams();
        public SignalParams overcurr = new SignalParams();
        public SignalParams overtemp = new SignalParams();
        /// <summary>
        /// Integer settings here and in the other channel classes start at -1 rather than 0.
        /// </summary>
        public int mute = -1;
        public int sleep = -1;
        public int enable = -1;
        public FloatParams gain = new FloatParams();
        public FloatParams impedance = new FloatParams();
    }

    public class PreMicChannelParams : ElementChannelParams
    {
        public int phantom = -1;
        public int phred = -1;
        public LibParams phgain = new LibParams();
    }

    public class ADCChannelParams : ElementChannelParams
    {
        /// <summary>
        /// With no initializer, type takes the default CodecChType value.
        /// </summary>
        public CodecChType type;
        public int spdif = -1;
        public int lineboost = -1;
        public int balunbal = -1;
        public LibParams gain = new LibParams();
        public int phantom_deprecated = -1;
        public int phred_deprecated = -1;
        public LibParams phgain_deprecated = new LibParams();
    }

    public class DACChannelParams : ElementChannelParams
    {
        public CodecChType type;
        public int spdif = -1;
        public int balunbal = -1;
        public LibParams gain = new LibParams();
    }
}
