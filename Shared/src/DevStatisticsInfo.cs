/*
 * Holds power-on counts, on and DSP times, temperatures and per-session usage statistics for a
 * device, and writes them to or reads them from a binary stream. SaveInFile writes a fixed
 * sequence of 32-bit integers, with each session's own data in between. LoadFromFile reads that
 * sequence back, and how much it reads depends on the rev argument compared against revision
 * thresholds from CommonDef. CreateRandomValue fills every field with random values in small
 * ranges.
 */
using System;
using System.Collections.Generic;
using CommonDefLibrary;
using System.IO;

namespace Shared
{
    public class DevStatisticsInfo
    {
        //general statistics
        public int nPowerOn;
        public int timeTotOn;
        public int timeTotDspOn;
        public int timeCurrOn;
        public int timeCurrDspOn;
        public int timeMaxOn;
        public int timeMaxDspOn;
        public int tempCurr;
        public int tempMax;

        //detail statistics
        public int nWakeUp;
        public int nSes;
        public DevStatisticsSessionInfo[] session;
        /// <summary>
        /// Nine entries. LoadFromFile reads into this existing array, so it must keep a length of
        /// nine.
        /// </summary>
        public int[] solnerex_pot;

        public DevStatisticsInfo()
        {
            Reset();
        }

        private void Reset()
        {
            //general statistics
            nPowerOn = 0;
            timeTotOn = 0;
            timeTotDspOn = 0;
            timeCurrOn = 0;
            timeCurrDspOn = 0;
            timeMaxOn = 0;
            timeMaxDspOn = 0;
            tempCurr = 0;
            tempMax = 0;

            //detail statistics
            nWakeUp = 0;
            nSes = 0;
            // With nSes at 0, a null session array is consistent, since SaveInFile only indexes it
            // for i below nSes.
            session = null;
            solnerex_pot = new int[9];
        }

        public void CreateRandomValue()
        {
            Random rand = new Random();

            //general statistics
            nPowerOn = (int)(rand.NextDouble() * 100.0);
            timeTotOn = (int)(rand.NextDouble() * 100.0);
            timeTotDspOn = (int)(rand.NextDouble() * 100.0);
            timeCurrOn = (int)(rand.NextDouble() * 100.0);
            timeCurrDspOn = (int)(rand.NextDouble() * 100.0);
            timeMaxOn = (int)(rand.NextDouble() * 100.0);
            timeMaxDspOn = (int)(rand.NextDouble() * 100.0);
            tempCurr = (int)(rand.NextDouble() * 100.0);
            tempMax = (int)(rand.NextDouble() * 100.0);

            //detail statistics
            nWakeUp = (int)(rand.NextDouble() * 100.0);
            // The session count is 0 to 19 (0.999 times 20 is 19.98, truncated to 19). The
            // solnerex_pot entries below are 0 to 2.
            nSes = (int)(rand.NextDouble() * 20.0);
            session = new DevStatisticsSessionInfo[nSes];
            for (int i = 0; i < nSes; i++)
            {
                session[i] = new DevStatisticsSessionInfo();
                session[i].CreateRandomValue();
            }
            solnerex_pot = new int[9];
            for (int i = 0; i < 9; i++)
                solnerex_pot[i] = (int)(rand.NextDouble() * 3);
        }

        public void SaveInFile(System.IO.BinaryWriter bw)
        {
            //general statistics
            bw.Write(nPowerOn);
            bw.Write(timeTotOn);
            bw.Write(timeTotDspOn);
            bw.Write(timeCurrOn);
            bw.Write(timeCurrDspOn);
            bw.Write(timeMaxOn);
            bw.Write(timeMaxDspOn);
            bw.Write(tempCurr);
            bw.Write(tempMax);

            //detail statistics 
            bw.Write(nWakeUp);
            // The count is written before the sessions so a reader knows how many records follow.
            // The session array must hold at least nSes entries.
            bw.Write(nSes);
            for (int i = 0; i < nSes; i++)
                session[i].SaveInFile(bw);

            for (int i = 0; i < 9; i++)
                bw.Write(solnerex_pot[i]);
        }

        public bool LoadFromFile(int rev, System.IO.BinaryReader br)
        {
            // Streams older than the LOGSTATISTICS revision carry no statistics. The object is
            // reset, nothing is read from the stream, and false is returned.
            if (rev < CommonDef.GetFWRevChange(RevChange.LOGSTATISTICS))
            {
                Reset();
                return false;
            }
            //general statistics
            this.nPowerOn = br.ReadInt32();
            this.timeTotOn = br.ReadInt32();
            this.timeTotDspOn = br.ReadInt32();
            this.timeCurrOn = br.ReadInt32();
            this.timeCurrDspOn = br.ReadInt32();
            this.timeMaxOn = br.ReadInt32();
            this.timeMaxDspOn = br.ReadInt32();
            this.tempCurr = br.ReadInt32();
            this.tempMax = br.ReadInt32();

            // Between LOGSTATISTICS and NEWDEVICESTATS only the nine general values are read, and
            // the detail fields keep whatever they held before.
            if (rev >= CommonDef.GetFWRevChange(RevChange.NEWDEVICESTATS))
            {
                //detail statistics
                this.nWakeUp = br.ReadInt32();
                int nSesRead = br.ReadInt32();
                if (nSesRead < 0)
                    throw new InvalidDataException("Invalid session count in statistics data.");
                // Sessions are collected in a list, and the session array is replaced only after
                // every record has been read.
                List<DevStatisticsSessionInfo> sessions = new List<DevStatisticsSessionInfo>();
                for (int i = 0; i < nSesRead; i++)
                {
                    DevStatisticsSessionInfo ses = new DevStatisticsSessionInfo();
                    ses.LoadFromFile(rev, br);
                    sessions.Add(ses);
                }
                this.session = sessions.ToArray();
                this.nSes = nSesRead;
                for (int i = 0; i < 9; i++)
                    solnerex_pot[i] = br.ReadInt32();
            }
            return true;
        }
    }
}
