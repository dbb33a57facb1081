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

        #endregion

        #region costruttore
        public SourcesDataManager(NUCoreApp _nucore, DeviceParams _device)
        {
            nucore = _nucore;
            device = _device;
        }
        #endregion

        #region functions

        public void InitParams()
        {}

        public SourceGeneralSettings GeneralSettings
        {
            get
            {
                return null;
            }
        }

        public void SaveInFile(System.IO.BinaryWriter bw, int manid)
        {
            int numpar = 0;

            bw.Write(numpar);

            SourceGeneralSettings generalSettings = new SourceGeneralSettings();
            bw.Write(generalSettings.attack);
            bw.Write(generalSettings.release);
            bw.Write(generalSettings.threshold);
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
            return null;
        }

        #endregion
    }

    
}
