/*
 * Lets a user pick debug and tuning settings from combo boxes, packs them into two hex strings and
 * sends both through the telnet object passed in at construction. Clicking submit reads every
 * selection, builds a 3-byte matrix value and an 8-word register value, then issues two change
 * requests.
 */
using System.Windows;
using System.Windows.Controls;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for BTF1_41_Debug_Tuning.xaml
    /// </summary>
    public partial class BTF1_41_Debug_Tuning : Window
    {
        /// <summary>
        /// Connection object supplied by the opener; all submits go through it.
        /// </summary>
        TelnetObjectBTF1x BTF1_41;
        public BTF1_41_Debug_Tuning(TelnetObjectBTF1x BTF1_41)
        {
            this.BTF1_41 = BTF1_41;
            InitializeComponent();
        }

        /// <summary>
        /// Every combo box needs a selection with a numeric string Tag: a null selection throws
        /// NullReferenceException and a non-numeric Tag throws FormatException, so nothing is sent.
        /// </summary>
        private void BtnSubmit_Click(object sender, RoutedEventArgs e)
        {
            #region debugmatrix
            int SW_XINEN = int.Parse((string)((ComboBoxItem)sw_xinen.SelectedItem).Tag);
            int GBL_INBUF = int.Parse((string)((ComboBoxItem)gbl_inbuf.SelectedItem).Tag);
            int EQ_LEVEL = int.Parse((string)((ComboBoxItem)eq_level.SelectedItem).Tag);
            int SW_XOUTEN = int.Parse((string)((ComboBoxItem)sw_xouten.SelectedItem).Tag);
            int GLB_OUTDE_LVL = int.Parse((string)((ComboBoxItem)glb_outde_lvl.SelectedItem).Tag);
            int GLB_OUT_LVL = int.Parse((string)((ComboBoxItem)glb_out_lvl.SelectedItem).Tag);
            int GLB_DE_FREQ = int.Parse((string)((ComboBoxItem)glb_de_freq.SelectedItem).Tag);

            // 192 (0xC0) sets bits 7 and 6; e.g. GBL_INBUF=1, SW_XINEN=1 gives 0xC0|0x10|0x08 =
            // 0xD8. The byte cast keeps only the low 8 bits.
            byte debug_byte1 = (byte)(192 | (GBL_INBUF << 4) | (SW_XINEN << 3));
            byte debug_byte2 = (byte)(EQ_LEVEL);
            // 128 sets bit 7; the remaining fields occupy bits 4, 3, 1 and 0, so a Tag wider than
            // its field overlaps its neighbours.
            byte debug_byte3 = (byte)(128 | (GLB_OUTDE_LVL << 4) | (SW_XOUTEN << 3) | (GLB_OUT_LVL << 1) | GLB_DE_FREQ);

            // "x2" pads each byte to two lowercase digits, giving a 6-character string such as
            // "d8..".
            string DEBUGMATRIX = "";
            DEBUGMATRIX += (debug_byte1.ToString("x2"));
            DEBUGMATRIX += (debug_byte2.ToString("x2"));
            DEBUGMATRIX += (debug_byte3.ToString("x2"));
            #endregion

            #region debugrc
            int cfg_min_lbw = int.Parse((string)((ComboBoxItem)CFG_MIN_LBW.SelectedItem).Tag);
            int cfg_pll_lbw_12g = int.Parse((string)((ComboBoxItem)CFG_PLL_LBW_12G.SelectedItem).Tag);
            int cfg_pll_lbw_6g = int.Parse((string)((ComboBoxItem)CFG_PLL_LBW_6G.SelectedItem).Tag);
            int cfg_pll_lbw_3g = int.Parse((string)((ComboBoxItem)CFG_PLL_LBW_3G.SelectedItem).Tag);
            int cfg_pll_lbw_hd = int.Parse((string)((ComboBoxItem)CFG_PLL_LBW_HD.SelectedItem).Tag);
            int cfg_pll_lbw_sd = int.Parse((string)((ComboBoxItem)CFG_PLL_LBW_SD.SelectedItem).Tag);
            int cfg_pll_lbw_madi = int.Parse((string)((ComboBoxItem)CFG_PLL_LBW_MADI.SelectedItem).Tag);
            int cfg_pll_lbw_10g = int.Parse((string)((ComboBoxItem)CFG_PLL_LBW_10G.SelectedItem).Tag);
            int cfg_treq0_boost = int.Parse((string)((ComboBoxItem)CFG_TREQ0_BOOST.SelectedItem).Tag);
            int cfg_treq1_boost = int.Parse((string)((ComboBoxItem)CFG_TREQ1_BOOST.SelectedItem).Tag);

            // The constant 0x1870 supplies fixed bits; cfg_min_lbw=1 makes 0x1872, written as
            // "1872".
            ushort RC_00 = (ushort)(0x00001870 | (cfg_min_lbw << 1));
            // Two settings share one word: the first goes in the high byte, the second in the low
            // byte.
            ushort RC_01 = (ushort)((cfg_pll_lbw_12g << 8) | (cfg_pll_lbw_6g));
            ushort RC_02 = (ushort)((cfg_pll_lbw_3g << 8) | (cfg_pll_lbw_hd));
            ushort RC_03 = (ushort)((cfg_pll_lbw_sd << 8) | (cfg_pll_lbw_madi));
            ushort RC_04 = (ushort)cfg_pll_lbw_10g;
            ushort RC_05 = (ushort)SWING_MODE.Value;
            ushort RC_06 = (ushort)(cfg_treq1_boost << 1);
            ushort RC_07 = (ushort)(cfg_treq0_boost << 1);

            // Eight words at four hex digits each yield a 32-character string, in RC_00..RC_07
            // order.
            string DEBUGRC = "";
            DEBUGRC += (RC_00.ToString("x4"));
            DEBUGRC += (RC_01.ToString("x4"));
            DEBUGRC += (RC_02.ToString("x4"));
            DEBUGRC += (RC_03.ToString("x4"));
            DEBUGRC += (RC_04.ToString("x4"));
            DEBUGRC += (RC_05.ToString("x4"));
            DEBUGRC += (RC_06.ToString("x4"));
            DEBUGRC += (RC_07.ToString("x4"));
            #endregion

            // The matrix request is issued before the register request.
            BTF1_41.RequestChange("btf1x", "debugmatrix", DEBUGMATRIX);
            BTF1_41.RequestChange("btf1x", "debugrc", DEBUGRC);
        }
    }
}
