/*
 * Lets the user build or edit one speaker group from the devices passed in. The left list holds
 * every device and the right list holds the group's members, and the Add and Remove buttons move
 * entries between them by serial number. UpdateCheck21State recounts bass and non-bass members
 * after every change to decide whether the 2.1 mode panel is usable. Save only checks the input,
 * sets DoNextOP and closes the window. NextOP later turns the right list into device commands,
 * using groupID, both lists and the checkboxes as state shared across the whole lifetime of the
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Shared;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using CommonDefLibrary;

namespace veltaVik.ChildUI
{
    public partial class GroupManagerUI : GenericChildUI, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by the AllSpeakerList and GroupSpeakerList setters, so the XAML bindings, which
        /// find this control through RelativeSource, follow a replaced collection.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When true, the label KeyDown and LostFocus handlers return at once without doing
        /// anything.
        /// </summary>
        bool bSuppressNotifications;
        bool bIsT40group;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }


        /// <summary>
        /// devlist supplies every selectable device, and _grID is null when creating a new group or
        /// holds the ID of an existing group to edit.
        /// </summary>
        public GroupManagerUI(ObservableCollection<DeviceElemInfo> devlist, int? _grID) : base(null, null, ChildUIID.AT_GROUPMANAGERUI)
        {
            App app = (Application.Current as App);

            // Live memory index, used to read each device's current group membership.
            int mem = app.nucore.CurrLiveMem;
            // Both collections are created before InitializeComponent, so the list bindings find
            // non-null sources when the XAML loads.
            AllSpeakerList = new ObservableCollection<ElemListInfo>();
            GroupSpeakerList = new ObservableCollection<ElemListInfo>();
            InitializeComponent();

            BTN_remove.Content = app.nucore.lang.GetLabel(LabelID.BTN_REMOVE); //"Rimuovi";
            BTN_add.Content = app.nucore.lang.GetLabel(LabelID.BTN_ADD);// "Aggiungi";
            BTN_canc.Content = app.nucore.lang.GetLabel(LabelID.BTN_CANCEL);// "Annulla";
            BTN_save.Content = app.nucore.lang.GetLabel(LabelID.BTN_SAVE);// "Crea gruppo";
            this.Header = app.nucore.lang.GetLabel(LabelID.CHILD_SOLNEREX_GRMANAGER);// "Gestione gruppo";

            // Caps the typed group label at CommonDef.DSPNAME_MAXLEN characters.
            Telerik.Windows.Controls.MaskedInput.MaskedInputExtensions.SetMaxTextLength(TXT_label, CommonDef.DSPNAME_MAXLEN);

            // -1 marks a new group, and NextOP checks for it to decide whether to create one.
            groupID = -1;
            if (_grID.HasValue)
            {
                groupID = _grID.Value;
                TXT_label.Value = app.nucore.GetGroupLabel(groupID);
            }
            else
            {
                // EmptyContent is only a placeholder, so Value stays empty and Save rejects the
                // group until the user types a label.
                TXT_label.EmptyContent = app.nucore.lang.GetLabel(LabelID.DEFAULT_GROUP_LABEL);
            }

            // Takes bSys_wXLR from the last member met in devlist order; members reporting true,
            // false, true in that order leave it true.
            bool bFound21state = false;

            foreach (var item in devlist)
            {
                // Left-list entries carry the speaker label and the device's current group index,
                // so the template can show "(Group - name)". Right-list entries below carry only
                // SN and description.
                ElemListInfo info = new ElemListInfo(item.SN, item.Description, item.SpkLabel, item.device.GetSOLNEREXSystemGroupIdx());
                AllSpeakerList.Add(info);
                if (groupID >= 0)
                {
                    if (item.device.GetGroupList(mem, 0).Contains(groupID))
                    {
                        bFound21state = item.device.extHWctr.bSys_wXLR;
                        info = new ElemListInfo(item.SN, item.Description);
                        GroupSpeakerList.Add(info);
                    }
                }
            }


            // When editing, exactly one box is ticked to match the stored mode; for a new group
            // neither is, so Save will ask for a choice if the panel is enabled.
            if (groupID != -1)
            {
                CHK_SysAudioBASS.IsChecked = bFound21state;
                CHK_SysIndChannels.IsChecked = !bFound21state;
            }
            else
            {
                CHK_SysAudioBASS.IsChecked = false;
                CHK_SysIndChannels.IsChecked = false;
            }

            // No list has a selection yet, so both move buttons start disabled. The 2.1 panel
            // state and its labels come from the initial members.
            UpdateBtnState();

            UpdateCheck21State();
        }



        ObservableCollection<ElemListInfo> allspeakerlist;
        public ObservableCollection<ElemListInfo> AllSpeakerList
        {
            get
            {
                return allspeakerlist;
            }
            set
            {
                allspeakerlist = value;
                OnPropertyChanged(new PropertyChangedEventArgs("AllSpeakerList"));
            }
        }

        ObservableCollection<ElemListInfo> groupspeakerlist;
        public ObservableCollection<ElemListInfo> GroupSpeakerList
        {
            get
            {
                return groupspeakerlist;
            }
            set
            {
                groupspeakerlist = value;
                OnPropertyChanged(new PropertyChangedEventArgs("GroupSpeakerList"));
            }
        }


        /// <summary>
        /// Classifies each right-list device as bass or not through GetDeviceFromSN. Only 1 bass
        /// with 1 or 2 speakers, or 2 bass with 2 speakers, enables the panel. In those cases the
        /// labels read "speakers.bass", for example 2 speakers and 1 bass gives "2.1" and 2 and 2
        /// gives "2.2". Every other mix shows a fixed "2.1" on a disabled panel.
        /// </summary>
        void UpdateCheck21State()
        {
            App app = (Application.Current as App);

            int numspks = 0;
            int numbass = 0;

            foreach (var item in GroupSpeakerList)
            {
                DeviceParams d = app.nucore.GetDeviceFromSN(item.SN, null);
                if (d.IsSOLNEREXBass)
                {
                    numbass++;
                }
                else
                {
                    numspks++;
                }
            }

            bool bEnableState = false;

            if ((numbass == 1) && (numspks == 1))
            {
                bEnableState = true;
            }
            else if ((numbass == 1) && (numspks == 2))
            {
                bEnableState = true;
            }

            // A separate if rather than else-if, but the three count pairs exclude each other, so
            // the result is the same.
            if ((numbass == 2) && (numspks == 2))
            {
                bEnableState = true;
            }

            // Disabling the panel leaves the checkboxes as they are; NextOP ignores them unless
            // the panel is enabled.
            PNL_SysComboSubSpk.IsEnabled = bEnableState;

            if (bEnableState)
            {
                LBL_SysAudioBASS.Text = numspks.ToString() + "." + numbass.ToString() + " " + app.nucore.lang.GetLabel(LabelID.GRPMANAGER_COMBO_21_TITLE); // "Audio da sub";
                LBL_SysIndChannels.Text = numspks.ToString() + "." + numbass.ToString() + " " + app.nucore.lang.GetLabel(LabelID.GRPMANAGER_COMBO_21_TITLE2); // "Bypass software"
            }
            else
            {
                LBL_SysAudioBASS.Text = "2.1 " + app.nucore.lang.GetLabel(LabelID.GRPMANAGER_COMBO_21_TITLE); // "Audio da sub";
                LBL_SysIndChannels.Text = "2.1 " + app.nucore.lang.GetLabel(LabelID.GRPMANAGER_COMBO_21_TITLE2); // "Bypass software";
            }
        }


        /// <summary>
        /// Each button depends only on the selection in its own list. The SelectionChanged handlers
        /// clear the other list, so the two selections are never both non-empty.
        /// </summary>
        void UpdateBtnState()
        {
            BTN_add.IsEnabled = LIST_AllSpeakerList.SelectedItems.Count > 0;
            BTN_remove.IsEnabled = LIST_GroupSpeakerList.SelectedItems.Count > 0;
        }


        public override void HideWnd()
        {
            base.HideWnd();
        }

        /// <summary>
        /// Dims left-list entries whose SN is already in the group. The constructor leaves every
        /// entry at full opacity, so the initial members are dimmed only once the window is shown.
        /// </summary>
        public override void ShowWnd()
        {
            base.ShowWnd();

            if (GroupSpeakerList.Count > 0)
            {
                foreach (var item in AllSpeakerList)
                {
                    foreach (var grp_item in GroupSpeakerList)
                    {
                        if (item.SN == grp_item.SN)
                        {
                            item.IsInGroup = true;
                            break;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// On Enter, focus moves to the nearest focusable ancestor, starting from the logical
        /// Parent and then climbing the visual tree, so the input loses focus. The key is marked
        /// handled so it goes no further.
        /// </summary>
        private void TXT_label_KeyDown(object sender, KeyEventArgs e)
        {
            if (bSuppressNotifications)
                return;
            Telerik.Windows.Controls.RadMaskedTextInput me = sender as Telerik.Windows.Controls.RadMaskedTextInput;

            if (e.Key == Key.Return)
            {//toglie il focus
                DependencyObject parent = me.Parent;
                while (parent != null)
                {
                    UIElement element = parent as UIElement;
                    if (element != null && element.Focusable)
                    {
                        element.Focus();
                        break;
                    }

                    parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
                }
                e.Handled = true;
            }
        }
        private void TXT_label_LostFocus(object sender, RoutedEventArgs e)
        {
            if (bSuppressNotifications)
                return;

            // Marks the event handled, so LostFocus stops here instead of bubbling to ancestors.
            e.Handled = true;
        }


        /// <summary>
        /// Skips devices whose SN is already in the group, so adding twice creates no duplicate.
        /// Each added device gets its own short ElemListInfo, and the source row is dimmed.
        /// </summary>
        private void BTN_add_Click(object sender, RoutedEventArgs e)
        {
            foreach (ElemListInfo item in LIST_AllSpeakerList.SelectedItems)
            {
                bool bFound = false;
                foreach (ElemListInfo item2 in GroupSpeakerList)
                {
                    if (item2.SN == item.SN)
                    {
                        bFound = true;
                        break;
                    }
                }

                if (!bFound)
                {
                    ElemListInfo info = new ElemListInfo(item.SN, item.Description);
                    GroupSpeakerList.Add(info);
                    item.IsInGroup = true;
                }
            }

            // Clearing the selection raises SelectionChanged, which disables Add again through
            // UpdateBtnState.
            LIST_AllSpeakerList.SelectedItems.Clear();

            UpdateCheck21State();
        }

        private void BTN_remove_Click(object sender, RoutedEventArgs e)
        {
            // Walks the selection backwards because each match removes the item from
            // SelectedItems, which shifts the later indexes.
            for (int i = LIST_GroupSpeakerList.SelectedItems.Count - 1; i >= 0; i--)
            {
                ElemListInfo item = (ElemListInfo)LIST_GroupSpeakerList.SelectedItems[i];
                foreach (ElemListInfo item2 in GroupSpeakerList)
                {
                    if (item2.SN == item.SN)
                    {
                        LIST_GroupSpeakerList.SelectedItems.Remove(item);
                        // The break right after this Remove ends the foreach over
                        // GroupSpeakerList, so the collection is never enumerated after it
                        // changes. The matching left-list row is then restored to full opacity.
                        GroupSpeakerList.Remove(item2);
                        foreach (ElemListInfo item3 in AllSpeakerList)
                        {
                            if (item3.SN == item.SN)
                            {
                                item3.IsInGroup = false;
                                break;

                            }
                        }
                        break;
                    }
                }
            }

            UpdateCheck21State();
        }

        /// <summary>
        /// Checks in order for at least one member, a non-empty label and, when the panel is
        /// enabled, a ticked 2.1 mode. Only if all pass does it set DoNextOP before closing. Cancel
        /// closes without it, so NextOP does nothing.
        /// </summary>
        private void BTN_save_Click(object sender, RoutedEventArgs e)
        {
            App app = (Application.Current as App);
            //Se non ci sono elementi da salvare non salva nulla e avvisa con popup
            if (GroupSpeakerList.Count == 0)
            {
                app.nucore.ShowMessageBox(Window.GetWindow(this), MessageBoxType.Error, MessageBoxButton.OK, app.nucore.lang.GetMsg(MsgID.GROUP_MANAGER_EMPTY_DATA)); //"Impossibile salvare gruppo senza dispositivi assegnati"
                return;
            }
            if (string.IsNullOrEmpty(TXT_label.Value))
            {
                app.nucore.ShowMessageBox(Window.GetWindow(this), MessageBoxType.Error, MessageBoxButton.OK, app.nucore.lang.GetMsg(MsgID.GROUP_MANAGER_EMPTY_LABEL)); //"Impossibile salvare gruppo senza essere stata la label del gruppo"
                return;
            }

            if (PNL_SysComboSubSpk.IsEnabled)
            {
                if (CHK_SysAudioBASS.IsChecked == false && CHK_SysIndChannels.IsChecked == false)
                {
                    app.nucore.ShowMessageBox(Window.GetWindow(this), MessageBoxType.Error, MessageBoxButton.OK, app.nucore.lang.GetMsg(MsgID.GROUP_MANAGER_SEL_21_MODE));
                    return;
                }
            }

            DoNextOP = true;
            this.Close(); // chiudo la finestra
        }

        private void BTN_canc_Click(object sender, RoutedEventArgs e)
        {
            this.Close(); // chiudo la finestra
        }

        /// <summary>
        /// Selecting in one list clears the other, so Add and Remove never act at the same time.
        /// </summary>
        private void LIST_AllSpeakerList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
                LIST_GroupSpeakerList.SelectedItems.Clear();
            UpdateBtnState();
        }

        private void LIST_GroupSpeakerList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
                LIST_AllSpeakerList.SelectedItems.Clear();
            UpdateBtnState();
        }

        /// <summary>
        /// Row model shared by both lists. SN is a plain field that no binding uses; it is only
        /// compared in code to match rows across the lists.
        /// </summary>
        public class ElemListInfo : INotifyPropertyChanged
        {
            public ulong SN;
            string description;
            string grouplabel;
            string spklabel;
            float isInGroup;

            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged(PropertyChangedEventArgs e)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, e);
            }


            /// <summary>
            /// GroupLabel is set only when _gr_ID is given. A negative value gives an empty string.
            /// A non-negative value gives the label of the matching group, or leaves it null if no
            /// group has that ID. The loop does not break, so if two groups share an ID the last
            /// one wins.
            /// </summary>
            public ElemListInfo(ulong _sn, string _description, string _spklabel = null, int? _gr_ID = null)
            {
                App app = (Application.Current as App);
                Description = _description;

                if (_gr_ID != null)
                {
                    if (_gr_ID >= 0)
                    {
                        foreach (var item in app.nucore.groups_manager.GroupsList)
                        {
                            if (item.ID == _gr_ID)
                            {
                                GroupLabel = "(Group - " + item.label + ")";
                            }
                        }
                    }
                    else GroupLabel = string.Empty;
                }

                // Right-list rows pass neither a speaker label nor a group ID, so SpkLabel and
                // GroupLabel stay null for them.
                if (_spklabel != null) SpkLabel = _spklabel;
                SN = _sn;
                // The backing float starts at 0, which would make the row invisible, so setting
                // false here raises it to full opacity 1.
                IsInGroup = false;
            }


            public string Description
            {
                get { return description; }
                set
                {
                    if (description != value)
                    {
                        description = value;
                        OnPropertyChanged(new PropertyChangedEventArgs("Description"));
                    }
                }
            }

            public string GroupLabel
            {
                get { return grouplabel; }
                set
                {
                    if (grouplabel != value)
                    {
                        grouplabel = value;
                        OnPropertyChanged(new PropertyChangedEventArgs("GroupLabel"));
                    }
                }
            }

            public string SpkLabel
            {
                get { return spklabel; }
                set
                {
                    if (spklabel != value)
                    {
                        spklabel = value;
                        OnPropertyChanged(new PropertyChangedEventArgs("SpkLabel"));
                    }
                }
            }


            /// <summary>
            /// Write-only. true maps to opacity 0.5 and false to 1, which the left-list template
            /// binds on its row panel.
            /// </summary>
            public bool IsInGroup
            {
                set
                {
                    IsInGroupOpacity = (value) ? 0.5f : 1;
                }
            }
            public float IsInGroupOpacity
            {
                get { return isInGroup; }
                set
                {
                    if (isInGroup != value)
                    {
                        isInGroup = value;
                        OnPropertyChanged(new PropertyChangedEventArgs("IsInGroupOpacity"));
                    }
                }
            }
        }
        /// <summary>
        /// -1 until a group exists; NextOP replaces -1 with the ID returned by CreateNewGroup.
        /// </summary>
        int groupID;
        /// <summary>
        /// Runs only after a successful Save. It creates or renames the group and drops devices
        /// removed from the right list. It then picks a master device, sets the group label and 2.1
        /// flag on the master, and has every other member copy the master's group data.
        /// </summary>
        public override void NextOP()
        {
            if (!DoNextOP)
                return;

            App _app = (Application.Current as App);
            int _mem = _app.nucore.CurrLiveMem;

            string oldlabel = string.Empty;
            DeviceParams mastermodel = null;

            GroupParams gr_params = null;

            //set group label
            bool bNewGr = false;
            if (groupID == -1)
            {
                bNewGr = true;
                groupID = _app.nucore.CreateNewGroup();
            }



            // Renames the group before any device command. oldlabel is kept so the new label is
            // sent only when it changed, and gr_params stays null if no group has this ID.
            foreach (var item in _app.nucore.groups_manager.GroupsList)
            {
                if (item.ID == groupID)
                {
                    oldlabel = item.label;
                    item.label = TXT_label.Value;

                    gr_params = item;
                    break;
                }
            }

            // Still -1 after the creation attempt means no new group could be made, so an error is
            // shown and no device is changed.
            if (groupID == -1)
            {
                _app.nucore.ShowMessageBox(MessageBoxType.Error, MessageBoxButton.OK, _app.nucore.lang.GetMsg(MsgID.ERROR_MAXGROUP)); //"Impossibile crearre nuovo gruppo, raggiunto il massimo numero di gruppi"
                return;
            }



            // True only when the panel is enabled and Audio-from-sub is ticked. The other box, or
            // a disabled panel, means false.
            bool bIs21combo = PNL_SysComboSubSpk.IsEnabled && CHK_SysAudioBASS.IsChecked.GetValueOrDefault();

            DeviceParams bassModel = null;

            // Runs for existing groups only. The first pass removes every device the device memory
            // places in this group that is no longer in the right list. The second pass takes the
            // first speaker and the first bass among remaining members already in the group, and
            // stops once both are found.
            if (!bNewGr)
            {
                foreach (var all_item in AllSpeakerList)
                {
                    DeviceParams dev = _app.nucore.GetDeviceFromSN(all_item.SN);
                    if (dev == null) continue;

                    var glist = dev.GetGroupList(_mem, 0);
                    foreach (var gr_item in glist)
                    {
                        if (gr_item == groupID)
                        {
                            //verifica se presente nella lista di sinistra che deve essere aggiunta al gruppo!
                            bool bInLeftLB = false;
                            foreach (var d_item in GroupSpeakerList)
                            {
                                if (d_item.SN == all_item.SN)
                                {
                                    bInLeftLB = true;
                                    break;
                                }
                            }

                            if (!bInLeftLB)
                            {//se non è presente allora rimuove il dispositivo dal gruppo
                                _app.nucore.DSPSendCommand(dev.SN, true, 65303, _mem, 0, groupID, true);//rimuove il modulo da gruppo
                            }

                            break; //verifica prossimo elemento
                        }
                    }
                }

                foreach (var grp_item in GroupSpeakerList)
                {
                    DeviceParams dev = _app.nucore.GetDeviceFromSN(grp_item.SN);
                    if (dev == null) continue;

                    var glist = dev.GetGroupList(_mem, 0);
                    foreach (var gr_item in glist)
                    {
                        if (gr_item == groupID)
                        {
                            if (dev.IsSOLNEREXSpeaker)
                            {
                                if (mastermodel != null) break;
                                mastermodel = dev;
                                break;
                            }
                            else if (dev.IsSOLNEREXBass)
                            {
                                if (bassModel != null) break;
                                bassModel = dev;
                                break;
                            }


                            break; //verifica prossimo elemento
                        }
                    }

                    if (mastermodel != null && bassModel != null) break;
                }
            }


            // The bass becomes master in 2.1 mode or when no speaker was found. With speaker A and
            // bass B already grouped, the master is B with the combo on and A with it off. For a
            // new group both are null, so the loop below picks the master.
            if (mastermodel == null || bIs21combo)
            {
                mastermodel = bassModel;
            }



            // oldgr receives the device's current group, or stays -1 if it has none. A device in
            // another group is first removed from it, and any device not yet in this group is
            // added.
            foreach (var grp_item in GroupSpeakerList)
            {
                DeviceParams dev = _app.nucore.GetDeviceFromSN(grp_item.SN);
                if (dev == null) continue;
                int oldgr = -1;

                _app.nucore.GetGroupParams(dev, false, ref oldgr);

                bool bFoundGr = false;
                if (oldgr != -1)
                {
                    if (oldgr == groupID)
                    {
                        bFoundGr = true;
                    }
                    else
                    {
                        _app.nucore.DSPSendCommand(dev.SN, true, 65303, _mem, 0, oldgr, true); //rimuove il modulo da gruppo
                    }
                }
                if (!bFoundGr)
                {
                    _app.nucore.AddCurrModuleOnGroup(dev, 0, groupID, true);
                }


                // With no master yet, which always happens for a new group, the first device in
                // right-list order becomes master, even when bIs21combo is set.
                if (mastermodel == null)
                {
                    mastermodel = dev;
                }

                if (dev.SN == mastermodel.SN)
                {
                    // The label is pushed only to a master that was already in this group, and
                    // only if the text changed.
                    if (bFoundGr && gr_params.label != oldlabel)
                    {//aggiorna la label
                        dev.DevMsg_SendGroupLabel(groupID, gr_params.label);
                    }

                    // The 2.1 flag is sent only when the device's stored state differs from the
                    // chosen mode.
                    if (dev.extHWctr.bSys_wXLR != bIs21combo)
                    {
                        dev.DevMsg_SetVirtualCB_Flag(bIs21combo);
                    }
                }
                else
                {
                    // Every non-master member takes its group settings from the master chosen
                    // above.
                    dev.CopySOLNEREXGroupData(mastermodel, false, true);
                }
            }



            //UPdate to 3D
            _app.nucore.MainWin.UpdateUI_onGroupChanged();

            // Runs only when 2.1 mode is active, after the main window has been told about the
            // group change.
            if (bIs21combo)
            {//se è attiva 2.1 allora va a modificare anche gruppi con configurazioni diverse.
                _app.nucore.CheckForNeutralSettings(groupID);
            }
        }

        /// <summary>
        /// Ticking one box unticks the other, but unticking never ticks the other one, so both can
        /// end up empty. Save rejects that when the panel is enabled.
        /// </summary>
        private void CHK_SysAudioBASS_Checked(object sender, RoutedEventArgs e)
        {
            if (CHK_SysAudioBASS.IsChecked == true)
            {
                CHK_SysIndChannels.IsChecked = false;
            }
        }

        private void CHK_SysIndChannels_Checked(object sender, RoutedEventArgs e)
        {
            if (CHK_SysIndChannels.IsChecked == true)
            {
                CHK_SysAudioBASS.IsChecked = false;
            }
        }
    }
}
