/*
 * Holds an enable flag and two DebugDevType values, which start disabled with both types set to
 * Int.
 */
namespace Shared {
    public class DebugDevInfo {
        public bool bEnable;
        public DebugDevType type1;
        public DebugDevType type2;

        public DebugDevInfo() {
            bEnable = false;
            type1 = DebugDevType.Int;
            type2 = DebugDevType.Int;
        }
    }
}
