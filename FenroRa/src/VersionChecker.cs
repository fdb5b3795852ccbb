/*
 * Asks a remote server whether newer versions of the running application and of connected device
 * firmware exist, keeps a local cache of firmware files, and offers to download and launch an
 * application installer. On construction the reply saved by the last successful check is replayed
 * on a background thread, so startup does not wait for the network. A timer then ticks every 15
 * minutes and starts a network check once more than four days have passed, or at once from the
 * force button. The Active field holds the one running worker (boot replay, check or installer
 * download), and every entry point returns early while it is set. Workers route their UI changes
 * through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static FenroRa.TornetraDeviceManager;
using Helpers;

using Microsoft.Win32;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Diagnostics;
using System.Reflection;

namespace FenroRa
{
  /// <summary>
  /// Check for updates
  /// 
  /// Check for updates once every 4 days
  /// 
  /// The purpose of the database is to not have to delay BarnStudio start while busy waiting for the response from the server.
  /// For this reason a full version of the results is saved to LastCheckPath
  /// </summary>
  public partial class VersionChecker : UserControl, IDisposable
  {
    /// <summary>
    /// Compare two version objects
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns>Comparison result less than zero means first version is less, 0 means versions same, greater than zero means first is larger</returns>
    static char[] SpliterCharsDotAndDash = new char[] { '.', '-' };
    public static int VersionsCompare(string a, string b)
    {
      var partsA = a.Split(SpliterCharsDotAndDash);
      var partsB = b.Split(SpliterCharsDotAndDash);
      // The loop has no exit test because each pass either returns or moves to the next index, and
      // one array always runs out first.
      for (int i = 0; ; i++)
      {
        if(partsA.Count()<= i)
        {
          if (partsB.Count() <= i)
            return 0;
          else
            return partsB.Skip(i).All(p => p == "0") ? 0 : -1;
        }
        if(partsB.Count() <= i)
          return partsA.Skip(i).All(p => p == "0") ? 0 : 1;
        int valueA, valueB;
        if(int.TryParse(partsA[i],out valueA) && int.TryParse(partsB[i], out valueB))
        {
          int diff = valueA - valueB;
          if (diff != 0)
            return diff;
        }
        else
        {
          int diff = partsA[i].CompareTo(partsB[i]);
          if(diff!=0)
            return diff;
        }
      }
    }

    /// <summary>
    /// Device containers read on each timer tick to push their last-online time, and when a check
    /// builds its request nodes. Null is allowed and means only the application node is sent.
    /// </summary>
    public ReadOnlyObservableCollection<TornetraDeviceContainer> TornetraDevices { get; set; }

    /// <summary>
    /// Its callback runs on a thread-pool thread, so NextCheck_Elapsed hops to the UI thread before
    /// touching anything.
    /// </summary>
    Timer NextCheck;
    /// <summary>
    /// These three are static, so every instance shares them. The constructor sets them. StorageDir
    /// stays null if creating the storage folder fails on first use, and SpawnVersionChecker then
    /// refuses to run.
    /// </summary>
    static DirectoryInfo StorageDir = null;
    static string DownloadDir = null;
    static string LastCheckPath = null;
    /// <summary>
    /// Time of the last successful check, read from the creation time of the cache file. The
    /// four-day interval is measured from it.
    /// </summary>
    DateTime LastCheck;
    RegistryKey _RegistryKeyBase = null;
    RegistryKey _VersionChecker = null;
    /// <summary>
    /// Opens or creates the "VersionChecker" subkey under the given key, loads or creates the
    /// install id, and restores the enabled checkbox. Assigning the same key again does nothing.
    /// Assigning another key closes the old subkey first. Assigning null clears InstallId.
    /// </summary>
    public RegistryKey RegistryKeyBase
    {
      set
      {
        if (object.ReferenceEquals(_RegistryKeyBase, value))
          return;
        if (_VersionChecker!=null)
        {
          _VersionChecker.Close();
          _VersionChecker.Dispose();
          _VersionChecker = null;
        }
        _RegistryKeyBase = value;
        if (_RegistryKeyBase!=null)
        {
          _VersionChecker = _RegistryKeyBase.CreateSubKey("VersionChecker");
          // A missing value comes back as "", which triggers a new GUID. The GUID is written back,
          // so the id stays the same in later runs.
          InstallId = _VersionChecker.GetValue("InstallId", "") as string;
          if (InstallId == "")
          {
            InstallId = System.Guid.NewGuid().ToString();
            _VersionChecker.SetValue("InstallId", InstallId, RegistryValueKind.String);
          }
          // Changing IsChecked here can raise the Checked/Unchecked handlers, which write Enabled
          // back and update the header text.
          CBEnabled.IsChecked = ((_VersionChecker.GetValue("Enabled", 0) as int?).Value == 1);
        }
        else
          InstallId = "";
      }
    }

    /// <summary>
    /// Non-null while a worker thread runs. Each worker clears it itself when it finishes, and then
    /// refreshes the buttons.
    /// </summary>
    Thread Active = null;


    #region JSON Data containers
    /// <summary>
    /// One entry of the outgoing request: either the application itself or one device, with model,
    /// serial or install id, version, optional debug text and last-online value.
    /// </summary>
    [DataContract]
    internal class JSONNode
    {
      [DataMember]
      public string ProductType { get; set; }
      [DataMember]
      public string ProductId { get; set; }
      [DataMember]
      public string Version { get; set; }
      /// <summary>
      /// EmitDefaultValue = true keeps the member in the JSON even when it is null.
      /// </summary>
      [DataMember(EmitDefaultValue = true)]
      public int? LastOnline { get; set; }
      [DataMember(EmitDefaultValue = true)]
      public string DebugInfo { get; set; }
      public JSONNode(string ProductType, string ProductId, string Version, string DebugInfo, int? LastOnline)
      {
        this.ProductType = ProductType;
        this.ProductId = ProductId;
        this.Version = Version;
        this.DebugInfo = DebugInfo;
        this.LastOnline = LastOnline;
      }
    }

    /// <summary>
    /// Wrapper that serializes the node list under the member name "Nodes".
    /// </summary>
    [DataContract]
    internal class JSONRequest
    {
      [DataMember]
      public List<JSONNode> Nodes { get; set; }
      public JSONRequest(List<JSONNode> Nodes)
      {
        this.Nodes = Nodes;
      }
    }

    /// <summary>
    /// One product version from the server reply. Setting URL derives the local file names that the
    /// download, prune and extract steps use.
    /// </summary>
    [DataContract]
    public class JSONPV
    {
      private string _URL;
      [DataMember]
      public string ProductType { get; set; }
      [DataMember]
      public string Version { get; set; }
      [DataMember]
      public string URL
      {
        get
        {
          return _URL;
        }
        set
        {
          // Skipping an unchanged value avoids recomputing the derived names.
          if (_URL == value)
            return;
          _URL = value;
          if (value != null)
          {
            // The file name is the last '/'-separated segment of the URL. For "a/b/pkg-1.2.zip",
            // FileName is "pkg-1.2.zip" and FileName_Without_ZIP is "pkg-1.2". For a URL ending in
            // '/', the last segment is "".
            string[] Parts = value.Split(SplitterCharsSlash);
            if (Parts.Count() != 0)
            {
              FileName = Parts[Parts.Count() - 1];
              if (FileName.EndsWith(".zip"))
                FileName_Without_ZIP = FileName.Substring(0, FileName.Count() - 4);
              else
                FileName_Without_ZIP = FileName;
            }
            else
            {
              FileName = "";
              FileName_Without_ZIP = "";
            }
          }
          else
          {
            FileName = "";
            FileName_Without_ZIP = "";
          }
        }
      }

      public string FileName { get; set; }
      public string FileName_Without_ZIP { get; set; }

      /// <summary>
      /// Full path of the file inside the shared download folder. It depends on the static
      /// DownloadDir that the constructor sets.
      /// </summary>
      public string TargetFileName
      {
        get
        {
          return DownloadDir + System.IO.Path.DirectorySeparatorChar + FileName;
        }
      }

      /// <summary>
      /// For a zip, this is the folder that extraction creates, named after the archive. For any
      /// other file, it is the download folder itself.
      /// </summary>
      public string TargetDirectory
      {
        get
        {
          if (FileName.EndsWith(".zip"))
            return DownloadDir + System.IO.Path.DirectorySeparatorChar + FileName_Without_ZIP;
          return DownloadDir;
        }
      }

      /// <summary>
      /// Expected size in bytes. Downloads of another length are rejected, and cached files of
      /// another length are deleted.
      /// </summary>
      [DataMember]
      public int FileSize { get; set; }

      public JSONPV()
      {
      }
      static char[] SplitterCharsSlash = new char[] { '/' };
    }

    [DataContract]
    public class JSONReply
    {
      [DataMember]
      public List<JSONPV> ProductVersions { get; set; }
      public JSONReply()
      {
        ProductVersions = new List<JSONPV>();
      }
    }
    #endregion

    #region JSON rquest generation / reply handling

    /// <summary>
    /// Create JSON request string
    /// </summary>
    /// <returns>The request string</returns>
    string GetJSON(List<JSONNode> Nodes)
    {
      // Serializes the request into a memory stream and decodes those bytes as UTF-8, which gives
      // the body that VersionCheckerThread posts.
      JSONRequest request = new JSONRequest(Nodes);
      MemoryStream stream1 = new MemoryStream();
      DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(JSONRequest));
      ser.WriteObject(stream1, request);
      byte[] json = stream1.ToArray();
      stream1.Close();
      return Encoding.UTF8.GetString(json, 0, json.Length);
    }
    #endregion

    #region database of product types -> JSPN objects
    /// <summary>
    /// Firmware entries keyed by ProductType. Being static, it is shared by all instances. FeedJSON
    /// clears and refills it, always on the UI thread.
    /// </summary>
    private static readonly ObservableDictionary<string, JSONPV> _FirmwareDatabase = new ObservableDictionary<string, JSONPV>();

    public static ObservableDictionary<string, JSONPV> FirmwareDatabase
    {
      get
      {
        return _FirmwareDatabase;
      }
    }

    #endregion

    #region Expander bindings
    /// <summary>
    /// Forwards to the inner expander, so a host can open or close the panel without touching the
    /// template.
    /// </summary>
    public bool IsExpanded
    {
      get
      {
        return expOneDay.IsExpanded;
      }
      set
      {
        expOneDay.IsExpanded = value;
      }
    }

    /// <summary>
    /// Handlers are attached to the inner expander directly. The sender they receive is therefore
    /// the expander, not this control.
    /// </summary>
    public event RoutedEventHandler Expanded
    {
      add
      {
        expOneDay.Expanded += value;
      }
      remove
      {
        expOneDay.Expanded -= value;
      }
    }

    public event RoutedEventHandler Collapsed
    {
      add
      {
        expOneDay.Collapsed += value;
      }
      remove
      {
        expOneDay.Collapsed -= value;
      }
    }
    #endregion

    #region Constructor & Feed JSON
    /// <summary>
    /// Random GUID kept in the registry and sent as the application node's ProductId. It stays ""
    /// until RegistryKeyBase is assigned.
    /// </summary>
    string InstallId = "";
    /// <summary>
    /// Both texts are shown together by the check-status popup. They are replaced after each boot
    /// replay or network check.
    /// </summary>
    string LastPollhttpClientStatus = "";
    string LastJSONStatus = "";
    public VersionChecker()
    {
      InitializeComponent();

      // First check if user storage is present
      try
      {
        // CreateDirectory also returns an existing folder, so this step is the same on first and
        // later runs.
        StorageDir = Directory.CreateDirectory(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "/Tornetra Technologies/BarnStudio");
        DownloadDir = StorageDir.FullName + System.IO.Path.DirectorySeparatorChar + "Download";
        LastCheckPath = StorageDir.FullName + System.IO.Path.DirectorySeparatorChar + "LastCheck.dat";
        if (File.Exists(LastCheckPath))
        {
          // A creation time in the future is clamped to now. For example, a cache stamped tomorrow
          // is reset to the present, and the next network check waits four more days from now.
          LastCheck = File.GetCreationTime(LastCheckPath);
          if (LastCheck > DateTime.Now)
          {
            LastCheck = DateTime.Now;
            File.SetCreationTime(LastCheckPath, LastCheck);
          }
          tbLastChecked.Text = LastCheck.ToString();

          // The whole cached reply is replayed on a worker thread. Active is set before Start, so
          // the timer and the buttons stay idle until the replay ends.
          string BootDB = File.ReadAllText(LastCheckPath);

          Active = new Thread(VersionBootThread) { Name = "Version Checker (Boot)" };
          Active.Start(BootDB);
        }
        else
        {
          // With no cache, LastCheck is put seven days back. Since 7 > 4, the first timer tick
          // already counts as due.
          LastCheck = DateTime.Now.AddDays(-7);
          UpdateButtons();
        }
      }
      catch (Exception E)
      {
        // If the folder could not be created, StorageDir keeps its earlier value, which is null on
        // first use, and SpawnVersionChecker then does nothing.
        MessageBox.Show("Failed to open/Create\r\n" + System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "/Tornetra Technologies/BarnStudio\r\n\r\n" + E.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
        TBStatus.Text = "Storage unavailable";
      }

      // Initial header text. The checkbox handlers replace it whenever the checkbox changes.
      StatusHeader.Text = "Check for updates: Disabled";

      // Spawn check for the TorneTra version database
      NextCheck = new Timer(NextCheck_Elapsed, null, 30000, 900000);   // First run after 30 seconds, then every 15 minutes
    }

    /// <summary>
    /// Callback from Timer NextCheck
    /// 
    /// Called by NextCheck every 15 minutes, the first time 30 seconds after start.
    /// Version database is checked for updates every 4th day.
    /// </summary>
    /// <param name="state"></param>
    void NextCheck_Elapsed(object state)
    {
      // Exceptions are swallowed, for example when the dispatcher has already shut down.
      try
      {
        // A tick that was already queued when Dispose ran ends here.
        if (disposedValue)
          return;
        // Runs on the UI thread, because it reads the checkbox, the device list and Active.
        // Last-online times are pushed on every tick, even when checking is disabled or a worker
        // is busy.
        this.Dispatcher.Invoke(() =>
        {
          if (TornetraDevices != null)
          {
            foreach (var item in TornetraDevices)
              item.PushLastOnline();
          }
          if (CBEnabled.IsChecked == false)
            return;
          if (Active != null)
            return;
          // Passing false means a request is sent only when the four-day interval has passed.
          SpawnVersionChecker(false);
        }
        );
      }
      catch
      {
      }
    }
    #endregion

    #region Active is the state

    /// <summary>
    /// Runs on the UI thread. Force skips the interval test. For example, a last check 3.5 days ago
    /// does nothing, 4.1 days ago starts a request, and a negative duration from a clock moved back
    /// also starts one.
    /// </summary>
    void SpawnVersionChecker(bool Force)
    {
      if (StorageDir == null)
        return;
      if(Active!=null)
      {
        // A second start while a worker runs is treated as unexpected. It breaks only under a
        // debugger and is otherwise ignored.
        if (Debugger.IsAttached)
          Debugger.Break();
        return;
      }
      // Check if it's time to check again
      var duration = DateTime.Now.Subtract(LastCheck);
      if (Force || duration.TotalSeconds < 0 || duration.TotalDays > 4)
      {
        // Create thread to do the checking online. Most of this thread is spent waiting for query answer
        BarnStudio_Download_Status = null;
        TBStatus.Text = "Checking";

        Active = new Thread(VersionCheckerThread) { Name = "Version Checker" };

        // The first node is always the application, with the install id and the entry assembly
        // version. After it comes one node per container that holds a device.
        List<JSONNode> Nodes = new List<JSONNode>
        {
          new JSONNode("BarnStudio", InstallId, System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString(), null, null)
        };
        if (TornetraDevices != null)
        {
          foreach (var item in TornetraDevices)
          {
            var Device = item.TornetraDevice;
            if (Device != null)
            {
              // Devices that do not report a firmware version are sent as "Unknown". Only one
              // device type supplies debug text.
              string firmwareversion = "Unknown";
              if (Device is IFirmwareVersion)
                firmwareversion = (Device as IFirmwareVersion).FirmwareVersion;
              string DebugInfo = null;
              if (Device is TelnetObjectBTF1x)
                DebugInfo = (Device as TelnetObjectBTF1x).debuginfo_sdcard;
              Nodes.Add(new JSONNode(Device.firmwareModel, Device.firmwareSerialNumber, firmwareversion, DebugInfo, item.LastOnline));
            }
          }
        }
        // Called after Active is set, so every button is disabled while the check runs.
        UpdateButtons();
        // The node list goes to the thread as its start argument. No other copy is kept.
        Active.Start(Nodes);
      }
    }

    /// <summary>
    /// Convert stream to string
    /// </summary>
    /// <param name="stream"></param>
    /// <returns></returns>
    public static string StreamToString(Stream stream)
    {
      // An opened stream probably have moved some distance into the stream, so we need to revert to the start of the stream
      stream.Position = 0;
      using (System.IO.StreamReader sr = new System.IO.StreamReader(stream, Encoding.UTF8))
      {
        return sr.ReadToEnd();
      }
    }

    /// <summary>
    /// Keeps a file in the download folder only if its name equals some entry's FileName and its
    /// length equals that entry's FileSize. Every other file is deleted. For example, a 1000-byte
    /// "pkg.zip" against a FileSize of 1200 is removed, and DownloadFiles fetches it again. Paths
    /// are collected before any deletion, so the enumeration is not changed while it runs. A
    /// missing folder gives an empty log.
    /// </summary>
    string DeleteOutDatedFiles(JSONReply result)
    {
      string ret = "";
      // Check all files in the download dir, delete if not in ShouldBeDownloadedFiles
      List<string> DeleteTheseFiles = new List<string>();
      IEnumerable<string> Existing;
      try
      {
        Existing = Directory.EnumerateFiles(DownloadDir);
      }
      catch
      {
        return ret;
      }
      foreach (string E in Existing)
      {
        // The file name is the last directory-separator segment of the enumerated path.
        string[] EP = E.Split(SplitterCharsDirSeparator);
        string FileName = EP[EP.Count() - 1];
        bool Found = false;
        foreach (JSONPV PV in result.ProductVersions)
        {
          if (FileName == PV.FileName)
          {
            try
            {
              FileInfo SDC = new FileInfo(E);
              if (SDC.Length == PV.FileSize)
              {
                Found = true;
                break;
              }
            }
            catch (Exception F)
            {
              // A failed stat leaves Found false, so that file is also put on the delete list.
              ret += "Failed to stat " + E + " " + F.Message + "\r\n";
            }
          }
        }
        if (!Found)
          DeleteTheseFiles.Add(E);
      }
      foreach (string DTF in DeleteTheseFiles)
      {
        try
        {
          File.Delete(DTF);
          ret += "Deleted " + DTF + "\r\n";
        }
        catch (Exception F)
        {
          ret += "Failed to delete " + DTF + ": " + F.Message + "\r\n";
        }
      }
      return ret;
    }

    /// <summary>
    /// Keeps a subfolder only if a zip with the same name exists beside it. Because this runs after
    /// DeleteOutDatedFiles, the folders of archives just deleted are removed too, and so are their
    /// contents.
    /// </summary>
    string DeleteOutdatedDirectories(JSONReply result)
    {
      string ret = "";
      // Check all directories in the download dir, delete if no matching zip file exists
      List<string> DeleteTheseFiles = new List<string>();
      IEnumerable<string> Existing;
      try
      {
        Existing = Directory.EnumerateDirectories(DownloadDir);
      }
      catch
      {
        return ret;
      }
      foreach (string D in Existing)
      {
        string DotZip = D + ".zip";
        bool Found = false;
        try
        {
          if (File.Exists(DotZip))
          {
            Found = true;
          }
        }
        catch (Exception F)
        {
          ret += "Failed to stat " + DotZip + " " + F.Message + "\r\n";
        }
        if (!Found)
          DeleteTheseFiles.Add(D);
      }
      foreach (string DTF in DeleteTheseFiles)
      {
        try
        {
          Directory.Delete(DTF, true);
          ret += "Deleted " + DTF + "\r\n";
        }
        catch (Exception F)
        {
          ret += "Failed to delete " + DTF + ": " + F.Message + "\r\n";
        }
      }
      return ret;
    }

    /// <summary>
    /// Fetches missing files for firmware product types matched by prefix. It blocks on .Result, so
    /// it belongs on a worker thread. A file that already exists is skipped, since pruning has
    /// already removed files of the wrong size. Each entry fails on its own, and a failure leaves
    /// no file, so the next check tries again.
    /// </summary>
    string DownloadFiles(JSONReply result)
    {
      string ret = "";
      var client = new HttpClient();
      client.DefaultRequestHeaders.Accept.Clear();
      client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-zip-compressed"));
      client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/zip-compressed"));
      client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/zip"));
      // Download binaries
      foreach (JSONPV PV in result.ProductVersions)
      {
        if (PV.ProductType.StartsWith("BARNMINI") || PV.ProductType.StartsWith("BTF1"))
        {
          try
          {
            if (!File.Exists(PV.TargetFileName))
            {
              byte[] Data = client.GetByteArrayAsync(PV.URL).Result;
              // The size is checked before anything is written, so a payload of the wrong length
              // never reaches the disk.
              if (Data.Count() != PV.FileSize)
                throw new Exception("Filesize does not match expected length");
              Directory.CreateDirectory(DownloadDir);
              FileStream fs = File.Create(PV.TargetFileName);
              fs.Write(Data, 0, Data.Count());
              fs.Close();
              fs.Dispose();
              ret += "Downloaded " + PV.URL + "\r\n";
            }
          }
          catch (Exception E)
          {
            // Oh well, try again later
            if (E is AggregateException)
            {
              ret += "Downloading " + PV.URL + " Failed:\r\n\tHTTPS server connection failed:\r\n";
              foreach (Exception F in (E as AggregateException).InnerExceptions)
              {
                var G = F as HttpRequestException;
                if (G != null)
                {
                  ret += "\t" + G.Message + "\r\n";
                  if (G.InnerException != null)
                  {
                    ret += "\t\t" + G.InnerException.Message + "\r\n";
                    if (G.InnerException.InnerException != null)
                    {
                      ret += "\t\t\t" + G.InnerException.InnerException.Message + "\r\n";
                    }
                  }
                }
                else
                  ret += "\t" + F.Message + "\r\n";
              }
            }
            else if (E is HttpRequestException)
            {
              ret += "Downloading " + PV.URL + " Failed:\r\n\tHTTPS server connection failed:\r\n";
              HttpRequestException F = (HttpRequestException)E;
              ret += "\t" + F.Message + "\r\n";
              if (F.InnerException != null)
              {
                ret += "\t\t" + F.InnerException.Message + "\r\n";
                if (F.InnerException.InnerException != null)
                {
                  ret += "\t\t\t" + F.InnerException.InnerException.Message + "\r\n";
                }
              }
            }
            else
              ret += "Downloading " + PV.URL + " to " + PV.TargetFileName + " failed:\r\n\t" + E.Message + "\r\n";
          }
        }
      }
      client.Dispose();
      return ret;
    }

    /// <summary>
    /// Unpacks archives for one firmware prefix when the archive exists and its folder does not. It
    /// loops over a copy of the list, so failed entries can be removed from the reply and are then
    /// left out of FirmwareDatabase.
    /// </summary>
    string ExtractZIPs(JSONReply result)
    {
      string ret = "";
      // Check that we have unpacked zip files
      foreach (JSONPV PV in result.ProductVersions.ToArray())
      {
        if (PV.ProductType.StartsWith("BTF1"))
        {
          string TargetDir = DownloadDir + System.IO.Path.DirectorySeparatorChar + PV.FileName_Without_ZIP;
          try
          {
            if (File.Exists(PV.TargetFileName) && !Directory.Exists(TargetDir))
            {
              // The following is a workaround for some of the zipfiles having a subdirectory in them
              using (ZipArchive zip = ZipFile.OpenRead(PV.TargetFileName))
              {
                // Extraction goes into the download folder itself, so every entry must start with
                // the archive's base name in order to land inside the matching folder. For
                // "pkg-1.2.zip", the entry "pkg-1.2/a.bin" passes and "a.bin" throws.
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                  if (entry.FullName.StartsWith(PV.FileName_Without_ZIP) == false)
                    throw new Exception("File entry \"" + entry.FullName + "\" does not start with \"" + PV.FileName_Without_ZIP + "\"");
                }
              }
              ZipFile.ExtractToDirectory(PV.TargetFileName, DownloadDir);
              ret += "Unzip " + PV.TargetFileName + "\r\n";
            }
          }
          catch (Exception E)
          {
            result.ProductVersions.Remove(PV);
            ret += "Unzip " + PV.TargetFileName + " failed:\r\n\t" + E.Message + "\r\n";
          }
        }
      }
      return ret;
    }

    /// <summary>
    /// Process the JSON reply and download new firmware versions
    /// 
    /// Callable in both main and background thread.
    /// </summary>
    static readonly char[] SplitterCharsDirSeparator = new char[] { System.IO.Path.DirectorySeparatorChar };
    /// <returns>Ok status string or List of exceptions thrown</returns>
    string FeedJSON(string Data)
    {
      // Start out clean
      this.Dispatcher.Invoke(() => _FirmwareDatabase.Clear());

      // The database was already cleared above, so if parsing or validation throws, it stays empty
      // until a later reply is accepted.
      string ret = "";
      // Read data from request answer
      DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(JSONReply));
      // Works on both the cached text and a fresh reply. The returned log joins the prune,
      // download and extract messages.
      JSONReply VersionData = (JSONReply)ser.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(Data)));
      JSONPV BarnStudio_PV = null;

      // Validate data
      foreach (JSONPV PV in VersionData.ProductVersions)
      {
        // Any entry missing Version, URL or ProductType, or with a URL outside the fixed prefix or
        // longer than 100 characters, rejects the whole reply before any file is touched.
        if (PV.Version == null || PV.URL == null || PV.ProductType == null)
        {
          if (Debugger.IsAttached)
            Debugger.Break();
          throw new Exception("Invalid entry in the dataset");
        }
        if (PV.URL.StartsWith("https://media.vendor.example/") == false || PV.URL.Length > 100)
        {
          if (Debugger.IsAttached)
            Debugger.Break();
          throw new Exception("Invalid entry in the dataset");
        }
        // If several entries have the application's product type, the last one is used.
        if (PV.ProductType == "BarnStudio")
          BarnStudio_PV = PV;
      }
      if(BarnStudio_PV==null)
      {
        if (Debugger.IsAttached)
          Debugger.Break();
        throw new Exception("No entry for BarnStudio");
      }
      this.Dispatcher.Invoke(() =>
      {
        BarnStudio_Download_Status = null;
        if (VersionsCompare(BarnStudio_PV.Version, System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString())> 0)
          this.BarnStudio_PV = BarnStudio_PV;
        else
          this.BarnStudio_PV = null;
      }
      );

      // The order matters: folders are pruned by whether their zip survived file pruning,
      // downloads fill the gaps pruning left, and extraction needs the downloaded archives.
      ret += DeleteOutDatedFiles(VersionData);

      ret += DeleteOutdatedDirectories(VersionData);

      ret += DownloadFiles(VersionData);

      ret += ExtractZIPs(VersionData);

      // If an Add throws, the remaining entries are skipped. The log is still returned.
      try
      {
        // Create product database from datasource
        this.Dispatcher.Invoke(() =>
        {
          foreach (JSONPV PV in VersionData.ProductVersions)
            _FirmwareDatabase.Add(PV.ProductType, PV);
        }
        );
      }
      catch
      {
        // No-op, try again
      }

      return ret;
    }

    /// <summary>
    /// Replays the cached reply at startup. LastCheck is not changed here, so the interval keeps
    /// counting from the cache file's time.
    /// </summary>
    void VersionBootThread(object obj)
    {
      string Data = (string)obj;
      string JSONStatus = "";
      // Process stored database
      try
      {
        JSONStatus = "Stored database valid" + "\r\n" + FeedJSON(Data);
      }
      catch (Exception E)
      {
        JSONStatus = "Stored database is not valid:" + "\r\n" + E.Message + "\r\n";
      }
      // We're done, wait for next request
      Active = null;
      try
      {
        this.Dispatcher.Invoke(() =>
        {
          tbLastChecked.Text = LastCheck.ToString();
          TBStatus.Text = "Idle";
          LastPollhttpClientStatus = "";
          LastJSONStatus = JSONStatus;
          UpdateButtons();
        }
         );
      }
      catch
      {
      }
    }

    /// <summary>
    /// Posts the node list and, on a 200 reply, feeds it through FeedJSON. Only when that succeeds
    /// are the cache and LastCheck updated. A failed check therefore leaves the old time, and the
    /// next 15-minute tick tries again instead of waiting four days.
    /// </summary>
    void VersionCheckerThread(object obj)
    {
      List<JSONNode> Nodes = obj as List<JSONNode>;
      string httpClientStatus = "";
      string JSONStatus = "No reply database to parse";
      HttpClient client = new HttpClient();
      try
      {
        client.BaseAddress = new Uri("https://api.vendor.example/");

        // Add an Accept header for JSON format.
        client.DefaultRequestHeaders.Accept.Clear();
        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        var ver = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
        client.DefaultRequestHeaders.Add("User-Agent", "BarnStudio.exe " + ver.ToString());

        var content = new StringContent(GetJSON(Nodes), Encoding.UTF8, "application/json");
        // Blocking on .Result turns transport errors into AggregateException, which the catch
        // below unwraps.
        var httpStatus = client.PostAsync("barnstudio-versions.php", content).Result;

        if (httpStatus.StatusCode == System.Net.HttpStatusCode.OK)
        {
          httpClientStatus = "HTTPS server responded as expected:\r\n" + (int)httpStatus.StatusCode + " " + httpStatus.ReasonPhrase + "\r\n";
          string Data = StreamToString(httpStatus.Content.ReadAsStreamAsync().Result);

          // Now check out what we got back and process accordingly
          try
          {
            JSONStatus = "Reply database OK" + "\r\n" + FeedJSON(Data);
          }
          catch (Exception E)
          {
            // JSONStatus keeps the parser message. The new exception only sends control to the
            // failure path, which displays that message.
            JSONStatus = "Reply database is not valid:" + "\r\n" + E.Message + "\r\n";
            throw new Exception("Unexpected JSON parser error");
          }

          // Save quick-boot database
          Directory.CreateDirectory(StorageDir.FullName);
          // The raw reply text is what the constructor replays on the next start.
          File.WriteAllText(LastCheckPath, Data, Encoding.UTF8);
          LastCheck = DateTime.Now;
          // The creation time is set explicitly, because the constructor reads LastCheck from it
          // and rewriting a file may keep its old creation time.
          File.SetCreationTime(LastCheckPath, LastCheck);

          try
          {
            this.Dispatcher.Invoke(() =>
            {
              tbLastChecked.Text = LastCheck.ToString();
              TBStatus.Text = "Idle";
              btnCheckFailed.Background = Brushes.Green;
              LastPollhttpClientStatus = httpClientStatus;
              LastJSONStatus = JSONStatus;
            }
             );
          }
          catch
          {
          }
        }
        else
        {
          httpClientStatus = "HTTPS server did not give expected 200 OK respons, but:\r\n" + (int)httpStatus.StatusCode + " " + httpStatus.ReasonPhrase + "\r\n";
          throw new Exception("Unexpected HTTPS server response");
        }
      }
      catch (Exception E)
      {
        if (Debugger.IsAttached)
          Debugger.Break();
        // For exceptions other than these two, httpClientStatus keeps what was set before the
        // throw, such as the non-200 text or the "responded as expected" line.
        if (E is AggregateException)
        {
          httpClientStatus = "HTTPS server connection failed:\r\n";
          foreach (Exception F in (E as AggregateException).InnerExceptions)
          {
            var G = F as HttpRequestException;
            if (G != null)
            {
              httpClientStatus += G.Message + "\r\n";
              if (G.InnerException != null)
              {
                httpClientStatus += "\t" + G.InnerException.Message + "\r\n";
                if (G.InnerException.InnerException != null)
                {
                  httpClientStatus += "\t\t" + G.InnerException.InnerException.Message + "\r\n";
                }
              }
            }
            else
              httpClientStatus += F.Message + "\r\n";
          }
        }
        else if (E is HttpRequestException)
        {
          httpClientStatus = "HTTPS server connection failed:\r\n";

          HttpRequestException F = (HttpRequestException)E;
          httpClientStatus += F.Message + "\r\n";
          if (F.InnerException != null)
          {
            httpClientStatus += "\t" + F.InnerException.Message + "\r\n";
            if (F.InnerException.InnerException != null)
            {
              httpClientStatus += "\t\t" + F.InnerException.InnerException.Message + "\r\n";
            }
          }
        }

        try
        {
          this.Dispatcher.Invoke(() =>
          {
            TBStatus.Text = "Failed";
            btnCheckFailed.Background = Brushes.DarkRed;
            LastPollhttpClientStatus = httpClientStatus;
            LastJSONStatus = JSONStatus;
          }
           );
        }
        catch
        {
        }
      }
      // Active is cleared before the buttons are refreshed, so they come back enabled. This runs
      // after both success and failure.
      Active = null;
      InvokeUpdateButtons();
      try
      {
        client.Dispose();
      }
      catch
      {
      }
    }
    #endregion

    #region IDisposable Support
    private bool disposedValue = false;

    /// <summary>
    /// Stops the timer and closes the registry subkey. disposedValue also stops timer ticks that
    /// are already queued. A second call does nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!disposedValue)
      {
        if (disposing)
        {
          if (NextCheck != null)
          {
            NextCheck.Dispose();
            NextCheck = null;
          }
          if (_VersionChecker != null)
          {
            _VersionChecker.Close();
            _VersionChecker.Dispose();
            _VersionChecker = null;
          }
          _RegistryKeyBase = null;
        }

        disposedValue = true;
      }
    }

    void IDisposable.Dispose()
    {
      Dispose(true);
    }
    #endregion

    #region BTN: Force Check for Update
    /// <summary>
    /// Force skips the interval. The check is still ignored while a worker runs or when storage is
    /// missing.
    /// </summary>
    private void BtnForceCheck_Click(object sender, RoutedEventArgs e)
    {
      SpawnVersionChecker(true);
    }
    #endregion

    #region BTN: Download / Install Updated BarnStudio
    // Application updates
    JSONPV BarnStudio_PV = null;
    /// <summary>
    /// Result of the last installer download. Together with the log, it sets the colour of the
    /// download-failed button.
    /// </summary>
    bool BarnStudio_Download_OK = false;
    /// <summary>
    /// Null means no installer download has run since the last check started. Otherwise it holds
    /// that download's log, whether it succeeded or failed.
    /// </summary>
    string BarnStudio_Download_Status = null;

    /// <summary>
    /// Sets the download button to one of four states. With no newer version, it is disabled. If
    /// the file is present with the expected size, it shows "Install". If the file is absent and no
    /// download has run, it shows "Download". If the file is absent after a download ran, it shows
    /// the red retry text.
    /// </summary>
    private void UpdateDownloadActiveButtons()
    {
      if (BarnStudio_PV == null)
      {
        btnDownload.IsEnabled = false;
        btnDownload.Content = "No new version of BarnStudio";
        btnDownload.Background = Application.Current.Resources["NormalBrush"] as Brush;

        btnDownLoadFailed.IsEnabled = false;
        btnDownLoadFailed.Background = Application.Current.Resources["NormalBrush"] as Brush;
        return;
      }
      if(BarnStudio_Download_Status==null)
      {
        btnDownLoadFailed.Background = Application.Current.Resources["NormalBrush"] as Brush;
      }
      else
        btnDownLoadFailed.Background = BarnStudio_Download_OK ? Brushes.Green : Brushes.DarkRed;
      btnDownload.IsEnabled = true;
      bool FileAvailable = false;
      try
      {
        // The same test as in BtnDownload_Click, so the label and the click action agree. A stat
        // failure counts as not available.
        if (File.Exists(BarnStudio_PV.TargetFileName) && new FileInfo(BarnStudio_PV.TargetFileName).Length == BarnStudio_PV.FileSize)
          FileAvailable = true;
      }
      catch
      {
      }
      if (!FileAvailable)
      {
        if (BarnStudio_Download_Status != null)
        {
          btnDownload.Content = "BarnStudio download Failed, retry";
          btnDownload.Background = Brushes.DarkRed;
          btnDownload.IsEnabled = true;
          btnDownLoadFailed.IsEnabled = true;
        }
        else
        {
          btnDownload.Content = "Download BarnStudio " + BarnStudio_PV.Version;
          btnDownload.Background = Brushes.Green;
          btnDownload.IsEnabled = true;
          btnDownLoadFailed.IsEnabled = false;
        }

      }
      else
      {
        btnDownload.Content = "Install BarnStudio " + BarnStudio_PV.Version;
        btnDownload.Background = Brushes.Orange;
        btnDownload.IsEnabled = true;
        btnDownLoadFailed.IsEnabled = BarnStudio_Download_Status!=null;
      }

    }

    /// <summary>
    /// While a worker runs, every button is disabled. Otherwise the check buttons are enabled and
    /// the download buttons follow UpdateDownloadActiveButtons.
    /// </summary>
    private void UpdateButtons()
    {
      if (Active != null)
      {
        btnForceCheck.Background = Application.Current.Resources["NormalBrush"] as Brush;
        btnDownload.Background = Application.Current.Resources["NormalBrush"] as Brush;
        if (BarnStudio_Download_Status == null)
        {
          btnDownLoadFailed.Background = Application.Current.Resources["NormalBrush"] as Brush;
        }
        btnForceCheck.IsEnabled = false;
        btnCheckFailed.IsEnabled = false;
        btnDownload.IsEnabled = false;
        btnDownLoadFailed.IsEnabled = false;
      }
      else
      {
        btnForceCheck.Background = Brushes.Green;
        btnForceCheck.IsEnabled = true;
        btnCheckFailed.IsEnabled = true;
        UpdateDownloadActiveButtons();
      }
      // With checking enabled, the expander takes the download button's colour whenever a newer
      // version is known, so the update shows while the panel is collapsed.
      if (CBEnabled.IsChecked.Value)
        expOneDay.Background = BarnStudio_PV != null ? btnDownload.Background : null;
    }

    /// <summary>
    /// For worker threads. Errors are swallowed, for example when the dispatcher has shut down.
    /// </summary>
    void InvokeUpdateButtons()
    {
      try
      {
        this.Dispatcher.Invoke(UpdateButtons);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Downloads the installer named by BarnStudio_PV. Any existing file is deleted first, so only
    /// a complete download of the expected size is left behind.
    /// </summary>
    void DownloadThread()
    {
      string Log = "";
      BarnStudio_Download_OK = false;
      var client = new HttpClient();
      client.DefaultRequestHeaders.Accept.Clear();
      client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/octet-stream"));
      client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/dos-exe"));
      client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/exe"));
      client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/msdos-windows"));
      client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-exe"));
      client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-msdownload"));
      client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-msdos-program"));
      client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-winexe"));
      client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("vms/exe"));
      if (File.Exists(BarnStudio_PV.TargetFileName))
      {
        try
        {
          File.Delete(BarnStudio_PV.TargetFileName);
        }
        catch (Exception E)
        {
          Log += "Failed to delete " + BarnStudio_PV.TargetFileName + ": " + E.Message + "\r\n";
        }
      }
      // Download binaries
      try
      {
        byte[] Data = client.GetByteArrayAsync(BarnStudio_PV.URL).Result;
        // The size check comes before writing, so a wrong-length payload leaves no file, and the
        // button offers a retry.
        if (Data.Count() != BarnStudio_PV.FileSize)
          throw new Exception("Filesize does not match expected length");
        Directory.CreateDirectory(DownloadDir);
        FileStream fs = File.Create(BarnStudio_PV.TargetFileName);
        fs.Write(Data, 0, Data.Count());
        fs.Close();
        fs.Dispose();
        Log += "Downloaded " + BarnStudio_PV.URL + "\r\n";
        BarnStudio_Download_OK = true;
      }
      catch (AggregateException E)
      {
        // Oh well, try again later
        Log += "Downloading " + BarnStudio_PV.URL + " Failed:\r\n\tHTTPS server connection failed:\r\n";
        foreach (Exception F in E.InnerExceptions)
        {
          var G = F as HttpRequestException;
          if (G != null)
          {
            Log += "\t" + G.Message + "\r\n";
            if (G.InnerException != null)
            {
              Log += "\t\t" + G.InnerException.Message + "\r\n";
              if (G.InnerException.InnerException != null)
              {
                Log += "\t\t\t" + G.InnerException.InnerException.Message + "\r\n";
              }
            }
          }
          else
            Log += "\t" + F.Message + "\r\n";
        }
      }
      catch (HttpRequestException E)
      {
        // Oh well, try again later
        Log += "Downloading " + BarnStudio_PV.URL + " Failed:\r\n\tHTTPS server connection failed:\r\n";
        Log += "\t" + E.Message + "\r\n";
        if (E.InnerException != null)
        {
          Log += "\t\t" + E.InnerException.Message + "\r\n";
          if (E.InnerException.InnerException != null)
          {
            Log += "\t\t\t" + E.InnerException.InnerException.Message + "\r\n";
          }
        }
      }
      catch (Exception E)
      {
        // Oh well, try again later
        Log += "Downloading " + BarnStudio_PV.URL + " to " + BarnStudio_PV.TargetFileName + " failed:\r\n\t" + E.Message + "\r\n";
      }
      // The log is stored on success as well. Afterwards the download-failed button is enabled and
      // shows the log in green or red.
      BarnStudio_Download_Status = Log;
      Active = null;
      InvokeUpdateButtons();
      client.Dispose();
    }

    /// <summary>
    /// Either starts the installer download or, when the file is already present with the expected
    /// size, asks for confirmation, launches it and raises Shutdown.
    /// </summary>
    private void BtnDownload_Click(object sender, RoutedEventArgs e)
    {
      // Clicks while busy or with no update known are ignored. They break only under a debugger.
      if (Active != null)
      {
        if (Debugger.IsAttached)
          Debugger.Break();
        return;
      }
      if (BarnStudio_PV == null)
      {
        if (Debugger.IsAttached)
          Debugger.Break();
        return;
      }
      bool FileAvailable = false;
      try
      {
        if (File.Exists(BarnStudio_PV.TargetFileName) && new FileInfo(BarnStudio_PV.TargetFileName).Length == BarnStudio_PV.FileSize)
          FileAvailable = true;
      }
      catch
      {
      }
      if (!FileAvailable)
      {
        Active = new Thread(DownloadThread) { Name = "Version Checker Download BarnStudio" };
        UpdateButtons();
        Active.Start();
      }
      else
      {
        // Install now?
        var YN = MessageBox.Show("Quit BarnStudio, and launch the installer?", "Upgrade", MessageBoxButton.YesNo, MessageBoxImage.Question);
        if (YN == MessageBoxResult.Yes)
        {
          try
          {
            Process.Start(BarnStudio_PV.TargetFileName);
            // Run upgrade, quit
            Shutdown?.Invoke();
          }
          catch (Exception E)
          {
            MessageBox.Show("Failed to launch the installer\r\n\r\n" + E.Message, "Upgrade failed", MessageBoxButton.OK, MessageBoxImage.Hand);
          }
        }
      }
    }
    #endregion

    /// <summary>
    /// Raised after the installer has started. With no subscriber, nothing else happens.
    /// </summary>
    public event Action Shutdown;

    /// <summary>
    /// Shows the last download log in a popup beside the button, bordered in the button's colour.
    /// StaysOpen = false closes it on the next click elsewhere.
    /// </summary>
    private void BtnDownLoadFailed_Click(object sender, RoutedEventArgs e)
    { TextBlock Content = new TextBlock { Text = BarnStudio_Download_Status, Margin = new Thickness(10) };
      Border Document = new Border { BorderBrush = btnDownLoadFailed.Background, BorderThickness = new Thickness(3), Child = Content };

      System.Windows.Controls.Primitives.Popup Popout = new System.Windows.Controls.Primitives.Popup { Child = Document, PlacementTarget = sender as UIElement /* Button sending this*/, IsOpen = true, StaysOpen = false };
    }
    /// <summary>
    /// Shows the HTTP status and the reply-parsing status of the last check or boot replay
    /// together.
    /// </summary>
    private void BtnCheckFailed_Click(object sender, RoutedEventArgs e)
    {
      TextBlock Content = new TextBlock { Text = LastPollhttpClientStatus +"\r\n" + LastJSONStatus, Margin = new Thickness(10) };
      Border Document = new Border { BorderBrush = btnCheckFailed.Background, BorderThickness = new Thickness(3), Child = Content };

      System.Windows.Controls.Primitives.Popup Popout = new System.Windows.Controls.Primitives.Popup { Child = Document, PlacementTarget = sender as UIElement /* Button sending this*/, IsOpen = true, StaysOpen = false };
    }

    /// <summary>
    /// The setting is stored as DWord 0 or 1 only once a registry key has been assigned. The
    /// background is cleared so no update highlight shows while checking is off.
    /// </summary>
    private void CBEnabled_Unchecked(object sender, RoutedEventArgs e)
    {
      if (_RegistryKeyBase != null)
        _VersionChecker.SetValue("Enabled", 0, RegistryValueKind.DWord);
      StatusHeader.Text = "Check for updates: Disabled";
      expOneDay.Background = null;
    }

    private void CBEnabled_Checked(object sender, RoutedEventArgs e)
    {
      // Storing 1 is what the RegistryKeyBase setter reads back as enabled on the next run.
      if (_RegistryKeyBase != null)
        _VersionChecker.SetValue("Enabled", 1, RegistryValueKind.DWord);
      StatusHeader.Text = "Check for updates: Enabled";
      // Restores the update highlight at once if a newer version is already known.
      expOneDay.Background = BarnStudio_PV != null ? btnDownload.Background : null;
    }
  }
}
