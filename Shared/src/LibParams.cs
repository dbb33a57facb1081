/*
 * Holds library values as plain public fields, with -1 marking unset for the integer fields.
 * CopyFrom copies member by member, gives the copy its own list and reuses its existing RangeVal
 * and StepVal objects.
 */
using System.Collections.Generic;

namespace Shared
{
    // product-library value read from the element XML (LibraryElement.ReadLibParams);
    // flag: -1 = not available, otherwise the channel that holds the values
    public class LibParams
    {
        public int flag = -1;
        public RangeVal range = new RangeVal();
        public StepVal step = new StepVal();
        public List<double> list = new List<double>();
        public int bUseList = -1;
        public int UMsec = -1;

        public void CopyFrom(LibParams src)
        {
            flag = src.flag;
            // Copies into this object's own RangeVal rather than sharing the source's.
            range.CopyFrom(src.range);
            step.CopyFrom(src.step);
            // Builds a new list, so later edits of either list leave the other unchanged.
            list = new List<double>(src.list);
            bUseList = src.bUseList;
            UMsec = src.UMsec;
        }
    }

    public class RangeVal
    {
        public double min;
        public double max;
        public double range;

        public void CopyFrom(RangeVal src)
        {
            min = src.min;
            max = src.max;
            range = src.range;
        }
    }

    public class StepVal
    {
        public double step;
        public bool bLinear;

        public void CopyFrom(StepVal src)
        {
            step = src.step;
            bLinear = src.bLinear;
        }
    }

    public class SignalParams
    {
        public int flag = -1;
        public bool bMustDisable;
    }

    public class FloatParams
    {
        public int flag = -1;
        public double val;
    }
}
