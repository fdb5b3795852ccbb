/*
 * A WPF control that shows a device manager's write queue and lets the user run, delete or commit
 * queued items, plus an auto-commit mode. The Manager setter binds the list to the queue and
 * subscribes to its changes, so that newly added items start running while AutoCommit is on.
 * SetTimer is the single entry point for mode changes from the context menu and from the registry:
 * it turns auto-commit on or off, recolors the commit button and starts a full commit. A
 * one-second DispatcherTimer counts a timed mode down to zero, and then TimerStop restores the
 * idle state.
 */
using Microsoft.Win32;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for QueueViewer.xaml
    /// </summary>
    public partial class QueueViewer : UserControl
    {
        /// <summary>
        /// The current manager; the commit thread also reads it, but only inside Dispatcher.Invoke.
        /// </summary>
        internal TornetraDeviceManager _Manager;
        public TornetraDeviceManager Manager
        {
            set
            {
                // Assigning the same instance again is a no-op, so the handler is never subscribed
                // twice.
                if (value == _Manager)
                {
                    return;
                }
                // The old queue is unbound and unsubscribed first, so its additions can no longer
                // trigger auto-runs.
                if (_Manager != null)
                {
                    TheList.DataContext = null;
                    TheList.ItemsSource = null;
                    _Manager.WriteQueue.CollectionChanged -= WriteQueue_CollectionChanged;
                }
                _Manager = value;
                if (_Manager != null)
                {
                    TheList.DataContext = _Manager.WriteQueue;
                    TheList.ItemsSource = _Manager.WriteQueue;
                    _Manager.WriteQueue.CollectionChanged += WriteQueue_CollectionChanged;
                }
            }
        }

        private void WriteQueue_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // With auto-commit off, new items just wait in the list for a manual run.
            if (!AutoCommit)
            {
                return;
            }
            // Only additions matter here; removals and resets are ignored, and each added item is
            // started without waiting.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (WriteQueueObject t in e.NewItems)
                {
                    t.RunAsync(true);
                }
            }
        }

        private RegistryKey _RegistryKeyBase;
        public RegistryKey RegistryKeyBase
        {
            set
            {
                if(_RegistryKeyBase == value)
                {
                    return;
                }
                _RegistryKeyBase = value;
                if(_RegistryKeyBase != null)
                {
                    // Only an int value that is not zero restores indefinite mode; a missing value
                    // or any other type leaves auto-commit off.
                    object o = _RegistryKeyBase.GetValue("AutoTakeIndefinitely");
                    if(o is int iret)
                    {
                        if(iret != 0)
                        {
                            SetTimer(-1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True while a timed or indefinite auto-commit mode is active.
        /// </summary>
        private bool AutoCommit;
        private readonly System.Windows.Media.Brush OriginalBrush;
        public QueueViewer()
        {
            InitializeComponent();
            // The timer ticks once per second but is stopped straight away, because only SetTimer
            // starts it.
            dispatcherTimer = new DispatcherTimer(
                new TimeSpan(0, 0, 1),
                DispatcherPriority.Normal,
                dispatcherTimer_Tick,
                Dispatcher);
            dispatcherTimer.Stop();
            // Saved so that TimerStop can undo the green color that SetTimer applies.
            OriginalBrush = btnCommit.Background;
            // The menu entries map to SetTimer seconds: 0 disables, a positive count starts a
            // countdown (for example, "15 minutes" gives 900), and -1 means indefinite.
            BtnAutoCommit.ContextMenu = new ContextMenu();
            MenuItem menuitem = new MenuItem();
            menuitem.Header = "Disable";
            menuitem.Click += (sender, args) =>
            {
                SetTimer(0);
            };
            BtnAutoCommit.ContextMenu.Items.Add(menuitem);
            menuitem = new MenuItem();
            menuitem.Header = "5 minutes";
            menuitem.Click += (sender, args) =>
            {
                SetTimer(5 * 60);
            };
            BtnAutoCommit.ContextMenu.Items.Add(menuitem);
            menuitem = new MenuItem();
            menuitem.Header = "15 minutes";
            menuitem.Click += (sender, args) =>
            {
                SetTimer(15 * 60);
            };
            BtnAutoCommit.ContextMenu.Items.Add(menuitem);
            menuitem = new MenuItem();
            menuitem.Header = "30 minutes";
            menuitem.Click += (sender, args) =>
            {
                SetTimer(30 * 60);
            };
            BtnAutoCommit.ContextMenu.Items.Add(menuitem);
            menuitem = new MenuItem();
            menuitem.Header = "1 hour";
            menuitem.Click += (sender, args) =>
            {
                SetTimer(60 * 60);
            };
            BtnAutoCommit.ContextMenu.Items.Add(menuitem);
            menuitem = new MenuItem();
            menuitem.Header = "∞ - indefinitely";
            menuitem.Click += (sender, args) =>
            {
                SetTimer(-1);
            };
            BtnAutoCommit.ContextMenu.Items.Add(menuitem);
        }

        private void btnExecute_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the queue item whose row was clicked.
            WriteQueueObject Task = (WriteQueueObject)((FrameworkElement)sender).DataContext;
            // The previous error is cleared so that the rerun starts clean.
            Task.ClearError();
            Task.RunAsync(true);
        }
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            WriteQueueObject Task = (WriteQueueObject)(fe).DataContext;
            // The button is disabled before the removal runs on its own thread, which blocks
            // repeat clicks in the meantime.
            fe.IsEnabled = false;
            System.Threading.Thread th = new System.Threading.Thread(() =>
            {
                Task.Target.RemoveQueueObject(Task);
            });
            th.Start();
        }
        private void btnCommit_Click(object sender, RoutedEventArgs e)
        {
            // The whole control is disabled for the run, which also disables btnCommit, and is
            // enabled again at the end through the Dispatcher.
            this.IsEnabled = false;
            System.Threading.Thread th = new System.Threading.Thread(() =>
            {
                WriteQueueObject Task;
                do
                {
                    Task = null;
                    // The head of the queue is read, and its error cleared, on the UI thread; the
                    // slow run itself happens on this background thread.
                    Dispatcher.Invoke(() =>
                    {
                        if (_Manager != null)
                        {
                            Task = _Manager.WriteQueue.FirstOrDefault();
                            if (Task != null)
                            {
                                Task.ClearError();
                            }
                        }
                    });
                    // An empty queue or a missing manager ends the loop.
                    if (Task == null)
                        break;
                    // RunSync blocks this thread; the loop then takes the new head and stops once
                    // an item reports an error.
                    Task.RunSync(true);
                } while (Task.Error == null);
                Dispatcher.Invoke(() =>
                {
                    this.IsEnabled = true;
                });
            });
            th.Start();
        }
        private void btnSetup_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            // The cast expects an item of the load-file type, the type the selector below pairs
            // with TelnetLoadDataTemplate.
            TelnetObject.WriteQueueObjectLoadFileData wqo = (TelnetObject.WriteQueueObjectLoadFileData)fe.DataContext;
            TelnetLoadEditDialog Dlg = new TelnetLoadEditDialog(wqo.Target as TelnetObject.ISaveFileData, wqo.Data);
            Dlg.Owner = Window.GetWindow(this);
            Dlg.ShowDialog();
        }


        /// <summary>
        /// The button does not toggle anything itself; it opens its menu of modes just below it.
        /// </summary>
        private void AutoCommit_Click(object sender, RoutedEventArgs e)
        {
            {
                BtnAutoCommit.ContextMenu.IsEnabled = true;
                BtnAutoCommit.ContextMenu.PlacementTarget = BtnAutoCommit;
                BtnAutoCommit.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                BtnAutoCommit.ContextMenu.IsOpen = true;
            }
        }

        private readonly DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Seconds left in a timed mode; 0 means off, and a negative value means indefinite.
        /// </summary>
        private int TimerLeft;
        private void TimerStop()
        {
            // Clears the countdown and the flag together, so the label and the tick handler both
            // see the off state.
            TimerLeft = 0;
            AutoCommit = false;
            dispatcherTimer.Stop();
            btnCommit.Background = OriginalBrush;
        }
        /// <summary>
        /// Formats minutes and two-digit seconds, so 125 seconds shows as " (2:05)".
        /// </summary>
        private void UpdateLabelTimer()
        {
            if (TimerLeft < 0)
            {
                lblTimer.Text = " (∞)";
                return;
            }
            if (TimerLeft == 0)
            {
                lblTimer.Text = "";
                return;
            }
            int min = TimerLeft / 60;
            int sec = TimerLeft % 60;
            lblTimer.Text = " (" + min.ToString() + ":" + sec.ToString("d2") + ")";
        }
        private void SetTimer(int seconds)
        {
            // The registry is written only when moving into or out of indefinite mode; for
            // example, going from -1 to 300 writes 0, while going from 300 to 600 writes nothing.
            if (_RegistryKeyBase != null)
            {
                if (seconds >= 0 && TimerLeft < 0)
                {
                    _RegistryKeyBase.SetValue("AutoTakeIndefinitely", 0);
                }
                else if (seconds < 0 && TimerLeft >= 0)
                {
                    _RegistryKeyBase.SetValue("AutoTakeIndefinitely", 1);
                }
            }
            if (seconds != 0)
            {
                AutoCommit = true;
                if (seconds > 0)
                {
                    TimerLeft = seconds;
                    dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                    dispatcherTimer.Start();
                }
                else
                {
                    // In indefinite mode the timer stays stopped, and the negative TimerLeft makes
                    // any tick a no-op.
                    dispatcherTimer.Stop();
                    TimerLeft = seconds;
                }
                btnCommit.Background = new SolidColorBrush(Colors.Green);
                // Enabling a mode also drains the items already queued, unless a commit is already
                // running and has disabled the control; the handler does not use its event
                // arguments, so null is passed.
                if (btnCommit.IsEnabled)
                {
                    btnCommit_Click(btnCommit, null);
                }
            }
            else
            {
                TimerStop();
            }
            UpdateLabelTimer();
        }
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (TimerLeft < 0)
            {
                return;
            }
            // Each tick takes one second off the countdown, and reaching zero switches auto-commit
            // off.
            TimerLeft--;
            if (TimerLeft == 0)
            {
                TimerStop();
            }
            UpdateLabelTimer();
        }
    }

    /// <summary>
    /// Picks the row template for each queue item in the list.
    /// </summary>
    public class QueueViewerTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultDataTemplate { get; set; }
        public DataTemplate TelnetLoadDataTemplate { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        { 
            // Load-file items get the telnet template; every other item, null included, gets the
            // default template.
            if(item is TelnetObject.WriteQueueObjectLoadFileData x)
            {
                return TelnetLoadDataTemplate;
            }
            return DefaultDataTemplate;
        }
    }
}
