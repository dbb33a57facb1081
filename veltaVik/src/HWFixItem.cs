/*
 * One hardware fix of a board family as the database lists it: its name and the bit of the board's
 * hardware-fix revision that tells whether it is applied.
 */
namespace veltaVik
{
    public class HWFixItem
    {
        public string name;
        public int bit;

        public HWFixItem(string _name, int _bit)
        {
            name = _name;
            bit = _bit;
        }
    }
}
