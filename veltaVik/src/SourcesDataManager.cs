using System.Collections.Generic;
using System.IO;
using CommonDefLibrary;
using Shared;

namespace veltaVik
{
    public class SourcesDataManager
    {
        #region members

        private NUCoreApp nucore;
        private DeviceParams device;
        // one source per input pin and live memory, found by live memory and ID
        private List<SourceParams> sources_list;
        private SourceGeneralSettings general;

        #endregion

        #region costruttore
        public SourcesDataManager(NUCoreApp _nucore, DeviceParams _device)
        {
            nucore = _nucore;
            device = _device;
            sources_list = new List<SourceParams>();
            general = new SourceGeneralSettings();
        }
        #endregion

        #region functions

        public void InitParams()
        {
            general = new SourceGeneralSettings();
            sources_list.Clear();
            for (int lv = 0; lv < device.NumLiveMem; lv++)
                for (int i = 0; i < device.NumPinIn; i++)
                    sources_list.Add(new SourceParams(lv, i));
        }

        public SourceGeneralSettings GeneralSettings
        {
            get
            {
                return general;
            }
        }

        public void SaveInFile(System.IO.BinaryWriter bw, int manid)
        {
            int numpar = sources_list.Count;

            bw.Write(numpar);

            SourceGeneralSettings generalSettings = general;
            bw.Write(generalSettings.attack);
            bw.Write(generalSettings.release);
            bw.Write(generalSettings.threshold);

            foreach (SourceParams src in sources_list)
                src.SaveInFile(bw, manid);
        }

        public void LoadFromFile(BinaryReader br, int rev, int manid)
        {
            if (rev >= RevChange.SOURCESnMORE)
            {
                int numpar = br.ReadInt32();
                int nummaxch = CommonDef.NUMCHSW_MAX_DEPRECATED;

                if(rev < RevChange._32CHANNEL)
                {
                    nummaxch = 16;
                }

                if (rev < RevChange.SOURCEPARAMS_onZONE)
                {
                    // sono i general settings a livello 4 che mai + verranno utilizzate in quanto spostate in generalprm
                    // insieme a id e params general settings
                    for (int i = 0; i < 6; i++)
                    {
                        int dummy = br.ReadInt32();
                    }

                    // sono i nmuchmode a livello 4 che mai + verranno utilizzati in quanto spostato in generalprm
                    // insieme a id e prmpeakdisplay
                    for (int i = 0; i < 6; i++)
                    {
                        for (int ch = 0; ch < nummaxch; ch++)
                        {
                            int dummy2 = br.ReadInt32();
                        }
                    }
                }

                SourceGeneralSettings generalSettings = new SourceGeneralSettings();
                generalSettings.attack = br.ReadDouble();
                generalSettings.release = br.ReadDouble();
                generalSettings.threshold = br.ReadDouble();
                general = generalSettings;

                sources_list.Clear();
                for (int i = 0; i < numpar; i++)
                {
                    SourceParams src = new SourceParams(0, i);
                    src.LoadFromFile(br, rev, manid);
                    sources_list.Add(src);
                }
            }
            else
            {
                // in quanto i source sono gli ultimi da caricare e se ko
                // devono caricarsi i valori di default
                InitParams();
            }
        }

        public SourceParams GetParams(int lv, int ID)
        {
            return sources_list.Find(s => s.live == lv && s.ID == ID);
        }

        #endregion
    }

    
}
