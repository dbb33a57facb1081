/*
 * Manufacturer profile for MANID.NORBERIA that selects the VW logo, turns on advanced mode for
 * functions, uses the old broadcast group and marks wizard percept unavailable. It fills both lock
 * structures and overrides GetAdvLevelLockBlock to name the tabs locked at advanced level.
 */
namespace Shared
{
    using CommonDefLibrary;
    using System.Collections.Generic;

    public class Man_Norberia : Manufacturer
    {
        public Man_Norberia()
            : base()
        {
            id_whole = MANID.NORBERIA;

            description = "Norberia";

            // passwords
            pswd_unlockdev = MANID.GetManufacturerPswd(id_whole);
            pswd_adminlvl = pswd_unlockdev;

            iconlogo_ID = ManLogoIcon.VW;

            // advanced mode
            bUseAdvMode_forFunct = true;

            // old multicast address structure
            bOldBroadcastGroup = true;

            // no percept
            bWizardPerceptAvaliable = false;

            //DSP LOCK FEATURES (for NOT patched HOST commands posts)
            man_lock.features.samplerateChange = LockType.FullLocked; // no funct avail
            man_lock.blocks.perceptout = LockType.FullLocked; // no blk avail

            //GUI LOCK FEATURES (for patched HOST commands posts) - it is better to have a field in the constructor rather than override the property
            lock_features = new LockFeatures();
            lock_features.pinEnable = LockType.FullLocked;
            lock_features.mixerConnection = LockType.FullLocked;
            lock_features.xoInConnection = LockType.FullLocked;
            lock_features.xoOutConnection = LockType.FullLocked;

            lock_features.saveFileSetup = LockType.FullLocked;
            lock_features.limiterHW = LockType.FullLocked;
            lock_features.ampliConfig = LockType.FullLocked;
        }
        /// <summary>
        /// Builds a new list on each call, so callers may modify it freely. The 13 tabs listed
        /// first apply to every firmware type, and FWType.DEVICE adds five more for 18 in all; any
        /// other type gets 13.
        /// </summary>
        public override List<ApplicationTab> GetAdvLevelLockBlock(FWType fwtype)
        {
            List<ApplicationTab> tabs = new List<ApplicationTab>();
            tabs.Add(ApplicationTab.pinEnable);
            tabs.Add(ApplicationTab.mixerTop);
            tabs.Add(ApplicationTab.mixerApply);
            tabs.Add(ApplicationTab.mixerEQ);
            tabs.Add(ApplicationTab.eqArray);
            tabs.Add(ApplicationTab.pinShading);
            tabs.Add(ApplicationTab.eqRoomMap);
            tabs.Add(ApplicationTab.timeDelayDly);
            tabs.Add(ApplicationTab.timeDelayRTZ);
            tabs.Add(ApplicationTab.timeDelayTAlign);
            tabs.Add(ApplicationTab.fieldsMixer);
            tabs.Add(ApplicationTab.fieldsGraph);
            tabs.Add(ApplicationTab.zoneWaitingDelay);

            if (fwtype == FWType.DEVICE)
            {
                tabs.Add(ApplicationTab.moduleManagement);
                tabs.Add(ApplicationTab.ampliConfig);
                tabs.Add(ApplicationTab.limitersHW);
                tabs.Add(ApplicationTab.setBack);
                tabs.Add(ApplicationTab.zoneWrapProcessingTowerTop);
            }
            return tabs;
        }
    }
}
