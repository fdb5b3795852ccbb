/*
 * A WPF debug panel shows live fan speeds and writes fan control registers on a TelnetObjectBTF1x
 * device. The Item setter hooks the device's FanMainRegisters and FanAuxRegisters collections. The
 * collection handlers scan those collections for a Dynamics and a Speed register per fan and
 * subscribe to each one. Every register change then recomputes that fan's RPM label. The numeric
 * inputs show converted target values live, and each button builds a register value and sends it
 * through FanDiagReg, usually read-modify-write against the cached register so that other bits are
 * kept.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using static FenroRa.DebugRegistersView;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for BTF1_41_FanDebugView.xaml
    /// </summary>
    public partial class BTF1_41_FanDebugView : UserControl
    {
        /// <summary>
        /// Write-only property. Assigning it detaches every subscription taken on the previous
        /// device, then attaches to the new one and replays its two collection notifications so the
        /// panel fills at once instead of waiting for the device to raise them.
        /// </summary>
        public TelnetObjectBTF1x Item
        {
            set
            {
                // Reassigning the same instance does nothing, so duplicate event subscriptions
                // cannot build up.
                if (_Item != value)
                {
                    // Each cached register is unsubscribed and cleared. A handler left attached
                    // would keep updating the labels from the old device, and a non-null field
                    // would stop the collection scans from binding the new device's register for
                    // that slot.
                    if (_Item != null)
                    {
                        if (FanMainRegisters != null)
                        {
                            FanMainRegisters.CollectionChanged -= FanMainRegisters_CollectionChanged;
                            FanMainRegisters = null;
                        }
                        if (AuxRegisters != null)
                        {
                            AuxRegisters.CollectionChanged -= AuxRegisters_CollectionChanged;
                            AuxRegisters = null;
                        }
                        if (RearFan1Dynamics != null)
                        {
                            RearFan1Dynamics.PropertyChanged -= RearFan1_PropertyChanged;
                            RearFan1Dynamics = null;
                        }
                        if (RearFan2Dynamics != null)
                        {
                            RearFan2Dynamics.PropertyChanged -= RearFan2_PropertyChanged;
                            RearFan2Dynamics = null;
                        }
                        if (RearFan3Dynamics != null)
                        {
                            RearFan3Dynamics.PropertyChanged -= RearFan3_PropertyChanged;
                            RearFan3Dynamics = null;
                        }
                        if (RearFan4Dynamics != null)
                        {
                            RearFan4Dynamics.PropertyChanged -= RearFan4_PropertyChanged;
                            RearFan4Dynamics = null;
                        }
                        if (MatrixFanDynamics != null)
                        {
                            MatrixFanDynamics.PropertyChanged -= MatrixFan_PropertyChanged;
                            MatrixFanDynamics = null;
                        }
                        if (RearFan1Speed != null)
                        {
                            RearFan1Speed.PropertyChanged -= RearFan1_PropertyChanged;
                            RearFan1Speed = null;
                        }
                        if (RearFan2Speed != null)
                        {
                            RearFan2Speed.PropertyChanged -= RearFan2_PropertyChanged;
                            RearFan2Speed = null;
                        }
                        if (RearFan3Speed != null)
                        {
                            RearFan3Speed.PropertyChanged -= RearFan3_PropertyChanged;
                            RearFan3Speed = null;
                        }
                        if (RearFan4Speed != null)
                        {
                            RearFan4Speed.PropertyChanged -= RearFan4_PropertyChanged;
                            RearFan4Speed = null;
                        }
                        if (MatrixFanSpeed != null)
                        {
                            MatrixFanSpeed.PropertyChanged -= MatrixFan_PropertyChanged;
                            MatrixFanSpeed = null;
                        }
                        // Clears the two register displays named in XAML so they don't show the
                        // previous device's data between switches.
                        Main.Registers = null;
                        Aux.Registers = null;
                        _Item.PropertyChanged -= _Item_PropertyChanged;
                    }
                    // Assigning null only tears down, which leaves the panel unbound.
                    _Item = value;
                    if (_Item != null)
                    {
                        _Item.PropertyChanged += _Item_PropertyChanged;
                        // Faking the two property-change events runs the same path a real device
                        // notification takes. That binds both collections and scans them for fan
                        // registers.
                        _Item_PropertyChanged(_Item, new System.ComponentModel.PropertyChangedEventArgs("FanMainRegisters"));
                        _Item_PropertyChanged(_Item, new System.ComponentModel.PropertyChangedEventArgs("FanAuxRegisters"));
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes rear fan 1 RPM whenever its Speed or Dynamics register raises any property
        /// change. The property name is not checked, and the sender is ignored. The label changes
        /// only once both registers are bound.
        /// </summary>
        void RearFan1_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (RearFan1Speed != null && RearFan1Dynamics != null)
            {
                // The register's value shifted right by 5 selects a power of two. For example, a
                // Dynamics RealValue of 64 gives 64>>5 = 2, so v1 = 4.
                double v1 = 1 << (RearFan1Dynamics.RealValue >> 5);
                int count = RearFan1Speed.RealValue >> 5;
                // A zero count shows 0 RPM instead of dividing by zero. Example: v1 = 4 and a
                // Speed RealValue of 32000 give count = 1000, so 4*8192*60/1000/2 = 983.04 RPM.
                double v = (count != 0) ? v1 * 8192 * 60 / count / NR : 0;
                lblRPMRear1.Content = v.ToString() + " RPM";
            }
        }
        /// <summary>
        /// Same calculation as rear fan 1, using the registers and label for rear fan 2.
        /// </summary>
        void RearFan2_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (RearFan2Speed != null && RearFan2Dynamics != null)
            {
                double v1 = 1 << (RearFan2Dynamics.RealValue >> 5);
                int count = RearFan2Speed.RealValue >> 5;
                double v = (count != 0) ? v1 * 8192 * 60 / count / NR : 0;
                lblRPMRear2.Content = v.ToString() + " RPM";
            }
        }
        /// <summary>
        /// Same calculation as rear fan 1, using the registers and label for rear fan 3.
        /// </summary>
        void RearFan3_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (RearFan3Speed != null && RearFan3Dynamics != null)
            {
                double v1 = 1 << (RearFan3Dynamics.RealValue >> 5);
                int count = RearFan3Speed.RealValue >> 5;
                double v = (count != 0) ? v1 * 8192 * 60 / count / NR : 0;
                lblRPMRear3.Content = v.ToString() + " RPM";
            }
        }
        /// <summary>
        /// Same calculation as rear fan 1, using the registers and label for rear fan 4.
        /// </summary>
        void RearFan4_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (RearFan4Speed != null && RearFan4Dynamics != null)
            {
                double v1 = 1 << (RearFan4Dynamics.RealValue >> 5);
                int count = RearFan4Speed.RealValue >> 5;
                double v = (count != 0) ? v1 * 8192 * 60 / count / NR : 0;
                lblRPMRear4.Content = v.ToString() + " RPM";
            }
        }
        /// <summary>
        /// Same calculation as the rear fans, fed by the two registers found in the auxiliary
        /// collection.
        /// </summary>
        void MatrixFan_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (MatrixFanSpeed != null && MatrixFanDynamics != null)
            {
                double v1 = 1 << (MatrixFanDynamics.RealValue >> 5);
                int count = MatrixFanSpeed.RealValue >> 5;
                double v = (count != 0) ? v1 * 8192 * 60 / count / NR : 0;
                lblRPMMatrix.Content = v.ToString() + " RPM";
            }
        }

        /// <summary>
        /// Kept so the CollectionChanged handlers can be detached when the device replaces a
        /// collection or Item changes.
        /// </summary>
        ObservableCollection<Register> FanMainRegisters;
        ObservableCollection<Register> AuxRegisters;

        /// <summary>
        /// Speed registers come from RealIndex 16, 18, 20 and 22 of the main collection and
        /// RealIndex 16 of the auxiliary one. Each field stays null until a scan finds its
        /// register.
        /// </summary>
        Register RearFan1Speed;
        Register RearFan2Speed;
        Register RearFan3Speed;
        Register RearFan4Speed;
        Register MatrixFanSpeed;

        /// <summary>
        /// Dynamics registers come from RealIndex 6 to 9 of the main collection and RealIndex 6 of
        /// the auxiliary one. They supply the power-of-two factor in the RPM formula.
        /// </summary>
        Register RearFan1Dynamics;
        Register RearFan2Dynamics;
        Register RearFan3Dynamics;
        Register RearFan4Dynamics;
        Register MatrixFanDynamics;


        TelnetObjectBTF1x _Item;
        /// <summary>
        /// Reacts only to the device's FanMainRegisters and FanAuxRegisters property changes and
        /// ignores every other property name.
        /// </summary>
        void _Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FanMainRegisters")
            {
                // Detaches from the collection being replaced so that its later changes no longer
                // trigger scans.
                if (FanMainRegisters != null)
                {
                    FanMainRegisters.CollectionChanged -= FanMainRegisters_CollectionChanged;
                }
                // The same collection goes to the Main display and to this view's own tracking
                // field. A null value from the device clears both.
                Main.Registers = FanMainRegisters = _Item.FanMainRegisters;
                if (FanMainRegisters != null)
                {
                    FanMainRegisters.CollectionChanged += FanMainRegisters_CollectionChanged;
                    // A scan is forced with null event args because the handler never reads them.
                    // Registers already in the collection get bound at once.
                    FanMainRegisters_CollectionChanged(FanMainRegisters, null);
                }
            }
            else if (e.PropertyName == "FanAuxRegisters")
            {
                if (AuxRegisters != null)
                {
                    AuxRegisters.CollectionChanged -= AuxRegisters_CollectionChanged;
                }
                // Mirrors the main-collection branch for the auxiliary collection, which feeds the
                // Aux display and the matrix fan.
                Aux.Registers = AuxRegisters = _Item.FanAuxRegisters;
                if (_Item.FanAuxRegisters != null)
                {
                    AuxRegisters.CollectionChanged += AuxRegisters_CollectionChanged;
                    AuxRegisters_CollectionChanged(FanMainRegisters, null);
                }
            }
        }

        /// <summary>
        /// Walks the whole main collection on every change. A register is bound only while its slot
        /// is still null, so repeated scans never subscribe twice. If duplicate RealIndex entries
        /// exist, the first one wins. Registers later removed from the collection stay bound until
        /// Item is reassigned.
        /// </summary>
        void FanMainRegisters_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (Register r in _Item.FanMainRegisters)
            {
                // Dynamics registers sit at RealIndex 6 to 9, one for each rear fan 1 to 4.
                if (r.RealIndex == 6 && RearFan1Dynamics == null)
                {
                    RearFan1Dynamics = r;
                    RearFan1Dynamics.PropertyChanged += RearFan1_PropertyChanged;
                    // Runs the RPM handler right after binding so the label updates as soon as
                    // both halves of the pair are present. The handler ignores the sender
                    // argument.
                    RearFan1_PropertyChanged(RearFan1Speed, new System.ComponentModel.PropertyChangedEventArgs("RealValue"));
                }
                else if (r.RealIndex == 7 && RearFan2Dynamics == null)
                {
                    RearFan2Dynamics = r;
                    RearFan2Dynamics.PropertyChanged += RearFan2_PropertyChanged;
                    RearFan2_PropertyChanged(RearFan1Speed, new System.ComponentModel.PropertyChangedEventArgs("RealValue"));
                }
                else if (r.RealIndex == 8 && RearFan3Dynamics == null)
                {
                    RearFan3Dynamics = r;
                    RearFan3Dynamics.PropertyChanged += RearFan3_PropertyChanged;
                    RearFan3_PropertyChanged(RearFan1Speed, new System.ComponentModel.PropertyChangedEventArgs("RealValue"));
                }
                else if (r.RealIndex == 9 && RearFan4Dynamics == null)
                {
                    RearFan4Dynamics = r;
                    RearFan4Dynamics.PropertyChanged += RearFan4_PropertyChanged;
                    RearFan4_PropertyChanged(RearFan1Speed, new System.ComponentModel.PropertyChangedEventArgs("RealValue"));
                }
                else if (r.RealIndex == 16 && RearFan1Speed == null)
                {
                    // Speed registers sit at even RealIndex values 16 to 22, one for each rear fan
                    // 1 to 4.
                    RearFan1Speed = r;
                    RearFan1Speed.PropertyChanged += RearFan1_PropertyChanged;
                    RearFan1_PropertyChanged(RearFan1Speed, new System.ComponentModel.PropertyChangedEventArgs("RealValue"));
                }
                else if (r.RealIndex == 18 && RearFan2Speed == null)
                {
                    RearFan2Speed = r;
                    RearFan2Speed.PropertyChanged += RearFan2_PropertyChanged;
                    RearFan2_PropertyChanged(RearFan2Speed, new System.ComponentModel.PropertyChangedEventArgs("RealValue"));
                }
                else if (r.RealIndex == 20 && RearFan3Speed == null)
                {
                    RearFan3Speed = r;
                    RearFan3Speed.PropertyChanged += RearFan3_PropertyChanged;
                    RearFan3_PropertyChanged(RearFan3Speed, new System.ComponentModel.PropertyChangedEventArgs("RealValue"));
                }
                else if (r.RealIndex == 22 && RearFan4Speed == null)
                {
                    RearFan4Speed = r;
                    RearFan4Speed.PropertyChanged += RearFan4_PropertyChanged;
                    RearFan4_PropertyChanged(RearFan4Speed, new System.ComponentModel.PropertyChangedEventArgs("RealValue"));
                }
            }
        }
        /// <summary>
        /// Scans the auxiliary collection for RealIndex 6 (matrix Dynamics) and RealIndex 16
        /// (matrix Speed), applying the same bind-once rule as the main scan.
        /// </summary>
        void AuxRegisters_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (Register r in _Item.FanAuxRegisters)
            {
                if (r.RealIndex == 6 && MatrixFanDynamics == null)
                {
                    MatrixFanDynamics = r;
                    MatrixFanDynamics.PropertyChanged += MatrixFan_PropertyChanged;
                    MatrixFan_PropertyChanged(RearFan1Speed, new System.ComponentModel.PropertyChangedEventArgs("RealValue"));
                }
                else if (r.RealIndex == 16 && MatrixFanSpeed == null)
                {
                    MatrixFanSpeed = r;
                    MatrixFanSpeed.PropertyChanged += MatrixFan_PropertyChanged;
                    MatrixFan_PropertyChanged(MatrixFanSpeed, new System.ComponentModel.PropertyChangedEventArgs("RealValue"));
                }
            }
        }
        /// <summary>
        /// SR scales only the target-RPM labels. NR divides both the measured RPM and the target
        /// RPM values.
        /// </summary>
        const double SR = 16;
        const double NR = 2;
        public BTF1_41_FanDebugView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Requires Item to have been set, because the call goes straight to the device with no
        /// null check. Disable_Click below has the same requirement.
        /// </summary>
        private void Enable_Click(object sender, RoutedEventArgs e)
        {
            _Item.FanDiag(true);
        }

        private void Disable_Click(object sender, RoutedEventArgs e)
        {
            _Item.FanDiag(false);
        }
        /// <summary>
        /// Updates the label as the input changes; nothing is sent until btnTargetRPM1 is clicked.
        /// The other three target-RPM inputs work the same way.
        /// </summary>
        private void numTargetRPM1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Uses the measured-RPM formula with the fixed factor SR in place of the Dynamics
            // power of two. For example, 1000 gives 16*8192*60/1000/2 = 3932.16 RPM. The
            // arithmetic is in double, so an input of 0 shows Infinity instead of throwing.
            double v = SR * 8192 * 60.0 / numTargetRPM1.Value / NR;
            lblTargetRPM1.Content = v.ToString() + " RPM";
        }

        private void numTargetRPM2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            double v = SR * 8192 * 60.0 / numTargetRPM2.Value / NR;
            lblTargetRPM2.Content = v.ToString() + " RPM";
        }

        private void numTargetRPM3_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            double v = SR * 8192 * 60.0 / numTargetRPM3.Value / NR;
            lblTargetRPM3.Content = v.ToString() + " RPM";
        }

        private void numTargetRPM4_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            double v = SR * 8192 * 60.0 / numTargetRPM4.Value / NR;
            lblTargetRPM4.Content = v.ToString() + " RPM";
        }


        /// <summary>
        /// Converts the raw input to a voltage label, and the drive-voltage button sends it
        /// separately. The input scales linearly, so 511 shows 11.462 V and 256 shows about 5.74 V.
        /// </summary>
        private void numTargetDriveVoltage1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            double v = 11.462 * numTargetDriveVoltage1.Value / 511;
            lblTargetDriveVoltage1.Content = v.ToString() + " V";
        }

        private void numTargetDriveVoltage2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            double v = 11.462 * numTargetDriveVoltage2.Value / 511;
            lblTargetDriveVoltage2.Content = v.ToString() + " V";
        }

        private void numTargetDriveVoltage3_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            double v = 11.462 * numTargetDriveVoltage3.Value / 511;
            lblTargetDriveVoltage3.Content = v.ToString() + " V";
        }

        private void numTargetDriveVoltage4_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            double v = 11.462 * numTargetDriveVoltage4.Value / 511;
            lblTargetDriveVoltage4.Content = v.ToString() + " V";
        }

        /// <summary>
        /// Read-modify-write of mode register 2 for fan 1: it takes the cached value, clears bit 4
        /// and sets bit 7. The RPM buttons for fans 2 to 4 do the same to registers 3 to 5.
        /// </summary>
        private void btnModeRPM1_Click(object sender, RoutedEventArgs e)
        {
            // Used only if the collection is null or has no register at this RealIndex.
            byte val = 0x0C;
            if (_Item.FanMainRegisters != null)
            {
                foreach (Register r in _Item.FanMainRegisters)
                {
                    if (r.RealIndex == 2)
                    {
                        // If duplicates exist, the last matching register wins. The cast keeps
                        // only the low 8 bits of RealValue.
                        val = (byte)(r.RealValue & ~0x10);
                    }
                }
            }
            // Sets bit 7, which the DAC buttons clear. For example, a cached 0x1C becomes 0x0C
            // after the bit-4 clear and then 0x8C.
            val |= 1 << 7;
            _Item.FanDiagReg(true, 2, val);
        }

        private void btnModeRPM2_Click(object sender, RoutedEventArgs e)
        {
            byte val = 0x0C;
            if (_Item.FanMainRegisters != null)
            {
                foreach (Register r in _Item.FanMainRegisters)
                {
                    if (r.RealIndex == 3)
                    {
                        val = (byte)(r.RealValue & ~0x10);
                    }
                }
            }
            val |= 1 << 7;
            _Item.FanDiagReg(true, 3, val);
        }

        private void btnModeRPM3_Click(object sender, RoutedEventArgs e)
        {
            byte val = 0x0C;
            if (_Item.FanMainRegisters != null)
            {
                foreach (Register r in _Item.FanMainRegisters)
                {
                    if (r.RealIndex == 4)
                    {
                        val = (byte)(r.RealValue & ~0x10);
                    }
                }
            }
            val |= 1 << 7;
            _Item.FanDiagReg(true, 4, val);
        }

        private void btnModeRPM4_Click(object sender, RoutedEventArgs e)
        {
            byte val = 0x0C;
            if (_Item.FanMainRegisters != null)
            {
                foreach (Register r in _Item.FanMainRegisters)
                {
                    if (r.RealIndex == 5)
                    {
                        val = (byte)(r.RealValue & ~0x10);
                    }
                }
            }
            val |= 1 << 7;
            _Item.FanDiagReg(true, 5, val);

        }

        /// <summary>
        /// Same read-modify-write as btnModeRPM1, except bit 7 ends up cleared. For example, a
        /// cached 0x9C gives 0x8C and then 0x0C. The DAC buttons for fans 2 to 4 use registers 3 to
        /// 5.
        /// </summary>
        private void btnModeDAC1_Click(object sender, RoutedEventArgs e)
        {
            byte val = 0x0C;
            if (_Item.FanMainRegisters != null)
            {
                foreach (Register r in _Item.FanMainRegisters)
                {
                    if (r.RealIndex == 2)
                    {
                        val = (byte)(r.RealValue & ~0x10);
                    }
                }
            }
            val &= 0x7F;
            _Item.FanDiagReg(true, 2, val);
        }

        private void btnModeDAC2_Click(object sender, RoutedEventArgs e)
        {
            byte val = 0x0C;
            if (_Item.FanMainRegisters != null)
            {
                foreach (Register r in _Item.FanMainRegisters)
                {
                    if (r.RealIndex == 3)
                    {
                        val = (byte)(r.RealValue & ~0x10);
                    }
                }
            }
            val &= 0x7F;
            _Item.FanDiagReg(true, 3, val);
        }

        private void btnModeDAC3_Click(object sender, RoutedEventArgs e)
        {
            byte val = 0x0C;
            if (_Item.FanMainRegisters != null)
            {
                foreach (Register r in _Item.FanMainRegisters)
                {
                    if (r.RealIndex == 4)
                    {
                        val = (byte)(r.RealValue & ~0x10);
                    }
                }
            }
            val &= 0x7F;
            _Item.FanDiagReg(true, 4, val);
        }

        private void btnModeDAC4_Click(object sender, RoutedEventArgs e)
        {
            byte val = 0x0C;
            if (_Item.FanMainRegisters != null)
            {
                foreach (Register r in _Item.FanMainRegisters)
                {
                    if (r.RealIndex == 5)
                    {
                        val = (byte)(r.RealValue & ~0x10);
                    }
                }
            }
            val &= 0x7F;
            _Item.FanDiagReg(true, 5, val);
        }

        /// <summary>
        /// Shared by all 32 ROC buttons. It replaces bits 2 to 4 of a main register (6 to 9 for
        /// fans 1 to 4) with a 3-bit code and keeps the other bits.
        /// </summary>
        private void btnROC_Click(int reg, int val)
        {
            // Used when the register can't be found in the main collection.
            byte v = 0x4C;
            if (_Item.FanMainRegisters != null)
            {
                foreach (Register r in _Item.FanMainRegisters)
                {
                    if (r.RealIndex == reg)
                    {
                        v = (byte)r.RealValue;
                    }
                }
            }
            // Mask 0xE3 clears bits 2 to 4. For example, 0x4C & 0xE3 = 0x40, and with val 5 the
            // result is 0x40 | 0x14 = 0x54.
            v &= 0xE3;
            // The shifted code fits those three bits only for 0 to 7, the range every caller
            // passes.
            v |= (byte)(val << 2);
            _Item.FanDiagReg(true, reg, v);
        
        }

        /// <summary>
        /// Each button name encodes the register value in binary. For example, ROC1_101 writes code
        /// 5 into register 6.
        /// </summary>
        private void btnROC1_000_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(6, 0);
        }

        private void btnROC1_001_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(6, 1);
        }

        private void btnROC1_010_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(6, 2);
        }

        private void btnROC1_011_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(6, 3);
        }

        private void btnROC1_100_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(6, 4);
        }

        private void btnROC1_101_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(6, 5);
        }

        private void btnROC1_110_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(6, 6);
        }

        private void btnROC1_111_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(6, 7);
        }

        private void btnROC2_000_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(7, 0);
        }

        private void btnROC2_001_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(7, 1);
        }

        private void btnROC2_010_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(7, 2);
        }

        private void btnROC2_011_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(7, 3);
        }

        private void btnROC2_100_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(7, 4);
        }

        private void btnROC2_101_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(7, 5);
        }

        private void btnROC2_110_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(7, 6);
        }

        private void btnROC2_111_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(7, 7);
        }

        private void btnROC3_000_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(8, 0);
        }

        private void btnROC3_001_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(8, 1);
        }

        private void btnROC3_010_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(8, 2);
        }

        private void btnROC3_011_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(8, 3);
        }

        private void btnROC3_100_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(8, 4);
        }

        private void btnROC3_101_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(8, 5);
        }

        private void btnROC3_110_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(8, 6);
        }

        private void btnROC3_111_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(8, 7);
        }

        private void btnROC4_000_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(9, 0);
        }

        private void btnROC4_001_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(9, 1);
        }

        private void btnROC4_010_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(9, 2);
        }

        private void btnROC4_011_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(9, 3);
        }

        private void btnROC4_100_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(9, 4);
        }

        private void btnROC4_101_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(9, 5);
        }

        private void btnROC4_110_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(9, 6);
        }

        private void btnROC4_111_Click(object sender, RoutedEventArgs e)
        {
            btnROC_Click(9, 7);
        }

        /// <summary>
        /// Writes the raw input to register 32. Fans 2 to 4 use registers 34, 36 and 38.
        /// </summary>
        private void btnTargetRPM1_Click(object sender, RoutedEventArgs e)
        {
            // The left shift by 5 mirrors the right shift by 5 applied when Speed registers are
            // read, so the raw input lands in the same bit position.
            _Item.FanDiagReg(true, 32, numTargetRPM1.Value << 5);
        }

        private void btnTargetRPM2_Click(object sender, RoutedEventArgs e)
        {
            _Item.FanDiagReg(true, 34, numTargetRPM2.Value << 5);
        }

        private void btnTargetRPM3_Click(object sender, RoutedEventArgs e)
        {
            _Item.FanDiagReg(true, 36, numTargetRPM3.Value << 5);
        }

        private void btnTargetRPM4_Click(object sender, RoutedEventArgs e)
        {
            _Item.FanDiagReg(true, 38, numTargetRPM4.Value << 5);
        }

        /// <summary>
        /// Writes the raw drive-voltage input to register 40. Fans 2 to 4 use registers 42, 44 and
        /// 46.
        /// </summary>
        private void btnTargetDriveVoltage1_Click(object sender, RoutedEventArgs e)
        {
            // Shifted left by 7, so an input of 511 sends 65408.
            _Item.FanDiagReg(true, 40, numTargetDriveVoltage1.Value << 7);
        }

        private void btnTargetDriveVoltage2_Click(object sender, RoutedEventArgs e)
        {
            _Item.FanDiagReg(true, 42, numTargetDriveVoltage2.Value << 7);
        }

        private void btnTargetDriveVoltage3_Click(object sender, RoutedEventArgs e)
        {
            _Item.FanDiagReg(true, 44, numTargetDriveVoltage3.Value << 7);
        }


        private void btnTargetDriveVoltage4_Click(object sender, RoutedEventArgs e)
        {
            _Item.FanDiagReg(true, 46, numTargetDriveVoltage4.Value << 7);
        }

    }
}
