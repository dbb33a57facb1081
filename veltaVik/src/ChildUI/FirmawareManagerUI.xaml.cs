/*
 * Shows a firmware update grid of devices and starts checks, updates and rescue-mode recovery for
 * the selected one. UpdateDeviceList merges the application's device list into DevList, keyed by
 * serial number. The UpdateGUI_on* and NotifyWaitBar methods are called from outside to push
 * status and progress into the matching rows. The buttons first ask for a serial number check, and
 * ContinueAfterCheckSN then runs the actual update. Serial numbers of devices that got an update
 * are kept until the window closes, and closing either re-initialises those devices or, after a
 * recovery, starts a discovery.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using veltaVik.ChildUI;
using CommonDefLibrary;
using Shared;

namespace veltaVik.ChildUI
{
	public partial class FirmawareManagerUI : GenericChildUI, System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Set around selection changes made in code, so that the grid's SelectionChanged,
		/// double-click and menu handlers return early instead of treating them as user actions.
		/// </summary>
		private bool bSuppressListNotifications;
		/// <summary>
		/// Row captured when the context menu opens; the Check firmware item acts on this row, not
		/// on CurrDevice.
		/// </summary>
		private UpdFwElemInfo device_menu;
		/// <summary>
		/// Serial numbers of devices that had a firmware update started in this session, with no
		/// duplicates; BTN_close_Click re-initialises each of them.
		/// </summary>
		private List<ulong> device_tosync;
		/// <summary>
		/// Set by DoRecoveryProcedure; while true, closing runs a discovery instead of
		/// re-initialising the devices in device_tosync, then clears the flag.
		/// </summary>
		private bool bRecoveryProc;
		private ObservableCollection<UpdFwElemInfo> dev_list;

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, e);
		}

		/// <summary>
		/// The setter raises PropertyChanged so the grid's ItemsSource binding picks up a replaced
		/// collection; adding or removing rows is reported by the ObservableCollection itself.
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<UpdFwElemInfo> DevList
		{
			get { return this.dev_list; }
			set
			{
				this.dev_list = value;
				OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("DevList"));
			}
		}

		/// <summary>
		/// Labels are loaded from the language table here; the Model column and Close button keep
		/// their fixed XAML headers.
		/// </summary>
		public FirmawareManagerUI() : base(null, null, ChildUIID.UPDATEFIRMWAREMANUI)
		{
			App thisApp = Application.Current as App;

			this.InitializeComponent();


			this.DevList = new ObservableCollection<UpdFwElemInfo>();
			this.device_tosync = new List<UInt64>();

			this.BTN_updfw.Content = thisApp.nucore.lang.GetLabel(LabelID.label_update);
			this.BTN_loadfile.Content = thisApp.nucore.lang.GetLabel(LabelID.label_load_file);
			this.COL_name.Header = thisApp.nucore.lang.GetLabel(LabelID.label_name);
			this.COL_fwver.Header = thisApp.nucore.lang.GetLabel(LabelID.label_fw_version);
			this.COL_statusstr.Header = thisApp.nucore.lang.GetLabel(LabelID.label_spk_status);
			this.COL_ledstatus.Header = thisApp.nucore.lang.GetLabel(LabelID.label_led);
		}

		public override void ShowWnd()
		{
			base.ShowWnd();

			// Each showing of the window starts with an empty sync list, so only devices updated
			// during this showing are re-initialised on close.
			this.device_tosync.Clear();
		}

		public override void UpdateUI()
		{
			base.UpdateUI();

			UpdateDeviceList();
		}

		private void EnableControl(bool bEnable)
		{
			this.BTN_updfw.IsEnabled = bEnable;
			this.BTN_loadfile.IsEnabled = bEnable;
		}

		/// <summary>
		/// Load file is always enabled, while Update is disabled as long as this row's status is
		/// updating.
		/// </summary>
		private void EnableControl(UpdFwElemInfo elem)
		{
			this.BTN_loadfile.IsEnabled = true;
			this.BTN_updfw.IsEnabled = (elem.Status != UpdFwElemInfo.StatusStringEnum.updating);
		}

		/// <summary>
		/// Handles the two values the buttons pass to CheckForSpeakerSNOnDatabase; any other value
		/// does nothing.
		/// </summary>
		public void ContinueAfterCheckSN(ContinueAfterCheckEnum op)
		{
			if (op == ContinueAfterCheckEnum.UpdFW_fromFile)
			{
				this.DoUpdFW_fromFile();
			}
			else if (op == ContinueAfterCheckEnum.UpdFW_fromNetwork)
			{
				this.DoUpdFW_fromNetwork();
			}
		}

		/// <summary>
		/// Does not update directly: the serial number check runs first and the update follows
		/// through ContinueAfterCheckSN.
		/// </summary>
		private void BTN_updfw_Click(object sender, RoutedEventArgs e)
		{
			App thisApp = Application.Current as App;

			if (this.CurrDevice == null) return;
			if (this.CurrDevice.IsFake) return;

			thisApp.nucore.CheckForSpeakerSNOnDatabase(this.CurrDevice, ContinueAfterCheckEnum.UpdFW_fromNetwork);
		}

		private void DoUpdFW_fromNetwork()
		{
			App thisApp = Application.Current as App;

			if (this.CurrDevice == null) return;
			if (this.CurrDevice.IsFake) return;

			// The first call only checks for a new version; the path it leaves in CurrFWPath
			// decides the branch below.
			thisApp.nucore.CheckNewFWVersion(this.CurrDevice, true, false);

			bool bRes = false;

			// When no firmware path was set, only new parameters are sent (or the offline
			// FileRemoved action is queued); otherwise a second call downloads the file and that
			// path is flashed.
			if (this.CurrDevice.CurrFWPath == String.Empty)
			{
				bRes = true;
			}
			else
			{
				thisApp.nucore.CheckNewFWVersion(this.CurrDevice, false, true);
			}
			
			// The device is recorded before the connection state is checked, so it is
			// re-synchronised on close even when it first has to connect.
			if (!device_tosync.Contains(this.CurrDevice.SN)) device_tosync.Add(this.CurrDevice.SN);

			if (this.CurrDevice.IsConnected)
			{
				if (bRes)
				{
					thisApp.nucore.UpdateFWMan_SendNewParams(this.CurrDevice, false);
				}
				else
				{
					thisApp.nucore.UpdateFirmware(thisApp.nucore.MainWin, this.CurrDevice, null, this.CurrDevice.CurrFWPath);
				}
			}
			else
			{
				// Offline devices are connected first and the matching update action is run after
				// the connection.
				thisApp.nucore.ConnectAndThen(this.CurrDevice, bRes ? ConnectAndThenEnum.SendParams : ConnectAndThenEnum.UpdateFW_Online);
			}
		}

		private void BTN_loadfile_Click(object sender, RoutedEventArgs e)
		{
			App thisApp = Application.Current as App;

			if (this.CurrDevice == null) return;
			if (this.CurrDevice.IsFake) return;

			thisApp.nucore.CheckForSpeakerSNOnDatabase(this.CurrDevice, ContinueAfterCheckEnum.UpdFW_fromFile);
		}

		private void DoUpdFW_fromFile()
		{
			App thisApp = Application.Current as App;

			if (this.CurrDevice == null) return;
			if (this.CurrDevice.IsFake) return;

			if (!device_tosync.Contains(this.CurrDevice.SN)) device_tosync.Add(this.CurrDevice.SN);

			if (this.CurrDevice.IsConnected)
			{
				// Passing null for the file path leaves the choice of firmware file to
				// UpdateFirmware, with this window as owner.
				thisApp.nucore.UpdateFirmware(System.Windows.Window.GetWindow(this), this.CurrDevice, null, null);
			}
			else
			{
				thisApp.nucore.ConnectAndThen(this.CurrDevice, ConnectAndThenEnum.UpdateFW_Offline);
            }
        }

		private void BTN_close_Click(object sender, RoutedEventArgs e)
		{
			App thisApp = Application.Current as App;
			MessageBoxResult msgbutton = MessageBoxResult.Yes;

			// Asks for confirmation only while some row is updating; otherwise msgbutton stays Yes
			// and the window closes at once.
			if (this.IsUpdatingDevice())
			{
				msgbutton = thisApp.nucore.MainWin.ShowMessageBox(System.Windows.Window.GetWindow(this), MessageBoxType.Warning, MessageBoxButton.YesNo, thisApp.nucore.lang.GetMsg(MsgID.msg_resetting_device_wrn), null, DontShowEnum.NONE, null);
			}

			if (msgbutton == MessageBoxResult.Yes)
			{
				if (this.bRecoveryProc)
				{
					this.bRecoveryProc = false;
					thisApp.nucore.MainWin.DoDiscoveryButton();
				}
				else
				{
					foreach (UInt64 iter in device_tosync)
					{
						DeviceParams dev = thisApp.nucore.GetDeviceFromSN(iter, null);
						// Restarts the initial information state machine for each device whose
						// firmware was touched, so its parameters are read again after the update;
						// one still identified or read after its update is already read again.
						if (!dev.ThereIsAtLeastOneActiveStateMachine())
							dev.StateMachine_GetInitInfo_Init(false, false, false, 0, 0, 0, null);
					}
				}
				Close();
			}
		}

		private void MENU_Grid_CheckFW_Click(object sender, RoutedEventArgs e)
		{
			if (this.bSuppressListNotifications) return;
			if (this.device_menu == null) return;

			(Application.Current as App).nucore.CheckNewFWVersion(this.device_menu.device, true, true);
		}

		private void MENU_Grid_Opening(object sender, Telerik.Windows.RadRoutedEventArgs e)
		{
			if (this.CurrDevice == null) return;
			if (this.CurrDevice.IsFake) return;

			// The menu is rebuilt on every opening with one item, and the clicked row is made
			// current so the selection follows the right-click.
			Telerik.Windows.Controls.RadContextMenu menu = (Telerik.Windows.Controls.RadContextMenu)sender;
			Telerik.Windows.Controls.GridView.GridViewRow row = menu.GetClickedElement<Telerik.Windows.Controls.GridView.GridViewRow>();
			App thisApp = Application.Current as App;

			// Cleared first so a menu opened on empty space cannot act on the row from a previous
			// opening.
			this.device_menu = null;

			if (row != null && !this.CurrDevice.IsInRescueMode)
			{
				row.IsSelected = row.IsCurrent = true;
				Telerik.Windows.Controls.GridView.GridViewCell cell = menu.GetClickedElement<Telerik.Windows.Controls.GridView.GridViewCell>();
				if (cell != null)
				{
					UpdFwElemInfo row_item = cell.DataContext as UpdFwElemInfo;
					this.device_menu = row_item;

					cell.IsCurrent = true;

					this.MENU_Grid.Items.Clear();

					Telerik.Windows.Controls.RadMenuItem menuitem_isconnected_detail = new Telerik.Windows.Controls.RadMenuItem();

					menuitem_isconnected_detail.Name = "MENU_Grid_CheckFW";
					menuitem_isconnected_detail.Header = thisApp.nucore.lang.GetLabel(LabelID.label_check_firmware_label);
					menuitem_isconnected_detail.Click += new Telerik.Windows.RadRoutedEventHandler(this.MENU_Grid_CheckFW_Click);
					this.MENU_Grid.Items.Add(menuitem_isconnected_detail);
				}
			}
			else
			{
				// No row clicked, or the current device in rescue mode: the menu is kept closed.
				menu.IsOpen = false;
			}
		}

		private void GRID_device_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (this.bSuppressListNotifications) return;
			if (this.CurrDevice == null) return;
			if (this.CurrDevice.IsFake) return;

			// A double-click is ignored while any row is updating.
			foreach (UpdFwElemInfo elem in this.DevList)
			{
				if (elem.Status == UpdFwElemInfo.StatusStringEnum.updating) return;
			}

			(Application.Current as App).nucore.CheckforIncompleteUpdate(this.CurrDevice);
		}

		private void GRID_device_SelectionChanged(object sender, SelectionChangeEventArgs e)
		{
			if (this.bSuppressListNotifications) return;
			App thisApp = (Application.Current as App);

			// While any row is updating, the user's selection is reverted to the current device's
			// row and the device does not change.
			foreach (UpdFwElemInfo elem in this.DevList)
			{
				if (elem.Status == UpdFwElemInfo.StatusStringEnum.updating)
				{
					this.UpdateGUI_onSetCurrDevice(false);
					return;
				}
			}

			if (e.AddedItems.Count > 0)
			{
				UpdFwElemInfo row_item = e.AddedItems[0] as UpdFwElemInfo;
				if (row_item != null)
				{
					// The device is looked up again by the row's serial number, so CurrDevice is
					// the object in the application's device list.
					DeviceParams dev = thisApp.nucore.GetDeviceFromSN((e.AddedItems[0] as UpdFwElemInfo).SN, null);
					thisApp.nucore.CheckforIncompleteUpdate(dev);
					this.CurrDevice = dev;
					this.EnableControl(row_item);
				}
			}
			this.UpdateGUI_onSetCurrDevice(false);
		}

		// MENU
		private void DoDownload(bool bOnlyCheck)
		{
			if (this.device_menu == null) return;
			(Application.Current as App).nucore.CheckNewFWVersion(this.device_menu.device, bOnlyCheck, !bOnlyCheck);
		}

		private void DoDownload(System.Windows.RoutedEventArgs e, bool bCheckColName)
		{
			System.Windows.FrameworkElement feSource = (e.OriginalSource as System.Windows.FrameworkElement);
			if (feSource != null)
			{
				Telerik.Windows.Controls.GridView.GridViewCell cell = feSource.ParentOfType<Telerik.Windows.Controls.GridView.GridViewCell>();
				if (cell != null)
				{
					if (bCheckColName == false || (bCheckColName == true && cell.DataContext is UpdFwElemInfo && cell.Column.Name == this.COL_statusstr.Name))
					{
						if ((cell.DataContext as UpdFwElemInfo).Status == UpdFwElemInfo.StatusStringEnum.upd_available)
						{
							(Application.Current as App).nucore.CheckNewFWVersion((cell.DataContext as UpdFwElemInfo).device, false, true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies the progress state of one device's wait bar into its row; only the first row with
		/// the same serial number is changed.
		/// </summary>
		public void NotifyWaitBar(DeviceParams dev, WaitingParamsInterface src)
		{
			foreach (UpdFwElemInfo elem in this.DevList)
			{
				if (elem.SN == dev.SN)
				{
					elem.waitbar.IsEnabled = src.IsEnabled;
					elem.waitbar.TotPhase = src.TotPhase;
					elem.waitbar.CurrPhase = src.CurrPhase;
					elem.waitbar.IsWaitBar = src.IsWaitBar;
					elem.waitbar.IsMarquee = src.IsMarquee;
					elem.waitbar.Value = src.Value;

					break;
				}
			}
		}

		/// <summary>
		/// Rows are matched to devices by serial number: an existing row is refreshed in place, so
		/// its status and wait bar survive, and a missing one is created.
		/// </summary>
		public void UpdateDeviceList()
		{
			App thisApp = (Application.Current as App);
			bool bFoundCurr = false;
			List<UInt64> found = new List<ulong>();

			foreach (DeviceParams dev in thisApp.nucore.devices_list)
			{
				// Only real devices, devices in rescue mode and devices waiting for an update are
				// listed; all others count as not found and their rows are removed below.
				if (dev.IsReal || dev.IsInRescueMode || dev.IsInNeedUpdateState)
				{
					UpdFwElemInfo device_row = null;

					foreach (UpdFwElemInfo elem in this.DevList)
					{
						if (elem.SN == dev.SN)
						{
							elem.ID = dev.IDaddr;
							elem.Name = dev.Name;
							elem.Address = dev.devinfo.comm_info.AddressString;
							elem.SetFWInfo(dev.devinfo.fwInfo);
							device_row = elem;
							break;
						}
					}

					if (device_row == null)
					{
						// The row-building steps here match those in SelectDevice, so a change to
						// one should go to the other.
						device_row = new UpdFwElemInfo(dev);

						device_row.SN = dev.SN;
						device_row.ModelString = thisApp.nucore.GetDeviceModel(dev.HEDDdevModel, device_row.Name);
						string text = String.Empty;
						Utility.CreateSNString(device_row.SN, ref text, false);
						device_row.SN_String = text;

						device_row.ID = dev.IDaddr;
						device_row.Name = dev.Name;
						device_row.Address = dev.devinfo.comm_info.AddressString;
						device_row.SetFWInfo(dev.devinfo.fwInfo);

						this.DevList.Add(device_row);
					}

					found.Add(device_row.SN);

					if (dev.IsCurrent == true)
					{
						bFoundCurr = true;

						// The selection is changed in code with notifications suppressed, so
						// SelectionChanged does not run its incomplete update check again.
						this.bSuppressListNotifications = true;

						this.GRID_device.SelectedItems.Clear();
						this.GRID_device.SelectedItems.Add(device_row);
						this.EnableControl(device_row);

						this.bSuppressListNotifications = false;

						this.CurrDevice = dev;
					}
				}
			}

			// When no listed device is current, the first row is selected, but CurrDevice is left
			// as it was.
			if (!bFoundCurr && this.DevList.Count > 0)
			{
				this.bSuppressListNotifications = true;

				this.GRID_device.SelectedItems.Clear();
				this.GRID_device.SelectedItems.Add(this.DevList[0]);
				this.EnableControl(this.DevList[0]);

				this.bSuppressListNotifications = false;
			}

			// Walks backwards so removing a row does not shift the rows not yet visited; for
			// example, with rows A, B, C and only A and C found, B at index 1 is removed after C
			// was checked.
			for (int i = this.DevList.Count-1; i>=0; i--)
			{
				if (!found.Contains(this.DevList[i].SN))
				{
					this.DevList.Remove(this.DevList[i]);
				}
			}
		}

		/// <summary>
		/// Returns the row for the device's serial number and creates and appends one if none
		/// exists, so the UpdateGUI_on* callers always get a row, even for a device not yet listed.
		/// </summary>
		private UpdFwElemInfo SelectDevice(DeviceParams dev)
		{
			App thisApp = (Application.Current as App);

			foreach (UpdFwElemInfo elem in this.DevList)
			{
				if (elem.SN == dev.SN)
				{
					return elem;
				}
			}

			UpdFwElemInfo new_row = null;

			new_row = new UpdFwElemInfo(dev);

			new_row.SN = dev.SN;
			new_row.ModelString = thisApp.nucore.GetDeviceModel(dev.HEDDdevModel, new_row.Name);
			string text = String.Empty;
			Utility.CreateSNString(new_row.SN, ref text, false);
			new_row.SN_String = text;

			new_row.ID = dev.IDaddr;
			new_row.Name = dev.Name;
			new_row.Address = dev.devinfo.comm_info.AddressString;
			new_row.SetFWInfo(dev.devinfo.fwInfo);

			this.DevList.Add(new_row);

			return new_row;
		}

		/// <summary>
		/// Reselects the current device's row without firing the selection handlers; the parameter
		/// is not used by this body.
		/// </summary>
		public void UpdateGUI_onSetCurrDevice(bool bUpdateOnlyRow = false)
		{
			if (this.CurrDevice == null) return;
			if (this.CurrDevice.IsFake) return;

			App thisApp = Application.Current as App;
			foreach (UpdFwElemInfo elem in this.DevList)
			{
				if (this.CurrDevice.SN == elem.SN)
				{
					this.bSuppressListNotifications = true;

					this.GRID_device.SelectedItems.Clear();
					this.GRID_device.SelectedItems.Add(elem);
					this.EnableControl(elem);

					this.bSuppressListNotifications = false;
					break;
				}
			}
		}

		/// <summary>
		/// A null result means the check is still running and shows check_upd; true and false map
		/// to upd_available and noupd.
		/// </summary>
		public void UpdateGUI_onCheckNewFW(DeviceParams dev, bool? bUpdAvailable)
		{
			UpdFwElemInfo row = this.SelectDevice(dev);

			if (bUpdAvailable != null)
			{
				row.UpdateStringStatus((bool)bUpdAvailable ? UpdFwElemInfo.StatusStringEnum.upd_available : UpdFwElemInfo.StatusStringEnum.updated);
			}
			else
			{
				row.UpdateStringStatus(UpdFwElemInfo.StatusStringEnum.check_upd);
			}
			// Buttons follow only the current device's state, so a status change on another row
			// leaves them as they are.
			if (dev.IsCurrent == true)
				this.EnableControl(row);
		}

		public bool IsUpdatingDevice()
		{
			foreach (UpdFwElemInfo elem in this.DevList)
			{
				if (elem.Status == UpdFwElemInfo.StatusStringEnum.updating)
				{
					return true;
				}
			}

			return false;
		}

		public void UpdateGUI_onIncompleteStatus(DeviceParams dev)
		{
			UpdFwElemInfo row = this.SelectDevice(dev);

			if (row != null)
			{
				// Both buttons are enabled again so the user can retry an incomplete update.
				this.EnableControl(true);
				row.UpdateStringStatus(UpdFwElemInfo.StatusStringEnum.incomplete);
			}
		}

		public void UpdateGUI_onUpdateFirmwareStart(DeviceParams dev)
		{
			UpdFwElemInfo row = this.SelectDevice(dev);

			if (row != null)
			{
				// Both buttons are disabled while a flash runs; EnableControl(elem) keeps Update
				// off for any row with status updating.
				this.EnableControl(false);
				row.UpdateStringStatus(UpdFwElemInfo.StatusStringEnum.updating);
			}
		}

		public void UpdateGUI_onCheckHWFix(DeviceParams dev, bool bNeedHWFix)
		{
			UpdFwElemInfo row = this.SelectDevice(dev);

			row.UpdateStringStatus_ifNeedFix(bNeedHWFix);
		}

		public void UpdateGUI_onUpdateFirmwareEnd(DeviceParams dev, CommonDefLibrary.ErrorLog err)
		{
			App thisApp = Application.Current as App;
			UpdFwElemInfo row = this.SelectDevice(dev);

			if (row != null)
			{
				row.waitbar.StopWaitBar();

				this.EnableControl(true);
				// After a successful flash the status is not set directly: an only-check version
				// query runs and its result reaches the row through UpdateGUI_onCheckNewFW.
				if (err == CommonDefLibrary.ErrorLog.SUCCESS) thisApp.nucore.CheckNewFWVersion(dev, true, false);
				else row.UpdateStringStatus(UpdFwElemInfo.StatusStringEnum.error);
			}
		}

		/// <summary>
		/// Recovers a device by running the firmware update state machine with reconnect enabled
		/// and device removal disabled.
		/// </summary>
		public void DoRecoveryProcedure(DeviceParams dev)
		{
			App thisApp = (Application.Current as App);
			this.bRecoveryProc = true;

			string binFile = null;

			UpdateFWFunctionFlagInterface custom_flags = new UpdateFWFunctionFlagInterface();

			custom_flags.bRemoveDevice = false;
			custom_flags.bReconnect = true;
			custom_flags.bExit_ifChangeFWType = true;
			custom_flags.bExit_ifReset = false;
			custom_flags.autoExportImport = 2;

			// The start is sent through MainWin, not directly to this window's
			// UpdateGUI_onUpdateFirmwareStart.
			thisApp.nucore.MainWin.UpdateGUI_onUpdateFirmwareStart(dev);

			if (dev.IsInRescueMode)
			{
				// In rescue mode the firmware must come from the device's temporary binary;
				// without that file the recovery stops after a warning.
				binFile = dev.GetTmpBinaryFWFileName();
				if (!System.IO.File.Exists(binFile))
				{
					thisApp.nucore.ShowMessageBox(Window.GetWindow(this), MessageBoxType.Warning, MessageBoxButton.OK, thisApp.nucore.lang.GetMsg(MsgID.msg_error_impossible_update_firmware), null, DontShowEnum.NONE, null);
					this.bRecoveryProc = false;
					thisApp.nucore.MainWin.UpdateGUI_onUpdateFirmwareEnd(dev, CommonDefLibrary.ErrorLog.FILENOTFOUND);
					return;
				}

				// autoExportImport drops from 2 to 0 when no temporary export file exists for the
				// device.
				if (!System.IO.File.Exists(dev.GetTmpExportFileName())) custom_flags.autoExportImport = 0;
			}

			// Outside rescue mode binFile stays null and the state machine runs without a firmware
			// file.
			dev.StateMachine_UpdateFirmware_Init(custom_flags, binFile, null, 0, 0, null);
		}
	}

	/// <summary>
	/// Builds a wait bar caption from three bound values: the current phase, the total phase count
	/// and a marquee flag.
	/// </summary>
	public class WaitbarTextConverter : System.Windows.Data.IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Any missing or unset binding gives an empty caption rather than a cast error.
			if (values == null || values.Length < 3 || values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue || values[2] == DependencyProperty.UnsetValue) return "";
			App thisApp = Application.Current as App;

			// With the flag true the caption is the auto-detect label; otherwise, for 2 and 5, it
			// is the step label followed by " 2/5".
			if ((bool)(values[2])) return thisApp.nucore.lang.GetLabel(LabelID.label_autodetect);
			else return thisApp.nucore.lang.GetLabel(LabelID.label_step) + " " + ((int)values[0]).ToString() + "/" + ((int)values[1]).ToString();
		}

		/// <summary>
		/// Binding is one way only, so no values are returned.
		/// </summary>
		public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
