/*
 * Base profile for a device manufacturer: its numeric ID, description, passwords, two lock
 * structures and a set of feature flags, all given defaults in the constructor that subclasses
 * then overwrite in their own constructors. Accessors expose these values, splitting id_whole into
 * high and low bytes for family and sub-product checks. When AdminSettingsManager reports its
 * settings loaded, WizardPerceptAvailable and GetLockFuncts ignore the manufacturer's own flag and
 * locks. Instance lazily creates one plain Manufacturer under a lock, not one of the subclasses.
 */
namespace Shared
{
	using CommonDefLibrary;
	using System.Collections.Generic;
	using System.Linq;
	/****************************************/
	/*Manufacturer information descriptions *
	/****************************************/
	public class Manufacturer
	{
		#region FIELD
		private static Manufacturer instance;

		/// <summary>
		/// The lock makes concurrent first calls create a single object, whose ID is
		/// MANID.UNDEFINED until id_whole is changed.
		/// </summary>
		public static Manufacturer Instance
		{
			get
			{
				lock (padlock)
				{
					if (instance == null)
					{
						instance = new Manufacturer();
					}
					return instance;
				}
			}
		}

		private static readonly object padlock = new object();

		public int id_whole;

		public string description;
		public bool bDemoVersion;

		// misc settings
		public bool bOldBroadcastGroup;

		// locked functions on DSP : this construct is used to decode infos from devices at runtime without static coding
		public LockStruct man_lock;

		// advanced mode
		public bool bUseAdvMode_forFunct; // advanced mode defines functionality of features in other tabs!

		// locked functionalities in GUI : this construct is used from GUI to known what user can see
		public LockFeatures lock_features;

		// passwords
		public string pswd_unlockdev;

		public string pswd_adminlvl;
		public ManResourcesInfo resources_data;
		public bool bMapsAvaliable;
		public bool bWizardPerceptAvaliable;
		public bool bVirtualBackPanelAvailable;
		public bool bUseAdminDevice;
		public bool bAdminUserManager;
		public bool bCanSetZoneType;
		public ManLogoIcon iconlogo_ID;

		#endregion FIELD

		#region CONSTRUCTOR

		public Manufacturer()
		{
			id_whole = MANID.UNDEFINED;
			description = "";

			// passwords
			pswd_unlockdev = MANID.GetManufacturerPswd(id_whole);
			pswd_adminlvl = pswd_unlockdev;

			// advanced mode
			bUseAdvMode_forFunct = false;

			// unlock resources
			lock_features = new LockFeatures();

			// misc settings
			bOldBroadcastGroup = false;

			// lock functionalities decoded at runtime from device info
			man_lock = new LockStruct();

			// resources available
			resources_data = new ManResourcesInfo();
			iconlogo_ID = ManLogoIcon.None;
			bDemoVersion = false;
			bMapsAvaliable = true;
			bWizardPerceptAvaliable = true;
			bVirtualBackPanelAvailable = false;
			bUseAdminDevice = false;
			bAdminUserManager = false;

			bCanSetZoneType = false;
		}
		#endregion CONSTRUCTOR

		#region ACCESSOR

		public int ID_Whole
		{
			get
			{
				return id_whole;
			}
			set
			{
				id_whole = value;
			}
		}

		public int ID_Family
		{
			get
			{
				// Keeps bits 8 to 15 in place without shifting: for id_whole 0x1234 this gives
				// 0x1200, and ID_SubProd gives 0x34.
				return (int)id_whole & 0xFF00;
			}
		}

		public int ID_SubProd
		{
			get
			{
				return (int)id_whole & 0xFF;
			}
		}

		public bool IsAutoInit
		{
			get
			{
				// True when the low byte of id_whole equals MANID.isAUTOINIT, whatever the high
				// byte holds.
				return (((int)id_whole & 0xFF) == (int)MANID.isAUTOINIT) ? true : false;
			}
		}

		public bool IsPerceptSW
		{
			get
			{
				return (((int)id_whole & 0xFF) == (int)MANID.isPERCEPTSW) ? true : false;
			}
		}

		public bool UseOldMultiCastGroup
		{
			get
			{
				return bOldBroadcastGroup;
			}
		}

		public char[] PSWDUnlockDev
		{
			get
			{
				// ToCharArray returns a new array on each call, so a caller can clear or change it
				// without touching the stored string.
				return pswd_unlockdev.ToCharArray();
			}
		}

		public char[] PSWDLvlAdmin
		{
			get
			{
				return pswd_adminlvl.ToCharArray();
			}
		}

		public bool IsUsedAdvMode_forFunct
		{
			get
			{
				return bUseAdvMode_forFunct;
			}
		}

		public bool MapsAvailable
		{
			get
			{
				return bMapsAvaliable;
			}
		}

		public bool WizardPerceptAvailable
		{
			get
			{
				// Loaded admin settings force true; otherwise the manufacturer's
				// bWizardPerceptAvaliable decides.
				return AdminSettingsManager.Instance != null && AdminSettingsManager.Instance.IsLoaded ?
				 true : bWizardPerceptAvaliable;
			}
		}

		public bool VirtualBackPanelAvailable
		{
			get
			{
				return bVirtualBackPanelAvailable;
			}
		}

		public bool IsDemoVersion
		{
			get
			{
				return bDemoVersion;
			}
		}

		public string Description
		{
			get
			{
				return description;
			}
		}

		public int IconLogoID
		{
			get
			{
				return (int)iconlogo_ID;
			}
		}

		public bool UseAdminDevice
		{
			get
			{
				return bUseAdminDevice;
			}
		}

		public bool HasAdminUserManager
		{
			get
			{
				return bAdminUserManager;
			}
		}

		public bool CanSetZoneType
		{
			get
			{
				return bCanSetZoneType;
			}
		}
		#endregion ACCESSOR

		#region DECODED DATA
		public uint GetSplashScreenID(bool bBigSize)
		{
			// Chooses the large splash ID only when bBigSize is true.
			return bBigSize == false ? resources_data.splash.ID_SPLASH : resources_data.splash.ID_SPLASH_BIG;
		}

		/// <summary>
		/// method to get the list of unlocked features on a given manufacturer configuration.
		/// </summary>
		/// <returns>the structure containing the visibility status of the features.</returns>
		public virtual LockStruct GetLockFuncts()
		{
			// With admin settings loaded, a newly constructed LockStruct is returned instead of
			// man_lock, so locks set by subclass constructors are not applied; otherwise the
			// man_lock object itself is returned, not a copy.
			return AdminSettingsManager.Instance != null && AdminSettingsManager.Instance.IsLoaded ?
				 new LockStruct() : man_lock;
		}

		#endregion DECODED DATA

		#region REGULAR METHODS

		public virtual string GetFolderName_Image()
		{
			return "Image";
		}

		public virtual string GetFolderName_Language()
		{
			return "Language";
		}

		public virtual string GetFolderName_Library()
		{
			return "Lib";
		}

		public virtual List<ApplicationTab> GetAdvLevelLockBlock(FWType fwtype)
		{
			List<ApplicationTab> tabs = new List<ApplicationTab>();
			return tabs;
		}

		#endregion REGULAR METHODS
	}
}
