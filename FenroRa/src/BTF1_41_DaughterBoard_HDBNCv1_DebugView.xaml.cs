/*
 * Drives a WPF debug panel for one daughter board of a TelnetObjectBTF1x device. It turns the
 * device's diagnostics entries, matrix input and output ports and property-change notifications
 * into texts, check boxes and coloured status boxes. Assigning Item detaches the previous device
 * by replaying its collections as Remove events, then attaches the new one by replaying its
 * current collections as Add events before subscribing, so the same three collection handlers
 * serve both the initial load and live updates. Diagnostics entries are routed by OptionIndex into
 * per-chip slots, held either in this class or in 32 RC_tracker objects, and ports with Ids 17 to
 * 32 go to trackers that share those panels. Each slot setter moves its PropertyChanged
 * subscription and recomputes the matching box colour from the three brushes MainWindow supplies.
 */
using static CaldaDor.Matrix;
using FenroRa;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using static FenroRa.BTF1_41_DebugView;

namespace FenroRa
{
  /// <summary>
  /// Interaction logic for BTF1_41_DaughterBoard_HDBNCv1_DebugView.xaml
  /// </summary>
  public partial class BTF1_41_DaughterBoard_HDBNCv1_DebugView : UserControl
  {
    /// <summary>
    /// The attached device, or null when none is attached. _Item_PropertyChanged and the lock
    /// buttons do nothing while it is null, and Update_Firmware_BackGround treats null as a PCB
    /// version fault.
    /// </summary>
    TelnetObjectBTF1x _Item = null;
    /// <summary>
    /// EQs and CDs are keyed 0x11 to 0x20 (17 to 32) and are filled once in the constructor.
    /// Diag_Added, Diag_Removed and the port handlers index them directly, so a new case using any
    /// other key would throw KeyNotFoundException.
    /// </summary>
    Dictionary<uint, RC_tracker> EQs = new Dictionary<uint, RC_tracker>();
    Dictionary<uint, RC_tracker> CDs = new Dictionary<uint, RC_tracker>();
    /// <summary>
    /// Inputs and Outputs use the same keys, matched against port Ids. Each one wraps the EQ or CD
    /// tracker with the same key, so port data and diagnostics for one Id show on the same panel.
    /// </summary>
    Dictionary<uint, TelnetInputPort_Tracker> Inputs = new Dictionary<uint, TelnetInputPort_Tracker>();
    Dictionary<uint, TelnetOutputPort_Tracker> Outputs = new Dictionary<uint, TelnetOutputPort_Tracker>();
    /// <summary>
    /// Set-only property. Every attach and detach runs through this setter, which keeps the event
    /// subscriptions and the panel contents in step with exactly one device.
    /// </summary>
    public TelnetObjectBTF1x Item
    {
      set
      {
        // Detach runs first, while _Item still points at the old device. Each collection is
        // replayed as Remove before its handler is unhooked, so every slot setter drops its own
        // PropertyChanged subscription on the old entries.
        if (_Item != null)
        {
          IDiagnostics item = _Item;
          // ToList builds the IList that NotifyCollectionChangedEventArgs needs. The handler then
          // walks this snapshot instead of the live collection.
          this.Diagnostics_CollectionChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item.Diagnostics.ToList<DiagnosticsEntry>()));

          item.Diagnostics.CollectionChanged -= Diagnostics_CollectionChanged;
          IMatrixAvailable matrixItem = _Item;
          // The port collections are cast to INotifyCollectionChanged to reach their
          // CollectionChanged event. The Remove replay sends SetPort(null, null) to each tracker
          // for Ids 17 to 32.
          this.InputPorts_CollectionChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, matrixItem.MatrixSwitch.InputPorts.ToList<InputPort>()));
          ((INotifyCollectionChanged)matrixItem.MatrixSwitch.InputPorts).CollectionChanged -= InputPorts_CollectionChanged;
          this.OutputPorts_CollectionChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, matrixItem.MatrixSwitch.OutputPorts.ToList<OutputPort>()));
          ((INotifyCollectionChanged)matrixItem.MatrixSwitch.OutputPorts).CollectionChanged -= OutputPorts_CollectionChanged;
          _Item.PropertyChanged -= _Item_PropertyChanged;
          // debuginfo_clear is sent after unsubscribing but before _Item is replaced. The
          // handler's null guard therefore passes, and Update_Firmware_BackGround still reads the
          // outgoing device's PCB version.
          _Item_PropertyChanged(_Item, new PropertyChangedEventArgs("debuginfo_clear"));
        }

        _Item = value;

        // Setting null stops here. If a device was attached before, the panel stays as the clear
        // step left it; otherwise nothing changes.
        if (value == null)
        {
          return;
        }

        IDiagnostics item2 = _Item;
        // Entries already present are replayed as Add before subscribing. They go through the same
        // Diag_Added routing as entries that arrive later.
        Diagnostics_CollectionChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item2.Diagnostics.ToList<DiagnosticsEntry>()));
        item2.Diagnostics.CollectionChanged += Diagnostics_CollectionChanged;
        IMatrixAvailable matrixItem2 = _Item;
        // Ports already present are handed to their trackers the same way, by replaying them as
        // Add before hooking live changes.
        InputPorts_CollectionChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, matrixItem2.MatrixSwitch.InputPorts.ToList<InputPort>()));
        ((INotifyCollectionChanged)matrixItem2.MatrixSwitch.InputPorts).CollectionChanged += InputPorts_CollectionChanged;
        OutputPorts_CollectionChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, matrixItem2.MatrixSwitch.OutputPorts.ToList<OutputPort>()));
        ((INotifyCollectionChanged)matrixItem2.MatrixSwitch.OutputPorts).CollectionChanged += OutputPorts_CollectionChanged;
        _Item.PropertyChanged += _Item_PropertyChanged;
        // The individual property cases only fire on later changes. debuginfo_refresh fills every
        // text field and both box colours in one pass for the newly attached device.
        _Item_PropertyChanged(_Item, new PropertyChangedEventArgs("debuginfo_refresh"));

      }
    }

    /// <summary>
    /// Recomputes the MCU box from the texts currently shown and from the temperature entry. Each
    /// failing item is set bold, and the fill takes the worst result: fault over warning over OK.
    /// </summary>
    private void Update_MCU_BackGround()
    {
      bool fault = false;
      bool warning = false;
      // "0x0000 Unknown" counts as not yet read and is never flagged. Any other device text must
      // match the expected device string exactly. The plain "Unknown" that string_or_unknown
      // produces matches neither string, so it turns bold and marks a fault.
      if (STM32_Device.Text != "0x0000 Unknown")
      {
        if (STM32_Device.Text != "STM32F101/STM32F102/STM32F103 medium-density device")
        {
          STM32_Device.FontWeight = FontWeights.Bold;
          fault = true;
        }
        else
        {
          STM32_Device.FontWeight = FontWeights.Normal;
        }
      }
      else
      {
        // STM32_Revision's weight is only touched here. No other branch makes it bold.
        STM32_Device.FontWeight = FontWeights.Normal;
        STM32_Revision.FontWeight = FontWeights.Normal;
      }

      // The flash text must equal "64K FLASH" exactly, so "Unknown" is a fault as well.
      if (STM32_FlashSize.Text != "64K FLASH")
      {
        STM32_FlashSize.FontWeight = FontWeights.Bold;
        fault = true;
      }
      else
      {
        STM32_FlashSize.FontWeight = FontWeights.Normal;
      }

      // The comparisons are strict. With a warning max of 70 and a fault max of 85, a value of 75
      // gives a warning, 86 gives a fault, and 85 exactly is only a warning.
      if (_prop_MCU_temp != null)
      {
        if (_prop_MCU_temp.ValueInteger > _prop_MCU_temp.IntegerFaultMaxValue)
        {
          STM32_Temp.FontWeight = FontWeights.Bold;
          fault = true;
        }
        else if (_prop_MCU_temp.ValueInteger > _prop_MCU_temp.IntegerWarningMaxValue)
        {
          STM32_Temp.FontWeight = FontWeights.Bold;
          warning = true;
        }
        else
        {
          STM32_Temp.FontWeight = FontWeights.Normal;
        }
      }
      else
      {
        // No temperature entry attached counts as a fault.
        STM32_Temp.FontWeight = FontWeights.Bold;
        fault = true;
      }

      if (fault)
      {
        BoxMCU.Fill = InitFailed;
      }
      else if (warning)
      {
        BoxMCU.Fill = InitWarning;
      }
      else
      {
        BoxMCU.Fill = InitOK;
      }
    }

    /// <summary>
    /// Recomputes the firmware box from the model text, the serial text and the device's PCB
    /// version number. Nothing in this method sets warning, so the fill ends up either InitFailed
    /// or InitOK.
    /// </summary>
    private void Update_Firmware_BackGround()
    {
      bool fault = false;
      bool warning = false;

      if (FlashConfig_Model.Text != "HDBNCv1")
      {
        FlashConfig_Model.FontWeight = FontWeights.Bold;
        fault = true;
      }
      else
      {
        FlashConfig_Model.FontWeight = FontWeights.Normal;
      }

      // A serial counts as a fault when it is "Unknown" or shorter than 5 characters. "1234" fails
      // and "12345" passes.
      if (FlashConfig_PCBSerial.Text == "Unknown" || FlashConfig_PCBSerial.Text.Length < 5)
      {
        FlashConfig_PCBSerial.FontWeight = FontWeights.Bold;
        fault = true;
      }
      else
      {
        FlashConfig_PCBSerial.FontWeight = FontWeights.Normal;
      }

      // The number itself is checked, not the label version_to_string made from it. Versions 0 to
      // 2, or no attached device, are a fault.
      if (_Item == null || _Item.btf1x_right_pcb_version < 3)
      {
        FlashConfig_PCBVersion.FontWeight = FontWeights.Bold;
        fault = true;
      }
      else
      {
        FlashConfig_PCBVersion.FontWeight = FontWeights.Normal;
      }

      if (fault)
      {
        BoxFirmware.Fill = InitFailed;
      }
      else if (warning)
      {
        BoxFirmware.Fill = InitWarning;
      }
      else
      {
        BoxFirmware.Fill = InitOK;
      }
    }

    /// <summary>
    /// Maps null and the empty string to "Unknown" so that the text boxes never show blank. Every
    /// other input is returned unchanged.
    /// </summary>
    private string string_or_unknown(String input)
    {
      if (input == null) return "Unknown";
      if (input == "") return "Unknown";
      return input;
    }

    /// <summary>
    /// Turns a PCB version number into its display label. Numbers outside 0 to 3 fall back to the
    /// number followed by " Unknown", for example 5 becomes "5 Unknown".
    /// </summary>
    private string version_to_string(int input)
    {
      switch (input)
      {
        case 0: return "Not set";
        case 1: return "v1.0_??????";
        case 2: return "v1.1_202206";
        case 3: return "v1.2_202306";
        default: return input.ToString() + " Unknown";
      }
    }

    /// <summary>
    /// Maps each device property name to the text field it feeds and recomputes the matching box.
    /// The two synthetic names, debuginfo_refresh and debuginfo_clear, are raised only by the Item
    /// setter. Names not listed are ignored.
    /// </summary>
    private void _Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (_Item == null) return;

      switch (e.PropertyName)
      {
        // The "right." names are properties of _Item.right, and this case reads _Item.right
        // without a null check. Only debuginfo_refresh guards against right being null.
        case "right.MCU_Dev":
          {
            STM32_Device.Text = string_or_unknown(_Item.right.MCU_Dev);
            Update_MCU_BackGround();
          }
          break;
        case "right.MCU_RevCode":
          {
            STM32_Revision.Text = string_or_unknown(_Item.right.MCU_RevCode);
            Update_MCU_BackGround();
          }
          break;
        // A change to any one of the three words rebuilds the whole id. Each word is formatted as
        // 8 uppercase hex digits, so 0x1A becomes "0000001A" and the result is always 24
        // characters.
        case "right.STM32_UIDw0":
        case "right.STM32_UIDw1":
        case "right.STM32_UIDw2":
          {
            STM32_UniqeId.Text = _Item.right.STM32_UIDw0.ToString("X8") + _Item.right.STM32_UIDw1.ToString("X8") + _Item.right.STM32_UIDw2.ToString("X8");
            Update_MCU_BackGround();
          }
          break;
        case "right.MCU_Storage":
          {
            STM32_FlashSize.Text = string_or_unknown(_Item.right.MCU_Storage);
            Update_MCU_BackGround();
          }
          break;
        case "btf1x_right_model":
          {
            FlashConfig_Model.Text = string_or_unknown(_Item.btf1x_right_model);
            Update_Firmware_BackGround();
          }
          break;
        case "btf1x_right_pcb_serialnumber":
          {
            FlashConfig_PCBSerial.Text = string_or_unknown(_Item.btf1x_right_pcb_serialnumber);
            Update_Firmware_BackGround();
          }
          break;
        case "btf1x_right_pcb_version":
          {
            FlashConfig_PCBVersion.Text = version_to_string(_Item.btf1x_right_pcb_version);
            Update_Firmware_BackGround();
          }
          break;
        case "btf1x_debuglog_right_daughterboard":
          {
            // The button is enabled only when a log string exists. Clearing IsChecked raises the
            // Unchecked handler, which collapses the log view; otherwise the view text is
            // refreshed.
            btnViewBootLog.IsEnabled = _Item.btf1x_debuglog_right_daughterboard != null;
            if (!btnViewBootLog.IsEnabled)
            {
              btnViewBootLog.IsChecked = false;
            }
            else
            {
              ViewBootLog.Text = _Item.btf1x_debuglog_right_daughterboard;
            }
          }
          break;
        case "debuginfo_refresh":
          {
            // With no right object, all four MCU fields fall back to "Unknown". The MCU box is
            // then recomputed from those texts.
            if (_Item.right != null)
            {
              STM32_Device.Text = string_or_unknown(_Item.right.MCU_Dev);
              STM32_Revision.Text = string_or_unknown(_Item.right.MCU_RevCode);

              // Unlike the single-word case, the id is shown only when all three words are
              // non-zero. For example, words 1, 0, 5 display "Unknown".
              if(_Item.right.STM32_UIDw0 != 0 && _Item.right.STM32_UIDw1 != 0 && _Item.right.STM32_UIDw2 != 0)
              {
                STM32_UniqeId.Text = _Item.right.STM32_UIDw0.ToString("X8") + _Item.right.STM32_UIDw1.ToString("X8") + _Item.right.STM32_UIDw2.ToString("X8");
              }
              else
              {
                STM32_UniqeId.Text = "Unknown";
              }
              STM32_FlashSize.Text = string_or_unknown(_Item.right.MCU_Storage);
            }
            else
            {
              STM32_Device.Text = "Unknown";
              STM32_Revision.Text = "Unknown";
              STM32_UniqeId.Text = "Unknown";
              STM32_FlashSize.Text = "Unknown";
            }
            Update_MCU_BackGround();

            FlashConfig_Model.Text = string_or_unknown(_Item.btf1x_right_model);
            FlashConfig_PCBSerial.Text = string_or_unknown(_Item.btf1x_right_pcb_serialnumber);
            FlashConfig_PCBVersion.Text = version_to_string(_Item.btf1x_right_pcb_version);
            btnViewBootLog.IsEnabled = _Item.btf1x_debuglog_right_daughterboard != null;
            if (!btnViewBootLog.IsEnabled)
            {
              btnViewBootLog.IsChecked = false;
            }
            else
            {
              ViewBootLog.Text = _Item.btf1x_debuglog_right_daughterboard;
            }

            Update_Firmware_BackGround();
          }
          break;
        case "debuginfo_clear":
          {
            // Only the firmware fields are reset to "Unknown" here. The STM32 texts keep their
            // current values, and the MCU box is recomputed from them.
            Update_MCU_BackGround();

            FlashConfig_Model.Text = "Unknown";
            FlashConfig_PCBSerial.Text = "Unknown";
            FlashConfig_PCBVersion.Text = "Unknown";
            btnViewBootLog.IsEnabled = false;
            btnViewBootLog.IsChecked = false;
            Update_Firmware_BackGround();
          }
          break;
      }

    }
    /// <summary>
    /// Routes matrix input port changes to the trackers. Only Ids 17 to 32 have trackers, so other
    /// ports are ignored. Move and Replace actions fall through with no effect.
    /// </summary>
    private void InputPorts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      switch (e.Action)
      {
        case NotifyCollectionChangedAction.Add:
          foreach (object item in e.NewItems)
          {
            TelnetObjectBTF1x.TelnetInputPort Port = item as TelnetObjectBTF1x.TelnetInputPort;
            // This range matches the Inputs keys 0x11 to 0x20 exactly, so the lookup cannot miss.
            // Port Id 17 reaches Inputs[0x11], which shares EQs[0x11] and the RC17 panel.
            if (Port.Id >= 17 && Port.Id <= 32)
            {
              Inputs[Port.Id].SetPort(Port, Port.debug_GS12341());
            }
          }
          break;
        // A Reset carries no OldItems, so every tracker is detached rather than only the matching
        // ones.
        case NotifyCollectionChangedAction.Reset:
          foreach (TelnetInputPort_Tracker tracker in Inputs.Values)
          {
            tracker.SetPort(null, null);
          }
          break;
        case NotifyCollectionChangedAction.Remove:
          foreach (object item in e.OldItems)
          {
            TelnetObjectBTF1x.TelnetInputPort Port = item as TelnetObjectBTF1x.TelnetInputPort;
            if (Port.Id >= 17 && Port.Id <= 32)
            {
              Inputs[Port.Id].SetPort(null,null);
            }
          }
          break;
      }

    }

    /// <summary>
    /// Same routing as InputPorts_CollectionChanged, but for output ports. Ids 17 to 32 go to the
    /// Outputs trackers that share the CD panels.
    /// </summary>
    private void OutputPorts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      switch (e.Action)
      {
        case NotifyCollectionChangedAction.Add:
          foreach (object item in e.NewItems)
          {
            TelnetObjectBTF1x.TelnetOutputPort Port = item as TelnetObjectBTF1x.TelnetOutputPort;
            if (Port.Id >= 17 && Port.Id <= 32)
            {
              Outputs[Port.Id].SetPort(Port, Port.debug_GS12281());
            }
          }
          break;
        case NotifyCollectionChangedAction.Reset:
          foreach (TelnetOutputPort_Tracker tracker in Outputs.Values)
          {
            tracker.SetPort(null, null);
          }
          break;
        case NotifyCollectionChangedAction.Remove:
          foreach (object item in e.OldItems)
          {
            TelnetObjectBTF1x.TelnetOutputPort Port = item as TelnetObjectBTF1x.TelnetOutputPort;
            if (Port.Id >= 17 && Port.Id <= 32)
            {
              Outputs[Port.Id].SetPort(null, null);
            }
          }
          break;
      }
    }

    /// <summary>
    /// The box turns green only when both U128 entries are attached and init succeeded. Then the
    /// comm error text decides: exactly "0" gives OK, and any other text gives a warning. A missing
    /// entry or failed init gives InitFailed.
    /// </summary>
    private void Update_U128_Background()
    {
      if ((_prop_U128_Init != null) && (_prop_U128_CommErr != null))
      {
        // Init counts as successful only when the value equals both the fault min and the fault
        // max. With both limits at 1, a value of 1 passes and a value of 0 fails.
        if ((_prop_U128_Init.ValueInteger == _prop_U128_Init.IntegerFaultMinValue) && (_prop_U128_Init.ValueInteger == _prop_U128_Init.IntegerFaultMaxValue))
        {
          BoxU128.Fill = ((_prop_U128_CommErr.Value == "0")) ? InitOK : InitWarning;
        }
        else
        {
          BoxU128.Fill = InitFailed;
        }
      }
      else
      {
        BoxU128.Fill = InitFailed;
      }
    }

    DiagnosticsEntry _prop_U128_Init = null;
    /// <summary>
    /// Every slot setter follows the same pattern. A same-reference assignment is a no-op, the old
    /// entry is unhooked, and the new entry is hooked and pushed through its handler once so the
    /// panel updates at once.
    /// </summary>
    DiagnosticsEntry prop_U128_Init
    {
      set
      {
        if (_prop_U128_Init == value) return;

        if (_prop_U128_Init != null)
        {
          _prop_U128_Init.PropertyChanged -= _prop_U128_Init_PropertyChanged;
        }

        _prop_U128_Init = value;

        if (_prop_U128_Init != null)
        {
          _prop_U128_Init.PropertyChanged += _prop_U128_Init_PropertyChanged;
          _prop_U128_Init_PropertyChanged(null, new PropertyChangedEventArgs("ValueInteger"));
        }
        else
        {
          // With the slot empty, the background recomputes to InitFailed and the check box is
          // cleared.
          Update_U128_Background();
          U128_InitOk.IsChecked = false;
        }
      }
    }

    /// <summary>
    /// The check box uses the same min and max test as Update_U128_Background. Only ValueInteger
    /// changes are acted on, and other property names are ignored.
    /// </summary>
    private void _prop_U128_Init_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "ValueInteger":
          U128_InitOk.IsChecked = (_prop_U128_Init.ValueInteger == _prop_U128_Init.IntegerFaultMinValue) && (_prop_U128_Init.ValueInteger == _prop_U128_Init.IntegerFaultMaxValue);
          Update_U128_Background();
          break;
      }
    }

    DiagnosticsEntry _prop_U128_CommErr = null;
    /// <summary>
    /// Same pattern for the U128 comm error entry. Its Value text is shown as-is, and "Unkn" is
    /// shown once the slot is emptied.
    /// </summary>
    DiagnosticsEntry prop_U128_CommErr
    {
      set
      {
        if (_prop_U128_CommErr == value) return;

        if (_prop_U128_CommErr != null)
        {
          _prop_U128_CommErr.PropertyChanged -= _prop_U128_CommErr_PropertyChanged ;
        }

        _prop_U128_CommErr = value;

        if (_prop_U128_CommErr != null)
        {
          _prop_U128_CommErr.PropertyChanged += _prop_U128_CommErr_PropertyChanged;
          _prop_U128_CommErr_PropertyChanged(null, new PropertyChangedEventArgs("Value"));
        }
        else
        {
          Update_U128_Background();
          U128_ComErrors.Text = "Unkn";
        }
      }
    }

    /// <summary>
    /// Runs on Value changes, copying the raw text and recomputing the U128 box. The box reads this
    /// text to choose between OK and warning.
    /// </summary>
    private void _prop_U128_CommErr_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "Value":
          U128_ComErrors.Text = _prop_U128_CommErr.Value;
          Update_U128_Background();
          break;
      }
    }


    /// <summary>
    /// Same rule as Update_U128_Background, applied to the U129 entries and BoxU129.
    /// </summary>
    private void Update_U129_Background()
    {
      if ((_prop_U129_Init != null) && (_prop_U129_CommErr != null))
      {
        if ((_prop_U129_Init.ValueInteger == _prop_U129_Init.IntegerFaultMinValue) && (_prop_U129_Init.ValueInteger == _prop_U129_Init.IntegerFaultMaxValue))
        {
          BoxU129.Fill = ((_prop_U129_CommErr.Value == "0")) ? InitOK : InitWarning;
        }
        else
        {
          BoxU129.Fill = InitFailed;
        }
      }
      else
      {
        BoxU129.Fill = InitFailed;
      }
    }

    DiagnosticsEntry _prop_U129_Init = null;
    /// <summary>
    /// Holds the U129 init entry with the same swap-subscribe-refresh pattern. Diag_Added fills it
    /// from OptionIndex 0x0940.
    /// </summary>
    DiagnosticsEntry prop_U129_Init
    {
      set
      {
        if (_prop_U129_Init == value) return;

        if (_prop_U129_Init != null)
        {
          _prop_U129_Init.PropertyChanged -= _prop_U129_Init_PropertyChanged;
        }

        _prop_U129_Init = value;

        if (_prop_U129_Init != null)
        {
          _prop_U129_Init.PropertyChanged += _prop_U129_Init_PropertyChanged;
          _prop_U129_Init_PropertyChanged(null, new PropertyChangedEventArgs("ValueInteger"));
        }
        else
        {
          Update_U129_Background();
          U129_InitOk.IsChecked = false;
        }
      }
    }

    private void _prop_U129_Init_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "ValueInteger":
          U129_InitOk.IsChecked = (_prop_U129_Init.ValueInteger == _prop_U129_Init.IntegerFaultMinValue) && (_prop_U129_Init.ValueInteger == _prop_U129_Init.IntegerFaultMaxValue);
          Update_U129_Background();
          break;
      }
    }

    DiagnosticsEntry _prop_U129_CommErr = null;
    /// <summary>
    /// Holds the U129 comm error entry from OptionIndex 0x0941. An empty slot shows "Unkn".
    /// </summary>
    DiagnosticsEntry prop_U129_CommErr
    {
      set
      {
        if (_prop_U129_CommErr == value) return;

        if (_prop_U129_CommErr != null)
        {
          _prop_U129_CommErr.PropertyChanged -= _prop_U129_CommErr_PropertyChanged;
        }

        _prop_U129_CommErr = value;

        if (_prop_U129_CommErr != null)
        {
          _prop_U129_CommErr.PropertyChanged += _prop_U129_CommErr_PropertyChanged;
          _prop_U129_CommErr_PropertyChanged(null, new PropertyChangedEventArgs("Value"));
        }
        else 
        {
          Update_U129_Background();
          U129_ComErrors.Text = "Unkn";
        }
      }
    }

    private void _prop_U129_CommErr_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "Value":
          U129_ComErrors.Text = _prop_U129_CommErr.Value;
          Update_U129_Background();
          break;
      }
    }

    DiagnosticsEntry _prop_MCU_temp = null;
    /// <summary>
    /// Holds the MCU temperature entry, OptionIndex 0x1D. An empty slot only resets the text; the
    /// MCU box colour changes at the next Update_MCU_BackGround call.
    /// </summary>
    DiagnosticsEntry prop_MCU_temp
    {
      set
      {
        if (_prop_MCU_temp == value) return;

        if (_prop_MCU_temp != null)
        {
          _prop_MCU_temp.PropertyChanged -= _prop_U69_temp_PropertyChanged;
        }

        _prop_MCU_temp = value;

        if (_prop_MCU_temp != null)
        {
          _prop_MCU_temp.PropertyChanged += _prop_U69_temp_PropertyChanged;
          _prop_U69_temp_PropertyChanged(null, new PropertyChangedEventArgs("ValueIntegerFormated"));
        }
        else
        {
          STM32_Temp.Text = "Unkn";
        }
      }
    }

    /// <summary>
    /// This handler serves the MCU temperature entry despite its name. Changes to either threshold
    /// also recompute the box, because Update_MCU_BackGround compares against them.
    /// </summary>
    private void _prop_U69_temp_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "ValueIntegerFormated":
          STM32_Temp.Text = _prop_MCU_temp.ValueIntegerFormated;
          Update_MCU_BackGround();
          break;
        case "IntegerFaultMaxValue":
        case "IntegerWarningMaxValue":
          Update_MCU_BackGround();
          break;
      }
    }

    /// <summary>
    /// Same rule as Update_U128_Background, applied to the U22 entries and BoxU22.
    /// </summary>
    private void Update_U22_Background()
    {
      if ((_prop_U22_Init != null) && (_prop_U22_CommErr != null))
      {
        if ((_prop_U22_Init.ValueInteger == _prop_U22_Init.IntegerFaultMinValue) && (_prop_U22_Init.ValueInteger == _prop_U22_Init.IntegerFaultMaxValue))
        {
          BoxU22.Fill = ((_prop_U22_CommErr.Value == "0")) ? InitOK : InitWarning;
        }
        else
        {
          BoxU22.Fill = InitFailed;
        }
      }
      else
      {
        BoxU22.Fill = InitFailed;
      }
    }

    DiagnosticsEntry _prop_U22_Init = null;
    /// <summary>
    /// Holds the U22 init entry from OptionIndex 0x0944, with the same swap-subscribe-refresh
    /// pattern.
    /// </summary>
    DiagnosticsEntry prop_U22_Init
    {
      set
      {
        if (_prop_U22_Init == value) return;

        if (_prop_U22_Init != null)
        {
          _prop_U22_Init.PropertyChanged -= _prop_U22_Init_PropertyChanged;
        }

        _prop_U22_Init = value;

        if (_prop_U22_Init != null)
        {
          _prop_U22_Init.PropertyChanged += _prop_U22_Init_PropertyChanged;
          _prop_U22_Init_PropertyChanged(null, new PropertyChangedEventArgs("ValueInteger"));
        }
        else
        {
          Update_U22_Background();
          U22_InitOk.IsChecked = false;
        }
      }
    }

    private void _prop_U22_Init_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "ValueInteger":
          U22_InitOk.IsChecked = (_prop_U22_Init.ValueInteger == _prop_U22_Init.IntegerFaultMinValue) && (_prop_U22_Init.ValueInteger == _prop_U22_Init.IntegerFaultMaxValue);
          Update_U22_Background();
          break;
      }
    }

    DiagnosticsEntry _prop_U22_CommErr = null;
    /// <summary>
    /// Holds the U22 comm error entry from OptionIndex 0x0945. An empty slot shows "Unkn".
    /// </summary>
    DiagnosticsEntry prop_U22_CommErr
    {
      set
      {
        if (_prop_U22_CommErr == value) return;

        if (_prop_U22_CommErr != null)
        {
          _prop_U22_CommErr.PropertyChanged -= _prop_U22_CommErr_PropertyChanged;
        }

        _prop_U22_CommErr = value;

        if (_prop_U22_CommErr != null)
        {
          _prop_U22_CommErr.PropertyChanged += _prop_U22_CommErr_PropertyChanged;
          _prop_U22_CommErr_PropertyChanged(null, new PropertyChangedEventArgs("Value"));
        }
        else
        {
          Update_U22_Background();
          U22_ComErrors.Text = "Unkn";
        }
      }
    }

    private void _prop_U22_CommErr_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "Value":
          U22_ComErrors.Text = _prop_U22_CommErr.Value;
          Update_U22_Background();
          break;
      }
    }

    /// <summary>
    /// Routes a new entry into its slot by OptionIndex, and unlisted indexes are ignored. A second
    /// entry with the same index replaces the first, and the setter unhooks the old one.
    /// </summary>
    private void Diag_Added(DiagnosticsEntry DE)
    {
      switch (DE.OptionIndex)
      {
        case 0x1D: prop_MCU_temp = DE;break;

        // In the CD block, index 0x0900 + 2n goes to CDs[0x11 + n].prop_Init, and the next odd
        // index goes to its prop_CommErr. For example, 0x0917 gives n = 11, odd, so it lands in
        // CDs[0x1C].prop_CommErr.
        case 0x0900: CDs[0x11].prop_Init = DE; break;
        case 0x0901: CDs[0x11].prop_CommErr = DE; break;
        case 0x0902: CDs[0x12].prop_Init = DE; break;
        case 0x0903: CDs[0x12].prop_CommErr = DE; break;
        case 0x0904: CDs[0x13].prop_Init = DE; break;
        case 0x0905: CDs[0x13].prop_CommErr = DE; break;
        case 0x0906: CDs[0x14].prop_Init = DE; break;
        case 0x0907: CDs[0x14].prop_CommErr = DE; break;
        case 0x0908: CDs[0x15].prop_Init = DE; break;
        case 0x0909: CDs[0x15].prop_CommErr = DE; break;
        case 0x090A: CDs[0x16].prop_Init = DE; break;
        case 0x090B: CDs[0x16].prop_CommErr = DE; break;
        case 0x090C: CDs[0x17].prop_Init = DE; break;
        case 0x090D: CDs[0x17].prop_CommErr = DE; break;
        case 0x090E: CDs[0x18].prop_Init = DE; break;
        case 0x090F: CDs[0x18].prop_CommErr = DE; break;
        case 0x0910: CDs[0x19].prop_Init = DE; break;
        case 0x0911: CDs[0x19].prop_CommErr = DE; break;
        case 0x0912: CDs[0x1A].prop_Init = DE; break;
        case 0x0913: CDs[0x1A].prop_CommErr = DE; break;
        case 0x0914: CDs[0x1B].prop_Init = DE; break;
        case 0x0915: CDs[0x1B].prop_CommErr = DE; break;
        case 0x0916: CDs[0x1C].prop_Init = DE; break;
        case 0x0917: CDs[0x1C].prop_CommErr = DE; break;
        case 0x0918: CDs[0x1D].prop_Init = DE; break;
        case 0x0919: CDs[0x1D].prop_CommErr = DE; break;
        case 0x091A: CDs[0x1E].prop_Init = DE; break;
        case 0x091B: CDs[0x1E].prop_CommErr = DE; break;
        case 0x091C: CDs[0x1F].prop_Init = DE; break;
        case 0x091D: CDs[0x1F].prop_CommErr = DE; break;
        case 0x091E: CDs[0x20].prop_Init = DE; break;
        case 0x091F: CDs[0x20].prop_CommErr = DE; break;

        // The EQ block uses the same layout from 0x0920. For example, 0x0934 is 20 past the base,
        // so n = 10, even, and it lands in EQs[0x1B].prop_Init.
        case 0x0920: EQs[0x11].prop_Init = DE; break;
        case 0x0921: EQs[0x11].prop_CommErr = DE; break;
        case 0x0922: EQs[0x12].prop_Init = DE; break;
        case 0x0923: EQs[0x12].prop_CommErr = DE; break;
        case 0x0924: EQs[0x13].prop_Init = DE; break;
        case 0x0925: EQs[0x13].prop_CommErr = DE; break;
        case 0x0926: EQs[0x14].prop_Init = DE; break;
        case 0x0927: EQs[0x14].prop_CommErr = DE; break;
        case 0x0928: EQs[0x15].prop_Init = DE; break;
        case 0x0929: EQs[0x15].prop_CommErr = DE; break;
        case 0x092A: EQs[0x16].prop_Init = DE; break;
        case 0x092B: EQs[0x16].prop_CommErr = DE; break;
        case 0x092C: EQs[0x17].prop_Init = DE; break;
        case 0x092D: EQs[0x17].prop_CommErr = DE; break;
        case 0x092E: EQs[0x18].prop_Init = DE; break;
        case 0x092F: EQs[0x18].prop_CommErr = DE; break;
        case 0x0930: EQs[0x19].prop_Init = DE; break;
        case 0x0931: EQs[0x19].prop_CommErr = DE; break;
        case 0x0932: EQs[0x1A].prop_Init = DE; break;
        case 0x0933: EQs[0x1A].prop_CommErr = DE; break;
        case 0x0934: EQs[0x1B].prop_Init = DE; break;
        case 0x0935: EQs[0x1B].prop_CommErr = DE; break;
        case 0x0936: EQs[0x1C].prop_Init = DE; break;
        case 0x0937: EQs[0x1C].prop_CommErr = DE; break;
        case 0x0938: EQs[0x1D].prop_Init = DE; break;
        case 0x0939: EQs[0x1D].prop_CommErr = DE; break;
        case 0x093A: EQs[0x1E].prop_Init = DE; break;
        case 0x093B: EQs[0x1E].prop_CommErr = DE; break;
        case 0x093C: EQs[0x1F].prop_Init = DE; break;
        case 0x093D: EQs[0x1F].prop_CommErr = DE; break;
        case 0x093E: EQs[0x20].prop_Init = DE; break;
        case 0x093F: EQs[0x20].prop_CommErr = DE; break;

        // The last six indexes fill the three standalone chips' slots, an init and a comm error
        // entry for each.
        case 0x0940: prop_U129_Init = DE; break;
        case 0x0941: prop_U129_CommErr = DE; break;
        case 0x0942: prop_U128_Init = DE; break;
        case 0x0943: prop_U128_CommErr = DE; break;
        case 0x0944: prop_U22_Init = DE; break;
        case 0x0945: prop_U22_CommErr = DE; break;
      }
    }

    /// <summary>
    /// Empties the slot for the removed entry's OptionIndex. The check uses the index alone, not
    /// whether DE is the entry currently held there.
    /// </summary>
    private void Diag_Removed(DiagnosticsEntry DE)
    {
      switch (DE.OptionIndex)
      {
        case 0x1D: prop_MCU_temp = null; break;

        case 0x0900: CDs[0x11].prop_Init = null; break;
        case 0x0901: CDs[0x11].prop_CommErr = null; break;
        case 0x0902: CDs[0x12].prop_Init = null; break;
        case 0x0903: CDs[0x12].prop_CommErr = null; break;
        case 0x0904: CDs[0x13].prop_Init = null; break;
        case 0x0905: CDs[0x13].prop_CommErr = null; break;
        case 0x0906: CDs[0x14].prop_Init = null; break;
        case 0x0907: CDs[0x14].prop_CommErr = null; break;
        case 0x0908: CDs[0x15].prop_Init = null; break;
        case 0x0909: CDs[0x15].prop_CommErr = null; break;
        case 0x090A: CDs[0x16].prop_Init = null; break;
        case 0x090B: CDs[0x16].prop_CommErr = null; break;
        case 0x090C: CDs[0x17].prop_Init = null; break;
        case 0x090D: CDs[0x17].prop_CommErr = null; break;
        case 0x090E: CDs[0x18].prop_Init = null; break;
        case 0x090F: CDs[0x18].prop_CommErr = null; break;
        case 0x0910: CDs[0x19].prop_Init = null; break;
        case 0x0911: CDs[0x19].prop_CommErr = null; break;
        case 0x0912: CDs[0x1A].prop_Init = null; break;
        case 0x0913: CDs[0x1A].prop_CommErr = null; break;
        case 0x0914: CDs[0x1B].prop_Init = null; break;
        case 0x0915: CDs[0x1B].prop_CommErr = null; break;
        case 0x0916: CDs[0x1C].prop_Init = null; break;
        case 0x0917: CDs[0x1C].prop_CommErr = null; break;
        case 0x0918: CDs[0x1D].prop_Init = null; break;
        case 0x0919: CDs[0x1D].prop_CommErr = null; break;
        case 0x091A: CDs[0x1E].prop_Init = null; break;
        case 0x091B: CDs[0x1E].prop_CommErr = null; break;
        case 0x091C: CDs[0x1F].prop_Init = null; break;
        case 0x091D: CDs[0x1F].prop_CommErr = null; break;
        case 0x091E: CDs[0x20].prop_Init = null; break;
        case 0x091F: CDs[0x20].prop_CommErr = null; break;

        case 0x0920: EQs[0x11].prop_Init = null; break;
        case 0x0921: EQs[0x11].prop_CommErr = null; break;
        case 0x0922: EQs[0x12].prop_Init = null; break;
        case 0x0923: EQs[0x12].prop_CommErr = null; break;
        case 0x0924: EQs[0x13].prop_Init = null; break;
        case 0x0925: EQs[0x13].prop_CommErr = null; break;
        case 0x0926: EQs[0x14].prop_Init = null; break;
        case 0x0927: EQs[0x14].prop_CommErr = null; break;
        case 0x0928: EQs[0x15].prop_Init = null; break;
        case 0x0929: EQs[0x15].prop_CommErr = null; break;
        case 0x092A: EQs[0x16].prop_Init = null; break;
        case 0x092B: EQs[0x16].prop_CommErr = null; break;
        case 0x092C: EQs[0x17].prop_Init = null; break;
        case 0x092D: EQs[0x17].prop_CommErr = null; break;
        case 0x092E: EQs[0x18].prop_Init = null; break;
        case 0x092F: EQs[0x18].prop_CommErr = null; break;
        case 0x0930: EQs[0x19].prop_Init = null; break;
        case 0x0931: EQs[0x19].prop_CommErr = null; break;
        case 0x0932: EQs[0x1A].prop_Init = null; break;
        case 0x0933: EQs[0x1A].prop_CommErr = null; break;
        case 0x0934: EQs[0x1B].prop_Init = null; break;
        case 0x0935: EQs[0x1B].prop_CommErr = null; break;
        case 0x0936: EQs[0x1C].prop_Init = null; break;
        case 0x0937: EQs[0x1C].prop_CommErr = null; break;
        case 0x0938: EQs[0x1D].prop_Init = null; break;
        case 0x0939: EQs[0x1D].prop_CommErr = null; break;
        case 0x093A: EQs[0x1E].prop_Init = null; break;
        case 0x093B: EQs[0x1E].prop_CommErr = null; break;
        case 0x093C: EQs[0x1F].prop_Init = null; break;
        case 0x093D: EQs[0x1F].prop_CommErr = null; break;
        case 0x093E: EQs[0x20].prop_Init = null; break;
        case 0x093F: EQs[0x20].prop_CommErr = null; break;

        case 0x0940: prop_U129_Init = null; break;
        case 0x0941: prop_U129_CommErr = null; break;
        case 0x0942: prop_U128_Init = null; break;
        case 0x0943: prop_U128_CommErr = null; break;
        case 0x0944: prop_U22_Init = null; break;
        case 0x0945: prop_U22_CommErr = null; break;
      }
    }

    /// <summary>
    /// Handles Add, Remove and Reset only. The Item setter also calls it directly with synthetic
    /// events, passing null as sender.
    /// </summary>
    private void Diagnostics_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {

      switch (e.Action)
      {
        case NotifyCollectionChangedAction.Add:
          foreach (object item in e.NewItems)
          {
            DiagnosticsEntry DE = item as DiagnosticsEntry;
            Diag_Added(DE);
          }
          break;
        // A Reset has no OldItems, so every slot is emptied explicitly, including all 32
        // RC_tracker pairs.
        case NotifyCollectionChangedAction.Reset:
          prop_MCU_temp = null;
          foreach (RC_tracker rc in CDs.Values.Concat(EQs.Values))
          {
            rc.prop_Init = null;
            rc.prop_CommErr = null;
          }
          prop_U129_Init = null;
          prop_U129_CommErr = null;
          prop_U128_Init = null;
          prop_U128_CommErr = null;
          prop_U22_Init = null;
          prop_U22_CommErr = null;
          break;
        case NotifyCollectionChangedAction.Remove:
          foreach (object item in e.OldItems)
          {
            DiagnosticsEntry DE = item as DiagnosticsEntry;
            Diag_Removed(DE);
          }
          break;
      }
    }

    /// <summary>
    /// Each read fetches the brush from MainWindow's static properties. The RC_tracker constructors
    /// receive whichever brush objects these return when the constructor runs.
    /// </summary>
    private Brush InitOK
    {
      get { return MainWindow.DebugView_InitOK; }
    }
    private Brush InitWarning
    {
      get { return MainWindow.DebugView_InitWarning; }
    }
    private Brush InitFailed
    {
      get { return MainWindow.DebugView_InitFailed; }
    }

    /// <summary>
    /// The trackers and dictionaries must exist before Item is assigned. Every handler indexes them
    /// directly.
    /// </summary>
    public BTF1_41_DaughterBoard_HDBNCv1_DebugView()
    {
      InitializeComponent();
      // The panel titles carry board chip designators. RC17 to RC32 become the EQ panels and RC33
      // to RC48 the CD panels, matching the tracker assignment below.
      RC17.Title.Text = "EQ/Reclocker U12";
      RC18.Title.Text = "EQ/Reclocker U13";
      RC19.Title.Text = "EQ/Reclocker U14";
      RC20.Title.Text = "EQ/Reclocker U15";
      RC21.Title.Text = "EQ/Reclocker U16";
      RC22.Title.Text = "EQ/Reclocker U20";
      RC23.Title.Text = "EQ/Reclocker U38";
      RC24.Title.Text = "EQ/Reclocker U39";
      RC25.Title.Text = "EQ/Reclocker U40";
      RC26.Title.Text = "EQ/Reclocker U41";
      RC27.Title.Text = "EQ/Reclocker U52";
      RC28.Title.Text = "EQ/Reclocker U54";
      RC29.Title.Text = "EQ/Reclocker U56";
      RC30.Title.Text = "EQ/Reclocker U58";
      RC31.Title.Text = "EQ/Reclocker U60";
      RC32.Title.Text = "EQ/Reclocker U62";
      RC33.Title.Text = "CD/Reclocker U42";
      RC34.Title.Text = "CD/Reclocker U43";
      RC35.Title.Text = "CD/Reclocker U44";
      RC36.Title.Text = "CD/Reclocker U45";
      RC37.Title.Text = "CD/Reclocker U46";
      RC38.Title.Text = "CD/Reclocker U47";
      RC39.Title.Text = "CD/Reclocker U48";
      RC40.Title.Text = "CD/Reclocker U49";
      RC41.Title.Text = "CD/Reclocker U50";
      RC42.Title.Text = "CD/Reclocker U51";
      RC43.Title.Text = "CD/Reclocker U53";
      RC44.Title.Text = "CD/Reclocker U55";
      RC45.Title.Text = "CD/Reclocker U57";
      RC46.Title.Text = "CD/Reclocker U59";
      RC47.Title.Text = "CD/Reclocker U61";
      RC48.Title.Text = "CD/Reclocker U63";


      // EQ panels RC17 to RC32 map in order to keys 0x11 to 0x20. Each tracker gets the three
      // brushes and that panel's controls.
      EQs[0x11] = new RC_tracker(InitOK, InitWarning, InitFailed, RC17.Box, RC17.InitOk, RC17.DDO0_Mute, RC17.DDO0_Disable, RC17.DDO0_Bypass, RC17.Errors, RC17.Dev_Id, RC17.PRI_CD, RC17.Lock, RC17.Sleep, RC17.Rate);
      EQs[0x12] = new RC_tracker(InitOK, InitWarning, InitFailed, RC18.Box, RC18.InitOk, RC18.DDO0_Mute, RC18.DDO0_Disable, RC18.DDO0_Bypass, RC18.Errors, RC18.Dev_Id, RC18.PRI_CD, RC18.Lock, RC18.Sleep, RC18.Rate);
      EQs[0x13] = new RC_tracker(InitOK, InitWarning, InitFailed, RC19.Box, RC19.InitOk, RC19.DDO0_Mute, RC19.DDO0_Disable, RC19.DDO0_Bypass, RC19.Errors, RC19.Dev_Id, RC19.PRI_CD, RC19.Lock, RC19.Sleep, RC19.Rate);
      EQs[0x14] = new RC_tracker(InitOK, InitWarning, InitFailed, RC20.Box, RC20.InitOk, RC20.DDO0_Mute, RC20.DDO0_Disable, RC20.DDO0_Bypass, RC20.Errors, RC20.Dev_Id, RC20.PRI_CD, RC20.Lock, RC20.Sleep, RC20.Rate);
      EQs[0x15] = new RC_tracker(InitOK, InitWarning, InitFailed, RC21.Box, RC21.InitOk, RC21.DDO0_Mute, RC21.DDO0_Disable, RC21.DDO0_Bypass, RC21.Errors, RC21.Dev_Id, RC21.PRI_CD, RC21.Lock, RC21.Sleep, RC21.Rate);
      EQs[0x16] = new RC_tracker(InitOK, InitWarning, InitFailed, RC22.Box, RC22.InitOk, RC22.DDO0_Mute, RC22.DDO0_Disable, RC22.DDO0_Bypass, RC22.Errors, RC22.Dev_Id, RC22.PRI_CD, RC22.Lock, RC22.Sleep, RC22.Rate);
      EQs[0x17] = new RC_tracker(InitOK, InitWarning, InitFailed, RC23.Box, RC23.InitOk, RC23.DDO0_Mute, RC23.DDO0_Disable, RC23.DDO0_Bypass, RC23.Errors, RC23.Dev_Id, RC23.PRI_CD, RC23.Lock, RC23.Sleep, RC23.Rate);
      EQs[0x18] = new RC_tracker(InitOK, InitWarning, InitFailed, RC24.Box, RC24.InitOk, RC24.DDO0_Mute, RC24.DDO0_Disable, RC24.DDO0_Bypass, RC24.Errors, RC24.Dev_Id, RC24.PRI_CD, RC24.Lock, RC24.Sleep, RC24.Rate);
      EQs[0x19] = new RC_tracker(InitOK, InitWarning, InitFailed, RC25.Box, RC25.InitOk, RC25.DDO0_Mute, RC25.DDO0_Disable, RC25.DDO0_Bypass, RC25.Errors, RC25.Dev_Id, RC25.PRI_CD, RC25.Lock, RC25.Sleep, RC25.Rate);
      EQs[0x1A] = new RC_tracker(InitOK, InitWarning, InitFailed, RC26.Box, RC26.InitOk, RC26.DDO0_Mute, RC26.DDO0_Disable, RC26.DDO0_Bypass, RC26.Errors, RC26.Dev_Id, RC26.PRI_CD, RC26.Lock, RC26.Sleep, RC26.Rate);
      EQs[0x1B] = new RC_tracker(InitOK, InitWarning, InitFailed, RC27.Box, RC27.InitOk, RC27.DDO0_Mute, RC27.DDO0_Disable, RC27.DDO0_Bypass, RC27.Errors, RC27.Dev_Id, RC27.PRI_CD, RC27.Lock, RC27.Sleep, RC27.Rate);
      EQs[0x1C] = new RC_tracker(InitOK, InitWarning, InitFailed, RC28.Box, RC28.InitOk, RC28.DDO0_Mute, RC28.DDO0_Disable, RC28.DDO0_Bypass, RC28.Errors, RC28.Dev_Id, RC28.PRI_CD, RC28.Lock, RC28.Sleep, RC28.Rate);
      EQs[0x1D] = new RC_tracker(InitOK, InitWarning, InitFailed, RC29.Box, RC29.InitOk, RC29.DDO0_Mute, RC29.DDO0_Disable, RC29.DDO0_Bypass, RC29.Errors, RC29.Dev_Id, RC29.PRI_CD, RC29.Lock, RC29.Sleep, RC29.Rate);
      EQs[0x1E] = new RC_tracker(InitOK, InitWarning, InitFailed, RC30.Box, RC30.InitOk, RC30.DDO0_Mute, RC30.DDO0_Disable, RC30.DDO0_Bypass, RC30.Errors, RC30.Dev_Id, RC30.PRI_CD, RC30.Lock, RC30.Sleep, RC30.Rate);
      EQs[0x1F] = new RC_tracker(InitOK, InitWarning, InitFailed, RC31.Box, RC31.InitOk, RC31.DDO0_Mute, RC31.DDO0_Disable, RC31.DDO0_Bypass, RC31.Errors, RC31.Dev_Id, RC31.PRI_CD, RC31.Lock, RC31.Sleep, RC31.Rate);
      EQs[0x20] = new RC_tracker(InitOK, InitWarning, InitFailed, RC32.Box, RC32.InitOk, RC32.DDO0_Mute, RC32.DDO0_Disable, RC32.DDO0_Bypass, RC32.Errors, RC32.Dev_Id, RC32.PRI_CD, RC32.Lock, RC32.Sleep, RC32.Rate);

      // CD panels RC33 to RC48 map in order to the same keys 0x11 to 0x20. Key 0x11 therefore
      // reaches both RC17 (EQ) and RC33 (CD).
      CDs[0x11] = new RC_tracker(InitOK, InitWarning, InitFailed, RC33.Box, RC33.InitOk, RC33.DDO0_Mute, RC33.DDO0_Disable, RC33.DDO0_Bypass, RC33.Errors, RC33.Dev_Id, RC33.PRI_CD, RC33.Lock, RC33.Sleep, RC33.Rate);
      CDs[0x12] = new RC_tracker(InitOK, InitWarning, InitFailed, RC34.Box, RC34.InitOk, RC34.DDO0_Mute, RC34.DDO0_Disable, RC34.DDO0_Bypass, RC34.Errors, RC34.Dev_Id, RC34.PRI_CD, RC34.Lock, RC34.Sleep, RC34.Rate);
      CDs[0x13] = new RC_tracker(InitOK, InitWarning, InitFailed, RC35.Box, RC35.InitOk, RC35.DDO0_Mute, RC35.DDO0_Disable, RC35.DDO0_Bypass, RC35.Errors, RC35.Dev_Id, RC35.PRI_CD, RC35.Lock, RC35.Sleep, RC35.Rate);
      CDs[0x14] = new RC_tracker(InitOK, InitWarning, InitFailed, RC36.Box, RC36.InitOk, RC36.DDO0_Mute, RC36.DDO0_Disable, RC36.DDO0_Bypass, RC36.Errors, RC36.Dev_Id, RC36.PRI_CD, RC36.Lock, RC36.Sleep, RC36.Rate);
      CDs[0x15] = new RC_tracker(InitOK, InitWarning, InitFailed, RC37.Box, RC37.InitOk, RC37.DDO0_Mute, RC37.DDO0_Disable, RC37.DDO0_Bypass, RC37.Errors, RC37.Dev_Id, RC37.PRI_CD, RC37.Lock, RC37.Sleep, RC37.Rate);
      CDs[0x16] = new RC_tracker(InitOK, InitWarning, InitFailed, RC38.Box, RC38.InitOk, RC38.DDO0_Mute, RC38.DDO0_Disable, RC38.DDO0_Bypass, RC38.Errors, RC38.Dev_Id, RC38.PRI_CD, RC38.Lock, RC38.Sleep, RC38.Rate);
      CDs[0x17] = new RC_tracker(InitOK, InitWarning, InitFailed, RC39.Box, RC39.InitOk, RC39.DDO0_Mute, RC39.DDO0_Disable, RC39.DDO0_Bypass, RC39.Errors, RC39.Dev_Id, RC39.PRI_CD, RC39.Lock, RC39.Sleep, RC39.Rate);
      CDs[0x18] = new RC_tracker(InitOK, InitWarning, InitFailed, RC40.Box, RC40.InitOk, RC40.DDO0_Mute, RC40.DDO0_Disable, RC40.DDO0_Bypass, RC40.Errors, RC40.Dev_Id, RC40.PRI_CD, RC40.Lock, RC40.Sleep, RC40.Rate);
      CDs[0x19] = new RC_tracker(InitOK, InitWarning, InitFailed, RC41.Box, RC41.InitOk, RC41.DDO0_Mute, RC41.DDO0_Disable, RC41.DDO0_Bypass, RC41.Errors, RC41.Dev_Id, RC41.PRI_CD, RC41.Lock, RC41.Sleep, RC41.Rate);
      CDs[0x1A] = new RC_tracker(InitOK, InitWarning, InitFailed, RC42.Box, RC42.InitOk, RC42.DDO0_Mute, RC42.DDO0_Disable, RC42.DDO0_Bypass, RC42.Errors, RC42.Dev_Id, RC42.PRI_CD, RC42.Lock, RC42.Sleep, RC42.Rate);
      CDs[0x1B] = new RC_tracker(InitOK, InitWarning, InitFailed, RC43.Box, RC43.InitOk, RC43.DDO0_Mute, RC43.DDO0_Disable, RC43.DDO0_Bypass, RC43.Errors, RC43.Dev_Id, RC43.PRI_CD, RC43.Lock, RC43.Sleep, RC43.Rate);
      CDs[0x1C] = new RC_tracker(InitOK, InitWarning, InitFailed, RC44.Box, RC44.InitOk, RC44.DDO0_Mute, RC44.DDO0_Disable, RC44.DDO0_Bypass, RC44.Errors, RC44.Dev_Id, RC44.PRI_CD, RC44.Lock, RC44.Sleep, RC44.Rate);
      CDs[0x1D] = new RC_tracker(InitOK, InitWarning, InitFailed, RC45.Box, RC45.InitOk, RC45.DDO0_Mute, RC45.DDO0_Disable, RC45.DDO0_Bypass, RC45.Errors, RC45.Dev_Id, RC45.PRI_CD, RC45.Lock, RC45.Sleep, RC45.Rate);
      CDs[0x1E] = new RC_tracker(InitOK, InitWarning, InitFailed, RC46.Box, RC46.InitOk, RC46.DDO0_Mute, RC46.DDO0_Disable, RC46.DDO0_Bypass, RC46.Errors, RC46.Dev_Id, RC46.PRI_CD, RC46.Lock, RC46.Sleep, RC46.Rate);
      CDs[0x1F] = new RC_tracker(InitOK, InitWarning, InitFailed, RC47.Box, RC47.InitOk, RC47.DDO0_Mute, RC47.DDO0_Disable, RC47.DDO0_Bypass, RC47.Errors, RC47.Dev_Id, RC47.PRI_CD, RC47.Lock, RC47.Sleep, RC47.Rate);
      CDs[0x20] = new RC_tracker(InitOK, InitWarning, InitFailed, RC48.Box, RC48.InitOk, RC48.DDO0_Mute, RC48.DDO0_Disable, RC48.DDO0_Bypass, RC48.Errors, RC48.Dev_Id, RC48.PRI_CD, RC48.Lock, RC48.Sleep, RC48.Rate);

      // Input port trackers wrap the EQ trackers with the same key. Inputs[0x11] feeds the RC17
      // panel.
      Inputs[0x11] = new TelnetInputPort_Tracker(EQs[0x11]);
      Inputs[0x12] = new TelnetInputPort_Tracker(EQs[0x12]);
      Inputs[0x13] = new TelnetInputPort_Tracker(EQs[0x13]);
      Inputs[0x14] = new TelnetInputPort_Tracker(EQs[0x14]);
      Inputs[0x15] = new TelnetInputPort_Tracker(EQs[0x15]);
      Inputs[0x16] = new TelnetInputPort_Tracker(EQs[0x16]);
      Inputs[0x17] = new TelnetInputPort_Tracker(EQs[0x17]);
      Inputs[0x18] = new TelnetInputPort_Tracker(EQs[0x18]);
      Inputs[0x19] = new TelnetInputPort_Tracker(EQs[0x19]);
      Inputs[0x1A] = new TelnetInputPort_Tracker(EQs[0x1A]);
      Inputs[0x1B] = new TelnetInputPort_Tracker(EQs[0x1B]);
      Inputs[0x1C] = new TelnetInputPort_Tracker(EQs[0x1C]);
      Inputs[0x1D] = new TelnetInputPort_Tracker(EQs[0x1D]);
      Inputs[0x1E] = new TelnetInputPort_Tracker(EQs[0x1E]);
      Inputs[0x1F] = new TelnetInputPort_Tracker(EQs[0x1F]);
      Inputs[0x20] = new TelnetInputPort_Tracker(EQs[0x20]);

      // Output port trackers wrap the CD trackers with the same key. Outputs[0x11] feeds the RC33
      // panel.
      Outputs[0x11] = new TelnetOutputPort_Tracker(CDs[0x11]);
      Outputs[0x12] = new TelnetOutputPort_Tracker(CDs[0x12]);
      Outputs[0x13] = new TelnetOutputPort_Tracker(CDs[0x13]);
      Outputs[0x14] = new TelnetOutputPort_Tracker(CDs[0x14]);
      Outputs[0x15] = new TelnetOutputPort_Tracker(CDs[0x15]);
      Outputs[0x16] = new TelnetOutputPort_Tracker(CDs[0x16]);
      Outputs[0x17] = new TelnetOutputPort_Tracker(CDs[0x17]);
      Outputs[0x18] = new TelnetOutputPort_Tracker(CDs[0x18]);
      Outputs[0x19] = new TelnetOutputPort_Tracker(CDs[0x19]);
      Outputs[0x1A] = new TelnetOutputPort_Tracker(CDs[0x1A]);
      Outputs[0x1B] = new TelnetOutputPort_Tracker(CDs[0x1B]);
      Outputs[0x1C] = new TelnetOutputPort_Tracker(CDs[0x1C]);
      Outputs[0x1D] = new TelnetOutputPort_Tracker(CDs[0x1D]);
      Outputs[0x1E] = new TelnetOutputPort_Tracker(CDs[0x1E]);
      Outputs[0x1F] = new TelnetOutputPort_Tracker(CDs[0x1F]);
      Outputs[0x20] = new TelnetOutputPort_Tracker(CDs[0x20]);
    }

    /// <summary>
    /// Forwards to the attached device, and does nothing when none is attached.
    /// </summary>
    private void Button_Unlock_Click(object sender, RoutedEventArgs e)
    {
      if (_Item != null) _Item.UnlockDebug();
    }

    private void Button_Lock_Click(object sender, RoutedEventArgs e)
    {
      if (_Item != null) _Item.LockDebug();
    }

    /// <summary>
    /// Only toggles visibility. The log text is filled by _Item_PropertyChanged.
    /// </summary>
    private void BtnViewBootLog_Checked(object sender, RoutedEventArgs e)
    {
      ViewBootLog.Visibility = Visibility.Visible;
    }

    private void BtnViewBootLog_Unchecked(object sender, RoutedEventArgs e)
    {
      ViewBootLog.Visibility = Visibility.Collapsed;
    }

    // Keeps the top of the view box aligned with the log button, or its bottom at the canvas bottom when it does not fit
    private void ViewBootLog_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // For example, with a canvas height of 800 and the button at 500, maxHeight is 300. A
      // 400-high log is placed at 400 so its bottom meets 800, while a 200-high log starts at 500.
      double btnTop = Canvas.GetTop(btnViewBootLog);
      double maxHeight = MasterCanvas.Height - btnTop;

      if (e.NewSize.Height > maxHeight)
      {
        Canvas.SetTop(ViewBootLog, MasterCanvas.Height - e.NewSize.Height);
      }
      else
      {
        Canvas.SetTop(ViewBootLog, btnTop);
      }
    }
  }
}
