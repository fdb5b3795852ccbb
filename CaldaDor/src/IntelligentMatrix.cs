/*
 * Renders a crosspoint routing matrix as a WPF grid. Input ports become labelled rows, output
 * ports become rotated column headers, and each output/input pair gets a clickable box that asks
 * the output port to take that input as its source, or to drop it if it already is the source.
 * Wrapper classes attach to each Matrix port and split the port's custom name at the first
 * backslash into a group and a label. They then join an InputGroup or OutputGroup, which sorts its
 * members and inserts spacer rows. Every change to names, groups or sorting ends in
 * RecalculateWidgets, which measures both headers and places labels, group boxes and crosspoint
 * boxes by Canvas coordinates. Source, port-list and lock-down changes flow from the Matrix to the
 * UI through PropertyChanged and CollectionChanged events.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Helpers;

#endregion

namespace CaldaDor {
  public partial class IntelligentMatrix : Grid {
    #region Selection UI

    /// <summary>
    /// SelectionBoxBrush draws the border of every crosspoint box. SelectionSelectBoxBrush fills
    /// the marker rectangle that sits inside the box of an output's current source.
    /// </summary>
    public static readonly Brush SelectionBoxBrush = Brushes.DarkGray;
    public static readonly Brush SelectionSelectBoxBrush = Brushes.DarkCyan;
    public static readonly Thickness SelectionBoxBorderThickness = new Thickness(_SelectionBoxBorderThickness);
    public static readonly Thickness SelectionBoxPadding = new Thickness(_SelectionBoxPadding);
    /// <summary>
    /// A 16-pixel box with a 2-pixel border and 1-pixel padding on each side leaves 16 - 2*2 - 2*1
    /// = 10 pixels for the marker rectangle inside it.
    /// </summary>
    public const double SelectionBoxSize = 16;
    /// <summary>
    /// These are constants, so the static Thickness initializers above read their values at compile
    /// time, whatever the declaration order.
    /// </summary>
    private const double _SelectionBoxBorderThickness = 2;
    private const double _SelectionBoxPadding = 1;

    #endregion

    #region Mouse over UI

    /// <summary>
    /// An alpha of 128 out of 255 makes the hover overlay roughly half transparent, so the boxes
    /// beneath it stay visible.
    /// </summary>
    public static readonly Brush MouseOverBrush = new SolidColorBrush(Color.FromArgb((byte)128, (byte)255, (byte)128, (byte)255));

    /// <summary>
    /// The hover bars are 10 pixels thick, shifted 3 pixels into the hovered row or column, and
    /// stop 1 pixel short of the crosspoint. The crosspoint square is 6 pixels, shifted 5 pixels.
    /// MouseEnterInto applies these values.
    /// </summary>
    public const double MouseOverSize = 10;
    public const double MouseOverOffset = 3;
    public const double MouseOverHoldback = 1;
    public const double MouseOverCrosspointSize = 6;
    public const double MouseOverCrosspointOffset = 5;

    #endregion

    #region MouseOverState

    /// <summary>
    /// The currently hovered output/input pair and its three overlay rectangles. MouseEnterInto
    /// sets all five and MouseLeaveFrom clears all five together.
    /// </summary>
    private OutputChannelWrapper MouseOverOutput;
    private InputChannelWrapper MouseOverInput;
    private Rectangle MouseOverInputBar;
    private Rectangle MouseOverOutputBar;
    private Rectangle MouseOverCrosspoint;

    #endregion

    #region Sorting mode

    /// <summary>
    /// Starts at -1, which is neither 0 nor 1, so every group sorts purely by port Id until
    /// SortingMode is assigned.
    /// </summary>
    private int _SortingMode = -1;
    #endregion

    #region Rotation

    /// <summary>
    /// A single transform instance is shared by the label TextBlocks of every output column, so
    /// column captions read from bottom to top.
    /// </summary>
    private readonly Transform RotateCCW90 = new RotateTransform(-90);

    #endregion

    #region Widgets

    /// <summary>
    /// Looked up once per control from the application resources. The as cast leaves a field null
    /// when the resource isn't a Brush.
    /// </summary>
    private readonly Brush SignalPresentBrush    = Application.Current.Resources["SignalPresentBrush"]    as Brush;
    private readonly Brush SignalMissingBrush    = Application.Current.Resources["SignalMissingBrush"]    as Brush;
    private readonly Brush SignalUnknownBrush    = Application.Current.Resources["SignalUnknownBrush"]    as Brush;

    #endregion

    #region Layout sizes

    /// <summary>
    /// Each channel takes NormalPixelSize plus SpacingPixelSize = 17 pixels, each spacer takes 5 +
    /// 2 = 7, and groups are separated by another 10. For example, a group of 10 channels is laid
    /// out as blocks of 4, 3 and 3 with two spacers: 10*17 + 2*7 = 184 pixels.
    /// </summary>
    private const int RowPixelOffset    = 3;
    private const int ColumnPixelOffset = 3;
    private const int NormalPixelSize   = 15;
    private const int SubGroupPixelSize = 5;
    private const int GroupPixelSize    = 10;
    private const int SpacingPixelSize  = 2;

    #endregion

    #region Input Channel Wrapper

    /// <summary>
    /// Binds one Matrix.InputPort to two TextBlocks in the input header and registers itself in the
    /// parent's InputChannels. It keeps its group membership in step with the port's custom name
    /// and colours its text from the analyzer's signal state. Dispose undoes each of these steps.
    /// </summary>
    public class InputChannelWrapper : IDisposable {
      #region Presentaition data

      /// <summary>
      /// An unchanged value is ignored. Otherwise the setter updates the label, marks the group
      /// Dirty so its order is recomputed, and relayouts the control because the label's width may
      /// have changed.
      /// </summary>
      public string ChannelLabel                          {
        get {
          return (string)_ChannelLabel;
        }
        private set {
          if ((string)_ChannelLabel == value) {
            return;
          }

          _ChannelLabel.String = value;
          lblLabel.Text = value;
          if (Group != null) {
            Group.Dirty = true;
          }

          if (Parent != null) {
            Parent.RecalculateWidgets();
          }
        }
      }
      /// <summary>
      /// This is the primary key for the group sort in SortingMode 0 and 1. Equal keys fall back to
      /// the port Id, so the order is deterministic.
      /// </summary>
      public string ChannelNameSort                       {
        get {
          return _ChannelLabel.SortString;
        }
      }
      /// <summary>
      /// The setter leaves the old group first; if this was its last member, that group is disposed
      /// and dropped from InputGroups. It then reuses or creates the group with the new name and
      /// joins it.
      /// </summary>
      public string GroupName                             {
        get {
          return _GroupName;
        }
        private set {
          if (_GroupName == value) {
            return;
          }

          if (Group != null) {
            Group.RemoveInput(this);
          }
          _GroupName = value;
          Group = Parent.GetInputGroup(value);
          Group.AddInput(this);
        }
      }
      /// <summary>
      /// UI1 shows the port name followed by ": ", and UI2 shows the label. UI1's Canvas.Top is
      /// also the row position used for the crosspoint boxes and the hover bar.
      /// </summary>
      public UIElement UI1                                {
        get;
        private set;
        }
      public UIElement UI2                                {
        get;
        private set;
        }
      public Matrix.InputPort InputPort                   {
        get;
        private set;
        }

      /// <summary>
      /// _GroupName starts empty, and NameChanged never produces an empty name, so the first
      /// NameChanged call always joins a group.
      /// </summary>
      private readonly AlphaString _ChannelLabel = new AlphaString("");
      private string _GroupName = "";

      #endregion

      #region Constructor / Destructor

      /// <summary>
      /// The text blocks go into the header before NameChanged runs, because joining a group
      /// triggers a relayout that measures and positions them.
      /// </summary>
      public InputChannelWrapper(IntelligentMatrix Parent, Matrix.InputPort Port) {
        UI2                               =   lblLabel = new TextBlock   { };
        UI1                               =   lblName  = new TextBlock   { };
        InputPort                         =   Port;
        Analyzer                          =   Port.Analyzer;
        InputPort.PropertyChanged         +=  Port_PropertyChanged;
        // The analyzer is optional. Without one, UpdateLabelColor does nothing and the text keeps
        // its default foreground.
        if (Analyzer != null) {
          Analyzer.PropertyChanged        +=  Analyzer_PropertyChanged;
        }

        this.Parent = Parent;
        Parent.InputHeader.Children.Add(UI1);
        Parent.InputHeader.Children.Add(UI2);
        // Dictionary.Add throws if this port already has a wrapper. Registering before NameChanged
        // lets the relayout triggered by joining a group find this row when it positions
        // crosspoint boxes.
        Parent.InputChannels.Add(Port, this);
        NameChanged();
        UpdateLabelColor();
      }
      private void Analyzer_PropertyChanged(object sender, PropertyChangedEventArgs e) {
        if (e.PropertyName == "SignalDetected") {
          UpdateLabelColor();
        }
      }
      /// <summary>
      /// Maps the three handled SignalDetected values to the parent's brushes for both text blocks.
      /// Any other value leaves the current colours as they are.
      /// </summary>
      private void UpdateLabelColor() {
        if (Analyzer == null) {
          return;
        }
        switch (Analyzer.SignalDetected) {
          case HardwareTypeInstance.ESignalDetected.False: {
            lblName.Foreground = lblLabel.Foreground = Parent.SignalMissingBrush;
          }
          break;
          case HardwareTypeInstance.ESignalDetected.True: {
            lblName.Foreground = lblLabel.Foreground = Parent.SignalPresentBrush;
          }
          break;
          case HardwareTypeInstance.ESignalDetected.Unknown: {
            lblName.Foreground = lblLabel.Foreground = Parent.SignalUnknownBrush;
          }
          break;
        }
      }

      /// <summary>
      /// Splits Customname at the first backslash. For example, "Cams\Cam 1" gives group "Cams" and
      /// label "Cam 1", and "A\B\C" gives group "A" and label "B\C". A name without a backslash
      /// becomes the whole label. ChannelLabel is assigned before GroupName.
      /// </summary>
      private void NameChanged() {
        var Gr = "";

        lblName.Text = InputPort.Name + ": ";
        if (InputPort.Customname.Contains('\\')) {
          var Idx = InputPort.Customname.IndexOf('\\');
          ChannelLabel = InputPort.Customname.Substring(Idx+1);      
          Gr = InputPort.Customname.Substring(0, Idx);
        } else {
          ChannelLabel = InputPort.Customname;
        }
        // An empty prefix, as in "\Cam 1", or no prefix at all, puts the channel in "No group". A
        // group literally called "No group" shares that same group.
        if (Gr == "") {
          Gr = "No group";
        }
        GroupName = Gr;
      }
      /// <summary>
      /// Only Name and Customname affect the text and grouping. All other property changes are
      /// ignored.
      /// </summary>
      private void Port_PropertyChanged(object sender, PropertyChangedEventArgs e) {
        if ((e.PropertyName == "Name") || (e.PropertyName == "Customname")) {
          NameChanged();
        }
      }
      public     void Dispose() {
        Dispose(true);
      }
      /// <summary>
      /// Removing the entry from InputChannels first is what lets RemoveOldMatrix's while loop
      /// advance. Leaving the group may dispose it. Any exception is swallowed and breaks into the
      /// debugger only when one is attached.
      /// </summary>
      protected  virtual void Dispose(bool disposing) {
        try {
          if (disposing) {
            if ((Parent != null) && (InputPort != null) && Parent.InputChannels.ContainsKey(InputPort)) {
              Parent.InputChannels.Remove(InputPort);
            }
            if (InputPort != null) {
              InputPort.PropertyChanged -= Port_PropertyChanged;
              if (Analyzer != null) {
                Analyzer.PropertyChanged -= Analyzer_PropertyChanged;
              }
              InputPort = null;
              Analyzer = null;
            }

            if (Group != null) {
              Group.RemoveInput(this);
              Group                             =   null;
            }

            if (Parent != null) {
              Parent.InputHeader.Children.Remove(UI1);
              Parent.InputHeader.Children.Remove(UI2);
              Parent = null;
            }
            lblLabel = null;
            UI1      = null;
            lblName  = null;
            UI2      = null;
          }
        }
        catch {
          if (Debugger.IsAttached) {
            Debugger.Break();
          }
        }
      }

      #endregion

      #region Storage

      /// <summary>
      /// Parent, Group and the text blocks are null after Dispose, and the null checks in Dispose
      /// rely on that.
      /// </summary>
      private IntelligentMatrix Parent;
      private InputGroup Group;
      private HardwareTypeInstance Analyzer;
      private TextBlock lblLabel;
      private TextBlock lblName;
      #endregion
    }

    #endregion

    #region OutputChannelWrapper

    /// <summary>
    /// The column counterpart of InputChannelWrapper. It also owns one selection box per input port
    /// in MatrixView, turns box clicks into source requests, and moves the source marker whenever
    /// the port's Source changes.
    /// </summary>
    public class OutputChannelWrapper : IDisposable {
      #region Presentation data

      /// <summary>
      /// Same rules as the input label: an unchanged value is ignored, otherwise the group is
      /// marked Dirty and the whole control is relaid out.
      /// </summary>
      public string ChannelLabel                                                          {
        get {
          return (string)_ChannelLabel;
        }
        private set {
          if ((string)_ChannelLabel == value) {
            return;
          }

          _ChannelLabel.String = value;
          lblLabel.Text = value;
          if (Group != null) {
            Group.Dirty = true;
          }

          if (Parent != null) {
            Parent.RecalculateWidgets();
          }
        }
      }
      public string ChannelNameSort                                                       {
        get {
          return _ChannelLabel.SortString;
        }
      }
      /// <summary>
      /// Leaves the old group, which may dispose it if this was the last member, before joining the
      /// group from GetOutputGroup.
      /// </summary>
      public string GroupName                                                             {
        get {
          return _GroupName;
        }
        private set {
          if (_GroupName == value) {
            return;
          }

          if (Group != null) {
            Group.RemoveOutput(this);
          }
          _GroupName = value;
          Group = Parent.GetOutputGroup(value);
          Group.AddOutput(this);
        }
      }
      /// <summary>
      /// UI1 is the rotated label and UI2 the rotated port name. UI2's Canvas.Left is the column x
      /// position that MouseEnterInto reads.
      /// </summary>
      public UIElement                                                                    UI1       { get; private set; }
      public UIElement                                                                    UI2       { get; private set; }
      public Matrix.OutputPort                                                            OutputPort { get; private set; }

      /// <summary>
      /// A single marker rectangle per column. A WPF element can have only one parent, so
      /// SourceChanged detaches it from the old box before attaching it to the new one.
      /// </summary>
      private readonly Rectangle    SelectedUI          =   new Rectangle   {
                                                                                VerticalAlignment   =   VerticalAlignment  .Stretch,
                                                                                HorizontalAlignment =   HorizontalAlignment.Stretch,
                                                                                Fill                =   SelectionSelectBoxBrush
                                                                            };
      private readonly AlphaString  _ChannelLabel       = new AlphaString("");
      private string                _GroupName          = "";
      /// <summary>
      /// One box per input port for this column, keyed by port. Each box's Tag holds the same port
      /// so the mouse handlers know which crosspoint was hit.
      /// </summary>
      public   Dictionary<Matrix.InputPort,   UIElement>    InputPortsUI   = new Dictionary<Matrix.InputPort, UIElement>();

      /// <summary>
      /// Applies the same backslash split and "No group" fallback as the input wrapper, using
      /// OutputPort.Customname.
      /// </summary>
      private void NameChanged() {
        var Gr = "";

        lblName.Text = OutputPort.Name + ": ";
        if (OutputPort.Customname.Contains('\\')) {
          var Idx = OutputPort.Customname.IndexOf('\\');
          ChannelLabel = OutputPort.Customname.Substring(Idx+1);      
          Gr = OutputPort.Customname.Substring(0, Idx);
        } else {
          ChannelLabel = OutputPort.Customname;
        }
        if (Gr == "") {
          Gr = "No group";
        }
        GroupName = Gr;
      }

      #endregion

      #region Input channel maintenance

      /// <summary>
      /// The box is created without a position; RecalculateWidgets later sets its Top from the
      /// input row and its Left from this column. Dictionary.Add throws if the port already has a
      /// box.
      /// </summary>
      public void AddInputChannel(Matrix.InputPort p) {
        Border Elem = new Border {
          Width           =   SelectionBoxSize,
          Height          =   SelectionBoxSize,
          BorderBrush     =   SelectionBoxBrush,
          BorderThickness =   SelectionBoxBorderThickness,
          Padding         =   SelectionBoxPadding,
          Background      =   Brushes.Transparent,
          Tag             =   p
        };
        Elem.MouseEnter           +=  Element_MouseEnter;
        Elem.MouseLeave           +=  Element_MouseLeave;
        Elem.MouseLeftButtonDown  +=  Element_MouseLeftButtonDown;
        Elem.MouseLeftButtonUp    +=  Element_MouseLeftButtonUp;
        InputPortsUI.Add(p, Elem);
        Parent.MatrixView.Children.Add(Elem);
      }
      /// <summary>
      /// The indexer throws for a port that has no box. Clearing Child frees the marker if this
      /// input was the current source.
      /// </summary>
      public void RemoveInputChannel(Matrix.InputPort p) {
        Border Elem = (Border)InputPortsUI[p];
        Parent.MatrixView.Children.Remove(Elem);
        Elem.MouseEnter           -=  Element_MouseEnter;
        Elem.MouseLeave           -=  Element_MouseLeave;
        Elem       .Child           =   null;
        Elem       .Tag             =   null;
        InputPortsUI  .Remove(p);
        Parent.MatrixView.Children.Remove(Elem);
      }
      #endregion

      #region Constructor 

      /// <summary>
      /// Boxes for every existing input are created before SourceChanged so the current source's
      /// box exists to receive the marker. Registration and group joining come last, so the
      /// relayout they trigger sees a complete column.
      /// </summary>
      public OutputChannelWrapper(IntelligentMatrix Parent, Matrix.OutputPort Port, Matrix Matrix) {
        UI2                             =   lblName  = new TextBlock   { LayoutTransform  = Parent.RotateCCW90 };
        UI1                             =   lblLabel = new TextBlock   { LayoutTransform  = Parent.RotateCCW90 };
        OutputPort                      =   Port;
        OutputPort.PropertyChanged      +=  Port_PropertyChanged;
        ExtCableDriver                  =   OutputPort.ExtCableDriver;
        if (ExtCableDriver != null) {
          ExtCableDriver.PropertyChanged
                                        += ExtCableDriver_PropertyChanged;
        }
        // Listens to the matrix's input list itself, so this column gains or loses a box whenever
        // an input port is added or removed.
        InputPorts                      =   Matrix.InputPorts;
        if (InputPorts != null) {
          ((INotifyCollectionChanged)InputPorts).CollectionChanged  +=  InputPorts_CollectionChanged;
        }

        this.Parent = Parent;
        Parent.OutputHeader.Children.Add(UI1);
        Parent.OutputHeader.Children.Add(UI2);
        if (InputPorts != null) {
          foreach (Matrix.InputPort p in InputPorts) {
            AddInputChannel(p);
          }
        }
        SourceChanged();
        Parent.OutputChannels.Add(Port, this);
        NameChanged();
        UpdateLabelColor();
      }
      private void ExtCableDriver_PropertyChanged(object sender, PropertyChangedEventArgs e) {
        if (e.PropertyName == "SignalDetected") {
          UpdateLabelColor();
        }
      }
      /// <summary>
      /// Uses the external cable driver's signal state with the same three-way brush mapping as the
      /// inputs. Without a driver the colours stay at their defaults.
      /// </summary>
      private void UpdateLabelColor() {
        if (ExtCableDriver == null) {
          return;
        }
        switch (ExtCableDriver.SignalDetected) {
          case HardwareTypeInstance.ESignalDetected.False: {
            lblName.Foreground = lblLabel.Foreground = Parent.SignalMissingBrush;
          }
          break;
          case HardwareTypeInstance.ESignalDetected.True: {
            lblName.Foreground = lblLabel.Foreground = Parent.SignalPresentBrush;
          }
          break;
          case HardwareTypeInstance.ESignalDetected.Unknown: {
            lblName.Foreground = lblLabel.Foreground = Parent.SignalUnknownBrush;
          }
          break;
        }
      }

      /// <summary>
      /// Capture is released before IsMouseOver is checked, so a press that is dragged off the box
      /// and released elsewhere sends nothing. Clicking the current source requests
      /// NoSourceInstance; any other box requests its own port. The marker only moves later, when
      /// the port raises Source.
      /// </summary>
      private void     Element_MouseLeftButtonUp   (object sender,   MouseButtonEventArgs   e) {
        Border Elem                             =   (Border)sender;
        Elem.ReleaseMouseCapture();
        if (Elem.IsMouseOver) {
          if (OutputPort.Source == Elem.Tag) {
            OutputPort.RequestNewSource(Matrix.InputPort.NoSourceInstance);
          } else {
                                        OutputPort.RequestNewSource((Matrix.InputPort)Elem.Tag);
          }
        }
      }
      /// <summary>
      /// Capturing the mouse guarantees that the matching button-up reaches this same box even if
      /// the pointer has left it.
      /// </summary>
      private void     Element_MouseLeftButtonDown (object sender,   MouseButtonEventArgs   e) {
                                        ((Border)sender).CaptureMouse();
      }
      /// <summary>
      /// Hover handling is delegated to the parent, which draws or removes the row, column and
      /// crosspoint overlay for this output/input pair.
      /// </summary>
      private void     Element_MouseLeave          (object sender,   MouseEventArgs         e) {
                                        Border Elem                             =   (Border)sender;
                                        Parent .MouseLeaveFrom(this, (Matrix.InputPort)Elem.Tag);
      }
      private void     Element_MouseEnter          (object sender,   MouseEventArgs         e) {
                                        Border Elem                             =   (Border)sender;
                                        Parent .MouseEnterInto(this, (Matrix.InputPort)Elem.Tag);
      }
      #endregion

      #region SourceChanged
      /// <summary>
      /// For example, when the source changes from A to B, the marker is removed from A's box, then
      /// placed in B's box, and OldSource becomes B. NoSourceInstance and ports without a box leave
      /// every box empty.
      /// </summary>
      private          void             SourceChanged               () {
        if (OldSource != Matrix.InputPort.NoSourceInstance) {
          if (InputPortsUI.ContainsKey(OldSource)) {
            ((Border)InputPortsUI[OldSource]).Child = null;
          }
          OldSource = Matrix.InputPort.NoSourceInstance;
        }
        if (OutputPort.Source != Matrix.InputPort.NoSourceInstance) {
          if (InputPortsUI.ContainsKey(OutputPort.Source)) {
            ((Border)InputPortsUI[OutputPort.Source]).Child = SelectedUI;
          }
        }
        OldSource = OutputPort.Source;
      }
      #endregion

      #region Event handlers
      /// <summary>
      /// After adding boxes, SourceChanged runs again because the current source may be one of the
      /// newly added inputs. Any action other than Add or Remove is ignored here.
      /// </summary>
      private          void             InputPorts_CollectionChanged(object sender,   NotifyCollectionChangedEventArgs  e) {
        switch (e.Action) {
          case NotifyCollectionChangedAction.Add: {
            foreach (Matrix.InputPort p in e.NewItems) {
              AddInputChannel(p);
            }
            SourceChanged();
          }
            return;
          case NotifyCollectionChangedAction.Remove: {
            foreach (Matrix.InputPort p in e.OldItems) {
              RemoveInputChannel(p);
            }
          }
            return;
        }
      }
      /// <summary>
      /// A name change regroups the channel and a Source change moves the marker; these two paths
      /// are independent.
      /// </summary>
      private          void             Port_PropertyChanged        (object sender,   PropertyChangedEventArgs           e) {
        if ((e.PropertyName == "Name") || (e.PropertyName == "Customname")) {
          NameChanged();
        }
        if (e.PropertyName == "Source") {
          SourceChanged();
        }
      }
      #endregion

      #region Dispose handling
      public void Dispose() {
        Dispose(true);
      }
      /// <summary>
      /// The marker is cleared and the boxes are removed and unhooked before Parent is nulled,
      /// because their removal goes through Parent.MatrixView. As in the input wrapper, exceptions
      /// are swallowed.
      /// </summary>
      protected virtual void Dispose(bool disposing) {
        try {
          if (disposing) {
            if ((OutputPort != null) && (Parent != null) && Parent.OutputChannels.ContainsKey(OutputPort)) {
              Parent.OutputChannels.Remove(OutputPort);
            }
            if (OutputPort != null) {
              OutputPort.PropertyChanged -= Port_PropertyChanged;
              if (ExtCableDriver != null) {
                ExtCableDriver.PropertyChanged -= ExtCableDriver_PropertyChanged;
              }
              OutputPort                 = null;
              ExtCableDriver             = null;
            }

            if (OldSource != null) {
              if (InputPortsUI.ContainsKey(OldSource)) {
                ((Border)InputPortsUI[OldSource]).Child = null;
              }
              OldSource = null;
            }
            if (Group != null) {
              Group.RemoveOutput(this);
              Group                      = null;
            }

            if (Parent != null) {
              Parent .OutputHeader.Children.Remove(UI1);
              Parent .OutputHeader.Children.Remove(UI2);
              foreach (KeyValuePair<Matrix.InputPort, UIElement> p in InputPortsUI) {
                Border  Elem             = (Border)p.Value;
                Parent .MatrixView.Children.Remove(p.Value);
                p.Value.MouseEnter      -= Element_MouseEnter;
                p.Value.MouseLeave      -= Element_MouseLeave;
                Elem    .Tag             = null;
              }
              InputPortsUI.Clear();
              Parent                     = null;
            }
            InputPortsUI                 = null;
            lblLabel                     = null;
            UI1                          = null;
            lblName                      = null;
            UI2                          = null;
            if (InputPorts != null) {
              ((INotifyCollectionChanged)InputPorts).CollectionChanged -= InputPorts_CollectionChanged;
            }
            InputPorts                     = null;
          }
        }
        catch {
          if (Debugger.IsAttached) {
            Debugger.Break();
          }
        }
      }
      #endregion

      #region Storage

      private IntelligentMatrix Parent;
      private OutputGroup Group;
      /// <summary>
      /// Initialised to NoSourceInstance, so the first SourceChanged call has no old box to clear.
      /// </summary>
      private Matrix.InputPort OldSource               =  Matrix.InputPort.NoSourceInstance;
      private HardwareTypeInstance ExtCableDriver;
      private TextBlock lblLabel;
      private TextBlock lblName;
      private ReadOnlyObservableCollection<Matrix.InputPort> InputPorts;
      #endregion
    }

    #endregion

    #region Input Grouping

    /// <summary>
    /// Holds the input channels whose custom names share a prefix, along with the bordered title
    /// drawn beside their rows. It turns its members into an ordered row list with null spacer
    /// rows, rebuilding that list lazily when Dirty.
    /// </summary>
    public class InputGroup : IDisposable {
      #region Presentaition data

      /// <summary>
      /// In SortingMode 1 every group sorts by label and then by Id. In mode 0 only groups other
      /// than "No group" sort by label, and "No group" keeps Id order. In any other mode every
      /// group sorts by Id.
      /// </summary>
      private void SortPorts() {
        if ((Parent.SortingMode == 1) || ((Parent.SortingMode == 0) && (Name != "No group"))) {
          PortsSorted.Sort((p1, p2) => {
            var Result = p1.ChannelNameSort.CompareTo(p2.ChannelNameSort);
            if (Result == 0) {
              Result = p1.InputPort.Id.CompareTo(p2.InputPort.Id);
            }
            return Result;
          });
        } else {
          PortsSorted.Sort((p1, p2) => p1.InputPort.Id.CompareTo(p2.InputPort.Id));
        }
      }

      public UIElement UI                           {
        get;
        private set;
        }
      public string Name                            {
        get;
        private set;
        }

      /// <summary>
      /// Starts true so the first RowCount read runs Reorganize. Wrappers set it directly when a
      /// member's label changes.
      /// </summary>
      internal bool Dirty = true;
      #endregion

      #region Constructor/Destructor

      /// <summary>
      /// The title is rotated -90 so the group name runs vertically beside its rows. The border's
      /// height is set later by RecalculateWidgets to span those rows.
      /// </summary>
      public InputGroup(IntelligentMatrix Parent, string Name) {
        this.Parent                         =   Parent;
        this.Name                           =   Name;
        TextBlock  Title                    =   new TextBlock {
          Text                              =   Name,
          Margin                            =   new Thickness (0, 2, 1, 0),
          Foreground                        =   Application.Current.Resources["IntelligentMatrixGroupForegroundColor"] as Brush,
          LayoutTransform                   =   new RotateTransform(-90),
          TextAlignment                     =   TextAlignment.Right
        };
        Border     Bord                     =   new Border {
          BorderThickness                   =   new Thickness(2),
          BorderBrush                       =   Application.Current.Resources["IntelligentMatrixGroupBorderColor" ] as Brush,
          Margin                            =   new Thickness(3),
          Child                             =   Title
        };
        UI                                  =   Bord;
        Parent.InputHeader.Children.Add(UI);
      } 

      #endregion

      #region Port maintenance
      /// <summary>
      /// Throws ArgumentException if the channel is already a member. Otherwise it marks the order
      /// stale and relayouts.
      /// </summary>
      public void       AddInput                (InputChannelWrapper          Port    ) {
        if (PortsSorted.Contains(Port)) {
          throw new ArgumentException("An element with the same value already exists");
        }
        PortsSorted.Add(Port);
        Dirty                               =   true;
        if (Parent != null) {
          Parent.RecalculateWidgets();
        }
      }
      /// <summary>
      /// Throws KeyNotFoundException for a non-member. Emptying the group makes the parent remove
      /// and dispose it, which nulls Parent, so the relayout below is then skipped.
      /// </summary>
      public void       RemoveInput             (InputChannelWrapper          Port    ) {
        if (!PortsSorted.Contains(Port)) {
          throw new KeyNotFoundException();
        }
        PortsSorted.Remove(Port);
        Dirty = true;
        if (MemberCount == 0) {
          Parent.RemoveInputGroup(this);
        }
        if (Parent != null) {
          Parent.RecalculateWidgets();
        }
      }
      public bool       ContainsInput           (InputChannelWrapper          Port    ) {
        return PortsSorted.Contains(Port);
      }
      public int        MemberCount                                                       {
        get {
          return PortsSorted.Count();
        }
      }
      #endregion

      #region Reorganizer
      /// <summary>
      /// Rebuilds PortsWithSpaces from the sorted members, inserting null entries that the layout
      /// draws as short spacer rows so that long groups are split into visual blocks.
      /// </summary>
      public void       Reorganize              (                                     ) {
        Dirty       =   false;
        SortPorts();

        #region Reorganize
        PortsWithSpaces.Clear();
        foreach (InputChannelWrapper P in PortsSorted) {
          PortsWithSpaces.Add(P);
        }

        // An empty group still gets one spacer row, so its title box keeps a small height. Groups
        // of 1 to 4 members get no spacer.
        int Count = PortsWithSpaces.Count;
        if (Count == 0) {
          PortsWithSpaces.Add(null);
          return;
        }
        if (Count < 5) {
          return;
        }
        // 5 or 6 members split as 3+2 or 3+3, and 7 or 8 members split as 4+3 or 4+4.
        if (Count < 7) {
          PortsWithSpaces.Insert(3, null);
          return; 
        }
        if (Count < 9) {
          PortsWithSpaces.Insert(4, null);
          return;
        }
        {
          // From 9 members on, this loop places a spacer after each leading block of 4, keeping
          // enough members back for the switch below. For example, 13 members get one spacer at
          // index 4.
          for (var i = 0 ; Count >= (13 + i * 4) ; i++) {
            PortsWithSpaces.Insert(4 + i * 5, null);
          }
        }
        // The last two spacers divide the remainder so that the final blocks are 3s. For example,
        // 9 members give 3,3,3; 10 give 4,3,3; 11 give 4,4,3; 12 give 4,4,4; 13 give 4,3,3,3.
        // Tracing 10: inserting at 4 gives 4|6, then inserting at 8 gives 4|3|3.
        var div = Count / 4;
        switch (Count % 4) {
          case 0: {
            PortsWithSpaces.Insert((div - 3) * 5 + 4, null);
            PortsWithSpaces.Insert((div - 2) * 5 + 4, null);
          }
          break;
          case 1: {
            PortsWithSpaces.Insert((div - 2) * 5 + 3, null);
            PortsWithSpaces.Insert((div - 1) * 5 + 2, null);
          }
          break;
          case 2: {
            PortsWithSpaces.Insert((div - 2) * 5 + 4, null);
            PortsWithSpaces.Insert((div - 1) * 5 + 3, null);
          }
          break;
          case 3: {
            PortsWithSpaces.Insert((div - 2) * 5 + 4, null);
            PortsWithSpaces.Insert((div - 1) * 5 + 4, null);
          }
          break;
        }
        #endregion
      }
      /// <summary>
      /// Reading RowCount reorganizes the group if it is Dirty, so callers must read RowCount
      /// before calling GetPortAt to get a current list.
      /// </summary>
      public int             RowCount               {
        get {
          if (Dirty) { 
            Reorganize();
          }
          return PortsWithSpaces.Count;
        }
      }
      /// <summary>
      /// Returns null for a spacer row. Callers must treat null as a gap of SubGroupPixelSize.
      /// </summary>
      public InputChannelWrapper GetPortAt(int index) {
        return PortsWithSpaces[index];
      }
      #endregion

      #region Dispose handling
      public void Dispose() {
        Dispose(true);
      }
      /// <summary>
      /// Removes the title from the header only. Removal from InputGroups is done by
      /// RemoveInputGroup before it calls this method.
      /// </summary>
      protected virtual void Dispose(bool disposing) {
        try {
          if (disposing) {
            if (Parent != null) {
              Parent.InputHeader.Children.Remove(UI);
              Parent = null;
            }
            if (UI != null) {
              UI = null; 
            }
          }
        }
        catch {
          if (Debugger.IsAttached) {
            Debugger.Break();
          }
        }
      }
      #endregion

      #region Storage

      private IntelligentMatrix Parent;
      private readonly List<InputChannelWrapper> PortsSorted = new List<InputChannelWrapper>();
      private readonly List<InputChannelWrapper> PortsWithSpaces = new List<InputChannelWrapper>();
      #endregion
    }

    #endregion

    #region OutputGrouping

    /// <summary>
    /// The column counterpart of InputGroup, with the same membership, sorting and spacer rules
    /// applied to output channels.
    /// </summary>
    public class OutputGroup : IDisposable {
      #region Presentaition data

      private void SortPorts() {
        if ((Parent.SortingMode == 1) || ((Parent.SortingMode == 0) && (Name != "No group"))) {
          PortsSorted.Sort((p1, p2) => {
            var Result = p1.ChannelNameSort.CompareTo(p2.ChannelNameSort);
            if (Result == 0) {
              Result = p1.OutputPort.Id.CompareTo(p2.OutputPort.Id);
            }
            return Result;
          });
        } else {
          PortsSorted.Sort((p1, p2) => p1.OutputPort.Id.CompareTo(p2.OutputPort.Id));
        }
      }

      public UIElement UI                           {
        get;
        private set;
        }
      public string Name                            {
        get;
        private set;
        }

      internal bool Dirty = true;
      #endregion

      #region Constructor/Destructor

      /// <summary>
      /// The title stays horizontal, and RecalculateWidgets sets the border's width to span the
      /// group's columns.
      /// </summary>
      public OutputGroup(IntelligentMatrix Parent, string Name) {
        this.Parent                         =   Parent;
        this.Name                           =   Name;
        TextBlock  Title                    =   new TextBlock {
          Text                              =   Name,
          Margin                            =   new Thickness (2, 0, 0, 1),
          Foreground                        =   Application.Current.Resources["IntelligentMatrixGroupForegroundColor"] as Brush,
          TextAlignment                     =   TextAlignment.Left
        };
        Border     Bord                     =   new Border {
          BorderThickness                   =   new Thickness(2),
          BorderBrush                       =   Application.Current.Resources["IntelligentMatrixGroupBorderColor" ] as Brush,
          Margin                            =   new Thickness(3),
          Child                             =   Title
        };
        UI                                  =   Bord;
        Parent.OutputHeader.Children.Add(UI);
      } 

      #endregion

      #region Port maintenance
      public void       AddOutput               (OutputChannelWrapper         Port    ) {
        if (PortsSorted.Contains(Port)) {
          throw new ArgumentException("An element with the same value already exists");
        }
        PortsSorted.Add(Port);
        Dirty                               =   true;
        if (Parent != null) {
          Parent.RecalculateWidgets();
        }
      }
      public void       RemoveOutput            (OutputChannelWrapper         Port    ) {
        if (!PortsSorted.Contains(Port)) {
          throw new KeyNotFoundException();
        }
        PortsSorted.Remove(Port);
        Dirty = true;
        if (MemberCount == 0) {
          Parent.RemoveOutputGroup(this);
        }
        if (Parent != null) {
          Parent.RecalculateWidgets();
        }
      }
      public bool       ContainsOutput          (OutputChannelWrapper         Port    ) {
        return PortsSorted.Contains(Port);
      }
      public int        MemberCount                                                       {
        get {
          return PortsSorted.Count();
        }
      }
      #endregion

      #region Reorganizer
      /// <summary>
      /// Uses the same spacer placement as InputGroup.Reorganize. Here each entry is a column, and
      /// a null entry is a narrow gap between columns.
      /// </summary>
      public void       Reorganize              (                                     ) {
        Dirty       =   false;
        SortPorts();

        #region Reorganize
        PortsWithSpaces.Clear();
        foreach (OutputChannelWrapper P in PortsSorted) {
          PortsWithSpaces.Add(P);
        }

        int Count = PortsWithSpaces.Count;
        if (Count == 0) {
          PortsWithSpaces.Add(null);
          return;
        }
        if (Count < 5) {
          return;
        }
        if (Count < 7) {
          PortsWithSpaces.Insert(3, null);
          return; 
        }
        if (Count < 9) {
          PortsWithSpaces.Insert(4, null);
          return;
        }
        {
          for (var i = 0 ; Count >= (13 + i * 4) ; i++) {
            PortsWithSpaces.Insert(4 + i * 5, null);
          }
        }
        var div = Count / 4;
        switch (Count % 4) {
          case 0: {
            PortsWithSpaces.Insert((div - 3) * 5 + 4, null);
            PortsWithSpaces.Insert((div - 2) * 5 + 4, null);
          }
          break;
          case 1: {
            PortsWithSpaces.Insert((div - 2) * 5 + 3, null);
            PortsWithSpaces.Insert((div - 1) * 5 + 2, null);
          }
          break;
          case 2: {
            PortsWithSpaces.Insert((div - 2) * 5 + 4, null);
            PortsWithSpaces.Insert((div - 1) * 5 + 3, null);
          }
          break;
          case 3: {
            PortsWithSpaces.Insert((div - 2) * 5 + 4, null);
            PortsWithSpaces.Insert((div - 1) * 5 + 4, null);
          }
          break;
        }
        #endregion
      }
      public int             RowCount               {
        get {
          if (Dirty) { 
            Reorganize();
          }
          return PortsWithSpaces.Count;
        }
      }
      public OutputChannelWrapper GetPortAt(int index) {
        return PortsWithSpaces[index];
      }
      #endregion

      #region Dispose handling
      public void Dispose() {
        Dispose(true);
      }
      protected virtual void Dispose(bool disposing) {
        try {
          if (disposing) {
            if (Parent != null) {
              Parent.OutputHeader.Children.Remove(UI);
              Parent = null;
            }
            if (UI != null) {
              UI = null; 
            }
          }
        }
        catch {
          if (Debugger.IsAttached) {
            Debugger.Break();
          }
        }
      }
      #endregion

      #region Storage

      private IntelligentMatrix Parent;
      private readonly List<OutputChannelWrapper> PortsSorted = new List<OutputChannelWrapper>();
      private readonly List<OutputChannelWrapper> PortsWithSpaces = new List<OutputChannelWrapper>();
      #endregion
    }

    #endregion

    #region Dicts

    /// <summary>
    /// The groups are kept in SortedList, so layout draws them in key order by name. The channel
    /// dictionaries map each Matrix port to its single live wrapper.
    /// </summary>
    private readonly SortedList<string, InputGroup>                          InputGroups      = new SortedList<string, InputGroup>();
    private readonly Dictionary <Matrix.InputPort, InputChannelWrapper>      InputChannels    = new Dictionary<Matrix.InputPort, InputChannelWrapper> ();
    private readonly SortedList<string, OutputGroup>                         OutputGroups     = new SortedList<string, OutputGroup>();
    private readonly Dictionary <Matrix.OutputPort, OutputChannelWrapper>    OutputChannels   = new Dictionary<Matrix.OutputPort, OutputChannelWrapper>();
    #endregion

    #region Internal support code

    /// <summary>
    /// Returns the existing group for the name, or creates one and registers it, which also adds
    /// its title to the header.
    /// </summary>
    private InputGroup GetInputGroup(string name) {
      if (InputGroups.ContainsKey(name)) {
        return InputGroups[name];
      }
      var G                  =   new InputGroup(this, name);
      InputGroups.Add(name, G);
      return G;
    }
    /// <summary>
    /// Called by a group once its last member has left. Dropping it from the list before Dispose
    /// keeps later lookups from reusing a disposed group.
    /// </summary>
    private void RemoveInputGroup(InputGroup Group) {
      InputGroups.Remove(Group.Name);
      Group.Dispose();
    }
    private OutputGroup GetOutputGroup(string name) {
      if (OutputGroups.ContainsKey(name)) {
        return OutputGroups[name];
      }
      var G                       =   new OutputGroup(this, name);
      OutputGroups.Add(name, G);
      return G;
    }
    private void RemoveOutputGroup(OutputGroup Group) {
      OutputGroups.Remove(Group.Name);
      Group.Dispose();
    }
    internal void OutputChannelAdd(OutputChannelWrapper Channel) {
      var GroupName               =   Channel.GroupName;
      if (!OutputGroups.ContainsKey(GroupName)) {
        OutputGroups.Add(GroupName, new OutputGroup(this, GroupName));
      }
      OutputGroups[GroupName].AddOutput(Channel);
    }

    #endregion


    #region MatrixSwitch

    /// <summary>
    /// The current matrix and the port collections it was subscribed through, kept so the same
    /// handlers can be detached when the matrix is replaced.
    /// </summary>
    private Matrix __MatrixSwitch;
    private ReadOnlyObservableCollection<Matrix.InputPort>  __InputPorts;
    private ReadOnlyObservableCollection<Matrix.OutputPort> __OutputPorts;
    /// <summary>
    /// While set, RecalculateWidgets returns at once, so swapping a whole matrix triggers one
    /// relayout instead of one per port.
    /// </summary>
    private bool FreezeUI;

    /// <summary>
    /// Set while the code itself writes the lock-down controls, so their change handlers do not
    /// send those values back to the matrix as requests.
    /// </summary>
    private bool IgnoreChanges;

    #region Removing the matrix
    /// <summary>
    /// Tears down all wrappers and groups for the previous matrix and hides the lock-down UI.
    /// </summary>
    private void RemoveOldMatrix() {
      IgnoreChanges                  =   true;
      if (__MatrixSwitch != null) {
        __MatrixSwitch                        .SetSubscription       (this,   false,  false       );
        ((INotifyCollectionChanged)__InputPorts)  .CollectionChanged   -=  InputPorts_CollectionChanged;
        ((INotifyCollectionChanged)__OutputPorts) .CollectionChanged   -=  OutputPorts_CollectionChanged;
        // Each Dispose removes its own entry from InputChannels, which is what makes this loop
        // finish. It also empties and removes the groups, so the group loops normally find nothing
        // left.
        while (InputChannels.Count != 0) {
          InputChannels.First().Value.Dispose();
        }
        while (InputGroups.Count != 0) {
          InputGroups.First().Value.Dispose();
        }
        while (OutputChannels.Count != 0) {
          OutputChannels.First().Value.Dispose();
        }
        while (OutputGroups.Count != 0) {
                                      OutputGroups.First().Value.Dispose();
        }

        PadLock.Visibility                    =   Visibility.Collapsed;
        MatrixLockDownUI.Visibility           =   Visibility.Collapsed;

        __MatrixSwitch.PropertyChanged     -=  MatrixSwitch_PropertyChanged;
      }
      IgnoreChanges                  =   false;
    }
    #endregion

    #region Installing the new matrix

    /// <summary>
    /// Builds wrappers for every existing port before subscribing to the port collections. The
    /// lock-down controls are filled while IgnoreChanges is set, so this does not echo requests
    /// back.
    /// </summary>
    private void  SetNewMatrix(Matrix value) {
      IgnoreChanges                                   =   true;
      __MatrixSwitch                                  =   value;
      if (value != null) {
        foreach (var InputPort in value.InputPorts) {
          new InputChannelWrapper(this, InputPort);
        }
        foreach (var OutputPort in value.OutputPorts) {
          new OutputChannelWrapper(this, OutputPort, __MatrixSwitch);
        }
        __InputPorts                                    = value.InputPorts;
        __OutputPorts                                   = value.OutputPorts;
        ((INotifyCollectionChanged)__InputPorts).CollectionChanged               +=  InputPorts_CollectionChanged;
        ((INotifyCollectionChanged)__OutputPorts).CollectionChanged              +=  OutputPorts_CollectionChanged;

        // Both subscription flags follow the control's current visibility. Grid_IsVisibleChanged
        // updates them later.
        __MatrixSwitch .SetSubscription (this, IsVisible,  IsVisible);
        MatrixLockLevel.SelectedIndex                   =   __MatrixSwitch.LockDownLevel;
        MatrixLockMessage.Text                          =   __MatrixSwitch.LockDownMessage;
        // The padlock appears only when lock-down is supported and its level is non-zero. The
        // lock-down controls appear whenever it is supported.
        PadLock.Visibility                              =   __MatrixSwitch.HaveLockDown && (__MatrixSwitch.LockDownLevel != 0) ? Visibility.Visible : Visibility.Collapsed;
        MatrixLockDownUI.Visibility                     =   __MatrixSwitch.HaveLockDown ? Visibility.Visible : Visibility.Collapsed;

        __MatrixSwitch.PropertyChanged               +=  MatrixSwitch_PropertyChanged;
      }
      IgnoreChanges                  =   false;
    }
    #endregion

    #region Supporting code

    /// <summary>
    /// Visibility is recomputed on every property change. The level and message controls are
    /// rewritten only for their own property, under IgnoreChanges.
    /// </summary>
    private void MatrixSwitch_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      IgnoreChanges = true;
      try {
        PadLock       .Visibility   = (__MatrixSwitch.HaveLockDown && (__MatrixSwitch.LockDownLevel != 0)) ? Visibility.Visible : Visibility.Collapsed;
        MatrixLockDownUI.Visibility = __MatrixSwitch.HaveLockDown                                              ? Visibility.Visible : Visibility.Collapsed;
        if(e.PropertyName == "LockDownLevel") {
          MatrixLockLevel.SelectedIndex = __MatrixSwitch.LockDownLevel;
        }
        if (e.PropertyName == "LockDownMessage") {
          MatrixLockMessage.Text = __MatrixSwitch.LockDownMessage;
        }
      }
      catch {
        Debugger.Break();
      }
      IgnoreChanges = false;
    }

    /// <summary>
    /// Assigning the same matrix does nothing. Assigning null only tears down the old one. The
    /// single RecalculateWidgets call runs after FreezeUI is cleared.
    /// </summary>
    public Matrix MatrixSwitch {
      set {
        if (value == __MatrixSwitch) {
          return;
        }
        FreezeUI          =   true;
        RemoveOldMatrix();
        SetNewMatrix(value);
        FreezeUI          =   false;
        RecalculateWidgets();
      }
    }
    /// <summary>
    /// The new wrapper registers itself in OutputChannels and its group, so the result of new isn't
    /// stored. Reset is ignored, and any other action breaks into the debugger.
    /// </summary>
    private void OutputPorts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
      switch (e.Action) {
        case NotifyCollectionChangedAction.Add: {
          foreach (var OutputPort in e.NewItems) {
            new OutputChannelWrapper(this, (Matrix.OutputPort)OutputPort, __MatrixSwitch);
          }
        }
          break;
        case NotifyCollectionChangedAction.Remove: {
          foreach (var OutputPort in e.OldItems) {
            if (OutputChannels.ContainsKey((Matrix.OutputPort)OutputPort)) {
              OutputChannels[(Matrix.OutputPort)OutputPort].Dispose();
            }
          }
        }
          break;
        case NotifyCollectionChangedAction.Reset:
          break;
        default:
          Debugger.Break();
          break;
      }
    }
    /// <summary>
    /// Mirrors the output handler. Each new input wrapper registers itself, and removal disposes
    /// only ports that have a wrapper.
    /// </summary>
    private void InputPorts_CollectionChanged (object sender, NotifyCollectionChangedEventArgs e) {
      switch (e.Action) {
        case NotifyCollectionChangedAction.Add: {
          foreach (var Port in e.NewItems) {
            new InputChannelWrapper(this, (Matrix.InputPort)Port);
          }
        }
        break;
        case NotifyCollectionChangedAction.Remove: {
          foreach (var Port in e.OldItems) {
            if (InputChannels.ContainsKey((Matrix.InputPort)Port)) {
              InputChannels[(Matrix.InputPort)Port].Dispose();
            }
          }
        }
        break;
        case NotifyCollectionChangedAction.Reset:
          break;
        default:
          Debugger.Break();
          break;
      }
    }
    #endregion

    #endregion

    #region Mouse over input channel
    /// <summary>
    /// Left is the hovered column's x position and Top the hovered row's y position, read from the
    /// header labels. For example, with Left 100 and Top 50, the row bar covers x 0 to 99 at y 53
    /// to 63, the column bar covers y 0 to 49 at x 103 to 113, and the crosspoint covers (105,55)
    /// to (111,61).
    /// </summary>
    internal void MouseEnterInto(OutputChannelWrapper OutputPort, Matrix.InputPort inputPort) {
      MouseOverOutput                =   OutputPort;
      MouseOverInput                 =   InputChannels[inputPort];
      var   Left                     =   Canvas.GetLeft(MouseOverOutput.UI2);
      var   Top                      =   Canvas.GetTop (MouseOverInput .UI1);
      // Overlay rectangles left from an earlier hover are removed before new ones are made, and
      // the debugger is stopped when this happens.
      if (MouseOverCrosspoint != null) {
        #region Cleanup current
        Debugger.Break();
        MatrixView.Children.Remove(MouseOverCrosspoint);
        MouseOverCrosspoint          =   null;
        #endregion
      }
      if (MouseOverInputBar != null) {
        #region Cleanup current
        Debugger.Break();
        MatrixView.Children.Remove(MouseOverInputBar);
        MouseOverInputBar            =   null;
        #endregion
      }
      if (MouseOverOutputBar != null) {
        #region Cleanup current
        Debugger.Break();
        MatrixView.Children.Remove(MouseOverOutputBar);
        MouseOverOutputBar           =   null;
        #endregion
      }
      #region Generate new ones
      // No Canvas.Left is set on the row bar, so it starts at the canvas's left edge.
      MouseOverInputBar             =   new Rectangle();
      MatrixView.Children.Add(MouseOverInputBar);
      MouseOverInputBar.Height      =   MouseOverSize;
      MouseOverInputBar.Width       =   Left - MouseOverHoldback;
      MouseOverInputBar.Fill        =   MouseOverBrush;
      Canvas.SetTop(MouseOverInputBar     , Top  + MouseOverOffset);

      MouseOverOutputBar            =   new Rectangle();
      MatrixView.Children.Add(MouseOverOutputBar);
      MouseOverOutputBar.Width      =   MouseOverSize;
      MouseOverOutputBar.Height     =   Top  - MouseOverHoldback;
      MouseOverOutputBar.Fill       =   MouseOverBrush;
      Canvas.SetLeft(MouseOverOutputBar   , Left + MouseOverOffset);

      MouseOverCrosspoint           =   new Rectangle();
      MatrixView.Children.Add(MouseOverCrosspoint);
      MouseOverCrosspoint.Width     =   MouseOverCrosspointSize;
      MouseOverCrosspoint.Height    =   MouseOverCrosspointSize;
      MouseOverCrosspoint.Fill      =   MouseOverBrush;
      Canvas.SetTop(MouseOverCrosspoint   , Top  + MouseOverCrosspointOffset);
      Canvas.SetLeft(MouseOverCrosspoint  , Left + MouseOverCrosspointOffset);
      // A negative z-index keeps the crosspoint square behind the selection box it highlights.
      Panel.SetZIndex(MouseOverCrosspoint, -1);
      #endregion
    }
    /// <summary>
    /// The overlay is cleared only if the element being left matches the current hover pair, so a
    /// leave event that arrives after the next enter cannot erase the new overlay.
    /// </summary>
    internal void MouseLeaveFrom(OutputChannelWrapper OutputPort, Matrix.InputPort inputPort) {
      InputChannelWrapper INPort   = InputChannels[inputPort];
      if (MouseOverInput != INPort) {
        return;
      }
      if (MouseOverOutput != OutputPort) {
        return;
      }
      MatrixView  .Children.Remove(MouseOverInputBar);
      MatrixView  .Children.Remove(MouseOverOutputBar);
      MatrixView  .Children.Remove(MouseOverCrosspoint);
      MouseOverInputBar            =   null;
      MouseOverOutputBar           =   null;
      MouseOverCrosspoint          =   null;
      MouseOverOutput              =   null;
      MouseOverInput               =   null;
    }
    #endregion

    #region RecalculateWidgets

    private bool needRecalc = false;
    /// <summary>
    /// Lays out both headers and the crosspoint boxes from scratch. The input pass must run first
    /// because box positions are copied from the input rows. When the control is hidden, the work
    /// is deferred via needRecalc until it becomes visible.
    /// </summary>
    public void RecalculateWidgets() {
      if (!IsVisible) {
        needRecalc = true;
        return;
      }
      // This check comes after the visibility check, so a recalculation requested while hidden
      // stays pending even during a freeze.
      if (FreezeUI) {
        return;
      }
      needRecalc = false;
      var yMax = 0.0;
      var xMax = 0.0;
      var PixelOffset = RowPixelOffset;
      var GroupExtent = 0.0;
      var LabelEdge   = 0.0;
      var HeaderExtent = 0.0;

      #region Input header generation (inorder to know where the input channels can be place)
      // First pass: measure everything. GroupExtent is the widest group box, LabelEdge becomes the
      // left edge of the label column, and HeaderExtent becomes the total header width.
      foreach (KeyValuePair<string, InputGroup> Kvp in InputGroups) {
        // The large measuring constraint lets each element report its natural size without being
        // clamped.
        Kvp.Value.UI.Measure(new Size(10000, 10000));
        GroupExtent                =   Math.Max(GroupExtent, Kvp.Value.UI.DesiredSize.Width);
        for (var Row = 0 ; Row < Kvp.Value.RowCount ; Row++) {
          InputChannelWrapper Channel = Kvp.Value.GetPortAt(Row);
          if (Channel != null) {
            Channel.UI1.Measure(new Size(10000, 10000));
            LabelEdge               =   Math.Max(LabelEdge, Channel.UI1.DesiredSize.Width  );
            Channel.UI2.Measure(new Size(10000, 10000));
            HeaderExtent            =   Math.Max(HeaderExtent, Channel.UI2.DesiredSize.Width  );
          }
        }
      }
      // For example, with a group box 40 wide, names up to 30 and labels up to 60, names start at
      // x 40, labels at x 70, and the header is 130 wide.
      LabelEdge               +=  GroupExtent;
      HeaderExtent            +=  LabelEdge;
      #endregion

      #region Update Input channel pisitions

      // Rows are stacked from RowPixelOffset. Each group's border starts at its first row and is
      // given the summed height of its rows and spacers.
      foreach (KeyValuePair<string, InputGroup> Kvp in InputGroups) {
        var Start = PixelOffset;
        Canvas.SetTop(Kvp.Value.UI, PixelOffset);
        double Size = 0;
        for (var Row = 0 ; Row < Kvp.Value.RowCount ; Row++) {
          InputChannelWrapper Channel = Kvp.Value.GetPortAt(Row);
          if (Channel != null) {
            Canvas.SetTop (Channel.UI1,  (double) PixelOffset);
            Canvas.SetTop (Channel.UI2,  (double) PixelOffset);
            Canvas.SetLeft(Channel.UI1,  GroupExtent);
            Canvas.SetLeft(Channel.UI2,  LabelEdge);
            PixelOffset += NormalPixelSize;
            Size        += NormalPixelSize;
          } else {
            PixelOffset += SubGroupPixelSize;
            Size        += SubGroupPixelSize;
          }
          PixelOffset += SpacingPixelSize;
          Size        += SpacingPixelSize;
        }
        ((Border)Kvp.Value.UI).Height =  Size;
        // Groups are visited in ascending offset order, so the last assignment is the bottom edge
        // of the last group. With no groups it stays 0.
        yMax                     =  Start + Size;
        PixelOffset             += GroupPixelSize;
      }
      InputHeader.Width         =  HeaderExtent;
      // The 5-pixel allowance keeps the last row clear of the canvas edge.
      MatrixView.Height         =  yMax +  5;
      #endregion

      #region Generate Output header (inorder to know where the input channels are located and where the output channels can be place
      {
        // Same scheme for the output header, but along x. Heights are measured here because the
        // column labels are rotated.
        PixelOffset = ColumnPixelOffset;
        {
          GroupExtent = 0;
          LabelEdge   = 0;
          HeaderExtent = 0;
          {
            foreach (KeyValuePair<string, OutputGroup> Kvp in OutputGroups) {
              Kvp.Value.UI.Measure(new Size(10000, 10000));
              GroupExtent        =  Math.Max(GroupExtent, Kvp.Value.UI.DesiredSize.Height);
              for (var Row = 0 ; Row < Kvp.Value.RowCount ; Row++) {
                OutputChannelWrapper Channel = Kvp.Value.GetPortAt(Row);
                if (Channel != null) {
                  Channel.UI1.Measure(new Size(10000,10000));
                  LabelEdge      =  Math.Max(LabelEdge, Channel.UI1.DesiredSize.Height);
                  Channel.UI2.Measure(new Size(10000, 10000));
                  HeaderExtent   =  Math.Max(HeaderExtent, Channel.UI2.DesiredSize.Height);
                }
              }
            }
            // GroupExtent is the tallest group title, LabelEdge is the bottom of the label band
            // and HeaderExtent is the bottom of the name band.
            LabelEdge           +=  GroupExtent;
            HeaderExtent        +=  LabelEdge;
            
            #endregion

            #region Update Output channel pisitions
            foreach (KeyValuePair<string, OutputGroup> Kvp in OutputGroups) {
              var Start         =   PixelOffset;
              Canvas.SetLeft(Kvp.Value.UI, PixelOffset);
              double Size = 0;
              for (var Row = 0 ; Row < Kvp.Value.RowCount ; Row++) {
                OutputChannelWrapper Channel = Kvp.Value.GetPortAt(Row);
                if (Channel != null) {
                  // Subtracting each element's own height bottom-aligns it, so the rotated labels
                  // end at LabelEdge and the names end at HeaderExtent.
                  Canvas.SetTop(Channel.UI1  , LabelEdge  - Channel.UI1.DesiredSize.Height);
                  Canvas.SetTop(Channel.UI2  , HeaderExtent - Channel.UI2.DesiredSize.Height);
                  Canvas.SetLeft(Channel.UI1 , PixelOffset);
                  Canvas.SetLeft(Channel.UI2 , PixelOffset);

                  // Each box gets its column's x position and the y of its input row. Inputs
                  // without a wrapper yet are skipped and picked up by a later relayout.
                  foreach (KeyValuePair<Matrix.InputPort, UIElement> E in Channel.InputPortsUI) {
                    if (InputChannels.ContainsKey(E.Key)) {
                      Canvas.SetTop(E.Value, Canvas.GetTop(InputChannels[E.Key].UI1));
                      Canvas.SetLeft(E.Value, PixelOffset);
                    }
                  }

                  PixelOffset   += NormalPixelSize;
                  Size          += NormalPixelSize;
                } else {
                  PixelOffset   += SubGroupPixelSize;
                  Size          += SubGroupPixelSize;
                }
                PixelOffset     += SpacingPixelSize;
                Size            += SpacingPixelSize;
              }
              ((Border)Kvp.Value.UI).Width =  Size;
              xMax               =  Start + Size;
              PixelOffset       += GroupPixelSize;
            }
            OutputHeader.Height     =   HeaderExtent;
            MatrixView  .Width      =   xMax +  5;
          }
        }
      }
      #endregion
    }
    #endregion

    #region Constructor/Destructor

    /// <summary>
    /// Adds 64 auto-sized rows and 64 auto-sized columns to the grid.
    /// </summary>
    public IntelligentMatrix() {
      InitializeComponent();
      IsVisibleChanged += IntelligentMatrix_IsVisibleChanged;
      for (var i = 0 ; i < 64 ; i++) {
        var Def                          = new RowDefinition();
        Def.Height                       = new GridLength(0, GridUnitType.Auto);
        RowDefinitions.Add(Def);
        var ColDef                       = new ColumnDefinition();
        ColDef.Width                     = new GridLength(0, GridUnitType.Auto);
        ColumnDefinitions.Add(ColDef);
      }
    }
    /// <summary>
    /// Runs any relayout that was deferred while the control was hidden.
    /// </summary>
    private void IntelligentMatrix_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
      if (needRecalc) {
        RecalculateWidgets();
      }
    }
    #endregion

    #region EventHandlers
    private void MatrixOuterView_SizeChanged(object sender, SizeChangedEventArgs e) {
    }
    /// <summary>
    /// Keeps the matrix subscription in step with visibility, passing IsVisible for both flags.
    /// </summary>
    private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
      if (__MatrixSwitch != null) {
        __MatrixSwitch.SetSubscription(this, IsVisible, IsVisible);
      }
    }

    #endregion
    #region Sorting mode
    /// <summary>
    /// Assigning the current value does nothing. Otherwise every group is reorganized at once,
    /// rather than only being marked Dirty, and a single relayout follows.
    /// </summary>
    public int SortingMode {
      set {
        if (_SortingMode == value) {
          return;
        }
        _SortingMode = value;
        foreach (KeyValuePair<string, InputGroup> Kvp in InputGroups) {
          Kvp.Value.Reorganize();
        }
        foreach (KeyValuePair<string, OutputGroup> Kvp in OutputGroups) {
          Kvp.Value.Reorganize();
        }
        RecalculateWidgets();
      }
      get {
        return _SortingMode;

      }
    }
    #endregion
    #region Matrix lockdown
    /// <summary>
    /// The selected index is passed to the matrix as a requested lock-down level. The displayed
    /// value is rewritten from the matrix later, under IgnoreChanges, when it reports
    /// LockDownLevel.
    /// </summary>
    private void MatrixLockLevel_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      if (IgnoreChanges == true) {
        return;
      }
      if (__MatrixSwitch != null) {
        __MatrixSwitch.RequestLockDownLevel(MatrixLockLevel.SelectedIndex);
      }
    }
    /// <summary>
    /// Each edit is sent as a lock-down message request. Updates coming from the matrix are not
    /// sent back, because IgnoreChanges is set while they are applied.
    /// </summary>
    private void TextBox_TextChanged(object sender, TextChangedEventArgs e) {
      if (IgnoreChanges == true) {
        return;
      }
      if (__MatrixSwitch != null) {
        __MatrixSwitch.RequestLockDownMessage(MatrixLockMessage.Text);
      }
    }
    #endregion
  }
}
