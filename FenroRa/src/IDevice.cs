/*
 * Declares the enums and feature interfaces that a device class can implement one by one, such as
 * logo control, system name fields, firmware upgrade, diagnostics and trap targets. Subscriptions
 * are chosen with a bit set of SubscriptionFlags; writes are handed out as WriteQueueObject
 * values, and a write-queue device reports queue changes through add and remove events and exposes
 * a Dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using CaldaDor;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace FenroRa
{
  /// <summary>
  /// Values are numbered 0 to 5 in order, so a default field reads Unknown.
  /// </summary>
  public enum efirmwareUpgradeState:int
  {
    Unknown,
    Idle,
    IdleUpdatesAvailable,
    Init,
    Checking, /* query datasource for new versions */
    Upgrading
  }

  /// <summary>
  /// Each named feature owns one bit, so flags combine with |: OutputPorts | SFPs is 0x000A, and
  /// HasFlag(SFPs) on it is true.
  /// </summary>
  [Flags]
  public enum SubscriptionFlags : int
  {
    [Obsolete("Remove matrix")]
    Matrix = 0x0001,
    OutputPorts = 0x0002,
    InputPorts = 0x0004,
    SFPs = 0x0008,
    SFPProperties = 0x0010,
    BasicInfo = 0x0020,
    FirmwareUpgrade = 0x0040,
    Diagnostics = 0x0080,
    TrapsTarget = 0x0100,
    Emnema = 0x0200,
    HardwareTable = 0x0400,
    AAMADI = 0x0800,
    Lockdown = 0x1000,
    // Other names the views use for the same values.
    None = 0,
    /// <summary>
    /// These aliases share a value with another member, so they cannot be told apart at run time:
    /// HasFlag(BasicInfo) is true for FlagHighFrequencyPolling, and ToString on a shared value may
    /// print either name.
    /// </summary>
    NONE = None,
    none = None,
    FlagHighFrequencyPolling = BasicInfo,
    firmwareUpgradeLastLog = FirmwareUpgrade,
    WindowsTab = Emnema,
    MATRIXSTATUS = AAMADI,
  }
  public interface ISubscription
  {
    /// <summary>
    /// The what argument is a flag set, so one call can carry several features at once, for example
    /// InputPorts | Diagnostics.
    /// </summary>
    void SetSubscription(
      object source,
      SubscriptionFlags what
      );
  }
  /// <summary>
  /// Unlike the public interfaces here, every property is settable and a
  /// NotifyPropertyChanged(name) method is part of the contract, so code outside the implementer
  /// can both write these values and raise their change events.
  /// </summary>
  internal interface ISTM32
  {
    ushort STM32_RevID
    {
      get;
      set;
    }
    ushort STM32_DevID
    {
      get;
      set;
    }
    UInt64 STM32_UIDw0
    {
      get;
      set;
    }
    UInt64 STM32_UIDw1
    {
      get;
      set;
    }
    UInt64 STM32_UIDw2
    {
      get;
      set;
    }
    UInt64 STM32_FlashSize
    {
      get;
      set;
    }
    byte JTAG_4KB_count
    {
      get;
      set;
    }
    byte JTAG_Revision
    {
      get;
      set;
    }
    byte JTAG_RevMinor
    {
      get;
      set;
    }
    byte JTAG_CustomerModified
    {
      get;
      set;
    }
    byte JTAG_JEDEC_Assigned
    {
      get;
      set;
    }
    byte JTAG_JEP106
    {
      get;
      set;
    }
    byte JTAG_JEP106_cont
    {
      get;
      set;
    }
    UInt16 JTAG_PartNumber
    {
      get;
      set;
    }
    byte JTAG_ComponentClass
    {
      get;
      set;
    }
    string MCU_Dev
    {
      get;
      set;
    }
    string MCU_RevCode
    {
      get;
      set;
    }
    string MCU_Storage
    {
      get;
      set;
    }

    void NotifyPropertyChanged(string propertyName);
  }
  public interface IFirmwareVersion
  {
    string FirmwareVersion
    {
      get;
    }
  }
  public interface ILogo
  {
    bool LogoPresent
    {
      get;
    }
    Int32 LogoBrightness
    {
      get;
    }
    void LogoBrightness_Request(Int32 value);
    Int32 LogoFindMe
    {
      get;
    }
    void LogoFindMe_Request(Int32 value);
  }
  public interface IMIBII
  {
    string sysName
    {
      get;
    }
    string sysContact
    {
      get;
    }
    string sysLocation
    {
      get;
    }
    /// <summary>
    /// Each write request takes the new value and a change handler and returns a WriteQueueObject
    /// for that write.
    /// </summary>
    WriteQueueObject sysName_Request(
      string Value,
      PropertyChangedEventHandler PropertyChanged
      );
    WriteQueueObject sysContact_Request(
      string Value,
      PropertyChangedEventHandler PropertyChanged
      );
    WriteQueueObject sysLocation_Request(
      string Value,
      PropertyChangedEventHandler PropertyChanged
      );
  }
  public interface IMatrixAvailable
  {
    CaldaDor.Matrix MatrixSwitch
    {
      get;
    }
  }
  public interface ISFP
  {
    CaldaDor.SFPModules SFPs
    {
      get;
    }
  }
  public interface IFactoryReset
  {
    void FactoryReset();
  }
  /// <summary>
  /// Adds INotifyPropertyChanged to ISubscription, so listeners can watch firmwareUpgradeState
  /// change.
  /// </summary>
  public interface IFirmwareStatus : ISubscription, INotifyPropertyChanged
  {
    ObservableCollection<firmwareUpgradeLogLine> firmwareUpgradeLastLog
    {
      get;
    }
    efirmwareUpgradeState firmwareUpgradeState
    {
      get;
    }
    void firmwareUpgradeTriggerCheck();
    void firmwareUpgradeTriggerUpgrade();
  }
  public interface IDiagnostics : ISubscription
  {
    ObservableCollection<DiagnosticsEntry> Diagnostics
    {
      get;
    }
    event EventHandler DiagnosticsNameIndexChanged;
  }
  public interface ITrapsTargetList: ISubscription
  {
    ObservableCollection<TrapsTargetEntryBase> TrapsTargetEntries
    {
      get;
    }
    void RequestAddTrapsTargetEntry(uint Index);
    void RequestRemoveTrapsTargetEntry(uint Index);
    event EventHandler<StringEventArgs> TrapsTargetOnLog;
  }
  public interface IWriteQueueDevice
  {
    Dispatcher eventInvoker
    {
      get;
    }
    /// <summary>
    /// Queue changes arrive as paired add and remove events, while RemoveQueueObject is the call
    /// that asks for an object to be taken out.
    /// </summary>
    event EventHandler<WriteQueueObjectEventArgs> WriteQueueAdd;
    event EventHandler<WriteQueueObjectEventArgs> WriteQueueRemove;
    void RemoveQueueObject(WriteQueueObject Object);
  }
}
