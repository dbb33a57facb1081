using System;
using System.Collections.Generic;

namespace CommonDefLibrary
{
    // Manufacturer ids: the family in the high byte (compared as id & 0xFF00), variant flags in the low byte.
    public static class MANID
    {
        public const int UNDEFINED     = 0x0000;

        // variant flags (id & 0xFF)
        public const int isAUTOINIT    = 0x01;
        public const int isPERCEPTSW   = 0x02;

        public const int SOLNEREX      = 0x0100;
        public const int AUTOINIT      = SOLNEREX | isAUTOINIT;
        public const int WIZARDPERCEPT = SOLNEREX | isPERCEPTSW;
        public const int NORBERIA      = 0x0200;
        public const int TALROTOR      = 0x0300;
        public const int TELRETOR      = 0x0400;
        public const int ALLEVIK       = 0x0500;
        public const int GARDEZA       = 0x0600;
        public const int NORLEFEN      = 0x0700;
        public const int BRILATO       = 0x0800;
        public const int DEMO          = 0x0900;
        public const int DRASAVIK      = 0x0A00;
        public const int MELLALOR      = 0x0B00;
        public const int RASCHAUDIO    = 0x0C00;
        public const int WELLAVAN      = 0x0D00;
        public const int ZALRIRIO      = 0x0E00;

        // The manufacturers' passwords are not part of the sources: each id gets one that is made
        // when it is first asked for, and that nothing outside this process knows.
        private static readonly Dictionary<int, string> pswd = new Dictionary<int, string>();

        public static string GetManufacturerPswd(int id)
        {
            lock (pswd)
            {
                string value;
                if (!pswd.TryGetValue(id, out value))
                {
                    value = Guid.NewGuid().ToString("N");
                    pswd.Add(id, value);
                }
                return value;
            }
        }
    }
}
