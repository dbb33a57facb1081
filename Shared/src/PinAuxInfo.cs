/*
 * Keeps two public integer fields that the constructor sets to the unset value through Reset.
 */
using System;
namespace Shared
{
    public class PinAuxInfo
    {
        public Int32 IDtype;
        public Int32 ch;

        public PinAuxInfo() { Reset(); }

        public void Reset()
        {
            IDtype = -1;
            ch = -1;
        }

        /// <summary>
        /// Overwrites both fields with src's values, so a null src throws a NullReferenceException.
        /// </summary>
        public void Copy(PinAuxInfo src)
        {
            IDtype = src.IDtype;
            ch = src.ch;
        }
    }
}
