/*
 * Builds one grid row per output port with a check box and two text blocks, and keeps each row in
 * step with its port both ways. Ticking or clearing a box asks that port to take this input port
 * or InputPort.NoSourceInstance as its source. The port's PropertyChanged events then drive the
 * box and texts, found through three dictionaries keyed by port. Until Dispose runs, every port
 * holds a handler that points back to this popup.
 */
using static CaldaDor.Matrix;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CaldaDor
{
    //tar Customname från IO i ordning, med korskryss
    public partial class InputPortSignalSourcePopup : UserControl
    {
        InputPort InputPort;
        ReadOnlyObservableCollection<OutputPort> OutputPorts;
        /// <summary>
        /// Keyed by port, so the Add calls in the constructor throw if the collection holds the
        /// same port twice.
        /// </summary>
        Dictionary<OutputPort, CheckBox> OutputVsCb = new Dictionary<OutputPort, CheckBox>();
        Dictionary<OutputPort, TextBlock> OutputVsName = new Dictionary<OutputPort, TextBlock>();
        Dictionary<OutputPort, TextBlock> OutputVsCustomname = new Dictionary<OutputPort, TextBlock>();
        public InputPortSignalSourcePopup(InputPort InputPort, ReadOnlyObservableCollection<OutputPort> OutputPorts)
        {
            this.InputPort = InputPort;
            this.OutputPorts = OutputPorts;

            // Grid row index, raised once per port, so rows follow ascending Id as of
            // construction.
            System.Int32 row = 0;

            // Must run before the loop, because MainGrid comes from the XAML.
            InitializeComponent();

            foreach (OutputPort v in OutputPorts.OrderBy(pet => pet.Id))
            {
                v.PropertyChanged += V_PropertyChanged;

                this.MainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

                CheckBox cb = new CheckBox();
                cb.Tag = v;
                // Set before Checked and Unchecked are attached, so this first state sends no
                // source request to the port.
                cb.IsChecked = v.Source == InputPort;
                cb.Checked += Cb_Checked;
                cb.Unchecked += Cb_Unchecked;

                TextBlock tbName = new TextBlock();
                tbName.Text = v.Name;
                tbName.Margin = new Thickness(0.0, 0.0, 5.0, 0.0);

                TextBlock tbCustomname = new TextBlock();
                tbCustomname.Text = v.Customname;
                

                MainGrid.Children.Add(cb);
                MainGrid.Children.Add(tbName);
                MainGrid.Children.Add(tbCustomname);
               

                // The check box keeps the default column 0.
                Grid.SetColumn(tbName, 1);
                Grid.SetColumn(tbCustomname, 2);

                Grid.SetRow(cb, row);
                Grid.SetRow(tbName, row);
                Grid.SetRow(tbCustomname, row);

                OutputVsCb.Add(v, cb);
                OutputVsName.Add(v, tbName);
                OutputVsCustomname.Add(v, tbCustomname);

                row++;
            }

            ((INotifyCollectionChanged)OutputPorts).CollectionChanged += OutputPorts_CollectionChanged;
        }

        /// <summary>
        /// True only while V_PropertyChanged writes a box, so the Checked or Unchecked event raised
        /// by that write does not send a request back to the port.
        /// </summary>
        Boolean IgnoreChanges = false;

        /// <summary>
        /// A cleared box asks the port to switch to NoSourceInstance, not back to any earlier
        /// source.
        /// </summary>
        private void Cb_Unchecked(Object Sender, RoutedEventArgs e)
        {
            if (IgnoreChanges)
                return;

            ((OutputPort)((CheckBox)Sender).Tag)
                .RequestNewSource(InputPort.NoSourceInstance);
        }

        private void Cb_Checked(Object Sender, RoutedEventArgs e)
        {
            if (IgnoreChanges)
                return;

            ((OutputPort)((CheckBox)Sender).Tag).RequestNewSource(InputPort);
        }

        private void OutputPorts_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {

        }

        private void V_PropertyChanged(Object _sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OutputPort v = (OutputPort)_sender;

            // Property names are matched as literal strings, so a renamed property on OutputPort
            // stops that update without any error.
            if (e.PropertyName == "Source")
            {
                // Skips events from ports that have no row, such as after Dispose has cleared the
                // maps.
                if (OutputVsCb.ContainsKey(v))
                {
                    var cb = OutputVsCb[v];
                    Boolean Cnt = v.Source == InputPort;

                    // The box is written only when it differs, so an unchanged state raises no
                    // event at all.
                    if (cb.IsChecked != Cnt)
                    {
                        IgnoreChanges = true;

                        cb.IsChecked = Cnt;

                        IgnoreChanges = false;
                    }
                }
            }
            if (e.PropertyName == "Name")
            {
                if (OutputVsName.ContainsKey(v))
                {
                    OutputVsName[v].Text = v.Name;
                }
            }
            if (e.PropertyName == "Customname")
            {
                if (OutputVsCustomname.ContainsKey(v))
                {
                    OutputVsCustomname[v].Text = v.Customname;
                }
            }
        }



        /// <summary>
        /// Detaches port events first, then box events, then drops the maps. After this a late port
        /// event finds no row and changes nothing.
        /// </summary>
        public void Dispose()
        {            
            //We need to destroy properties like finalyzer
            InputPort = null;

            if (OutputPorts != null)
            {
                ((INotifyCollectionChanged)OutputPorts).CollectionChanged -= OutputPorts_CollectionChanged;
                try
                {
                    foreach (var v in OutputPorts)
                    {
                        try
                        {
                            v.PropertyChanged -= V_PropertyChanged;
                        }
                        catch (Exception)
                        {
                            //dont like this at all, but dont want user to be served with errors
                            //its shame on me if I cant keep track of my stuff
                        }
                    }
                }
                catch (Exception)
                {
                    //If something bad happend, lets dont care.
                }

                // Set to null only after every port handler has been removed, since the loop above
                // needs the collection.
                OutputPorts = null;

            }

            if(OutputVsCb != null)
            {
                foreach (var n in OutputVsCb)
                {
                    try
                    {
                        n.Value.Checked -= Cb_Checked;
                        n.Value.Unchecked -= Cb_Unchecked;
                    }
                    catch (Exception)
                    {
                    }
                }
                OutputVsCb.Clear();

                // Cleared only after every box has lost its Checked and Unchecked handlers.
                OutputVsCb = null;
            }

            if (OutputVsName != null)
            {
                OutputVsName.Clear();
                OutputVsName = null;
            }
            if (OutputVsCustomname != null)
            {
                OutputVsCustomname.Clear();
                OutputVsCustomname = null;
            }
        }

    }
}
