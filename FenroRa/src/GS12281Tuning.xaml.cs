/*
 * Tuning panel whose GetConfiguration packs the current combo box indexes and check boxes into
 * seven 16-bit register values, returned through out parameters.
 */
using System;
using System.Windows.Controls;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for GS12281Tuning.xaml
    /// </summary>
    public partial class GS12281Tuning : UserControl
    {
        public GS12281Tuning()
        {
            InitializeComponent();
        }

        public void GetConfiguration(out UInt16 _01e_TREQ0_INPUT_BOOST,
                                     out UInt16 _02a_OUTPUT_PARAM_CD_SD_2,
                                     out UInt16 _02b_OUTPUT_PARAM_CD_SD_3,
                                     out UInt16 _02e_OUTPUT_PARAM_CD_HD_2,
                                     out UInt16 _02f_OUTPUT_PARAM_CD_HD_3,
                                     out UInt16 _032_OUTPUT_PARAM_CD_UHD_2,
                                     out UInt16 _033_OUTPUT_PARAM_CD_UHD_3)
        {
            // The CD boost index goes in bit 0 and the TREQ0 boost index starts at bit 1, so
            // indexes 1 and 1 give 0x0003.
            _01e_TREQ0_INPUT_BOOST = (UInt16)((uint)(CFG_TREQ0_BOOST_ui.SelectedIndex << 1)|
                                              (uint)(CFG_TREQ0_CD_BOOST_ui.SelectedIndex));

            // Each SD, HD and UHD second word puts the pre-emphasis width index at bit 8, the
            // power-down box at bit 6 and the amplitude index in the low bits: width 2, checked,
            // amplitude 5 give 0x0245. IsChecked.Value throws if a box is left in the null state.
            _02a_OUTPUT_PARAM_CD_SD_2 = (UInt16)((uint)(CFG_OUTPUT0_CD_SD_PREEMPH_WIDTH_ui.SelectedIndex << 8) |
                                                 (uint)((CFG_OUTPUT0_CD_SD_PREEMPH_PWRDWN_ui.IsChecked.Value?1:0) << 6) |
                                                 (uint)(CFG_OUTPUT1_CD_SD_PREEMPH_AMPL_ui.SelectedIndex));

            _02e_OUTPUT_PARAM_CD_HD_2 = (UInt16)((uint)(CFG_OUTPUT0_CD_HD_PREEMPH_WIDTH_ui.SelectedIndex << 8) |
                                                 (uint)((CFG_OUTPUT0_CD_HD_PREEMPH_PWRDWN_ui.IsChecked.Value ? 1 : 0) << 6) |
                                                 (uint)(CFG_OUTPUT1_CD_HD_PREEMPH_AMPL_ui.SelectedIndex));

            _032_OUTPUT_PARAM_CD_UHD_2 = (UInt16)((uint)(CFG_OUTPUT0_CD_UHD_PREEMPH_WIDTH_ui.SelectedIndex << 8) |
                                                  (uint)((CFG_OUTPUT0_CD_UHD_PREEMPH_PWRDWN_ui.IsChecked.Value ? 1 : 0) << 6) |
                                                  (uint)(CFG_OUTPUT1_CD_UHD_PREEMPH_AMPL_ui.SelectedIndex));

            // The third words carry only the driver swing index shifted to bit 8, so their low
            // byte is always zero.
            _02b_OUTPUT_PARAM_CD_SD_3 = (UInt16)((uint)(CFG_OUTPUT0_CD_SD_DRIVER_SWING_ui.SelectedIndex << 8));

            _02f_OUTPUT_PARAM_CD_HD_3 = (UInt16)((uint)(CFG_OUTPUT0_CD_HD_DRIVER_SWING_ui.SelectedIndex << 8));

            _033_OUTPUT_PARAM_CD_UHD_3 = (UInt16)((uint)(CFG_OUTPUT0_CD_UHD_DRIVER_SWING_ui.SelectedIndex << 8));
        }
    }
}
