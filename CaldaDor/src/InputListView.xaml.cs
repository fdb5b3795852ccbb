/*
 * Keeps a grid's four optional input columns in step with whichever Matrix is bound to
 * MatrixSwitch. A new MatrixSwitch value flows through the change callback into the private
 * RealMatrixSwitch setter. That setter moves the PropertyChanged subscription from the old matrix
 * to the new one and rebuilds the columns. Later changes to any of the four HaveInput flags
 * rebuild them again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace CaldaDor
{
    /// <summary>
    /// Interaction logic for InputListView.xaml
    /// </summary>
    public partial class InputListView : UserControl
    {
        /// <summary>
        /// The registered callback forwards each new value to RealMatrixSwitch, so every path that
        /// sets the property also rewires the subscription and refreshes the columns.
        /// </summary>
        static readonly DependencyProperty MatrixSwitchProperty = DependencyProperty.Register("MatrixSwitch", typeof(Matrix), typeof(InputListView), new UIPropertyMetadata(MatrixSwitchChangedCallback));

        Matrix _RealMatrixSwitch;

        public Matrix MatrixSwitch
        {
            get { return (Matrix)GetValue(MatrixSwitchProperty); }
            set { SetValue(MatrixSwitchProperty, value); }
        }

        static void MatrixSwitchChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InputListView z = (InputListView)d;
            z.RealMatrixSwitch = e.NewValue as Matrix;
        }

        /// <summary>
        /// Removes all four optional columns first, then appends the ones whose flags are set, in
        /// the order ExtEq, ExtRc, IntEq, IntRc. This means no column is ever added twice. With no
        /// matrix, all four stay removed. For example, if only ExtEq and IntRc are true, two
        /// columns are appended after the grid's other columns.
        /// </summary>
        void UpdateColums()
        {
            if (TheGrid.Columns.Contains(ColExtEq))
            {
                TheGrid.Columns.Remove(ColExtEq);
            }
            if (TheGrid.Columns.Contains(ColExtRc))
            {
                TheGrid.Columns.Remove(ColExtRc);
            }
            if (TheGrid.Columns.Contains(ColIntEq))
            {
                TheGrid.Columns.Remove(ColIntEq);
            }
            if (TheGrid.Columns.Contains(ColIntRc))
            {
                TheGrid.Columns.Remove(ColIntRc);
            }
            if (_RealMatrixSwitch != null)
            {
                if (_RealMatrixSwitch.HaveInputExtEq)
                {
                    TheGrid.Columns.Add(ColExtEq);
                }
                if (_RealMatrixSwitch.HaveInputExtRc)
                {
                    TheGrid.Columns.Add(ColExtRc);
                }
                if (_RealMatrixSwitch.HaveInputIntEq)
                {
                    TheGrid.Columns.Add(ColIntEq);
                }
                if (_RealMatrixSwitch.HaveInputIntRc)
                {
                    TheGrid.Columns.Add(ColIntRc);
                }
            }
        }

        void MatrixChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other matrix property do not touch the columns.
            if (e.PropertyName == "HaveInputExtEq" || e.PropertyName == "HaveInputExtRc"
                || e.PropertyName == "HaveInputIntEq" || e.PropertyName == "HaveInputIntRc")
            {
                UpdateColums();
            }
        }

        Matrix RealMatrixSwitch
        {
            set
            {
                // Reassigning the same instance returns early, which avoids a second handler
                // subscription.
                if (_RealMatrixSwitch == value)
                {
                    return;
                }
                // Unhooking the old matrix stops it from driving this view's columns after it has
                // been replaced.
                if (_RealMatrixSwitch != null)
                {
                    _RealMatrixSwitch.PropertyChanged -= MatrixChanged;
                }
                _RealMatrixSwitch = value;
                if (_RealMatrixSwitch != null)
                {
                    _RealMatrixSwitch.PropertyChanged += MatrixChanged;
                }
                UpdateColums();
            }
        }

        public InputListView()
        {
            InitializeComponent();
            // Before any matrix is bound, this call strips the four optional columns from the
            // grid.
            UpdateColums();
        }
    }
}
