/*
 * Shows a live debug panel for one BarnMini22 device. Assigning Item fills every text box, check
 * box and status rectangle from the device's debug fields, then keeps them current by dispatching
 * the device's PropertyChanged events by property name. SFP ports 1 and 2 are tracked in three
 * layers: the ModulesByIndex collection, each module's Properties collection, and each property's
 * own PropertyChanged. Each layer has a Found step that seeds controls and subscribes, and a
 * Removed step that clears them and unsubscribes; the setter runs the old device's Removed steps
 * before the new device's Found steps. UpdateFirmwareColor folds the firmware, serial, PCB and
 * bootloader checks into one box colour.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Specialized;
using CaldaDor;
using static CaldaDor.SFPModules;
using System.ComponentModel;
using System.Windows.Media;

namespace FenroRa
{
    public partial class BarnMini22DebugView : UserControl
    {
        /// <summary>
        /// Backing field for the device being shown. It is null until Item is first set, and null
        /// again after Item is set to null. _Item_PropertyChanged reads current values through this
        /// field, not from its sender.
        /// </summary>
        private BarnMini22 _Item = null;
        /// <summary>
        /// Write-only property, so the shown device can be swapped but not read back. Setting it
        /// tears down every subscription on the previous device, then, for a non-null value, fills
        /// every control and subscribes to the new device.
        /// </summary>
        public BarnMini22 Item
        {
            set
            {
                // The old device must be detached first. _Item_PropertyChanged reads through
                // _Item, so a still-subscribed old device would trigger refreshes that show the
                // new device's values, and its SFP handlers would keep toggling the shared SFP
                // controls.
                if (_Item != null)
                {
                    // ModulesByIndex is reached through the ISFP view of the device. It is looked
                    // up by keys 1 and 2, the only ports that have controls on this panel.
                    ISFP item = _Item;
                    // ContainsKey guards the indexer, so a device with an empty or partly filled
                    // port set just skips that port. The Removed helpers hide the LOS boxes, clear
                    // the operation text and unhook the module's Properties handler.
                    if (item.SFPs.ModulesByIndex.ContainsKey(1))
                        SFP1_Removed(item.SFPs.ModulesByIndex[1]);
                    if (item.SFPs.ModulesByIndex.ContainsKey(2))
                        SFP2_Removed(item.SFPs.ModulesByIndex[2]);
                    // Unhooked after the per-port cleanup, so no module add or remove on the old
                    // device reaches this view once it is replaced.
                    item.SFPs.ModulesByIndex.CollectionChanged -= ModulesByIndex_CollectionChanged;
                    // Without this, device-level changes on the old device would still run the
                    // name dispatch below against whatever _Item holds.
                    _Item.PropertyChanged -= _Item_PropertyChanged;
                    // For a null value this leaves _Item null when the next check returns.
                    _Item = value;
                }
                // A null value only detaches. Nothing is repopulated, so the controls keep showing
                // the previous device's last values.
                if (value == null)
                    return;
                // Set before anything else so that UpdateFirmwareColor, called further down, rates
                // the new device.
                _Item = value;
                ISFP item2 = _Item;
                // Ports present at assignment are seeded now. Ports added later arrive through
                // ModulesByIndex_CollectionChanged, which is subscribed just below.
                if (item2.SFPs.ModulesByIndex.ContainsKey(1))
                    SFP1_Found(item2.SFPs.ModulesByIndex[1]);
                if (item2.SFPs.ModulesByIndex.ContainsKey(2))
                    SFP2_Found(item2.SFPs.ModulesByIndex[2]);
                item2.SFPs.ModulesByIndex.CollectionChanged += ModulesByIndex_CollectionChanged;
                // Each status rectangle takes the InitOK brush when its block reports successful
                // initialization and InitFailed otherwise. The check boxes and texts that follow
                // each mirror a single field.
                BoxRX1TX2.Fill = _Item.debug_rcrx1tx2_initok ? InitOK : InitFailed;
                RC_RX1_TX2_DDO0_Mute.IsChecked = _Item.debug_rcrx1tx2_ddo0mute;
                RC_RX1_TX2_DDO0_Disable.IsChecked = _Item.debug_rcrx1tx2_ddo0disable;
                RC_RX1_TX2_DDO0_Bypass.IsChecked = _Item.debug_rcrx1tx2_ddo0retimerbypass;
                RC_RX1_TX2_DDO1_Mute.IsChecked = _Item.debug_rcrx1tx2_ddo1mute;
                RC_RX1_TX2_DDO1_Disable.IsChecked = _Item.debug_rcrx1tx2_ddo1disable;
                RC_RX1_TX2_DDO1_Bypass.IsChecked = _Item.debug_rcrx1tx2_ddo1retimerbypass;
                RC_RX1_TX2_InitOk.IsChecked = _Item.debug_rcrx1tx2_initok;
                // "x2" formats lowercase hex with at least two digits, so a device ID of 10 shows
                // as "0x0a" and 300 as "0x12c".
                RC_RX1_TX2_Dev_Id.Text = "0x" + _Item.debug_rcrx1tx2_deviceid.ToString("x2");
                RC_RX1_TX2_PRI_CD.IsChecked = _Item.debug_rcrx1tx2_primarycd;
                RC_RX1_TX2_Lock.IsChecked = _Item.debug_rcrx1tx2_lock;
                RC_RX1_TX2_Sleep.IsChecked = _Item.debug_rcrx1tx2_sleep;
                RC_RX1_TX2_Rate.Text = _Item.debug_rcrx1tx2_rate;
                BoxRX2TX1.Fill = _Item.debug_rcrx2tx1_initok ? InitOK : InitFailed;
                RC_RX2_TX1_DDO0_Mute.IsChecked = _Item.debug_rcrx2tx1_ddo0mute;
                RC_RX2_TX1_DDO0_Disable.IsChecked = _Item.debug_rcrx2tx1_ddo0disable;
                RC_RX2_TX1_DDO0_Bypass.IsChecked = _Item.debug_rcrx2tx1_ddo0retimerbypass;
                RC_RX2_TX1_DDO1_Mute.IsChecked = _Item.debug_rcrx2tx1_ddo1mute;
                RC_RX2_TX1_DDO1_Disable.IsChecked = _Item.debug_rcrx2tx1_ddo1disable;
                RC_RX2_TX1_DDO1_Bypass.IsChecked = _Item.debug_rcrx2tx1_ddo1retimerbypass;
                RC_RX2_TX1_InitOk.IsChecked = _Item.debug_rcrx2tx1_initok;
                RC_RX2_TX1_Dev_Id.Text = "0x" + _Item.debug_rcrx2tx1_deviceid.ToString("x2");
                RC_RX2_TX1_PRI_CD.IsChecked = _Item.debug_rcrx2tx1_primarycd;
                RC_RX2_TX1_Lock.IsChecked = _Item.debug_rcrx2tx1_lock;
                RC_RX2_TX1_Sleep.IsChecked = _Item.debug_rcrx2tx1_sleep;
                RC_RX2_TX1_Rate.Text = _Item.debug_rcrx2tx1_rate;
                BoxFlashETH.Fill = _Item.debug_flasheth_initok ? InitOK : InitFailed;
                FlashETH_InitOk.IsChecked = _Item.debug_flasheth_initok;
                // "x6" pads to six hex digits, so an OUI of 0x1234 shows as "0x001234".
                FlashETH_OUI.Text = "0x" + _Item.debug_flasheth_oui.ToString("x6");
                FlashETH_OUIOk.IsChecked = _Item.debug_flasheth_ouivalid;
                FlashETH_ReadErrors.Text = _Item.debug_flasheth_readerrors.ToString();
                // The config-flash box is OK only when all four conditions hold: init succeeded,
                // the wrong-IC flag is clear, and both the read and write error counts are zero.
                // For example, a successful init with 3 read errors gives InitFailed. The boot
                // counter does not affect the colour.
                BoxFlashConfig.Fill = (_Item.debug_flashconfig_initok && (!_Item.debug_flashconfig_wrongIC) && (_Item.debug_flashconfig_readerrors == 0) && (_Item.debug_flashconfig_writeerrors == 0)) ? InitOK : InitFailed;
                FlashConfig_InitOk.IsChecked = _Item.debug_flashconfig_initok;
                FlashConfig_ReadErrors.Text = _Item.debug_flashconfig_readerrors.ToString();
                FlashConfig_WriteErrors.Text = _Item.debug_flashconfig_writeerrors.ToString();
                FlashConfig_WrongIC.IsChecked = _Item.debug_flashconfig_wrongIC;
                FlashConfig_BootCounter.Text = _Item.debug_flashconfig_bootcounter.ToString();
                BoxFlashTempFirmware.Fill = _Item.debug_flashtemp_initok ? InitOK : InitFailed;
                FlashTempFirmware_InitOk.IsChecked = _Item.debug_flashtemp_initok;
                // The flash manufacturer and ID codes are cast to byte and passed to a lookup
                // helper on BarnMini05DebugView. The helper returns both display strings through
                // out parameters.
                BarnMini05DebugView.Lookup_SPI_4mbit_Manufacturer_Model_0x9f((byte)_Item.debug_flashtemp_manufacturer, (byte)_Item.debug_flashtemp_id, out string manufacturer, out string modelstr);
                FlashTempFirmware_Manufacturer.Text = manufacturer;
                FlashTempFirmware_Id.Text = modelstr;
                // Shows the raw capacity code in hex, then a space, then the capacity text the
                // device supplies.
                FlashTempFirmware_Capacity.Text = "0x" + _Item.debug_flashtemp_capacity.ToString("x2") + " " + _Item.debug_flashtemp_capacitystring;
                BoxMCU.Fill = _Item.debug_stm32_initok ? InitOK : InitFailed;
                STM32_InitOk.IsChecked = _Item.debug_stm32_initok;
                STM32_HashOk.IsChecked = _Item.debug_stm32_hashok;
                // The device and revision lines each pair a numeric ID in hex with the descriptive
                // string the device reports. The change handler therefore rebuilds each line when
                // either of its two fields changes.
                STM32_Device.Text = "0x" + _Item.debug_stm32_devid.ToString("x2") + " " + _Item.debug_stm32_device;
                STM32_Revision.Text = "0x" + _Item.debug_stm32_revid.ToString("x2") + " " + _Item.debug_stm32_revision;
                STM32_FlashSize.Text = _Item.debug_stm32_flashsizekb;
                STM32_UniqeId.Text = _Item.debug_stm32_uniqeid;
                // The MAC box needs both a successful MAC init and an MDIO error count of zero. A
                // single MDIO error turns it to InitFailed even when init succeeded.
                BoxMAC.Fill = (_Item.debug_eth_macinitok && (_Item.debug_eth_mdioerrors == 0)) ? InitOK : InitFailed;
                MAC_InitOk.IsChecked = _Item.debug_eth_macinitok;
                MAC_MDIO_Errors.Text = _Item.debug_eth_mdioerrors.ToString();
                MAC_RxCounter.Text = _Item.debug_eth_rxcounter.ToString();
                MAC_TxCounter.Text = _Item.debug_eth_txcounter.ToString();
                BoxPHY.Fill = _Item.debug_eth_phyinitok ? InitOK : InitFailed;
                PHY_InitOk.IsChecked = _Item.debug_eth_phyinitok;
                PHY_ID.Text = _Item.debug_eth_phyid.ToString();
                PHY_LinkUp.IsChecked = _Item.debug_eth_phylinkup;
                PHY_Mode.Text = _Item.debug_eth_phyoperationmode;
                PHY_Reg0x02.Text = "0x" + _Item.debug_eth_phyregvalue2.ToString("x2");
                PHY_Reg0x03.Text = "0x" + _Item.debug_eth_phyregvalue3.ToString("x2");
                // A negative errata value is shown as "Unknown", while zero and positive values
                // print as plain numbers. For example, -1 gives "Unknown" and 2 gives "2".
                PHY_ErrataFix1.Text = (_Item.debug_eth_erratafix1 >= 0) ? _Item.debug_eth_erratafix1.ToString() : "Unknown";
                PHY_ErrataFix2.Text = (_Item.debug_eth_erratafix2 >= 0) ? _Item.debug_eth_erratafix2.ToString() : "Unknown";
                PHY_ErrataFix3.Text = (_Item.debug_eth_erratafix3 >= 0) ? _Item.debug_eth_erratafix3.ToString() : "Unknown";
                // Manufacturer detection compares PHY register 2 as a whole and the upper six bits
                // of register 3 (mask 0xFC00). Worked case: register 2 = 0x0022 and register 3 =
                // 0x1561; 0x1561 & 0xFC00 = 0x1400, so "MicroChip" is shown.
                if ((_Item.debug_eth_phyregvalue2 == 0x0022) && ((_Item.debug_eth_phyregvalue3 & 0xFC00) == 0x1400))
                    PHY_Manufacturer.Text = "MicroChip";
                else
                    PHY_Manufacturer.Text = "Unknown";
                // Model detection is independent of the manufacturer test. Bits 4 to 9 of register
                // 3 (mask 0x03F0) must equal 0x0160, and the low four bits then pick the revision
                // text. For 0x1561, 0x1561 & 0x03F0 = 0x0160 and 0x1561 & 0x000F = 1, giving
                // "KSZ8081RNA, revA3".
                if ((_Item.debug_eth_phyregvalue3 & 0x03F0) == 0x0160)
                {
                    // Low nibble 0 and 1 have fixed texts; any other nibble falls to the default
                    // text.
                    switch (_Item.debug_eth_phyregvalue3 & 0x000F)
                    {
                        case 0x0: PHY_Model.Text = "KSZ8081RNA, revA/A2"; break;
                        case 0x1: PHY_Model.Text = "KSZ8081RNA, revA3"; break;
                        default: PHY_Model.Text = "KSZ8081RNA, unknown"; break;
                    }
                }
                else
                    PHY_Model.Text = "Unknown";
                // FirmwareVersion is read through the IFirmwareVersion view of the device, the
                // same view UpdateFirmwareColor checks.
                Firmware_Version.Text = ((IFirmwareVersion)_Item).FirmwareVersion;
                Bootloader_Version.Text = _Item.debug_bootloader;
                Firmware_SerialNumber.Text = _Item.firmwareSerialNumber;
                // PCB codes 1, 2 and 3 map to fixed labels, and any other code shows as "Unknown
                // (n)". For example, code 7 gives "Unknown (7)".
                Firmware_PCBVersion.Text = (_Item.PCBVersion == 1) ? "V16_201807" : ((_Item.PCBVersion == 2) ? "V10_201811" : ((_Item.PCBVersion == 3) ? "V20_202203" : ("Unknown (" + _Item.PCBVersion.ToString() + ")")));
                // Runs after the firmware, bootloader, serial and PCB texts are set, since it
                // restyles those same fields and the firmware box from the new device.
                UpdateFirmwareColor();
                // Subscribed only after every control is filled, so change notifications refresh
                // an already populated panel.
                _Item.PropertyChanged += _Item_PropertyChanged;
                // The enable button also serves as a status indicator. Its background and caption
                // follow debug_enabled here and in the debug_enabled case of
                // _Item_PropertyChanged.
                EnableButton.Background = _Item.debug_enabled ? InitOK : InitFailed;
                EnableButton.Content = _Item.debug_enabled ? "Debug enabled" : "Enable debugging";
            }
        }

        #region Events

        /// <summary>
        /// los
        /// </summary>
        private void BarnMini22DebugView_01_07_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // SFP entry handlers receive the changed entry as sender and read its current value.
            // The property name in the event args is not checked, so any change on the entry
            // refreshes the control.
            SFPModule.SFPModuleProperty item = sender as SFPModule.SFPModuleProperty;
            SFP1_LOS_SW.IsChecked = item.ValueBoolean;
        }

        /// <summary>
        /// modType
        /// </summary>
        private void BarnMini22DebugView_01_0c_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SFPModule.SFPModuleProperty item = sender as SFPModule.SFPModuleProperty;
            // Operation mode codes map as follows: 0 gives "Open", 1 "MSA", 2 "nonMSA", and any
            // other value, such as 5, gives "Unknown". The same mapping appears in both ports'
            // Found methods and change handlers, so all four copies must stay in step.
            SFP1_Operation.Text = (item.ValueInteger == 0) ? "Open" : ((item.ValueInteger == 1) ? "MSA" : ((item.ValueInteger == 2) ? "nonMSA" : "Unknown"));
        }

        /// <summary>
        /// los LOS_hw line
        /// </summary>
        private void BarnMini22DebugView_01_0d_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SFPModule.SFPModuleProperty item = sender as SFPModule.SFPModuleProperty;
            SFP1_LOS_HW.IsChecked = item.ValueBoolean;
        }

        /// <summary>
        /// los
        /// </summary>
        private void BarnMini22DebugView_02_07_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SFPModule.SFPModuleProperty item = sender as SFPModule.SFPModuleProperty;
            SFP2_LOS_SW.IsChecked = item.ValueBoolean;
        }

        /// <summary>
        /// modType
        /// </summary>
        private void BarnMini22DebugView_02_0c_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SFPModule.SFPModuleProperty item = sender as SFPModule.SFPModuleProperty;
            SFP2_Operation.Text = (item.ValueInteger == 0) ? "Open" : ((item.ValueInteger == 1) ? "MSA" : ((item.ValueInteger == 2) ? "nonMSA" : "Unknown"));
        }

        /// <summary>
        /// los LOS_hw line
        /// </summary>
        private void BarnMini22DebugView_02_0d_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SFPModule.SFPModuleProperty item = sender as SFPModule.SFPModuleProperty;
            SFP2_LOS_HW.IsChecked = item.ValueBoolean;
        }

        /// <summary>
        /// Runs when an SFP1 entry with the software LOS option index appears. The check box
        /// becomes visible, takes the entry's current value, and subscribes so later changes update
        /// it. The matching Removed method undoes each step; subscribing twice without a removal
        /// would make the handler run twice per change.
        /// </summary>
        private void BarnMini22DebugView_SFP1_0x07_Found(SFPModule.SFPModuleProperty p)
        {
            SFP1_LOS_SW.Visibility = Visibility.Visible;
            SFP1_LOS_SW.IsChecked = p.ValueBoolean;
            p.PropertyChanged += BarnMini22DebugView_01_07_PropertyChanged;
        }

        private void BarnMini22DebugView_SFP1_0x0c_Found(SFPModule.SFPModuleProperty p)
        {
            // The operation text has no visibility toggle. It is filled on discovery and set to an
            // empty string on removal.
            SFP1_Operation.Text = (p.ValueInteger == 0) ? "Open" : ((p.ValueInteger == 1) ? "MSA" : ((p.ValueInteger == 2) ? "nonMSA" : "Unknown"));
            p.PropertyChanged += BarnMini22DebugView_01_0c_PropertyChanged;
        }

        private void BarnMini22DebugView_SFP1_0x0d_Found(SFPModule.SFPModuleProperty p)
        {
            SFP1_LOS_HW.Visibility = Visibility.Visible;
            SFP1_LOS_HW.IsChecked = p.ValueBoolean;
            p.PropertyChanged += BarnMini22DebugView_01_0d_PropertyChanged;
        }

        /// <summary>
        /// Same three steps as the SFP1 software LOS case, aimed at the SFP2 check box.
        /// </summary>
        private void BarnMini22DebugView_SFP2_0x07_Found(SFPModule.SFPModuleProperty p)
        {
            SFP2_LOS_SW.Visibility = Visibility.Visible;
            SFP2_LOS_SW.IsChecked = p.ValueBoolean;
            p.PropertyChanged += BarnMini22DebugView_02_07_PropertyChanged;
        }

        private void BarnMini22DebugView_SFP2_0x0c_Found(SFPModule.SFPModuleProperty p)
        {
            SFP2_Operation.Text = (p.ValueInteger == 0) ? "Open" : ((p.ValueInteger == 1) ? "MSA" : ((p.ValueInteger == 2) ? "nonMSA" : "Unknown"));
            p.PropertyChanged += BarnMini22DebugView_02_0c_PropertyChanged;
        }

        private void BarnMini22DebugView_SFP2_0x0d_Found(SFPModule.SFPModuleProperty p)
        {
            SFP2_LOS_HW.Visibility = Visibility.Visible;
            SFP2_LOS_HW.IsChecked = p.ValueBoolean;
            p.PropertyChanged += BarnMini22DebugView_02_0d_PropertyChanged;
        }

        /// <summary>
        /// Reverses the Found step by hiding and unchecking the box and detaching the handler, so a
        /// removed entry can no longer change the SFP1 display.
        /// </summary>
        private void BarnMini22DebugView_SFP1_0x07_Removed(SFPModule.SFPModuleProperty p)
        {
            SFP1_LOS_SW.Visibility = Visibility.Hidden;
            SFP1_LOS_SW.IsChecked = false;
            p.PropertyChanged -= BarnMini22DebugView_01_07_PropertyChanged;
        }

        /// <summary>
        /// The operation text is emptied rather than hidden, matching its Found step, which never
        /// changes visibility.
        /// </summary>
        private void BarnMini22DebugView_SFP1_0x0c_Removed(SFPModule.SFPModuleProperty p)
        {
            p.PropertyChanged -= BarnMini22DebugView_01_0c_PropertyChanged;
            SFP1_Operation.Text = "";
        }

        private void BarnMini22DebugView_SFP1_0x0d_Removed(SFPModule.SFPModuleProperty p)
        {
            SFP1_LOS_HW.Visibility = Visibility.Hidden;
            SFP1_LOS_HW.IsChecked = false;
            p.PropertyChanged -= BarnMini22DebugView_01_0d_PropertyChanged;
        }

        private void BarnMini22DebugView_SFP2_0x07_Removed(SFPModule.SFPModuleProperty p)
        {
            SFP2_LOS_SW.Visibility = Visibility.Hidden;
            SFP2_LOS_SW.IsChecked = false;
            p.PropertyChanged -= BarnMini22DebugView_02_07_PropertyChanged;
        }

        private void BarnMini22DebugView_SFP2_0x0c_Removed(SFPModule.SFPModuleProperty p)
        {
            p.PropertyChanged -= BarnMini22DebugView_02_0c_PropertyChanged;
            SFP2_Operation.Text = "";
        }

        private void BarnMini22DebugView_SFP2_0x0d_Removed(SFPModule.SFPModuleProperty p)
        {
            SFP2_LOS_HW.Visibility = Visibility.Hidden;
            SFP2_LOS_HW.IsChecked = false;
            p.PropertyChanged -= BarnMini22DebugView_02_0d_PropertyChanged;
        }

        /// <summary>
        /// Keeps SFP1's displayed entries in step with the module's Properties collection. Added
        /// entries go through the matching Found method and removed ones through the Removed
        /// method, chosen by OptionIndex. Replace and Move actions fall through the outer switch
        /// unhandled.
        /// </summary>
        private void BarnMini22DebugView_SFP1_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Each new item is converted with 'as'. Entries whose OptionIndex is none of
                    // the three shown options pass through the inner switch untouched.
                    foreach (object o in e.NewItems)
                    {
                        SFPModule.SFPModuleProperty o2 = o as SFPModule.SFPModuleProperty;
                        switch (o2.OptionIndex)
                        {
                            case SFPModuleOptionIndex.InputLosSoftware: BarnMini22DebugView_SFP1_0x07_Found(o2); break;
                            case SFPModuleOptionIndex.OperatingModeSelect: BarnMini22DebugView_SFP1_0x0c_Found(o2); break;
                            case SFPModuleOptionIndex.InputLosHardware: BarnMini22DebugView_SFP1_0x0d_Found(o2); break;
                        }
                    }
                    break;
                // Remove and Reset share the removal path that walks OldItems.
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    foreach (object o in e.OldItems)
                    {
                        SFPModule.SFPModuleProperty o2 = o as SFPModule.SFPModuleProperty;
                        switch (o2.OptionIndex)
                        {
                            case SFPModuleOptionIndex.InputLosSoftware: BarnMini22DebugView_SFP1_0x07_Removed(o2); break;
                            case SFPModuleOptionIndex.OperatingModeSelect: BarnMini22DebugView_SFP1_0x0c_Removed(o2); break;
                            case SFPModuleOptionIndex.InputLosHardware: BarnMini22DebugView_SFP1_0x0d_Removed(o2); break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Same dispatch as the SFP1 handler, aimed at the SFP2 controls.
        /// </summary>
        private void BarnMini22DebugView_SFP2_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // The typed foreach variable casts each item to SFPModuleProperty, so an item
                    // of another type throws InvalidCastException here instead of yielding null.
                    foreach (SFPModule.SFPModuleProperty o2 in e.NewItems)
                    {
                        switch (o2.OptionIndex)
                        {
                            case SFPModuleOptionIndex.InputLosSoftware: BarnMini22DebugView_SFP2_0x07_Found(o2); break;
                            case SFPModuleOptionIndex.OperatingModeSelect: BarnMini22DebugView_SFP2_0x0c_Found(o2); break;
                            case SFPModuleOptionIndex.InputLosHardware: BarnMini22DebugView_SFP2_0x0d_Found(o2); break;
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    foreach (SFPModule.SFPModuleProperty o2 in e.OldItems)
                    {
                        switch (o2.OptionIndex)
                        {
                            case SFPModuleOptionIndex.InputLosSoftware: BarnMini22DebugView_SFP2_0x07_Removed(o2); break;
                            case SFPModuleOptionIndex.OperatingModeSelect: BarnMini22DebugView_SFP2_0x0c_Removed(o2); break;
                            case SFPModuleOptionIndex.InputLosHardware: BarnMini22DebugView_SFP2_0x0d_Removed(o2); break;
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Seeds the SFP1 controls from every entry the module already holds, then subscribes to
        /// its Properties collection so entries added or removed later are handled too. The
        /// Properties collection is cast to INotifyCollectionChanged for that subscription.
        /// </summary>
        private void SFP1_Found(SFPModule m)
        {
            // The if/else chain matches the same three option indexes as the collection-change
            // switch, and all other entries are skipped.
            foreach (SFPModule.SFPModuleProperty p in m.Properties)
            {
                if (p.OptionIndex == SFPModuleOptionIndex.InputLosSoftware)
                    BarnMini22DebugView_SFP1_0x07_Found(p);
                else if (p.OptionIndex == SFPModuleOptionIndex.OperatingModeSelect)
                    BarnMini22DebugView_SFP1_0x0c_Found(p);
                else if (p.OptionIndex == SFPModuleOptionIndex.InputLosHardware)
                    BarnMini22DebugView_SFP1_0x0d_Found(p);
            }
            ((INotifyCollectionChanged)m.Properties).CollectionChanged += BarnMini22DebugView_SFP1_CollectionChanged;
        }

        /// <summary>
        /// Mirror of SFP1_Found for the port 2 controls.
        /// </summary>
        private void SFP2_Found(SFPModule m)
        {
            foreach (SFPModule.SFPModuleProperty p in m.Properties)
            {
                if (p.OptionIndex == SFPModuleOptionIndex.InputLosSoftware)
                    BarnMini22DebugView_SFP2_0x07_Found(p);
                else if (p.OptionIndex == SFPModuleOptionIndex.OperatingModeSelect)
                    BarnMini22DebugView_SFP2_0x0c_Found(p);
                else if (p.OptionIndex == SFPModuleOptionIndex.InputLosHardware)
                    BarnMini22DebugView_SFP2_0x0d_Found(p);
            }
            ((INotifyCollectionChanged)m.Properties).CollectionChanged += BarnMini22DebugView_SFP2_CollectionChanged;
        }

        /// <summary>
        /// Undoes SFP1_Found. Every shown entry is hidden or cleared and unhooked, then the
        /// collection subscription is dropped, leaving no handler from this view on the module.
        /// </summary>
        private void SFP1_Removed(SFPModule m)
        {
            foreach (SFPModule.SFPModuleProperty p in m.Properties)
            {
                if (p.OptionIndex == SFPModuleOptionIndex.InputLosSoftware)
                    BarnMini22DebugView_SFP1_0x07_Removed(p);
                else if (p.OptionIndex == SFPModuleOptionIndex.OperatingModeSelect)
                    BarnMini22DebugView_SFP1_0x0c_Removed(p);
                else if (p.OptionIndex == SFPModuleOptionIndex.InputLosHardware)
                    BarnMini22DebugView_SFP1_0x0d_Removed(p);
            }
            ((INotifyCollectionChanged)m.Properties).CollectionChanged -= BarnMini22DebugView_SFP1_CollectionChanged;
        }

        /// <summary>
        /// Mirror of SFP1_Removed for the port 2 controls.
        /// </summary>
        private void SFP2_Removed(SFPModule m)
        {
            foreach (SFPModule.SFPModuleProperty p in m.Properties)
            {
                if (p.OptionIndex == SFPModuleOptionIndex.InputLosSoftware)
                    BarnMini22DebugView_SFP2_0x07_Removed(p);
                else if (p.OptionIndex == SFPModuleOptionIndex.OperatingModeSelect)
                    BarnMini22DebugView_SFP2_0x0c_Removed(p);
                else if (p.OptionIndex == SFPModuleOptionIndex.InputLosHardware)
                    BarnMini22DebugView_SFP2_0x0d_Removed(p);
            }
            ((INotifyCollectionChanged)m.Properties).CollectionChanged -= BarnMini22DebugView_SFP2_CollectionChanged;
        }

        /// <summary>
        /// Reacts to SFP modules appearing on or disappearing from the device. The items are
        /// unboxed as KeyValuePair&lt;uint, SFPModule&gt;, and the module's own PortIndex, not the
        /// key, selects the port. Modules with a PortIndex other than 1 or 2 are ignored.
        /// </summary>
        private void ModulesByIndex_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach(var o in e.NewItems)
                    {
                        // This unboxing cast needs exactly KeyValuePair<uint, SFPModule>; any
                        // other item type throws InvalidCastException.
                        var k = (System.Collections.Generic.KeyValuePair<uint, SFPModule>)o;
                        SFPModule module = k.Value;
                        switch (module.PortIndex)
                        {
                            case 1: SFP1_Found(module); break;
                            case 2: SFP2_Found(module); break;
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    // Removal runs the port's Removed method, so per-entry handlers and the
                    // Properties subscription are detached from the module as it leaves.
                    foreach (var o in e.OldItems)
                    {
                        var k = (System.Collections.Generic.KeyValuePair<uint, SFPModule>)o;
                        SFPModule module = k.Value;
                        switch (module.PortIndex)
                        {
                            case 1: SFP1_Removed(module); break;
                            case 2: SFP2_Removed(module); break;
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Central refresh for device-level fields. The property name selects which controls to
        /// rewrite, and each case re-reads the value from _Item. Names are matched as exact
        /// strings, so renaming a device property silently stops its control from updating, and
        /// names not listed are ignored.
        /// </summary>
        private void _Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "debug_rcrx1tx2_ddo0mute":
                    RC_RX1_TX2_DDO0_Mute.IsChecked = _Item.debug_rcrx1tx2_ddo0mute;
                    break;
                case "debug_rcrx1tx2_ddo0disable":
                    RC_RX1_TX2_DDO0_Disable.IsChecked = _Item.debug_rcrx1tx2_ddo0disable;
                    break;
                case "debug_rcrx1tx2_ddo0retimerbypass":
                    RC_RX1_TX2_DDO0_Bypass.IsChecked = _Item.debug_rcrx1tx2_ddo0retimerbypass;
                    break;
                case "debug_rcrx1tx2_ddo1mute":
                    RC_RX1_TX2_DDO1_Mute.IsChecked = _Item.debug_rcrx1tx2_ddo1mute;
                    break;
                case "debug_rcrx1tx2_ddo1disable":
                    RC_RX1_TX2_DDO1_Disable.IsChecked = _Item.debug_rcrx1tx2_ddo1disable;
                    break;
                case "debug_rcrx1tx2_ddo1retimerbypass":
                    RC_RX1_TX2_DDO1_Bypass.IsChecked = _Item.debug_rcrx1tx2_ddo1retimerbypass;
                    break;
                // Init flags update both the check box and the block's status rectangle.
                case "debug_rcrx1tx2_initok":
                    BoxRX1TX2.Fill = _Item.debug_rcrx1tx2_initok ? InitOK : InitFailed;
                    RC_RX1_TX2_InitOk.IsChecked = _Item.debug_rcrx1tx2_initok;
                    break;
                case "debug_rcrx1tx2_deviceid":
                    RC_RX1_TX2_Dev_Id.Text = "0x" + _Item.debug_rcrx1tx2_deviceid.ToString("x2");
                    break;
                case "debug_rcrx1tx2_primarycd":
                    RC_RX1_TX2_PRI_CD.IsChecked = _Item.debug_rcrx1tx2_primarycd;
                    break;
                case "debug_rcrx1tx2_lock":
                    RC_RX1_TX2_Lock.IsChecked = _Item.debug_rcrx1tx2_lock;
                    break;
                case "debug_rcrx1tx2_sleep":
                    RC_RX1_TX2_Sleep.IsChecked = _Item.debug_rcrx1tx2_sleep;
                    break;
                case "debug_rcrx1tx2_rate":
                    RC_RX1_TX2_Rate.Text = _Item.debug_rcrx1tx2_rate;
                    break;
                case "debug_rcrx2tx1_ddo0mute":
                    RC_RX2_TX1_DDO0_Mute.IsChecked = _Item.debug_rcrx2tx1_ddo0mute;
                    break;
                case "debug_rcrx2tx1_ddo0disable":
                    RC_RX2_TX1_DDO0_Disable.IsChecked = _Item.debug_rcrx2tx1_ddo0disable;
                    break;
                case "debug_rcrx2tx1_ddo0retimerbypass":
                    RC_RX2_TX1_DDO0_Bypass.IsChecked = _Item.debug_rcrx2tx1_ddo0retimerbypass;
                    break;
                case "debug_rcrx2tx1_ddo1mute":
                    RC_RX2_TX1_DDO1_Mute.IsChecked = _Item.debug_rcrx2tx1_ddo1mute;
                    break;
                case "debug_rcrx2tx1_ddo1disable":
                    RC_RX2_TX1_DDO1_Disable.IsChecked = _Item.debug_rcrx2tx1_ddo1disable;
                    break;
                case "debug_rcrx2tx1_ddo1retimerbypass":
                    RC_RX2_TX1_DDO1_Bypass.IsChecked = _Item.debug_rcrx2tx1_ddo1retimerbypass;
                    break;
                case "debug_rcrx2tx1_initok":
                    BoxRX2TX1.Fill = _Item.debug_rcrx2tx1_initok ? InitOK : InitFailed;
                    RC_RX2_TX1_InitOk.IsChecked = _Item.debug_rcrx2tx1_initok;
                    break;
                case "debug_rcrx2tx1_deviceid":
                    RC_RX2_TX1_Dev_Id.Text = "0x" + _Item.debug_rcrx2tx1_deviceid.ToString("x2");
                    break;
                case "debug_rcrx2tx1_primarycd":
                    RC_RX2_TX1_PRI_CD.IsChecked = _Item.debug_rcrx2tx1_primarycd;
                    break;
                case "debug_rcrx2tx1_lock":
                    RC_RX2_TX1_Lock.IsChecked = _Item.debug_rcrx2tx1_lock;
                    break;
                case "debug_rcrx2tx1_sleep":
                    RC_RX2_TX1_Sleep.IsChecked = _Item.debug_rcrx2tx1_sleep;
                    break;
                case "debug_rcrx2tx1_rate":
                    RC_RX2_TX1_Rate.Text = _Item.debug_rcrx2tx1_rate;
                    break;
                case "debug_flasheth_initok":
                    BoxFlashETH.Fill = _Item.debug_flasheth_initok ? InitOK : InitFailed;
                    FlashETH_InitOk.IsChecked = _Item.debug_flasheth_initok;
                    break;
                case "debug_flasheth_oui":
                    FlashETH_OUI.Text = "0x" + _Item.debug_flasheth_oui.ToString("x6");
                    break;
                case "debug_flasheth_ouivalid":
                    FlashETH_OUIOk.IsChecked = _Item.debug_flasheth_ouivalid;
                    break;
                case "debug_flasheth_readerrors":
                    FlashETH_ReadErrors.Text = _Item.debug_flasheth_readerrors.ToString();
                    break;
                case "debug_flashconfig_initok":
                    // Each of the four inputs to the config-flash colour recomputes the full
                    // condition, because a change to any one of them can flip it. Besides the
                    // colour, only the control for the changed field is rewritten.
                    BoxFlashConfig.Fill = (_Item.debug_flashconfig_initok && (!_Item.debug_flashconfig_wrongIC) && (_Item.debug_flashconfig_readerrors == 0) && (_Item.debug_flashconfig_writeerrors == 0)) ? InitOK : InitFailed;
                    FlashConfig_InitOk.IsChecked = _Item.debug_flashconfig_initok;
                    break;
                case "debug_flashconfig_readerrors":
                    BoxFlashConfig.Fill = (_Item.debug_flashconfig_initok && (!_Item.debug_flashconfig_wrongIC) && (_Item.debug_flashconfig_readerrors == 0) && (_Item.debug_flashconfig_writeerrors == 0)) ? InitOK : InitFailed;
                    FlashConfig_ReadErrors.Text = _Item.debug_flashconfig_readerrors.ToString();
                    break;
                case "debug_flashconfig_writeerrors":
                    BoxFlashConfig.Fill = (_Item.debug_flashconfig_initok && (!_Item.debug_flashconfig_wrongIC) && (_Item.debug_flashconfig_readerrors == 0) && (_Item.debug_flashconfig_writeerrors == 0)) ? InitOK : InitFailed;
                    FlashConfig_WriteErrors.Text = _Item.debug_flashconfig_writeerrors.ToString();
                    break;
                case "debug_flashconfig_wrongIC":
                    BoxFlashConfig.Fill = (_Item.debug_flashconfig_initok && (!_Item.debug_flashconfig_wrongIC) && (_Item.debug_flashconfig_readerrors == 0) && (_Item.debug_flashconfig_writeerrors == 0)) ? InitOK : InitFailed;
                    FlashConfig_WrongIC.IsChecked = _Item.debug_flashconfig_wrongIC;
                    break;
                case "debug_flashconfig_bootcounter":
                    FlashConfig_BootCounter.Text = _Item.debug_flashconfig_bootcounter.ToString();
                    break;
                case "debug_flashtemp_initok":
                    BoxFlashTempFirmware.Fill = _Item.debug_flashtemp_initok ? InitOK : InitFailed;
                    FlashTempFirmware_InitOk.IsChecked = _Item.debug_flashtemp_initok;
                    break;
                // Paired fields share a case. Whichever one changes, the lookup reruns with both
                // current values, so the two texts never mix an old code with a new one.
                case "debug_flashtemp_manufacturer":
                case "debug_flashtemp_id":
                    BarnMini05DebugView.Lookup_SPI_4mbit_Manufacturer_Model_0x9f((byte)_Item.debug_flashtemp_manufacturer, (byte)_Item.debug_flashtemp_id, out string manufacturer, out string modelstr);
                    FlashTempFirmware_Manufacturer.Text = manufacturer;
                    FlashTempFirmware_Id.Text = modelstr;
                    break;
                case "debug_flashtemp_capacity":
                case "debug_flashtemp_capacitystring":
                    FlashTempFirmware_Capacity.Text = "0x" + _Item.debug_flashtemp_capacity.ToString("x2") + " " + _Item.debug_flashtemp_capacitystring;
                    break;
                // Bootloader, firmware version, serial number and PCB version changes all rerun
                // UpdateFirmwareColor, since each is one of its inputs.
                case "debug_bootloader":
                    Bootloader_Version.Text = _Item.debug_bootloader;
                    UpdateFirmwareColor();
                    break;
                case "debug_stm32_initok":
                    BoxMCU.Fill = _Item.debug_stm32_initok ? InitOK : InitFailed;
                    STM32_InitOk.IsChecked = _Item.debug_stm32_initok;
                    break;
                case "debug_stm32_hashok":
                    STM32_HashOk.IsChecked = _Item.debug_stm32_hashok;
                    break;
                case "debug_stm32_devid":
                case "debug_stm32_device":
                    STM32_Device.Text = "0x" + _Item.debug_stm32_devid.ToString("x2") + " " + _Item.debug_stm32_device;
                    break;
                case "debug_stm32_revid":
                case "debug_stm32_revision":
                    STM32_Revision.Text = "0x" + _Item.debug_stm32_revid.ToString("x2") + " " + _Item.debug_stm32_revision;
                    break;
                case "debug_stm32_flashsizekb":
                    STM32_FlashSize.Text = _Item.debug_stm32_flashsizekb;
                    break;
                case "debug_stm32_uniqeid":
                    STM32_UniqeId.Text = _Item.debug_stm32_uniqeid;
                    break;
                case "debug_eth_macinitok":
                    BoxMAC.Fill = (_Item.debug_eth_macinitok && (_Item.debug_eth_mdioerrors == 0)) ? InitOK : InitFailed;
                    MAC_InitOk.IsChecked = _Item.debug_eth_macinitok;
                    break;
                case "debug_eth_mdioerrors":
                    BoxMAC.Fill = (_Item.debug_eth_macinitok && (_Item.debug_eth_mdioerrors == 0)) ? InitOK : InitFailed;
                    MAC_MDIO_Errors.Text = _Item.debug_eth_mdioerrors.ToString();
                    break;
                case "debug_eth_rxcounter":
                    MAC_RxCounter.Text = _Item.debug_eth_rxcounter.ToString();
                    break;
                case "debug_eth_txcounter":
                    MAC_TxCounter.Text = _Item.debug_eth_txcounter.ToString();
                    break;
                case "debug_eth_phyinitok":
                    PHY_InitOk.IsChecked = _Item.debug_eth_phyinitok;
                    BoxPHY.Fill = _Item.debug_eth_phyinitok ? InitOK : InitFailed;
                    break;
                case "debug_eth_phyid":
                    PHY_ID.Text = _Item.debug_eth_phyid.ToString();
                    break;
                case "debug_eth_phylinkup":
                    PHY_LinkUp.IsChecked = _Item.debug_eth_phylinkup;
                    break;
                case "debug_eth_phyoperationmode":
                    PHY_Mode.Text = _Item.debug_eth_phyoperationmode;
                    break;
                case "debug_eth_phyregvalue2":
                case "debug_eth_phyregvalue3":
                    // Both register texts and both derived labels are rebuilt when either register
                    // changes, because manufacturer and model detection read both values. Here
                    // each register is padded to four hex digits, so 0x0022 shows as "0x0022".
                    PHY_Reg0x02.Text = "0x" + _Item.debug_eth_phyregvalue2.ToString("x4");
                    PHY_Reg0x03.Text = "0x" + _Item.debug_eth_phyregvalue3.ToString("x4");
                    if ((_Item.debug_eth_phyregvalue2 == 0x0022) && ((_Item.debug_eth_phyregvalue3 & 0xFC00) == 0x1400))
                        PHY_Manufacturer.Text = "MicroChip";
                    else
                        PHY_Manufacturer.Text = "Unknown";
                    // Same mask test as in the setter: bits 4 to 9 of register 3 must equal 0x0160
                    // before the low nibble is read as a revision.
                    if ((_Item.debug_eth_phyregvalue3 & 0x03F0) == 0x0160)
                    {
                        switch (_Item.debug_eth_phyregvalue3 & 0x000F)
                        {
                            case 0x0: PHY_Model.Text = "KSZ8081RNA, revA/A2"; break;
                            case 0x1: PHY_Model.Text = "KSZ8081RNA, revA3"; break;
                            default: PHY_Model.Text = "KSZ8081RNA, XYZ"; break;
                        }
                    }
                    else
                        PHY_Model.Text = "Unknown";
                    break;
                // Same negative-means-Unknown rule as in the setter.
                case "debug_eth_erratafix1":
                    PHY_ErrataFix1.Text = (_Item.debug_eth_erratafix1 >= 0) ? _Item.debug_eth_erratafix1.ToString() : "Unknown";
                    break;
                case "debug_eth_erratafix2":
                    PHY_ErrataFix2.Text = (_Item.debug_eth_erratafix2 >= 0) ? _Item.debug_eth_erratafix2.ToString() : "Unknown";
                    break;
                case "debug_eth_erratafix3":
                    PHY_ErrataFix3.Text = (_Item.debug_eth_erratafix3 >= 0) ? _Item.debug_eth_erratafix3.ToString() : "Unknown";
                    break;
                case "FirmwareVersion":
                    Firmware_Version.Text = ((IFirmwareVersion)_Item).FirmwareVersion;
                    UpdateFirmwareColor();
                    break;
                case "firmwareSerialNumber":
                    Firmware_SerialNumber.Text = _Item.firmwareSerialNumber;
                    UpdateFirmwareColor();
                    break;
                // Same PCB mapping as in the setter, after which UpdateFirmwareColor re-rates the
                // PCB version.
                case "PCBVersion":
                    Firmware_PCBVersion.Text = (_Item.PCBVersion == 1) ? "V16_201807" : ((_Item.PCBVersion == 2) ? "V10_201811" : ((_Item.PCBVersion == 3) ? "V20_202203" : ("Unknown (" + _Item.PCBVersion.ToString() + ")")));
                    UpdateFirmwareColor();
                    break;
                // Only this case updates the enable button. The button's click handler calls Debug
                // and relies on this notification to change the button's look.
                case "debug_enabled":
                    EnableButton.Background = _Item.debug_enabled ? InitOK : InitFailed;
                    EnableButton.Content = _Item.debug_enabled ? "Debug enabled" : "Enable debugging";
                    break;
            }
        }

        #endregion

        #region Coloring

        /// <summary>
        /// The brushes are fetched from MainWindow's static properties on every access rather than
        /// cached here.
        /// </summary>
        private Brush InitOK { get { return MainWindow.DebugView_InitOK; } }

        /// <summary>
        /// InitWarning is used only by the firmware box, for problems below the bootloader level.
        /// </summary>
        private Brush InitWarning { get { return MainWindow.DebugView_InitWarning; } }

        private Brush InitFailed { get { return MainWindow.DebugView_InitFailed; } }

        #endregion

        /// <summary>
        /// Starts with the four LOS check boxes hidden and the eight block rectangles set to
        /// InitFailed, so the panel reads as not initialized until an Item is assigned and SFP
        /// entries are found.
        /// </summary>
        public BarnMini22DebugView()
        {
            InitializeComponent();
            // Visibility.Hidden keeps the layout space, so the surrounding layout does not shift
            // when entries appear or disappear.
            SFP1_LOS_SW.Visibility = Visibility.Hidden;
            SFP1_LOS_HW.Visibility = Visibility.Hidden;
            SFP2_LOS_SW.Visibility = Visibility.Hidden;
            SFP2_LOS_HW.Visibility = Visibility.Hidden;

            BoxPHY.Fill = InitFailed;
            BoxMAC.Fill = InitFailed;
            BoxMCU.Fill = InitFailed;
            BoxFlashTempFirmware.Fill = InitFailed;
            BoxFlashConfig.Fill = InitFailed;
            BoxFlashETH.Fill = InitFailed;
            BoxRX1TX2.Fill = InitFailed;
            BoxRX2TX1.Fill = InitFailed;
        }

        /// <summary>
        /// Asks the device to enable debugging. The button's background and caption change only
        /// when the device later raises debug_enabled.
        /// </summary>
        private void EnableButton_Click(object sender, RoutedEventArgs e)
        {
            _Item.Debug();
        }

        /// <summary>
        /// Rates firmware health in two tiers. A bootloader-level problem paints BoxFirmware with
        /// InitFailed, any lesser problem gives InitWarning, and no problem gives InitOK. Each
        /// failing field is shown in bold and each passing one in normal weight.
        /// </summary>
        public void UpdateFirmwareColor()
        {
            bool hasBootloaderErrors, hasAnyErrors;
            hasBootloaderErrors = hasAnyErrors = false;
            // With no device, all four fields go bold and the box shows InitFailed.
            if (_Item == null)
            {
                hasBootloaderErrors = true;
                Firmware_Version.FontWeight = FontWeights.Bold;
                Firmware_SerialNumber.FontWeight = FontWeights.Bold;
                Firmware_PCBVersion.FontWeight = FontWeights.Bold;
                Bootloader_Version.FontWeight = FontWeights.Bold;
            }
            else
            {
                IFirmwareVersion vitem = _Item;
                // The firmware version must be at least five characters long and start with '1'.
                // "1.2.3" passes, while "0.9.1" or "1.2" count as bootloader-level errors.
                if ((vitem.FirmwareVersion.Length < 5) || (vitem.FirmwareVersion[0] != '1'))
                {
                    hasBootloaderErrors = true;
                    hasAnyErrors = true;
                    Firmware_Version.FontWeight = FontWeights.Bold;
                }
                else
                    Firmware_Version.FontWeight = FontWeights.Normal;
                // A serial number shorter than five characters, such as "123", counts only as a
                // warning.
                if (_Item.firmwareSerialNumber.Length < 5)
                {
                    hasAnyErrors = true;
                    Firmware_SerialNumber.FontWeight = FontWeights.Bold;
                }
                else
                    Firmware_SerialNumber.FontWeight = FontWeights.Normal;
                // PCB codes below 2, such as 1 or 0, count only as warnings, and codes of 2 and
                // above pass.
                if (_Item.PCBVersion < 2)
                {
                    hasAnyErrors = true;
                    Firmware_PCBVersion.FontWeight = FontWeights.Bold;
                }
                else
                    Firmware_PCBVersion.FontWeight = FontWeights.Normal;
            }
            // A bootloader string of "v3" passes and "v2" is a warning. Any other string is a
            // bootloader-level error.
            if (_Item != null)
            {
                if (_Item.debug_bootloader == "v3")
                {
                    Bootloader_Version.FontWeight = FontWeights.Normal;
                }
                else if (_Item.debug_bootloader == "v2")
                {
                    hasAnyErrors = true;
                    Bootloader_Version.FontWeight = FontWeights.Bold;
                }
                else
                {
                    hasBootloaderErrors = true;
                    hasAnyErrors = true;
                    Bootloader_Version.FontWeight = FontWeights.Bold;
                }
            }
            // Worked case: firmware "1.4.0", serial "12345", PCB 3 and bootloader "v2" set only
            // hasAnyErrors, so the box gets InitWarning. Changing the bootloader to "v1" also sets
            // hasBootloaderErrors, and the box gets InitFailed.
            BoxFirmware.Fill = hasBootloaderErrors ? InitFailed : (hasAnyErrors ? InitWarning : InitOK);
        }
    }
}
