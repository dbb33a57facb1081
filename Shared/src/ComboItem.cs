/*
 * Holds one selectable entry: a display label, an integer tag and an enabled flag.
 */
using System;

namespace Shared {
    public class ComboItem {
        public String label;
        public int tag;
        public bool bEnable;

        public ComboItem() {
            label = String.Empty;
            tag = 0;
            bEnable = true;
        }
        /// <summary>
        /// Overwrites all three fields from src, and a null src throws.
        /// </summary>
        public void CopyFrom(ComboItem src) {
            label = src.label;
            tag = src.tag;
            bEnable = src.bEnable;
        }
    } 
}
