/*
 * Builds the debug register map for a family of devices picked by an integer model value. Each
 * device register becomes a DebugRegistersView.Register that is handed the shared
 * ObservableCollection, and DebugRegistersView.SubRegister bit fields are then hung off those
 * registers, some with value-to-label lists. The work runs in two fixed phases: all registers
 * first, then all sub-fields, because every sub-field needs its parent register object. Model
 * tests decide which registers exist, which name sits at a shared offset and which label list a
 * field gets. Nothing is returned, so the objects stay reachable only through what the
 * constructors link into the collection and into each parent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace FenroRa
{
  /// <summary>
  /// Static holder with no fields and a single method, so it keeps no state between calls;
  /// everything it builds goes into the collection the caller passes in.
  /// </summary>
  internal static class SemtechDebug
  {
    /// <summary>
    /// Fills Registers with the map for one model value. Recognised values are 3241, 3281, 12150,
    /// 12241, 12281 and 12341. For any other value, every model test fails and only the
    /// unconditional registers and their unconditional sub-fields are created. The method never
    /// adds to Registers itself; it passes the collection to each Register constructor, so any
    /// insertion happens there.
    /// </summary>
    public static void FillInRegisters(ObservableCollection<DebugRegistersView.Register> Registers, int Model)
    {
      // Each constructor call takes the collection, the display name, the register offset and an
      // access mode. The local variable names sometimes differ from the display strings (for
      // example, the local for offset 0x48 shows as OUTPUT_SIG_SELECT). Search by the quoted
      // string to match what a user sees, and by the local name to find the sub-fields attached to
      // it.
      DebugRegistersView.Register Main_CONTROL = new DebugRegistersView.Register(Registers, "CONTROL_REG", 0, DebugRegistersView.eProtection.RW);
      // DEVICE_ID is marked RO, and its only sub-field, DEVICE_VERSION, is created RO as well.
      // Within this method, RO registers get RO sub-fields and RW registers get RW sub-fields.
      DebugRegistersView.Register Main_DEVICE_ID = new DebugRegistersView.Register(Registers, "DEVICE_ID", 0x01, DebugRegistersView.eProtection.RO);
      DebugRegistersView.Register Main_SLEEP = new DebugRegistersView.Register(Registers, "CONTROL_SLEEP", 0x03, DebugRegistersView.eProtection.RW);
      DebugRegistersView.Register Main_MISC_CNTRL = new DebugRegistersView.Register(Registers, "MISC_CNTRL", 0x04, DebugRegistersView.eProtection.RW);
      DebugRegistersView.Register Main_MISC_CFG = new DebugRegistersView.Register(Registers, "MISC_CFG", 0x05, DebugRegistersView.eProtection.RW);
      DebugRegistersView.Register Main_RATE_DETECT_MODE = new DebugRegistersView.Register(Registers, "RATE_DETECT_MODE", 0x06, DebugRegistersView.eProtection.RW);
      // Optional registers are declared as null locals for every model so the later sub-field
      // phase can name them. C# requires a local to be definitely assigned before any read, and
      // the null start satisfies that even though each read sits behind a model test.
      DebugRegistersView.Register Main_RATE_DETECT_CFG = null;
      // The set {3241, 12241, 12341} recurs many times below. It is the group that gets
      // rate-detect configuration, carrier-detect filtering, squelch, cable-equalizer bypass and
      // the secondary carrier-detect status fields.
      if ((Model == 3241) || (Model == 12241) || (Model == 12341))
        Main_RATE_DETECT_CFG = new DebugRegistersView.Register(Registers, "RATE_DETECT_CFG", 0x07, DebugRegistersView.eProtection.RW);
      DebugRegistersView.Register Main_REF_CLK_MODE = null;
      // REF_CLK_MODE exists only for 12150, 12281 and 3281. Its two sub-fields are created under
      // exactly the same three-way test further down, so the null local is never passed to a
      // SubRegister.
      if ((Model == 12150) || (Model == 12281) || (Model == 3281))
        Main_REF_CLK_MODE = new DebugRegistersView.Register(Registers, "REF_CLK_MODE", 0x08, DebugRegistersView.eProtection.RW);
      // Unconditional, so every model, including unrecognised ones, gets FACTORY_CDR_PARAMETERS at
      // 0x09 and its CFG_MIN_LBW field. PHASE_MODE is added to it only for 3281 and 12281.
      DebugRegistersView.Register Main_FACTORY_CDR_PARAMETERS = new DebugRegistersView.Register(Registers, "FACTORY_CDR_PARAMETERS", 0x09, DebugRegistersView.eProtection.RW);
      DebugRegistersView.Register Main_PLL_LOOP_BANDWIDTH_0 = null;
      // Offset 0x0A holds the 12G and 6G loop-bandwidth fields, so it is created only for the
      // models with those rates. 3241 and 3281 skip it, and for them the bandwidth registers begin
      // at 0x0B.
      if ((Model == 12150) || (Model == 12241) || (Model == 12281) || (Model == 12341))
        Main_PLL_LOOP_BANDWIDTH_0 = new DebugRegistersView.Register(Registers, "PLL_LOOP_BANDWIDTH_0", 0x0A, DebugRegistersView.eProtection.RW);
      // PLL_LOOP_BANDWIDTH_1 and _2 are unconditional because the 3G, HD, SD and MADI bandwidth
      // fields below are attached for every model value without a test.
      DebugRegistersView.Register Main_PLL_LOOP_BANDWIDTH_1 = new DebugRegistersView.Register(Registers, "PLL_LOOP_BANDWIDTH_1", 0x0B, DebugRegistersView.eProtection.RW);
      DebugRegistersView.Register Main_PLL_LOOP_BANDWIDTH_2 = new DebugRegistersView.Register(Registers, "PLL_LOOP_BANDWIDTH_2", 0x0C, DebugRegistersView.eProtection.RW);
      DebugRegistersView.Register Main_PLL_LOOP_BANDWIDTH_3 = null;
      // Only 12150 gets offset 0x0D, which carries the single 10G bandwidth field. The matching
      // sub-field block is guarded by the same Model == 12150 test.
      if (Model == 12150)
        Main_PLL_LOOP_BANDWIDTH_3 = new DebugRegistersView.Register(Registers, "PLL_LOOP_BANDWIDTH_3", 0x0D, DebugRegistersView.eProtection.RW);
      // The four GPIO configuration registers at 0x10 to 0x13 exist for every model. Their
      // output-enable bit is added for every model too, but the function-select field is added
      // only for recognised models.
      DebugRegistersView.Register Main_GPIO0_CFG = new DebugRegistersView.Register(Registers, "GPIO0_CFG", 0x10, DebugRegistersView.eProtection.RW);
      DebugRegistersView.Register Main_GPIO1_CFG = new DebugRegistersView.Register(Registers, "GPIO1_CFG", 0x11, DebugRegistersView.eProtection.RW);
      DebugRegistersView.Register Main_GPIO2_CFG = new DebugRegistersView.Register(Registers, "GPIO2_CFG", 0x12, DebugRegistersView.eProtection.RW);
      DebugRegistersView.Register Main_GPIO3_CFG = new DebugRegistersView.Register(Registers, "GPIO3_CFG", 0x13, DebugRegistersView.eProtection.RW);
      // Seven input-side locals are declared together because the if/else-if below fills different
      // subsets of them. The first branch fills four, the 12150 branch fills three, and no model
      // fills both sets.
      DebugRegistersView.Register Main_INPUT_SELECT_CTRL = null;
      DebugRegistersView.Register Main_CARR_DET_CFG = null;
      DebugRegistersView.Register Main_SQUELCH_PARAMETERS = null;
      DebugRegistersView.Register Main_CABLE_EQ_BYPASS_MODE = null;
      DebugRegistersView.Register Main_INPUT_LAUNCH_SWING_CFG = null;
      DebugRegistersView.Register Main_INPUT_SWING_MODE = null;
      DebugRegistersView.Register Main_TREQ1_INPUT_BOOST = null;
      // Group {3241, 12241, 12341} gets carrier-detect, squelch, cable-equalizer bypass and
      // launch-swing configuration at 0x15 to 0x18. Offset 0x14 stays empty for this group.
      if ((Model == 3241) || (Model == 12241) || (Model == 12341))
      {
        Main_CARR_DET_CFG = new DebugRegistersView.Register(Registers, "CARR_DET_CFG", 0x15, DebugRegistersView.eProtection.RW);
        Main_SQUELCH_PARAMETERS = new DebugRegistersView.Register(Registers, "SQUELCH_PARAMETERS", 0x16, DebugRegistersView.eProtection.RW);
        Main_CABLE_EQ_BYPASS_MODE = new DebugRegistersView.Register(Registers, "CABLE_EQ_BYPASS_MODE", 0x17, DebugRegistersView.eProtection.RW);
        Main_INPUT_LAUNCH_SWING_CFG = new DebugRegistersView.Register(Registers, "INPUT_LAUNCH_SWING_CFG", 0x18, DebugRegistersView.eProtection.RW);
      }
      else if (Model == 12150)
      {
        // 12150 gets a different input layout. INPUT_SELECT_CTRL is at 0x14, INPUT_SWING_MODE
        // takes 0x18 (the offset the other branch names INPUT_LAUNCH_SWING_CFG), and
        // TREQ1_INPUT_BOOST is at 0x1c. Because this is an else-if, 0x18 never receives two names
        // for the same model.
        Main_INPUT_SELECT_CTRL = new DebugRegistersView.Register(Registers, "INPUT_SELECT_CTRL", 0x14, DebugRegistersView.eProtection.RW);
        Main_INPUT_SWING_MODE = new DebugRegistersView.Register(Registers, "INPUT_SWING_MODE", 0x18, DebugRegistersView.eProtection.RW);
        Main_TREQ1_INPUT_BOOST = new DebugRegistersView.Register(Registers, "TREQ1_INPUT_BOOST", 0x1c, DebugRegistersView.eProtection.RW);
      }
      // TREQ0_INPUT_BOOST at 0x1e is shared by 3281, 12150 and 12281. Its CFG_TREQ0_BOOST field
      // uses the same three-model test, and the extra CD_BOOST bit uses a two-model subset.
      DebugRegistersView.Register Main_TREQ0_INPUT_BOOST = null;
      if ((Model == 3281) || (Model == 12150) || (Model == 12281))
        Main_TREQ0_INPUT_BOOST = new DebugRegistersView.Register(Registers, "TREQ0_INPUT_BOOST", 0x1e, DebugRegistersView.eProtection.RW);
      // TREQ0_CD_HYSTERESIS at 0x1f is only for 3281 and 12281. It carries an assert threshold in
      // its upper nibble and a deassert threshold in its lower nibble, as built below.
      DebugRegistersView.Register Main_TREQ0_CD_HYSTERESIS = null;
      if ((Model == 3281) || (Model == 12281))
        Main_TREQ0_CD_HYSTERESIS = new DebugRegistersView.Register(Registers, "TREQ0_CD_HYSTERESIS", 0x1f, DebugRegistersView.eProtection.RW);
      // The three carrier-detect filter registers at 0x20 to 0x22 hold a sample window and
      // deassert and assert counts. They belong to the same {3241, 12241, 12341} group as the
      // carrier-detect configuration.
      DebugRegistersView.Register Main_CD_FILTER_DELAYS_0 = null;
      DebugRegistersView.Register Main_CD_FILTER_DELAYS_1 = null;
      DebugRegistersView.Register Main_CD_FILTER_DELAYS_2 = null;
      if ((Model == 3241) || (Model == 12241) || (Model == 12341))
      {
        Main_CD_FILTER_DELAYS_0 = new DebugRegistersView.Register(Registers, "CD_FILTER_DELAYS_0", 0x20, DebugRegistersView.eProtection.RW);
        Main_CD_FILTER_DELAYS_1 = new DebugRegistersView.Register(Registers, "CD_FILTER_DELAYS_1", 0x21, DebugRegistersView.eProtection.RW);
        Main_CD_FILTER_DELAYS_2 = new DebugRegistersView.Register(Registers, "CD_FILTER_DELAYS_2", 0x22, DebugRegistersView.eProtection.RW);
      }
      // Eight locals cover offsets 0x28 to 0x2f for SD and HD output parameters. The same locals
      // are filled under one of two display-name families ("TD" or "CD") depending on the model,
      // so the sub-field code below must follow the same split.
      DebugRegistersView.Register Main_OUTPUT_PARAM_SD_0 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_SD_1 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_SD_2 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_SD_3 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_HD_0 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_HD_1 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_HD_2 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_HD_3 = null;
      // Four models get the "TD" names for 0x28 to 0x2f. 12150 is in this list even though it is
      // absent from the {3241, 12241, 12341} group used for input-side registers.
      if ((Model == 3241) || (Model == 12150) || (Model == 12241) || (Model == 12341))
      {
        Main_OUTPUT_PARAM_SD_0 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_SD_0", 0x28, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_SD_1 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_SD_1", 0x29, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_SD_2 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_SD_2", 0x2a, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_SD_3 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_SD_3", 0x2b, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_HD_0 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_HD_0", 0x2c, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_HD_1 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_HD_1", 0x2d, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_HD_2 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_HD_2", 0x2e, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_HD_3 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_HD_3", 0x2f, DebugRegistersView.eProtection.RW);
      }
      else if ((Model == 3281) || (Model == 12281))
      {
        // 3281 and 12281 get "CD" display names at the same eight offsets. For an unrecognised
        // model, both branches fail and all eight locals stay null; the later sub-field blocks use
        // the same two tests and skip them too.
        Main_OUTPUT_PARAM_SD_0 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_CD_SD_0", 0x28, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_SD_1 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_CD_SD_1", 0x29, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_SD_2 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_CD_SD_2", 0x2a, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_SD_3 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_CD_SD_3", 0x2b, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_HD_0 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_CD_HD_0", 0x2c, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_HD_1 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_CD_HD_1", 0x2d, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_HD_2 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_CD_HD_2", 0x2e, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_HD_3 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_CD_HD_3", 0x2f, DebugRegistersView.eProtection.RW);
      }
      // Offsets 0x30 to 0x33 are filled under three mutually exclusive names: TD_3G for four
      // models, TD_BYPASS for 3281 and TD_UHD for 12281. Twelve locals are declared so each name
      // family has its own variables, and the matching sub-field block reuses the same three-way
      // test.
      DebugRegistersView.Register Main_OUTPUT_PARAM_3G_0 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_3G_1 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_3G_2 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_3G_3 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_UHD_0 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_UHD_1 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_UHD_2 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_UHD_3 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_BYPASS_0 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_BYPASS_1 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_BYPASS_2 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_BYPASS_3 = null;
      // The same four-model test as the SD/HD block. These models get 3G parameters at 0x30 to
      // 0x33, and then (except 3241) 6G/12G at 0x34 to 0x3b.
      if ((Model == 3241) || (Model == 12150) || (Model == 12241) || (Model == 12341))
      {
        Main_OUTPUT_PARAM_3G_0 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_3G_0", 0x30, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_3G_1 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_3G_1", 0x31, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_3G_2 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_3G_2", 0x32, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_3G_3 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_3G_3", 0x33, DebugRegistersView.eProtection.RW);
      }
      else if (Model == 3281)
      {
        // For 3281, the bypass output parameters sit at 0x30 to 0x33. 3241 gets bypass registers
        // too, but at 0x38 to 0x3b, and both cases use the same BYPASS locals.
        Main_OUTPUT_PARAM_BYPASS_0 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_BYPASS_0", 0x30, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_BYPASS_1 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_BYPASS_1", 0x31, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_BYPASS_2 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_BYPASS_2", 0x32, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_BYPASS_3 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_BYPASS_3", 0x33, DebugRegistersView.eProtection.RW);
      }
      else if (Model == 12281)
      {
        // 12281 names 0x30 to 0x33 as UHD output parameters. It is the only model whose UHD locals
        // are set, and only the 12281 sub-field branch reads them.
        Main_OUTPUT_PARAM_UHD_0 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_UHD_0", 0x30, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_UHD_1 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_UHD_1", 0x31, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_UHD_2 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_UHD_2", 0x32, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_UHD_3 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_UHD_3", 0x33, DebugRegistersView.eProtection.RW);
      }
      // Eight locals for 6G and 12G parameters at 0x34 to 0x3b. 3241 is not in this test, which
      // leaves 0x38 to 0x3b free for its bypass registers created next.
      DebugRegistersView.Register Main_OUTPUT_PARAM_6G_0 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_6G_1 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_6G_2 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_6G_3 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_12G_0 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_12G_1 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_12G_2 = null;
      DebugRegistersView.Register Main_OUTPUT_PARAM_12G_3 = null;
      // 12150, 12241 and 12341 get both 6G (0x34 to 0x37) and 12G (0x38 to 0x3b) output
      // parameters, four registers each, with the same per-output layout as the SD/HD set.
      if ((Model == 12150) || (Model == 12241) || (Model == 12341))
      {
        Main_OUTPUT_PARAM_6G_0 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_6G_0", 0x34, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_6G_1 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_6G_1", 0x35, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_6G_2 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_6G_2", 0x36, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_6G_3 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_6G_3", 0x37, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_12G_0 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_12G_0", 0x38, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_12G_1 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_12G_1", 0x39, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_12G_2 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_12G_2", 0x3a, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_12G_3 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_12G_3", 0x3b, DebugRegistersView.eProtection.RW);
      }
      // 3241 places its bypass parameters at 0x38 to 0x3b and assigns them to the BYPASS locals.
      // This cannot clash with the 3281 assignment earlier because the two model tests are
      // exclusive, and 3241 never gets 12G registers at these offsets.
      if (Model == 3241)
      {
        Main_OUTPUT_PARAM_BYPASS_0 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_BYPASS_0", 0x38, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_BYPASS_1 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_BYPASS_1", 0x39, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_BYPASS_2 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_BYPASS_2", 0x3a, DebugRegistersView.eProtection.RW);
        Main_OUTPUT_PARAM_BYPASS_3 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_TD_BYPASS_3", 0x3b, DebugRegistersView.eProtection.RW);
      }
      // Only the four "TD" models get mute-swing registers, at 0x41 and 0x43. Their single
      // driver-swing fields are attached under the identical four-model test, so 3281, 12281 and
      // unknown models never touch these nulls.
      DebugRegistersView.Register Main_OP_SWING_MUTE1 = null;
      DebugRegistersView.Register Main_OP_SWING_MUTE0 = null;
      if ((Model == 3241) || (Model == 12150) || (Model == 12241) || (Model == 12341))
      {
        // The local named MUTE1 is at 0x41 and MUTE0 is at 0x43. The sub-fields below use
        // CFG_OUTPUT1 on the first and CFG_OUTPUT0 on the second, so keep that pairing if either
        // offset changes.
        Main_OP_SWING_MUTE1 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_MUTE_1", 0x41, DebugRegistersView.eProtection.RW);
        Main_OP_SWING_MUTE0 = new DebugRegistersView.Register(Registers, "OUTPUT_PARAM_MUTE_3", 0x43, DebugRegistersView.eProtection.RW);
      }
      // From here to CONTROL_RESET, the output control, PRBS and eye-monitor registers are
      // unconditional. Their local names (OUTPUT_INVERT_AND_TERMINATION, LOW_JITTER and so on)
      // differ from the display strings, which are what the user sees.
      DebugRegistersView.Register Main_OUTPUT_INVERT_AND_TERMINATION = new DebugRegistersView.Register(Registers, "OUTPUT_SIG_SELECT", 0x48, DebugRegistersView.eProtection.RW);
      DebugRegistersView.Register Main_OUTPUT_ENABLE_AUTO_MUTE = new DebugRegistersView.Register(Registers, "CONTROL_OUTPUT_MUTE", 0x49, DebugRegistersView.eProtection.RW);
      DebugRegistersView.Register Main_OUTPUT_ENABLE_AUTO_SLEEP = new DebugRegistersView.Register(Registers, "CONTROL_OUTPUT_DISABLE", 0x4a, DebugRegistersView.eProtection.RW);
      DebugRegistersView.Register Main_OUTPUT_AUTO_MODE_CTRL = new DebugRegistersView.Register(Registers, "CONTROL_OUTPUT_SLEW", 0x4b, DebugRegistersView.eProtection.RW);
      DebugRegistersView.Register Main_BYPASS_CONTROL = new DebugRegistersView.Register(Registers, "CONTROL_RETIMER_BYPASS", 0x4c, DebugRegistersView.eProtection.RW);
      // CONTROL_BALANCED_MODE at 0x4d is only for 3281 and 12281. These are the same two models
      // whose output-mode status lists include a "Balanced" state.
      DebugRegistersView.Register Main_BALANCED_MODE = null;
      if ((Model == 3281) || (Model == 12281))
        Main_BALANCED_MODE = new DebugRegistersView.Register(Registers, "CONTROL_BALANCED_MODE", 0x4d, DebugRegistersView.eProtection.RW);
      // PRBS checker configuration and control, plus the generator control, occupy 0x50 to 0x52
      // for every model. Only the generator's data-rate field varies by model.
      DebugRegistersView.Register Main_PRBS_CHECK_CFG = new DebugRegistersView.Register(Registers, "PRBS_CHK_CFG", 0x50, DebugRegistersView.eProtection.RW);
      DebugRegistersView.Register Main_PRBS_CHECK_CTRL = new DebugRegistersView.Register(Registers, "PRBS_CHK_CTRL", 0x51, DebugRegistersView.eProtection.RW);
      DebugRegistersView.Register Main_PRBS_GEN_CTRL = new DebugRegistersView.Register(Registers, "PRBS_GEN_CTRL", 0x52, DebugRegistersView.eProtection.RW);
      // Four eye-monitor configuration registers at 0x54 to 0x57. The first two together carry the
      // timeout as separate 16-bit fields, and the third carries a full-width BER threshold.
      DebugRegistersView.Register Main_OUTPUT_LOW_JITTER_CFG_0 = new DebugRegistersView.Register(Registers, "EYE_MON_INT_CFG_0", 0x54, DebugRegistersView.eProtection.RW);
      DebugRegistersView.Register Main_OUTPUT_LOW_JITTER_CFG_1 = new DebugRegistersView.Register(Registers, "EYE_MON_INT_CFG_1", 0x55, DebugRegistersView.eProtection.RW);
      DebugRegistersView.Register Main_OUTPUT_LOW_JITTER_CFG_2 = new DebugRegistersView.Register(Registers, "EYE_MON_INT_CFG_2", 0x56, DebugRegistersView.eProtection.RW);
      DebugRegistersView.Register Main_OUTPUT_LOW_JITTER_CFG_3 = new DebugRegistersView.Register(Registers, "EYE_MON_INT_CFG_3", 0x57, DebugRegistersView.eProtection.RW);
      // Eye-monitor scan control at 0x5a to 0x5d holds phase start, stop and step, vertical offset
      // start, stop and step, and the scan-mode, power and start bits.
      DebugRegistersView.Register Main_OUTPUT_LOW_JITTER_RANGE_PHASE_0 = new DebugRegistersView.Register(Registers, "EYE_MON_SCAN_CTRL_0", 0x5a, DebugRegistersView.eProtection.RW);
      DebugRegistersView.Register Main_OUTPUT_LOW_JITTER_RANGE_PHASE_1 = new DebugRegistersView.Register(Registers, "EYE_MON_SCAN_CTRL_1", 0x5b, DebugRegistersView.eProtection.RW);
      DebugRegistersView.Register Main_OUTPUT_LOW_JITTER_RANGE_PHASE_2 = new DebugRegistersView.Register(Registers, "EYE_MON_SCAN_CTRL_2", 0x5c, DebugRegistersView.eProtection.RW);
      DebugRegistersView.Register Main_OUTPUT_LOW_JITTER_RANGE_PHASE_3 = new DebugRegistersView.Register(Registers, "EYE_MON_SCAN_CTRL_3", 0x5d, DebugRegistersView.eProtection.RW);
      // CONTROL_RESET at 0x7f is the only RW register above 0x5d. Its single field covers all 16
      // bits.
      DebugRegistersView.Register Main_CONTROL_RESET = new DebugRegistersView.Register(Registers, "CONTROL_RESET", 0x7f, DebugRegistersView.eProtection.RW);
      // Registers from 0x81 up are all RO: version words, sticky counters, current status, PRBS
      // and eye-monitor results. Their sub-fields are created RO as well.
      DebugRegistersView.Register Main_CONFIG_VER0 = new DebugRegistersView.Register(Registers, "VERSION_0", 0x81, DebugRegistersView.eProtection.RO);
      DebugRegistersView.Register Main_CONFIG_VER1 = new DebugRegistersView.Register(Registers, "VERSION_1", 0x82, DebugRegistersView.eProtection.RO);
      DebugRegistersView.Register Main_CONFIG_VER2 = new DebugRegistersView.Register(Registers, "VERSION_2", 0x83, DebugRegistersView.eProtection.RO);
      // Two sticky counter registers each pack two 8-bit counts. The secondary carrier-detect
      // count in STICKY_COUNTS_0 exists only for {3241, 12241, 12341}.
      DebugRegistersView.Register Main_CNT_STICKY_REG_1 = new DebugRegistersView.Register(Registers, "STICKY_COUNTS_0", 0x84, DebugRegistersView.eProtection.RO);
      DebugRegistersView.Register Main_CNT_STICKY_REG_2 = new DebugRegistersView.Register(Registers, "STICKY_COUNTS_1", 0x85, DebugRegistersView.eProtection.RO);
      DebugRegistersView.Register Main_STAT_CURRENT_0 = new DebugRegistersView.Register(Registers, "CURRENT_STATUS_0", 0x86, DebugRegistersView.eProtection.RO);
      DebugRegistersView.Register Main_STAT_CURRENT_1 = new DebugRegistersView.Register(Registers, "CURRENT_STATUS_1", 0x87, DebugRegistersView.eProtection.RO);
      // EQ_GAIN_IND at 0x88 exists only for the cable-equalizer group {3241, 12241, 12341}. For
      // the other models 0x88 is simply absent, and offsets 0x89 onward are unchanged.
      DebugRegistersView.Register Main_CABLE_EQ_IND = null;
      if ((Model == 3241) || (Model == 12241) || (Model == 12341))
        Main_CABLE_EQ_IND = new DebugRegistersView.Register(Registers, "EQ_GAIN_IND", 0x88, DebugRegistersView.eProtection.RO);
      // PRBS checker results: a full 16-bit error count at 0x89 and a status word at 0x8a with a
      // no-data bit, a last-abort bit and a two-bit state.
      DebugRegistersView.Register Main_PRBS_CHECK_CTR = new DebugRegistersView.Register(Registers, "PRBS_CHK_ERR_CNT", 0x89, DebugRegistersView.eProtection.RO);
      DebugRegistersView.Register Main_PRBS_CHECK_STATUS = new DebugRegistersView.Register(Registers, "PRBS_CHK_STATUS", 0x8a, DebugRegistersView.eProtection.RO);
      // Eye-monitor outputs at 0x8b to 0x90 hold an image size, four shape registers that each
      // split into an offset byte and a phase byte, and a status register.
      DebugRegistersView.Register Main_OUTPUT_LOW_JITTER_MON_LEVEL = new DebugRegistersView.Register(Registers, "EYE_MON_SCAN_SIZE_OUTPUT", 0x8b, DebugRegistersView.eProtection.RO);
      DebugRegistersView.Register Main_OUTPUT_LOW_JITTER_MON_1 = new DebugRegistersView.Register(Registers, "EYE_MON_SHAPE_OUTPUT_0", 0x8c, DebugRegistersView.eProtection.RO);
      DebugRegistersView.Register Main_OUTPUT_LOW_JITTER_MON_2 = new DebugRegistersView.Register(Registers, "EYE_MON_SHAPE_OUTPUT_1", 0x8d, DebugRegistersView.eProtection.RO);
      DebugRegistersView.Register Main_OUTPUT_LOW_JITTER_MON_3 = new DebugRegistersView.Register(Registers, "EYE_MON_SHAPE_OUTPUT_2", 0x8e, DebugRegistersView.eProtection.RO);
      DebugRegistersView.Register Main_OUTPUT_LOW_JITTER_MON_4 = new DebugRegistersView.Register(Registers, "EYE_MON_SHAPE_OUTPUT_3", 0x8f, DebugRegistersView.eProtection.RO);
      // Last register created. Every Register must exist before this point because the sub-field
      // phase that follows only refers to the locals assigned above.
      DebugRegistersView.Register Main_OUTPUT_LOW_JITTER_MON_STATUS = new DebugRegistersView.Register(Registers, "EYE_MON_STATUS", 0x90, DebugRegistersView.eProtection.RO);

      // Sub-field phase. The new object is not stored, so it stays reachable only through what the
      // SubRegister constructor does with the parent register. The calls take three shapes: a
      // single bit with a visualize hint, an inclusive upper/lower bit pair, or a pair plus a
      // value-to-label list.
      new DebugRegistersView.SubRegister(Main_CONTROL, "GSPI_LINK_DISABLE", 14, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_CONTROL, "GSPI_BUS_THROUGH_ENABLE", 13, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      // A bit pair (4, 0) is an inclusive range, here five bits wide, so values 0 to 31.
      // Throughout this method the upper position never exceeds 15, so every layout fits a 16-bit
      // register word.
      new DebugRegistersView.SubRegister(Main_CONTROL, "DEV_UNIT_ADDRESS", 4, 0, DebugRegistersView.eProtection.RW);
      // A pair of 15 and 0 makes the field span the whole register. The same pattern is used for
      // the version words, the error count and the eye-monitor timeout halves.
      new DebugRegistersView.SubRegister(Main_DEVICE_ID, "DEVICE_VERSION", 15, 0, DebugRegistersView.eProtection.RO);
      new DebugRegistersView.SubRegister(Main_CONTROL_RESET, "RESET_CONTROL", 15, 0, DebugRegistersView.eProtection.RW);
      // Manual sleep is bit 1 and automatic sleep is bit 0 of CONTROL_SLEEP. The read-only
      // STAT_SLEEP bit in CURRENT_STATUS_0 is the matching status flag by name.
      new DebugRegistersView.SubRegister(Main_SLEEP, "CTRL_MANUAL_SLEEP", 1, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_SLEEP, "CTRL_AUTO_SLEEP", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      // A single-bit control in MISC_CNTRL. The RO counterparts by name are the sticky counters at
      // 0x84/0x85 and the two-bit STAT_CLEAR_COUNTS_STATUS field in CURRENT_STATUS_0, whose labels
      // are only 0 (Idle) and 2.
      new DebugRegistersView.SubRegister(Main_MISC_CNTRL, "CTRL_CLEAR_COUNTS", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      // Output 1 uses the higher bit (3) and output 0 the lower (2). Most per-output pairs in this
      // method follow that order, but OUTPUT_SIG_SELECT below reverses it.
      new DebugRegistersView.SubRegister(Main_MISC_CFG, "CFG_SLEEP_OUTPUT1_MUTE", 3, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_MISC_CFG, "CFG_SLEEP_OUTPUT0_MUTE", 2, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      // The upper part of RATE_DETECT_MODE differs per model. {3241, 12241, 12341} get one
      // reserved field over bits 15..5 and no per-rate enables. Other recognised models get a
      // reserved field plus one enable bit per supported rate, and unrecognised models get nothing
      // in this range.
      if ((Model == 3241) || (Model == 12241) || (Model == 12341))
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "RSVD 0x1f0", 15, 5, DebugRegistersView.eProtection.RW);
      else if (Model == 3281)
      {
        // For 3281, the reserved field covers bits 15..12 and four enable bits 11..8 cover 3G, HD,
        // SD and MADI. No higher-rate enables exist for this model.
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "RSVD 0x0", 15, 12, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "CFG_RATE_ENA_3G", 11, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "CFG_RATE_ENA_HD", 10, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "CFG_RATE_ENA_SD", 9, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "CFG_RATE_ENA_MADI", 8, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      }
      else if (Model == 12150)
      {
        // For 12150, the reserved field shrinks to bit 15 alone, so seven enables fit in bits
        // 14..8: 10G, 12G, 6G, 3G, HD, SD and MADI.
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "RSVD 0x0", 15, 15, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "CFG_RATE_ENA_10G", 14, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "CFG_RATE_ENA_12G", 13, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "CFG_RATE_ENA_6G", 12, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "CFG_RATE_ENA_3G", 11, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "CFG_RATE_ENA_HD", 10, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "CFG_RATE_ENA_SD", 9, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "CFG_RATE_ENA_MADI", 8, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      }
      else if (Model == 12281)
      {
        // For 12281, the reserved field covers bits 15..14 and six enables fill bits 13..8. The
        // positions match 12150's except that there is no 10G bit.
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "RSVD 0x0", 15, 14, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "CFG_RATE_ENA_12G", 13, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "CFG_RATE_ENA_6G", 12, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "CFG_RATE_ENA_3G", 11, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "CFG_RATE_ENA_HD", 10, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "CFG_RATE_ENA_SD", 9, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "CFG_RATE_ENA_MADI", 8, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      }
      // CFG_MANUAL_RATE uses bits 4..1 in every recognised model; only the label list changes.
      // Code 0 reads "Bypass" for 3241 and reserved for the rest, and code 7 is labelled only for
      // 12150. An unrecognised model gets no manual-rate field at all.
      if (Model == 3241)
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "CFG_MANUAL_RATE", 4, 1, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Bypass"), new KeyValuePair<uint, string>(1, "MADI"), new KeyValuePair<uint, string>(2, "SD-SDI/ASI"), new KeyValuePair<uint, string>(3, "HD-SDI"), new KeyValuePair<uint, string>(4, "3G-SDI") });
      else if (Model == 3281)
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "CFG_MANUAL_RATE", 4, 1, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Reserved, do not use"), new KeyValuePair<uint, string>(1, "MADI"), new KeyValuePair<uint, string>(2, "SD-SDI/ASI"), new KeyValuePair<uint, string>(3, "HD-SDI"), new KeyValuePair<uint, string>(4, "3G-SDI") });
      else if (Model == 12150)
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "CFG_MANUAL_RATE", 4, 1, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Reserved, do not use"), new KeyValuePair<uint, string>(1, "MADI"), new KeyValuePair<uint, string>(2, "SD-SDI/ASI"), new KeyValuePair<uint, string>(3, "HD-SDI"), new KeyValuePair<uint, string>(4, "3G-SDI"), new KeyValuePair<uint, string>(5, "6G-SDI"), new KeyValuePair<uint, string>(6, "12G-SDI"), new KeyValuePair<uint, string>(7, "10G-Eth") });
      else if ((Model == 12241) || (Model == 12341) || (Model == 12281))
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "CFG_MANUAL_RATE", 4, 1, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Reserved, do not use"), new KeyValuePair<uint, string>(1, "MADI"), new KeyValuePair<uint, string>(2, "SD-SDI/ASI"), new KeyValuePair<uint, string>(3, "HD-SDI"), new KeyValuePair<uint, string>(4, "3G-SDI"), new KeyValuePair<uint, string>(5, "6G-SDI"), new KeyValuePair<uint, string>(6, "12G-SDI") });

      // Bit 0 selects between the manual rate above and automatic detection. It is created for
      // every model value, so even an unrecognised model shows this one field in RATE_DETECT_MODE.
      new DebugRegistersView.SubRegister(Main_RATE_DETECT_MODE, "CFG_AUTO_RATE_DETECT_ENA", 0, 0, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Manual, use CFG_MANUAL_RATE"), new KeyValuePair<uint, string>(1, "Automatic detection") });
      // RATE_DETECT_CFG exists only for this group, so both of its fields share the group's test.
      // Otherwise the constructor would receive the null local.
      if ((Model == 3241) || (Model == 12241) || (Model == 12341))
      {
        // A pair of 4 and 4 makes a one-bit field, displayed through a two-entry list rather than
        // the Boolean hint, so the user sees one of the two threshold labels instead of
        // true/false.
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_CFG, "CFG_RD_SD_MADI_THRESHOLD", 4, 4, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "181Mb/s"), new KeyValuePair<uint, string>(1, "198Mb/s") });
        // Bits 3..0 allow sixteen codes, but only seven carry a label: 0, 2, 3, 6, 9, 10 and 12.
        // Any other value read back has no entry in this list.
        new DebugRegistersView.SubRegister(Main_RATE_DETECT_CFG, "CFG_RD_MADI_LTMADI_DATADIV/CLKDIV", 3, 0, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "53Mb/s"), new KeyValuePair<uint, string>(2, "32Mb/s"), new KeyValuePair<uint, string>(3, "79Mb/s (default)"), new KeyValuePair<uint, string>(6, "63Mb/s"), new KeyValuePair<uint, string>(9, "48Mb/s"), new KeyValuePair<uint, string>(10, "95Mb/s"), new KeyValuePair<uint, string>(12, "111Mb/s") });
      }
      // The reference-clock fields use the same three-model test that created REF_CLK_MODE. Bit 1
      // picks the manual mode and bit 0 enables automatic mode selection.
      if ((Model == 3281) || (Model == 12150) || (Model == 12281))
      {
        new DebugRegistersView.SubRegister(Main_REF_CLK_MODE, "CFG_REF_CLK_MODE_MANUAL", 1, 1, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "External reference clock mode"), new KeyValuePair<uint, string>(1, "Referenceless mode") });
        new DebugRegistersView.SubRegister(Main_REF_CLK_MODE, "CFG_REF_CLK_MODE_AUTO", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      }
      // PHASE_MODE is a two-bit field (3..2) added only for 3281 and 12281, on a register that
      // exists for all models. The other models show only CFG_MIN_LBW there.
      if ((Model == 12281) || (Model == 3281))
      {
        new DebugRegistersView.SubRegister(Main_FACTORY_CDR_PARAMETERS, "PHASE_MODE", 3, 2, DebugRegistersView.eProtection.RW);
      }
      // CFG_MIN_LBW is the pair (1, 1), a one-bit field with no label list and no Boolean hint, so
      // it is shown as a plain number.
      new DebugRegistersView.SubRegister(Main_FACTORY_CDR_PARAMETERS, "CFG_MIN_LBW", 1, 1, DebugRegistersView.eProtection.RW);
      // Guarded like the creation of PLL_LOOP_BANDWIDTH_0. Each loop-bandwidth list maps a
      // five-bit code to a multiplier. Codes 1..15 are n/16 (for example, 5 gives 0.3125x), codes
      // 28..31 are 1 + (n-28)/16 (for example, 30 gives 1.125x), and 0 and 16..27 are reserved.
      if ((Model == 12150) || (Model == 12241) || (Model == 12281) || (Model == 12341))
      {
        // The 12G field covers bits 12..8, five bits, which matches the 32 labels 0 to 31. Each
        // call builds its own copy of the same table, so a label change must be repeated in every
        // copy.
        new DebugRegistersView.SubRegister(Main_PLL_LOOP_BANDWIDTH_0, "CFG_PLL_LBW_12G", 12, 8, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Reserved - do not use"), new KeyValuePair<uint, string>(1, "0.0625x"), new KeyValuePair<uint, string>(2, "0.125x"), new KeyValuePair<uint, string>(3, "0.1875x"),
                                                                                                          new KeyValuePair<uint, string>(4, "0.25x"), new KeyValuePair<uint, string>(5, "0.3125x"), new KeyValuePair<uint, string>(6, "0.375x"),new KeyValuePair<uint, string>(7, "0.4375x"),
                                                                                                          new KeyValuePair<uint, string>(8, "0.5x"), new KeyValuePair<uint, string>(9, "0.5625x"), new KeyValuePair<uint, string>(10, "0.625x"),new KeyValuePair<uint, string>(11, "0.6875x"),
                                                                                                          new KeyValuePair<uint, string>(12, "0.75x"), new KeyValuePair<uint, string>(13, "0.8125x"), new KeyValuePair<uint, string>(14, "0.875x"),new KeyValuePair<uint, string>(15, "0.9375x"),
                                                                                                          new KeyValuePair<uint, string>(16, "Reserved - do not use"), new KeyValuePair<uint, string>(17, "Reserved - do not use"), new KeyValuePair<uint, string>(18, "Reserved - do not use"),new KeyValuePair<uint, string>(19, "Reserved - do not use"),
                                                                                                          new KeyValuePair<uint, string>(20, "Reserved - do not use"), new KeyValuePair<uint, string>(21, "Reserved - do not use"), new KeyValuePair<uint, string>(22, "Reserved - do not use"),new KeyValuePair<uint, string>(23, "Reserved - do not use"),
                                                                                                          new KeyValuePair<uint, string>(24, "Reserved - do not use"), new KeyValuePair<uint, string>(25, "Reserved - do not use"), new KeyValuePair<uint, string>(26, "Reserved - do not use"),new KeyValuePair<uint, string>(27, "Reserved - do not use"),
                                                                                                          new KeyValuePair<uint, string>(28, "1.0x (nominal)"), new KeyValuePair<uint, string>(29, "1.0625x"), new KeyValuePair<uint, string>(30, "1.125x"),new KeyValuePair<uint, string>(31, "1.1875x") });
        // The 6G field uses bits 4..0 of the same register. It does not overlap the 12G field at
        // 12..8, and bits 7..5 and 15..13 have no field.
        new DebugRegistersView.SubRegister(Main_PLL_LOOP_BANDWIDTH_0, "CFG_PLL_LBW_6G", 4, 0, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Reserved - do not use"), new KeyValuePair<uint, string>(1, "0.0625x"), new KeyValuePair<uint, string>(2, "0.125x"), new KeyValuePair<uint, string>(3, "0.1875x"),
                                                                                                          new KeyValuePair<uint, string>(4, "0.25x"), new KeyValuePair<uint, string>(5, "0.3125x"), new KeyValuePair<uint, string>(6, "0.375x"),new KeyValuePair<uint, string>(7, "0.4375x"),
                                                                                                          new KeyValuePair<uint, string>(8, "0.5x"), new KeyValuePair<uint, string>(9, "0.5625x"), new KeyValuePair<uint, string>(10, "0.625x"),new KeyValuePair<uint, string>(11, "0.6875x"),
                                                                                                          new KeyValuePair<uint, string>(12, "0.75x"), new KeyValuePair<uint, string>(13, "0.8125x"), new KeyValuePair<uint, string>(14, "0.875x"),new KeyValuePair<uint, string>(15, "0.9375x"),
                                                                                                          new KeyValuePair<uint, string>(16, "Reserved - do not use"), new KeyValuePair<uint, string>(17, "Reserved - do not use"), new KeyValuePair<uint, string>(18, "Reserved - do not use"),new KeyValuePair<uint, string>(19, "Reserved - do not use"),
                                                                                                          new KeyValuePair<uint, string>(20, "Reserved - do not use"), new KeyValuePair<uint, string>(21, "Reserved - do not use"), new KeyValuePair<uint, string>(22, "Reserved - do not use"),new KeyValuePair<uint, string>(23, "Reserved - do not use"),
                                                                                                          new KeyValuePair<uint, string>(24, "Reserved - do not use"), new KeyValuePair<uint, string>(25, "Reserved - do not use"), new KeyValuePair<uint, string>(26, "Reserved - do not use"),new KeyValuePair<uint, string>(27, "Reserved - do not use"),
                                                                                                          new KeyValuePair<uint, string>(28, "1.0x (nominal)"), new KeyValuePair<uint, string>(29, "1.0625x"), new KeyValuePair<uint, string>(30, "1.125x"),new KeyValuePair<uint, string>(31, "1.1875x") });
      }
      // Unconditional: every model gets the 3G (bits 12..8) and HD (bits 4..0) bandwidth fields on
      // PLL_LOOP_BANDWIDTH_1, with the same 32-entry table as the 12G field.
      new DebugRegistersView.SubRegister(Main_PLL_LOOP_BANDWIDTH_1, "CFG_PLL_LBW_3G", 12, 8, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Reserved - do not use"), new KeyValuePair<uint, string>(1, "0.0625x"), new KeyValuePair<uint, string>(2, "0.125x"), new KeyValuePair<uint, string>(3, "0.1875x"),
                                                                                                          new KeyValuePair<uint, string>(4, "0.25x"), new KeyValuePair<uint, string>(5, "0.3125x"), new KeyValuePair<uint, string>(6, "0.375x"),new KeyValuePair<uint, string>(7, "0.4375x"),
                                                                                                          new KeyValuePair<uint, string>(8, "0.5x"), new KeyValuePair<uint, string>(9, "0.5625x"), new KeyValuePair<uint, string>(10, "0.625x"),new KeyValuePair<uint, string>(11, "0.6875x"),
                                                                                                          new KeyValuePair<uint, string>(12, "0.75x"), new KeyValuePair<uint, string>(13, "0.8125x"), new KeyValuePair<uint, string>(14, "0.875x"),new KeyValuePair<uint, string>(15, "0.9375x"),
                                                                                                          new KeyValuePair<uint, string>(16, "Reserved - do not use"), new KeyValuePair<uint, string>(17, "Reserved - do not use"), new KeyValuePair<uint, string>(18, "Reserved - do not use"),new KeyValuePair<uint, string>(19, "Reserved - do not use"),
                                                                                                          new KeyValuePair<uint, string>(20, "Reserved - do not use"), new KeyValuePair<uint, string>(21, "Reserved - do not use"), new KeyValuePair<uint, string>(22, "Reserved - do not use"),new KeyValuePair<uint, string>(23, "Reserved - do not use"),
                                                                                                          new KeyValuePair<uint, string>(24, "Reserved - do not use"), new KeyValuePair<uint, string>(25, "Reserved - do not use"), new KeyValuePair<uint, string>(26, "Reserved - do not use"),new KeyValuePair<uint, string>(27, "Reserved - do not use"),
                                                                                                          new KeyValuePair<uint, string>(28, "1.0x (nominal)"), new KeyValuePair<uint, string>(29, "1.0625x"), new KeyValuePair<uint, string>(30, "1.125x"),new KeyValuePair<uint, string>(31, "1.1875x") });
      // The HD field shares the register with the 3G field. Both are five bits wide, so a code
      // such as 28 means 1.0x (nominal) in either field.
      new DebugRegistersView.SubRegister(Main_PLL_LOOP_BANDWIDTH_1, "CFG_PLL_LBW_HD", 4, 0, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Reserved - do not use"), new KeyValuePair<uint, string>(1, "0.0625x"), new KeyValuePair<uint, string>(2, "0.125x"), new KeyValuePair<uint, string>(3, "0.1875x"),
                                                                                                          new KeyValuePair<uint, string>(4, "0.25x"), new KeyValuePair<uint, string>(5, "0.3125x"), new KeyValuePair<uint, string>(6, "0.375x"),new KeyValuePair<uint, string>(7, "0.4375x"),
                                                                                                          new KeyValuePair<uint, string>(8, "0.5x"), new KeyValuePair<uint, string>(9, "0.5625x"), new KeyValuePair<uint, string>(10, "0.625x"),new KeyValuePair<uint, string>(11, "0.6875x"),
                                                                                                          new KeyValuePair<uint, string>(12, "0.75x"), new KeyValuePair<uint, string>(13, "0.8125x"), new KeyValuePair<uint, string>(14, "0.875x"),new KeyValuePair<uint, string>(15, "0.9375x"),
                                                                                                          new KeyValuePair<uint, string>(16, "Reserved - do not use"), new KeyValuePair<uint, string>(17, "Reserved - do not use"), new KeyValuePair<uint, string>(18, "Reserved - do not use"),new KeyValuePair<uint, string>(19, "Reserved - do not use"),
                                                                                                          new KeyValuePair<uint, string>(20, "Reserved - do not use"), new KeyValuePair<uint, string>(21, "Reserved - do not use"), new KeyValuePair<uint, string>(22, "Reserved - do not use"),new KeyValuePair<uint, string>(23, "Reserved - do not use"),
                                                                                                          new KeyValuePair<uint, string>(24, "Reserved - do not use"), new KeyValuePair<uint, string>(25, "Reserved - do not use"), new KeyValuePair<uint, string>(26, "Reserved - do not use"),new KeyValuePair<uint, string>(27, "Reserved - do not use"),
                                                                                                          new KeyValuePair<uint, string>(28, "1.0x (nominal)"), new KeyValuePair<uint, string>(29, "1.0625x"), new KeyValuePair<uint, string>(30, "1.125x"),new KeyValuePair<uint, string>(31, "1.1875x") });
      // PLL_LOOP_BANDWIDTH_2 carries SD in bits 12..8 and MADI in bits 4..0, again for all models
      // and with the same 0 to 31 code table.
      new DebugRegistersView.SubRegister(Main_PLL_LOOP_BANDWIDTH_2, "CFG_PLL_LBW_SD", 12, 8, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Reserved - do not use"), new KeyValuePair<uint, string>(1, "0.0625x"), new KeyValuePair<uint, string>(2, "0.125x"), new KeyValuePair<uint, string>(3, "0.1875x"),
                                                                                                          new KeyValuePair<uint, string>(4, "0.25x"), new KeyValuePair<uint, string>(5, "0.3125x"), new KeyValuePair<uint, string>(6, "0.375x"),new KeyValuePair<uint, string>(7, "0.4375x"),
                                                                                                          new KeyValuePair<uint, string>(8, "0.5x"), new KeyValuePair<uint, string>(9, "0.5625x"), new KeyValuePair<uint, string>(10, "0.625x"),new KeyValuePair<uint, string>(11, "0.6875x"),
                                                                                                          new KeyValuePair<uint, string>(12, "0.75x"), new KeyValuePair<uint, string>(13, "0.8125x"), new KeyValuePair<uint, string>(14, "0.875x"),new KeyValuePair<uint, string>(15, "0.9375x"),
                                                                                                          new KeyValuePair<uint, string>(16, "Reserved - do not use"), new KeyValuePair<uint, string>(17, "Reserved - do not use"), new KeyValuePair<uint, string>(18, "Reserved - do not use"),new KeyValuePair<uint, string>(19, "Reserved - do not use"),
                                                                                                          new KeyValuePair<uint, string>(20, "Reserved - do not use"), new KeyValuePair<uint, string>(21, "Reserved - do not use"), new KeyValuePair<uint, string>(22, "Reserved - do not use"),new KeyValuePair<uint, string>(23, "Reserved - do not use"),
                                                                                                          new KeyValuePair<uint, string>(24, "Reserved - do not use"), new KeyValuePair<uint, string>(25, "Reserved - do not use"), new KeyValuePair<uint, string>(26, "Reserved - do not use"),new KeyValuePair<uint, string>(27, "Reserved - do not use"),
                                                                                                          new KeyValuePair<uint, string>(28, "1.0x (nominal)"), new KeyValuePair<uint, string>(29, "1.0625x"), new KeyValuePair<uint, string>(30, "1.125x"),new KeyValuePair<uint, string>(31, "1.1875x") });
      // The MADI field mirrors the SD field's layout in the lower half. Because this register is
      // unconditional, no null check is needed.
      new DebugRegistersView.SubRegister(Main_PLL_LOOP_BANDWIDTH_2, "CFG_PLL_LBW_MADI", 4, 0, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Reserved - do not use"), new KeyValuePair<uint, string>(1, "0.0625x"), new KeyValuePair<uint, string>(2, "0.125x"), new KeyValuePair<uint, string>(3, "0.1875x"),
                                                                                                          new KeyValuePair<uint, string>(4, "0.25x"), new KeyValuePair<uint, string>(5, "0.3125x"), new KeyValuePair<uint, string>(6, "0.375x"),new KeyValuePair<uint, string>(7, "0.4375x"),
                                                                                                          new KeyValuePair<uint, string>(8, "0.5x"), new KeyValuePair<uint, string>(9, "0.5625x"), new KeyValuePair<uint, string>(10, "0.625x"),new KeyValuePair<uint, string>(11, "0.6875x"),
                                                                                                          new KeyValuePair<uint, string>(12, "0.75x"), new KeyValuePair<uint, string>(13, "0.8125x"), new KeyValuePair<uint, string>(14, "0.875x"),new KeyValuePair<uint, string>(15, "0.9375x"),
                                                                                                          new KeyValuePair<uint, string>(16, "Reserved - do not use"), new KeyValuePair<uint, string>(17, "Reserved - do not use"), new KeyValuePair<uint, string>(18, "Reserved - do not use"),new KeyValuePair<uint, string>(19, "Reserved - do not use"),
                                                                                                          new KeyValuePair<uint, string>(20, "Reserved - do not use"), new KeyValuePair<uint, string>(21, "Reserved - do not use"), new KeyValuePair<uint, string>(22, "Reserved - do not use"),new KeyValuePair<uint, string>(23, "Reserved - do not use"),
                                                                                                          new KeyValuePair<uint, string>(24, "Reserved - do not use"), new KeyValuePair<uint, string>(25, "Reserved - do not use"), new KeyValuePair<uint, string>(26, "Reserved - do not use"),new KeyValuePair<uint, string>(27, "Reserved - do not use"),
                                                                                                          new KeyValuePair<uint, string>(28, "1.0x (nominal)"), new KeyValuePair<uint, string>(29, "1.0625x"), new KeyValuePair<uint, string>(30, "1.125x"),new KeyValuePair<uint, string>(31, "1.1875x") });
      // Guarded by the same Model == 12150 test that created PLL_LOOP_BANDWIDTH_3, so the null
      // local is never used. The 10G field takes only bits 4..0.
      if (Model == 12150)
      {
        new DebugRegistersView.SubRegister(Main_PLL_LOOP_BANDWIDTH_3, "CFG_PLL_LBW_10G", 4, 0, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Reserved - do not use"), new KeyValuePair<uint, string>(1, "0.0625x"), new KeyValuePair<uint, string>(2, "0.125x"), new KeyValuePair<uint, string>(3, "0.1875x"),
                                                                                                           new KeyValuePair<uint, string>(4, "0.25x"), new KeyValuePair<uint, string>(5, "0.3125x"), new KeyValuePair<uint, string>(6, "0.375x"),new KeyValuePair<uint, string>(7, "0.4375x"),
                                                                                                           new KeyValuePair<uint, string>(8, "0.5x"), new KeyValuePair<uint, string>(9, "0.5625x"), new KeyValuePair<uint, string>(10, "0.625x"),new KeyValuePair<uint, string>(11, "0.6875x"),
                                                                                                           new KeyValuePair<uint, string>(12, "0.75x"), new KeyValuePair<uint, string>(13, "0.8125x"), new KeyValuePair<uint, string>(14, "0.875x"),new KeyValuePair<uint, string>(15, "0.9375x"),
                                                                                                           new KeyValuePair<uint, string>(16, "Reserved - do not use"), new KeyValuePair<uint, string>(17, "Reserved - do not use"), new KeyValuePair<uint, string>(18, "Reserved - do not use"),new KeyValuePair<uint, string>(19, "Reserved - do not use"),
                                                                                                           new KeyValuePair<uint, string>(20, "Reserved - do not use"), new KeyValuePair<uint, string>(21, "Reserved - do not use"), new KeyValuePair<uint, string>(22, "Reserved - do not use"),new KeyValuePair<uint, string>(23, "Reserved - do not use"),
                                                                                                           new KeyValuePair<uint, string>(24, "Reserved - do not use"), new KeyValuePair<uint, string>(25, "Reserved - do not use"), new KeyValuePair<uint, string>(26, "Reserved - do not use"),new KeyValuePair<uint, string>(27, "Reserved - do not use"),
                                                                                                           new KeyValuePair<uint, string>(28, "1.0x (nominal)"), new KeyValuePair<uint, string>(29, "1.0625x"), new KeyValuePair<uint, string>(30, "1.125x"),new KeyValuePair<uint, string>(31, "1.1875x") });
      }

      // Bit 8 of each GPIO register sets direction: 0 labels the pin as a tri-stated input and 1
      // as an output. These four fields exist for every model.
      new DebugRegistersView.SubRegister(Main_GPIO0_CFG, "CFG_GPIO0_OUTPUT_ENA", 8, 8, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "input (tri-stated / high-impedance)"), new KeyValuePair<uint, string>(1, "output") });
      new DebugRegistersView.SubRegister(Main_GPIO1_CFG, "CFG_GPIO1_OUTPUT_ENA", 8, 8, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "input (tri-stated / high-impedance)"), new KeyValuePair<uint, string>(1, "output") });
      new DebugRegistersView.SubRegister(Main_GPIO2_CFG, "CFG_GPIO2_OUTPUT_ENA", 8, 8, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "input (tri-stated / high-impedance)"), new KeyValuePair<uint, string>(1, "output") });
      new DebugRegistersView.SubRegister(Main_GPIO3_CFG, "CFG_GPIO3_OUTPUT_ENA", 8, 8, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "input (tri-stated / high-impedance)"), new KeyValuePair<uint, string>(1, "output") });

      // Bits 7..0 select the GPIO function. An eight-bit range is needed because the codes jump
      // from 0..2 to 0x80 and up. This first group gives all four GPIOs the same list; the labels
      // pair an output meaning with an optional input meaning for each code.
      if ((Model == 3241) || (Model == 12241) || (Model == 12341))
      {
        new DebugRegistersView.SubRegister(Main_GPIO0_CFG, "CFG_GPIO0_FUNCTION", 7, 0, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "output: fixed low"), new KeyValuePair<uint, string>(1, "output: fixed high"), new KeyValuePair<uint, string>(2, "output: PLL lock status"),
                                                                                                               new KeyValuePair<uint, string>(0x80, "output: LOS"),
                                                                                                               new KeyValuePair<uint, string>(0x81, "output: Carrier Detect / input: DDO0 disable control"),
                                                                                                               new KeyValuePair<uint, string>(0x82, "output: Sleep Status / input: DDO1 disable control"),
                                                                                                               new KeyValuePair<uint, string>(0x83, "output: SD rate"),
                                                                                                               new KeyValuePair<uint, string>(0x84, "output: RateDetected[0] / input: Cable Equalizer Bypass"),
                                                                                                               new KeyValuePair<uint, string>(0x85, "output: RateDetected[1] / input: Retimer Bypass"),
                                                                                                               new KeyValuePair<uint, string>(0x86, "output: RateDetected[2] / input: Sleep control") });
        // GPIO1 gets a list identical to GPIO0's for this group. Each SubRegister receives its own
        // List instance, so changing one entry later would not affect the others.
        new DebugRegistersView.SubRegister(Main_GPIO1_CFG, "CFG_GPIO1_FUNCTION", 7, 0, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "output: fixed low"), new KeyValuePair<uint, string>(1, "output: fixed high"), new KeyValuePair<uint, string>(2, "output: PLL lock status"),
                                                                                                               new KeyValuePair<uint, string>(0x80, "output: LOS"),
                                                                                                               new KeyValuePair<uint, string>(0x81, "output: Carrier Detect / input: DDO0 disable control"),
                                                                                                               new KeyValuePair<uint, string>(0x82, "output: Sleep Status / input: DDO1 disable control"),
                                                                                                               new KeyValuePair<uint, string>(0x83, "output: SD rate"),
                                                                                                               new KeyValuePair<uint, string>(0x84, "output: RateDetected[0] / input: Cable Equalizer Bypass"),
                                                                                                               new KeyValuePair<uint, string>(0x85, "output: RateDetected[1] / input: Retimer Bypass"),
                                                                                                               new KeyValuePair<uint, string>(0x86, "output: RateDetected[2] / input: Sleep control") });
        // GPIO2 uses the same eight-bit function field and the same list as the other pins in the
        // {3241, 12241, 12341} group.
        new DebugRegistersView.SubRegister(Main_GPIO2_CFG, "CFG_GPIO2_FUNCTION", 7, 0, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "output: fixed low"), new KeyValuePair<uint, string>(1, "output: fixed high"), new KeyValuePair<uint, string>(2, "output: PLL lock status"),
                                                                                                               new KeyValuePair<uint, string>(0x80, "output: LOS"),
                                                                                                               new KeyValuePair<uint, string>(0x81, "output: Carrier Detect / input: DDO0 disable control"),
                                                                                                               new KeyValuePair<uint, string>(0x82, "output: Sleep Status / input: DDO1 disable control"),
                                                                                                               new KeyValuePair<uint, string>(0x83, "output: SD rate"),
                                                                                                               new KeyValuePair<uint, string>(0x84, "output: RateDetected[0] / input: Cable Equalizer Bypass"),
                                                                                                               new KeyValuePair<uint, string>(0x85, "output: RateDetected[1] / input: Retimer Bypass"),
                                                                                                               new KeyValuePair<uint, string>(0x86, "output: RateDetected[2] / input: Sleep control") });
        // GPIO3 completes the group. All four lists end at 0x86, so codes 0x87 and 0x88 are
        // labelled only for 12150.
        new DebugRegistersView.SubRegister(Main_GPIO3_CFG, "CFG_GPIO3_FUNCTION", 7, 0, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "output: fixed low"), new KeyValuePair<uint, string>(1, "output: fixed high"), new KeyValuePair<uint, string>(2, "output: PLL lock status"),
                                                                                                               new KeyValuePair<uint, string>(0x80, "output: LOS"),
                                                                                                               new KeyValuePair<uint, string>(0x81, "output: Carrier Detect / input: DDO0 disable control"),
                                                                                                               new KeyValuePair<uint, string>(0x82, "output: Sleep Status / input: DDO1 disable control"),
                                                                                                               new KeyValuePair<uint, string>(0x83, "output: SD rate"),
                                                                                                               new KeyValuePair<uint, string>(0x84, "output: RateDetected[0] / input: Cable Equalizer Bypass"),
                                                                                                               new KeyValuePair<uint, string>(0x85, "output: RateDetected[1] / input: Retimer Bypass"),
                                                                                                               new KeyValuePair<uint, string>(0x86, "output: RateDetected[2] / input: Sleep control") });
      }
      else if ((Model == 3281) || (Model == 12281))
      {
        // For 3281 and 12281, GPIO0 differs from GPIO1..3. Its 0x81 and 0x82 labels name SDO0/SDO1
        // disable control instead of DDO, and 0x84 is output-only without the cable-equalizer
        // bypass input.
        new DebugRegistersView.SubRegister(Main_GPIO0_CFG, "CFG_GPIO0_FUNCTION", 7, 0, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "output: fixed low"), new KeyValuePair<uint, string>(1, "output: fixed high"), new KeyValuePair<uint, string>(2, "output: PLL lock status"),
                                                                                                               new KeyValuePair<uint, string>(0x80, "output: LOS"),
                                                                                                               new KeyValuePair<uint, string>(0x81, "output: Carrier Detect / input: SDO0 disable control"),
                                                                                                               new KeyValuePair<uint, string>(0x82, "output: Sleep Status / input: SDO1 disable control"),
                                                                                                               new KeyValuePair<uint, string>(0x83, "output: SD rate"),
                                                                                                               new KeyValuePair<uint, string>(0x84, "output: RateDetected[0]"),
                                                                                                               new KeyValuePair<uint, string>(0x85, "output: RateDetected[1] / input: Retimer Bypass"),
                                                                                                               new KeyValuePair<uint, string>(0x86, "output: RateDetected[2] / input: Sleep control") });
        // GPIO1 to GPIO3 for 3281 and 12281 use the same labels as the {3241, 12241, 12341} group,
        // including the DDO names and the 0x84 bypass input.
        new DebugRegistersView.SubRegister(Main_GPIO1_CFG, "CFG_GPIO1_FUNCTION", 7, 0, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "output: fixed low"), new KeyValuePair<uint, string>(1, "output: fixed high"), new KeyValuePair<uint, string>(2, "output: PLL lock status"),
                                                                                                               new KeyValuePair<uint, string>(0x80, "output: LOS"),
                                                                                                               new KeyValuePair<uint, string>(0x81, "output: Carrier Detect / input: DDO0 disable control"),
                                                                                                               new KeyValuePair<uint, string>(0x82, "output: Sleep Status / input: DDO1 disable control"),
                                                                                                               new KeyValuePair<uint, string>(0x83, "output: SD rate"),
                                                                                                               new KeyValuePair<uint, string>(0x84, "output: RateDetected[0] / input: Cable Equalizer Bypass"),
                                                                                                               new KeyValuePair<uint, string>(0x85, "output: RateDetected[1] / input: Retimer Bypass"),
                                                                                                               new KeyValuePair<uint, string>(0x86, "output: RateDetected[2] / input: Sleep control") });
        // Same eight-bit function list as GPIO1 for this pair of models.
        new DebugRegistersView.SubRegister(Main_GPIO2_CFG, "CFG_GPIO2_FUNCTION", 7, 0, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "output: fixed low"), new KeyValuePair<uint, string>(1, "output: fixed high"), new KeyValuePair<uint, string>(2, "output: PLL lock status"),
                                                                                                               new KeyValuePair<uint, string>(0x80, "output: LOS"),
                                                                                                               new KeyValuePair<uint, string>(0x81, "output: Carrier Detect / input: DDO0 disable control"),
                                                                                                               new KeyValuePair<uint, string>(0x82, "output: Sleep Status / input: DDO1 disable control"),
                                                                                                               new KeyValuePair<uint, string>(0x83, "output: SD rate"),
                                                                                                               new KeyValuePair<uint, string>(0x84, "output: RateDetected[0] / input: Cable Equalizer Bypass"),
                                                                                                               new KeyValuePair<uint, string>(0x85, "output: RateDetected[1] / input: Retimer Bypass"),
                                                                                                               new KeyValuePair<uint, string>(0x86, "output: RateDetected[2] / input: Sleep control") });
        // GPIO3 for 3281/12281. As with the other pins, the list covers codes 0..2 and 0x80..0x86
        // only.
        new DebugRegistersView.SubRegister(Main_GPIO3_CFG, "CFG_GPIO3_FUNCTION", 7, 0, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "output: fixed low"), new KeyValuePair<uint, string>(1, "output: fixed high"), new KeyValuePair<uint, string>(2, "output: PLL lock status"),
                                                                                                               new KeyValuePair<uint, string>(0x80, "output: LOS"),
                                                                                                               new KeyValuePair<uint, string>(0x81, "output: Carrier Detect / input: DDO0 disable control"),
                                                                                                               new KeyValuePair<uint, string>(0x82, "output: Sleep Status / input: DDO1 disable control"),
                                                                                                               new KeyValuePair<uint, string>(0x83, "output: SD rate"),
                                                                                                               new KeyValuePair<uint, string>(0x84, "output: RateDetected[0] / input: Cable Equalizer Bypass"),
                                                                                                               new KeyValuePair<uint, string>(0x85, "output: RateDetected[1] / input: Retimer Bypass"),
                                                                                                               new KeyValuePair<uint, string>(0x86, "output: RateDetected[2] / input: Sleep control") });
      }
      else if (Model == 12150)
      {
        // For 12150, GPIO0 has the SDO-style labels like 3281's GPIO0, plus two input-only codes:
        // 0x87 for input select and 0x88 for the input-select strobe. These line up with
        // CTRL_INPUT_SEL_MODE's pin and strobed modes.
        new DebugRegistersView.SubRegister(Main_GPIO0_CFG, "CFG_GPIO0_FUNCTION", 7, 0, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "output: fixed low"), new KeyValuePair<uint, string>(1, "output: fixed high"), new KeyValuePair<uint, string>(2, "output: PLL lock status"),
                                                                                                               new KeyValuePair<uint, string>(0x80, "output: LOS"),
                                                                                                               new KeyValuePair<uint, string>(0x81, "output: Carrier Detect / input: SDO0 disable control"),
                                                                                                               new KeyValuePair<uint, string>(0x82, "output: Sleep Status / input: SDO1 disable control"),
                                                                                                               new KeyValuePair<uint, string>(0x83, "output: SD rate"),
                                                                                                               new KeyValuePair<uint, string>(0x84, "output: RateDetected[0]"),
                                                                                                               new KeyValuePair<uint, string>(0x85, "output: RateDetected[1] / input: Retimer Bypass"),
                                                                                                               new KeyValuePair<uint, string>(0x86, "output: RateDetected[2] / input: Sleep control"),
                                                                                                               new KeyValuePair<uint, string>(0x87, "input: Input Select (DDI1, DDO0)"),
                                                                                                               new KeyValuePair<uint, string>(0x88, "input: Input Select Strobe") });
        // 12150's GPIO1..3 lists match the {3241, 12241, 12341} lists exactly. Only GPIO0 carries
        // the extra input-select codes.
        new DebugRegistersView.SubRegister(Main_GPIO1_CFG, "CFG_GPIO1_FUNCTION", 7, 0, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "output: fixed low"), new KeyValuePair<uint, string>(1, "output: fixed high"), new KeyValuePair<uint, string>(2, "output: PLL lock status"),
                                                                                                               new KeyValuePair<uint, string>(0x80, "output: LOS"),
                                                                                                               new KeyValuePair<uint, string>(0x81, "output: Carrier Detect / input: DDO0 disable control"),
                                                                                                               new KeyValuePair<uint, string>(0x82, "output: Sleep Status / input: DDO1 disable control"),
                                                                                                               new KeyValuePair<uint, string>(0x83, "output: SD rate"),
                                                                                                               new KeyValuePair<uint, string>(0x84, "output: RateDetected[0] / input: Cable Equalizer Bypass"),
                                                                                                               new KeyValuePair<uint, string>(0x85, "output: RateDetected[1] / input: Retimer Bypass"),
                                                                                                               new KeyValuePair<uint, string>(0x86, "output: RateDetected[2] / input: Sleep control") });
        // Same list as GPIO1 for 12150.
        new DebugRegistersView.SubRegister(Main_GPIO2_CFG, "CFG_GPIO2_FUNCTION", 7, 0, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "output: fixed low"), new KeyValuePair<uint, string>(1, "output: fixed high"), new KeyValuePair<uint, string>(2, "output: PLL lock status"),
                                                                                                               new KeyValuePair<uint, string>(0x80, "output: LOS"),
                                                                                                               new KeyValuePair<uint, string>(0x81, "output: Carrier Detect / input: DDO0 disable control"),
                                                                                                               new KeyValuePair<uint, string>(0x82, "output: Sleep Status / input: DDO1 disable control"),
                                                                                                               new KeyValuePair<uint, string>(0x83, "output: SD rate"),
                                                                                                               new KeyValuePair<uint, string>(0x84, "output: RateDetected[0] / input: Cable Equalizer Bypass"),
                                                                                                               new KeyValuePair<uint, string>(0x85, "output: RateDetected[1] / input: Retimer Bypass"),
                                                                                                               new KeyValuePair<uint, string>(0x86, "output: RateDetected[2] / input: Sleep control") });
        // GPIO3 for 12150. An unrecognised model falls through all three branches and gets no
        // function field on any GPIO.
        new DebugRegistersView.SubRegister(Main_GPIO3_CFG, "CFG_GPIO3_FUNCTION", 7, 0, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "output: fixed low"), new KeyValuePair<uint, string>(1, "output: fixed high"), new KeyValuePair<uint, string>(2, "output: PLL lock status"),
                                                                                                               new KeyValuePair<uint, string>(0x80, "output: LOS"),
                                                                                                               new KeyValuePair<uint, string>(0x81, "output: Carrier Detect / input: DDO0 disable control"),
                                                                                                               new KeyValuePair<uint, string>(0x82, "output: Sleep Status / input: DDO1 disable control"),
                                                                                                               new KeyValuePair<uint, string>(0x83, "output: SD rate"),
                                                                                                               new KeyValuePair<uint, string>(0x84, "output: RateDetected[0] / input: Cable Equalizer Bypass"),
                                                                                                               new KeyValuePair<uint, string>(0x85, "output: RateDetected[1] / input: Retimer Bypass"),
                                                                                                               new KeyValuePair<uint, string>(0x86, "output: RateDetected[2] / input: Sleep control") });
      }
      // INPUT_SELECT_CTRL exists only for 12150. Bits 9..7 are power-down controls, 2..1 choose
      // how the input is selected, and bit 0 is the selection itself.
      if (Model == 12150)
      {
        new DebugRegistersView.SubRegister(Main_INPUT_SELECT_CTRL, "CTRL_STANDBY_CD_POWERDOWN", 9, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_INPUT_SELECT_CTRL, "CTRL_MANUAL_STANDBY_INPUT_POWERDOWN", 8, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_INPUT_SELECT_CTRL, "CTRL_AUTO_STANDBY_INPUT_POWERDOWN", 7, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        // A two-bit mode: 0 is pin mode, 1 and 3 are host-interface modes (3 is strobed), and 2 is
        // reserved.
        new DebugRegistersView.SubRegister(Main_INPUT_SELECT_CTRL, "CTRL_INPUT_SEL_MODE", 2, 1, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "pin mode"), new KeyValuePair<uint, string>(1, "HICM (Host Interface Control Mode)"), new KeyValuePair<uint, string>(2, "Reserved - do not use"), new KeyValuePair<uint, string>(3, "HICM (Strobed)") });
        // Code 0 selects DDI1 and code 1 selects DDI0, which is inverted relative to the input
        // numbers. STAT_ACTIVE_INPUT in CURRENT_STATUS_0 uses the same 0 = DDI1, 1 = DDI0 mapping,
        // so the two fields can be compared directly.
        new DebugRegistersView.SubRegister(Main_INPUT_SELECT_CTRL, "CTRL_INPUT_SEL", 0, 0, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Select DDI1"), new KeyValuePair<uint, string>(1, "Select DDI0") });
      }
      // All registers used in this block were created under the same three-model test, so widening
      // the group here without widening the creation test would pass null registers to
      // SubRegister.
      if ((Model == 3241) || (Model == 12241) || (Model == 12341))
      {
        new DebugRegistersView.SubRegister(Main_CARR_DET_CFG, "CFG_SEC_CD_INCL_CLI_SQUELCH", 0, 0, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Ignore CLI squelch"), new KeyValuePair<uint, string>(1, "Take into account CLI squelch") });
        // The squelch threshold (bits 14..8) and hysteresis (bits 6..0) are each seven bits,
        // giving 0 to 127. Bits 15 and 7 carry no field.
        new DebugRegistersView.SubRegister(Main_SQUELCH_PARAMETERS, "CFG_CLI_SQUELCH_THRESHOLD", 14, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_SQUELCH_PARAMETERS, "CFG_CLI_SQUELCH_HYSTERESIS", 6, 0, DebugRegistersView.eProtection.RW);

        // Manual and automatic cable-equalizer bypass share the low two bits. STAT_CEQ_BYPASS in
        // CURRENT_STATUS_1 is the read-only flag for the same group.
        new DebugRegistersView.SubRegister(Main_CABLE_EQ_BYPASS_MODE, "CTRL_CEQ_MANUAL_BYPASS", 1, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_CABLE_EQ_BYPASS_MODE, "CTRL_CEQ_AUTO_BYPASS", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        // The launch-swing compensation field is seven bits (6..0) wide and has no label list, so
        // it is shown as a raw number.
        new DebugRegistersView.SubRegister(Main_INPUT_LAUNCH_SWING_CFG, "CFG_CEQ_INPUT_LAUNCH_SWING_COMP", 6, 0, DebugRegistersView.eProtection.RW);
        // The sample window is eight bits (7..0). The deassert and assert counts that follow are
        // ten bits (9..0), so they range 0 to 1023.
        new DebugRegistersView.SubRegister(Main_CD_FILTER_DELAYS_0, "CFG_CD_FILTER_SAMPLE_WIN", 7, 0, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_CD_FILTER_DELAYS_1, "CFG_CD_FILTER_DEASSERT_CNT", 9, 0, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_CD_FILTER_DELAYS_2, "CFG_CD_FILTER_ASSERT_CNT", 9, 0, DebugRegistersView.eProtection.RW);
      }
      // 12150-only input fields: INPUT_SWING_MODE is a full 16-bit field, and TREQ1 boost takes
      // bits 4..1 (four bits, 0 to 15), matching the TREQ0 boost layout.
      if (Model == 12150)
      {
        new DebugRegistersView.SubRegister(Main_INPUT_SWING_MODE, "SWING_MODE", 15, 0, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_TREQ1_INPUT_BOOST, "CFG_TREQ1_BOOST", 4, 1, DebugRegistersView.eProtection.RW);
      }
      // TREQ0 boost bits 4..1 for the three models that have TREQ0_INPUT_BOOST. The test is copied
      // from that register's creation.
      if ((Model == 3281) || (Model == 12150) || (Model == 12281))
      {
        new DebugRegistersView.SubRegister(Main_TREQ0_INPUT_BOOST, "CFG_TREQ0_BOOST", 4, 1, DebugRegistersView.eProtection.RW);
      }
      // A subset of the TREQ0 models. Bit 0 of the boost register is free beside bits 4..1, and
      // the hysteresis register splits into two four-bit thresholds, 7..4 for assert and 3..0 for
      // deassert.
      if ((Model == 3281) || (Model == 12281))
      {
        new DebugRegistersView.SubRegister(Main_TREQ0_INPUT_BOOST, "CFG_TREQ0_CD_BOOST", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_TREQ0_CD_HYSTERESIS, "CFG_TREQ0_CD_ASSERT_THRESH", 7, 4, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_TREQ0_CD_HYSTERESIS, "CFG_TREQ0_CD_DEASSERT_THRESH", 3, 0, DebugRegistersView.eProtection.RW);
      }
      // Output-parameter layout used for every rate group. Registers _0 and _2 hold pre-emphasis
      // width (12..8), a power-down bit (6) and amplitude (5..0); _1 and _3 hold driver swing
      // (13..8). Output 1 uses _0/_1 and output 0 uses _2/_3, so for SD 0x28 configures output 1
      // and 0x2a output 0.
      if ((Model == 3241) || (Model == 12150) || (Model == 12241) || (Model == 12341))
      {
        // Pre-emphasis width is five bits (12..8) and amplitude six bits (5..0). They are
        // separated by the single power-down bit 6, and bit 7 has no field.
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_SD_0, "CFG_OUTPUT1_TD_SD_PREEMPH_WIDTH", 12, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_SD_0, "CFG_OUTPUT1_TD_SD_PREEMPH_PWRDWN", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_SD_0, "CFG_OUTPUT1_TD_SD_PREEMPH_AMPL", 5, 0, DebugRegistersView.eProtection.RW);
        // Driver swing is six bits (13..8) alone in its register. The _1 and _3 registers carry
        // nothing in their lower byte.
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_SD_1, "CFG_OUTPUT1_TD_SD_DRIVER_SWING", 13, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_SD_2, "CFG_OUTPUT0_TD_SD_PREEMPH_WIDTH", 12, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_SD_2, "CFG_OUTPUT0_TD_SD_PREEMPH_PWRDWN", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_SD_2, "CFG_OUTPUT0_TD_SD_PREEMPH_AMPL", 5, 0, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_SD_3, "CFG_OUTPUT0_TD_SD_DRIVER_SWING", 13, 8, DebugRegistersView.eProtection.RW);
        // The HD group at 0x2c to 0x2f repeats the SD layout exactly, with only the display names
        // changed.
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_HD_0, "CFG_OUTPUT1_TD_HD_PREEMPH_WIDTH", 12, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_HD_0, "CFG_OUTPUT1_TD_HD_PREEMPH_PWRDWN", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_HD_0, "CFG_OUTPUT1_TD_HD_PREEMPH_AMPL", 5, 0, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_HD_1, "CFG_OUTPUT1_TD_HD_DRIVER_SWING", 13, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_HD_2, "CFG_OUTPUT0_TD_HD_PREEMPH_WIDTH", 12, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_HD_2, "CFG_OUTPUT0_TD_HD_PREEMPH_PWRDWN", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_HD_2, "CFG_OUTPUT0_TD_HD_PREEMPH_AMPL", 5, 0, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_HD_3, "CFG_OUTPUT0_TD_HD_DRIVER_SWING", 13, 8, DebugRegistersView.eProtection.RW);
      }
      else if ((Model == 3281) || (Model == 12281))
      {
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_SD_0, "CFG_OUTPUT1_CD_SD_PREEMPH_WIDTH", 12, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_SD_0, "CFG_OUTPUT1_CD_SD_PREEMPH_PWRDWN", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_SD_0, "CFG_OUTPUT1_CD_SD_PREEMPH_AMPL", 5, 0, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_SD_1, "CFG_OUTPUT1_CD_SD_DRIVER_SWING", 13, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_SD_2, "CFG_OUTPUT0_CD_SD_PREEMPH_WIDTH", 12, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_SD_2, "CFG_OUTPUT0_CD_SD_PREEMPH_PWRDWN", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_SD_2, "CFG_OUTPUT0_CD_SD_PREEMPH_AMPL", 5, 0, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_SD_3, "CFG_OUTPUT0_CD_SD_DRIVER_SWING", 13, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_HD_0, "CFG_OUTPUT1_CD_HD_PREEMPH_WIDTH", 12, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_HD_0, "CFG_OUTPUT1_CD_HD_PREEMPH_PWRDWN", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_HD_0, "CFG_OUTPUT1_CD_HD_PREEMPH_AMPL", 5, 0, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_HD_1, "CFG_OUTPUT1_CD_HD_DRIVER_SWING", 13, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_HD_2, "CFG_OUTPUT0_CD_HD_PREEMPH_WIDTH", 12, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_HD_2, "CFG_OUTPUT0_CD_HD_PREEMPH_PWRDWN", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_HD_2, "CFG_OUTPUT0_CD_HD_PREEMPH_AMPL", 5, 0, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_HD_3, "CFG_OUTPUT0_CD_HD_DRIVER_SWING", 13, 8, DebugRegistersView.eProtection.RW);
      }
      // The 0x30 to 0x33 sub-fields follow the same three-way test as their creation: TD_3G for
      // four models, BYPASS for 3281 and UHD for 12281.
      if ((Model == 3241) || (Model == 12150) || (Model == 12241) || (Model == 12341))
      {
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_3G_0, "CFG_OUTPUT1_TD_3G_PREEMPH_WIDTH", 12, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_3G_0, "CFG_OUTPUT1_TD_3G_PREEMPH_PWRDWN", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_3G_0, "CFG_OUTPUT1_TD_3G_PREEMPH_AMPL", 5, 0, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_3G_1, "CFG_OUTPUT1_TD_3G_DRIVER_SWING", 13, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_3G_2, "CFG_OUTPUT0_TD_3G_PREEMPH_WIDTH", 12, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_3G_2, "CFG_OUTPUT0_TD_3G_PREEMPH_PWRDWN", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_3G_2, "CFG_OUTPUT0_TD_3G_PREEMPH_AMPL", 5, 0, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_3G_3, "CFG_OUTPUT0_TD_3G_DRIVER_SWING", 13, 8, DebugRegistersView.eProtection.RW);
      }
      else if (Model == 3281)
      {
        // 3281's bypass fields sit on the registers at 0x30 to 0x33. 3241's bypass fields, added
        // later, use the same locals but at 0x38 to 0x3b.
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_BYPASS_0, "CFG_OUTPUT1_TD_BYPASS_PREEMPH_WIDTH", 12, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_BYPASS_0, "CFG_OUTPUT1_TD_BYPASS_PREEMPH_PWRDWN", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_BYPASS_0, "CFG_OUTPUT1_TD_BYPASS_PREEMPH_AMPL", 5, 0, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_BYPASS_1, "CFG_OUTPUT1_TD_BYPASS_DRIVER_SWING", 13, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_BYPASS_2, "CFG_OUTPUT0_TD_BYPASS_PREEMPH_WIDTH", 12, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_BYPASS_2, "CFG_OUTPUT0_TD_BYPASS_PREEMPH_PWRDWN", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_BYPASS_2, "CFG_OUTPUT0_TD_BYPASS_PREEMPH_AMPL", 5, 0, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_BYPASS_3, "CFG_OUTPUT0_TD_BYPASS_DRIVER_SWING", 13, 8, DebugRegistersView.eProtection.RW);
      }
      else if (Model == 12281)
      {
        // 12281's UHD group reuses the common output-parameter layout at 0x30 to 0x33.
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_UHD_0, "CFG_OUTPUT1_TD_UHD_PREEMPH_WIDTH", 12, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_UHD_0, "CFG_OUTPUT1_TD_UHD_PREEMPH_PWRDWN", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_UHD_0, "CFG_OUTPUT1_TD_UHD_PREEMPH_AMPL", 5, 0, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_UHD_1, "CFG_OUTPUT1_TD_UHD_DRIVER_SWING", 13, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_UHD_2, "CFG_OUTPUT0_TD_UHD_PREEMPH_WIDTH", 12, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_UHD_2, "CFG_OUTPUT0_TD_UHD_PREEMPH_PWRDWN", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_UHD_2, "CFG_OUTPUT0_TD_UHD_PREEMPH_AMPL", 5, 0, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_UHD_3, "CFG_OUTPUT0_TD_UHD_DRIVER_SWING", 13, 8, DebugRegistersView.eProtection.RW);
      }
      // The 6G and 12G groups use the same test as their creation. That is eight registers, each
      // group laid out like the SD group, 6G at 0x34 to 0x37 and 12G at 0x38 to 0x3b.
      if ((Model == 12150) || (Model == 12241) || (Model == 12341))
      {
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_6G_0, "CFG_OUTPUT1_TD_6G_PREEMPH_WIDTH", 12, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_6G_0, "CFG_OUTPUT1_TD_6G_PREEMPH_PWRDWN", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_6G_0, "CFG_OUTPUT1_TD_6G_PREEMPH_AMPL", 5, 0, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_6G_1, "CFG_OUTPUT1_TD_6G_DRIVER_SWING", 13, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_6G_2, "CFG_OUTPUT0_TD_6G_PREEMPH_WIDTH", 12, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_6G_2, "CFG_OUTPUT0_TD_6G_PREEMPH_PWRDWN", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_6G_2, "CFG_OUTPUT0_TD_6G_PREEMPH_AMPL", 5, 0, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_6G_3, "CFG_OUTPUT0_TD_6G_DRIVER_SWING", 13, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_12G_0, "CFG_OUTPUT1_TD_12G_PREEMPH_WIDTH", 12, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_12G_0, "CFG_OUTPUT1_TD_12G_PREEMPH_PWRDWN", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_12G_0, "CFG_OUTPUT1_TD_12G_PREEMPH_AMPL", 5, 0, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_12G_1, "CFG_OUTPUT1_TD_12G_DRIVER_SWING", 13, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_12G_2, "CFG_OUTPUT0_TD_12G_PREEMPH_WIDTH", 12, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_12G_2, "CFG_OUTPUT0_TD_12G_PREEMPH_PWRDWN", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_12G_2, "CFG_OUTPUT0_TD_12G_PREEMPH_AMPL", 5, 0, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_12G_3, "CFG_OUTPUT0_TD_12G_DRIVER_SWING", 13, 8, DebugRegistersView.eProtection.RW);
      }
      // Only 3241 reaches this block. The BYPASS locals it uses were assigned at 0x38 to 0x3b for
      // this model, so the same layout lands four registers later than for 3281.
      if (Model == 3241)
      {
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_BYPASS_0, "CFG_OUTPUT1_TD_BYPASS_PREEMPH_WIDTH", 12, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_BYPASS_0, "CFG_OUTPUT1_TD_BYPASS_PREEMPH_PWRDWN", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_BYPASS_0, "CFG_OUTPUT1_TD_BYPASS_PREEMPH_AMPL", 5, 0, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_BYPASS_1, "CFG_OUTPUT1_TD_BYPASS_DRIVER_SWING", 13, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_BYPASS_2, "CFG_OUTPUT0_TD_BYPASS_PREEMPH_WIDTH", 12, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_BYPASS_2, "CFG_OUTPUT0_TD_BYPASS_PREEMPH_PWRDWN", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_BYPASS_2, "CFG_OUTPUT0_TD_BYPASS_PREEMPH_AMPL", 5, 0, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OUTPUT_PARAM_BYPASS_3, "CFG_OUTPUT0_TD_BYPASS_DRIVER_SWING", 13, 8, DebugRegistersView.eProtection.RW);
      }
      // Mute driver swing uses the same six-bit 13..8 position as the other swing fields. The two
      // registers exist only for these four models.
      if ((Model == 3241) || (Model == 12150) || (Model == 12241) || (Model == 12341))
      {
        new DebugRegistersView.SubRegister(Main_OP_SWING_MUTE1, "CFG_OUTPUT1_MUTE_DRIVER_SWING", 13, 8, DebugRegistersView.eProtection.RW);
        new DebugRegistersView.SubRegister(Main_OP_SWING_MUTE0, "CFG_OUTPUT0_MUTE_DRIVER_SWING", 13, 8, DebugRegistersView.eProtection.RW);
      }
      // OUTPUT_SIG_SELECT puts output 0 on the higher bit of each pair: invert on bits 3 (output
      // 0) and 2 (output 1), signal source on bits 1 (output 0) and 0 (output 1). This is the
      // reverse of the output-1-high order used in most other registers here.
      new DebugRegistersView.SubRegister(Main_OUTPUT_INVERT_AND_TERMINATION, "CTRL_OUTPUT0_DATA_INVERT", 3, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_OUTPUT_INVERT_AND_TERMINATION, "CTRL_OUTPUT1_DATA_INVERT", 2, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      // Each output's one-bit source selector chooses between normal data (0) and the PRBS
      // generator (1). This pairs with the generator settings in PRBS_GEN_CTRL further down.
      new DebugRegistersView.SubRegister(Main_OUTPUT_INVERT_AND_TERMINATION, "CTRL_OUTPUT0_SIGNAL_SEL", 1, 1, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Data"), new KeyValuePair<uint, string>(1, "PRBS generator") });
      new DebugRegistersView.SubRegister(Main_OUTPUT_INVERT_AND_TERMINATION, "CTRL_OUTPUT1_SIGNAL_SEL", 0, 0, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Data"), new KeyValuePair<uint, string>(1, "PRBS generator") });
      // CONTROL_OUTPUT_MUTE has six bits: 5 and 4 are auto-mute during rate search for outputs 1
      // and 0, and 3..0 alternate manual and automatic mute, output 1 above output 0.
      new DebugRegistersView.SubRegister(Main_OUTPUT_ENABLE_AUTO_MUTE, "CTRL_OUTPUT1_AUTO_MUTE_DURING_RATE_SEARCH", 5, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_OUTPUT_ENABLE_AUTO_MUTE, "CTRL_OUTPUT0_AUTO_MUTE_DURING_RATE_SEARCH", 4, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_OUTPUT_ENABLE_AUTO_MUTE, "CTRL_OUTPUT1_MANUAL_MUTE", 3, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_OUTPUT_ENABLE_AUTO_MUTE, "CTRL_OUTPUT1_AUTO_MUTE", 2, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_OUTPUT_ENABLE_AUTO_MUTE, "CTRL_OUTPUT0_MANUAL_MUTE", 1, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_OUTPUT_ENABLE_AUTO_MUTE, "CTRL_OUTPUT0_AUTO_MUTE", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      // CONTROL_OUTPUT_DISABLE mirrors the low four bits of the mute register with disable
      // controls: output 1 manual/auto on bits 3/2, output 0 on bits 1/0.
      new DebugRegistersView.SubRegister(Main_OUTPUT_ENABLE_AUTO_SLEEP, "CTRL_OUTPUT1_MANUAL_DISABLE", 3, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_OUTPUT_ENABLE_AUTO_SLEEP, "CTRL_OUTPUT1_AUTO_DISABLE", 2, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_OUTPUT_ENABLE_AUTO_SLEEP, "CTRL_OUTPUT0_MANUAL_DISABLE", 1, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_OUTPUT_ENABLE_AUTO_SLEEP, "CTRL_OUTPUT0_AUTO_DISABLE", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      // The layout of CONTROL_OUTPUT_SLEW depends on the model. The four "TD" models get a single
      // per-rate bit per output (12 and 4). 3281 and 12281 get a two-bit manual slew plus an auto
      // bit per output. Unrecognised models get no fields here.
      if ((Model == 3241) || (Model == 12150) || (Model == 12241) || (Model == 12341))
      {
        new DebugRegistersView.SubRegister(Main_OUTPUT_AUTO_MODE_CTRL, "CTRL_OUTPUT1_TRDR_PER_RATE", 12, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_OUTPUT_AUTO_MODE_CTRL, "CTRL_OUTPUT0_TRDR_PER_RATE", 4, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      }
      else if (Model == 3281)
      {
        // Manual slew is bits 10..9, two bits, but only codes 0 to 2 are labelled, so code 3 has
        // no entry. The 3281 list's third label is Bypass, while 12281's is 6G/12G.
        new DebugRegistersView.SubRegister(Main_OUTPUT_AUTO_MODE_CTRL, "CTRL_OUTPUT1_MANUAL_SLEW", 10, 9, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "SD/MADI slew"), new KeyValuePair<uint, string>(1, "HD/3G slew"), new KeyValuePair<uint, string>(2, "Bypass") });
        new DebugRegistersView.SubRegister(Main_OUTPUT_AUTO_MODE_CTRL, "CTRL_OUTPUT1_AUTO_SLEW", 8, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_OUTPUT_AUTO_MODE_CTRL, "CTRL_OUTPUT0_MANUAL_SLEW", 2, 1, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "SD/MADI slew"), new KeyValuePair<uint, string>(1, "HD/3G slew"), new KeyValuePair<uint, string>(2, "Bypass") });
        new DebugRegistersView.SubRegister(Main_OUTPUT_AUTO_MODE_CTRL, "CTRL_OUTPUT0_AUTO_SLEW", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      }
      else if (Model == 12281)
      {
        // Same positions as 3281. The read-only slew status fields in CURRENT_STATUS_1 reuse these
        // three labels in the same order for each model.
        new DebugRegistersView.SubRegister(Main_OUTPUT_AUTO_MODE_CTRL, "CTRL_OUTPUT1_MANUAL_SLEW", 10, 9, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "SD/MADI slew"), new KeyValuePair<uint, string>(1, "HD/3G slew"), new KeyValuePair<uint, string>(2, "6G/12G slew") });
        new DebugRegistersView.SubRegister(Main_OUTPUT_AUTO_MODE_CTRL, "CTRL_OUTPUT1_AUTO_SLEW", 8, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_OUTPUT_AUTO_MODE_CTRL, "CTRL_OUTPUT0_MANUAL_SLEW", 2, 1, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "SD/MADI slew"), new KeyValuePair<uint, string>(1, "HD/3G slew"), new KeyValuePair<uint, string>(2, "6G/12G slew") });
        new DebugRegistersView.SubRegister(Main_OUTPUT_AUTO_MODE_CTRL, "CTRL_OUTPUT0_AUTO_SLEW", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      }
      // CONTROL_RETIMER_BYPASS holds manual and automatic retimer bypass per output, output 1 on
      // bits 3/2 and output 0 on 1/0. It pairs with STAT_OUTPUTn_RETIMER_BYPASS in
      // CURRENT_STATUS_1.
      new DebugRegistersView.SubRegister(Main_BYPASS_CONTROL, "CTRL_OUTPUT1_RETIMER_MANUAL_BYPASS", 3, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_BYPASS_CONTROL, "CTRL_OUTPUT1_RETIMER_AUTO_BYPASS", 2, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_BYPASS_CONTROL, "CTRL_OUTPUT0_RETIMER_MANUAL_BYPASS", 1, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_BYPASS_CONTROL, "CTRL_OUTPUT0_RETIMER_AUTO_BYPASS", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      // The same two-model test that created CONTROL_BALANCED_MODE, with one bit per output,
      // output 1 higher.
      if ((Model == 3281) || (Model == 12281))
      {
        new DebugRegistersView.SubRegister(Main_BALANCED_MODE, "CTRL_OUTPUT1_BALANCED", 1, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
        new DebugRegistersView.SubRegister(Main_BALANCED_MODE, "CTRL_OUTPUT0_BALANCED", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      }
      // PRBS checker configuration. Phase adjust (14..13) labels its four codes in 90-degree
      // steps. The predivider (11..8) labels codes 0 to 9 as 4·2^n, so code 3 shows 32 and code 9
      // shows 2048. Measurement time takes the low byte.
      new DebugRegistersView.SubRegister(Main_PRBS_CHECK_CFG, "CFG_PRBS_CHECK_PHASEADJUST", 14, 13, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "0"), new KeyValuePair<uint, string>(1, "90"), new KeyValuePair<uint, string>(2, "180"), new KeyValuePair<uint, string>(3, "270") });
      new DebugRegistersView.SubRegister(Main_PRBS_CHECK_CFG, "CFG_PRBS_CHECK_INVERT", 12, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      // Four bits allow sixteen codes, but only 0 to 9 have labels. A value of 10 or more read
      // back has no entry in this list.
      new DebugRegistersView.SubRegister(Main_PRBS_CHECK_CFG, "CFG_PRBS_CHECK_PREDIVIDER", 11, 8, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "4"), new KeyValuePair<uint, string>(1, "8"), new KeyValuePair<uint, string>(2, "16"), new KeyValuePair<uint, string>(3, "32"), new KeyValuePair<uint, string>(4, "64"), new KeyValuePair<uint, string>(5, "128"), new KeyValuePair<uint, string>(6, "256"), new KeyValuePair<uint, string>(7, "512"), new KeyValuePair<uint, string>(8, "1024"), new KeyValuePair<uint, string>(9, "2048") });
      new DebugRegistersView.SubRegister(Main_PRBS_CHECK_CFG, "CFG_PRBS_CHECK_MEAS_TIME", 7, 0, DebugRegistersView.eProtection.RW);
      // Bit 8 chooses continuous (0) or timed (1) checking, and bit 0 starts the check. Progress
      // is reported by the two-bit state in PRBS_CHK_STATUS.
      new DebugRegistersView.SubRegister(Main_PRBS_CHECK_CTRL, "CTRL_PRBS_CHECK_TIMED_CONT_B", 8, 8, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "continuoues PRBS check"), new KeyValuePair<uint, string>(1, "timed PRBS check") });
      new DebugRegistersView.SubRegister(Main_PRBS_CHECK_CTRL, "CTRL_PRBS_CHECK_START", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      // PRBS generator control: enable on bit 9; a one-bit signal choice on bit 8 (clock divider
      // or PRBS7); clock source on 7..6, where only codes 0 and 3 are labelled; divider on 5..4,
      // where code n shows 2^(n+1), so code 2 shows "divide by 8"; and invert on bit 3.
      new DebugRegistersView.SubRegister(Main_PRBS_GEN_CTRL, "CTRL_PRBS_GEN_ENABLE", 9, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_PRBS_GEN_CTRL, "CTRL_PRBS_GEN_SIGNAL_SELECT", 8, 8, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "clock divider"), new KeyValuePair<uint, string>(1, "PRBS7") });
      new DebugRegistersView.SubRegister(Main_PRBS_GEN_CTRL, "CTRL_PRBS_GEN_CLK_SRC", 7, 6, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "VCO (free running)"), new KeyValuePair<uint, string>(3, "Data reference") });
      new DebugRegistersView.SubRegister(Main_PRBS_GEN_CTRL, "CTRL_PRBS_GEN_CLK_DIVIDER", 5, 4, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "divide by 2"), new KeyValuePair<uint, string>(1, "divide by 4"), new KeyValuePair<uint, string>(2, "divide by 8"), new KeyValuePair<uint, string>(3, "divide by 16") });
      new DebugRegistersView.SubRegister(Main_PRBS_GEN_CTRL, "CTRL_PRBS_GEN_INVERT", 3, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      // The generator data rate is bits 2..0 in every case. Code 0 is never labelled, 7 is
      // labelled only for 12150, and an unrecognised model gets no field because no branch
      // matches.
      if ((Model == 3241) || (Model == 3281))
        new DebugRegistersView.SubRegister(Main_PRBS_GEN_CTRL, "CTRL_PRBS_GEN_DATA_RATE", 2, 0, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(1, "MADI"), new KeyValuePair<uint, string>(2, "SD"), new KeyValuePair<uint, string>(3, "HD"), new KeyValuePair<uint, string>(4, "3G") });
      else if (Model == 12150)
        new DebugRegistersView.SubRegister(Main_PRBS_GEN_CTRL, "CTRL_PRBS_GEN_DATA_RATE", 2, 0, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(1, "MADI"), new KeyValuePair<uint, string>(2, "SD"), new KeyValuePair<uint, string>(3, "HD"), new KeyValuePair<uint, string>(4, "3G"), new KeyValuePair<uint, string>(5, "6G"), new KeyValuePair<uint, string>(6, "12G"), new KeyValuePair<uint, string>(7, "10G") });
      else if ((Model == 12241) || (Model == 12341) || (Model == 12281))
        new DebugRegistersView.SubRegister(Main_PRBS_GEN_CTRL, "CTRL_PRBS_GEN_DATA_RATE", 2, 0, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(1, "MADI"), new KeyValuePair<uint, string>(2, "SD"), new KeyValuePair<uint, string>(3, "HD"), new KeyValuePair<uint, string>(4, "3G"), new KeyValuePair<uint, string>(5, "6G"), new KeyValuePair<uint, string>(6, "12G") });
      // The eye-monitor timeout is split across two whole registers, 0x54 and 0x55, each shown as
      // its own 16-bit field. This method does not combine them.
      new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_CFG_0, "CFG_EYE_MON_TIMEOUT_MS", 15, 0, DebugRegistersView.eProtection.RW);
      new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_CFG_1, "CFG_EYE_MON_TIMEOUT_LS", 15, 0, DebugRegistersView.eProtection.RW);
      new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_CFG_2, "CFG_EYE_BER_THRESHOLD", 15, 0, DebugRegistersView.eProtection.RW);
      // The default vertical offset takes only the upper byte (15..8) of EYE_MON_INT_CFG_3. Bit 2
      // of the same register gets CFG_EYE_INIT_RESET only for some model values.
      new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_CFG_3, "CFG_EYE_DEFAULT_VERT_OFFSET", 15, 8, DebugRegistersView.eProtection.RW);
      // Among the models handled elsewhere in this method, only 3241, 3281, 12241 and 12281 get
      // this bit. For 12150 and 12341, bit 2 of EYE_MON_INT_CFG_3 is left without a field.
      if ((Model == 3241) || (Model == 3281) || (Model == 12241) || (Model == 12281) || (Model == 12381))
        new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_CFG_3, "CFG_EYE_INIT_RESET", 2, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      // The phase start and stop fields are each seven bits (14..8 and 6..0). The step and the
      // vertical-offset start in the next register use the same split.
      new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_RANGE_PHASE_0, "CTRL_EYE_PHASE_START", 14, 8, DebugRegistersView.eProtection.RW);
      new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_RANGE_PHASE_0, "CTRL_EYE_PHASE_STOP", 6, 0, DebugRegistersView.eProtection.RW);
      new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_RANGE_PHASE_1, "CTRL_EYE_PHASE_STEP", 14, 8, DebugRegistersView.eProtection.RW);
      new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_RANGE_PHASE_1, "CTRL_EYE_VERT_OFFSET_START", 6, 0, DebugRegistersView.eProtection.RW);
      // The vertical-offset stop takes a full byte (15..8), while the step below it is seven bits
      // (6..0). So this register's upper field is one bit wider than the others in the scan block.
      new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_RANGE_PHASE_2, "CTRL_EYE_VERT_OFFSET_STOP", 15, 8, DebugRegistersView.eProtection.RW);
      new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_RANGE_PHASE_2, "CTRL_EYE_VERT_OFFSET_STEP", 6, 0, DebugRegistersView.eProtection.RW);
      // Bit 8 selects eye scan (0) or eye shape (1), bit 1 controls eye-monitor power, and bit 0
      // starts a run. Results come back in the RO registers at 0x8b to 0x90.
      new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_RANGE_PHASE_3, "CTRL_EYE_SHAPE_SCAN_B", 8, 8, DebugRegistersView.eProtection.RW, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Eye Scan"), new KeyValuePair<uint, string>(1, "Eye shape") });
      new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_RANGE_PHASE_3, "CTRL_EYE_MON_POWER_CTRL", 1, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_RANGE_PHASE_3, "CTRL_EYE_MON_START", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      // The three version registers each get one full-width RO field. The third is labelled as a
      // hardware version, even though its register is shown as VERSION_2.
      new DebugRegistersView.SubRegister(Main_CONFIG_VER0, "STAT_CONFIG_VER0", 15, 0, DebugRegistersView.eProtection.RO);
      new DebugRegistersView.SubRegister(Main_CONFIG_VER1, "STAT_CONFIG_VER1", 15, 0, DebugRegistersView.eProtection.RO);
      new DebugRegistersView.SubRegister(Main_CONFIG_VER2, "STAT_HW_VERSION", 15, 0, DebugRegistersView.eProtection.RO);
      // STICKY_COUNTS_0 keeps the primary carrier-detect change count in its upper byte for every
      // model. The lower byte is described only for {3241, 12241, 12341}, which have a secondary
      // carrier detect.
      new DebugRegistersView.SubRegister(Main_CNT_STICKY_REG_1, "STAT_CNT_PRI_CD_CHANGES", 15, 8, DebugRegistersView.eProtection.RO);
      if ((Model == 3241) || (Model == 12241) || (Model == 12341))
        new DebugRegistersView.SubRegister(Main_CNT_STICKY_REG_1, "STAT_CNT_SEC_CD_CHANGES", 7, 0, DebugRegistersView.eProtection.RO);
      // STICKY_COUNTS_1 splits into rate-change (upper byte) and PLL-lock-change (lower byte)
      // counters, so each count is limited to 0..255 as displayed here.
      new DebugRegistersView.SubRegister(Main_CNT_STICKY_REG_2, "STAT_CNT_RATE_CHANGES", 15, 8, DebugRegistersView.eProtection.RO);
      new DebugRegistersView.SubRegister(Main_CNT_STICKY_REG_2, "STAT_CNT_PLL_LOCK_CHANGES", 7, 0, DebugRegistersView.eProtection.RO);
      // CURRENT_STATUS_0 packs model-specific status. Bit 15 (standby primary carrier detect) and
      // bit 9 (active input) exist only for 12150, bit 8 only for {3241, 12241, 12341}, and bits
      // 14..11 and 7..0 for every recognised model.
      if (Model == 12150)
        new DebugRegistersView.SubRegister(Main_STAT_CURRENT_0, "STAT_STANDBY_PRI_CD", 15, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      // The two-bit clear-count status labels only codes 0 (Idle) and 2. Codes 1 and 3 have no
      // entry in this list.
      new DebugRegistersView.SubRegister(Main_STAT_CURRENT_0, "STAT_CLEAR_COUNTS_STATUS", 14, 13, DebugRegistersView.eProtection.RO, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Idle"), new KeyValuePair<uint, string>(2, "sticky counts cleared") });
      new DebugRegistersView.SubRegister(Main_STAT_CURRENT_0, "STAT_LOCK", 12, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_STAT_CURRENT_0, "STAT_SLEEP", 11, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      // The same 0 = DDI1, 1 = DDI0 mapping as CTRL_INPUT_SEL, so a selected input can be checked
      // against the reported one without translation.
      if (Model == 12150)
        new DebugRegistersView.SubRegister(Main_STAT_CURRENT_0, "STAT_ACTIVE_INPUT", 9, 9, DebugRegistersView.eProtection.RO, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "DDI1"), new KeyValuePair<uint, string>(1, "DDI0") });
      if ((Model == 3241) || (Model == 12241) || (Model == 12341))
        new DebugRegistersView.SubRegister(Main_STAT_CURRENT_0, "STAT_CLI_SQUELCH", 8, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      // The output-mode fields (7..4 for output 1, 3..0 for output 0) always have the same
      // position, but their labels depend on the model. For 3241, codes 3 and 5 have no label: 4
      // is Bypass, 6 Muted and 7 Disabled.
      if (Model == 3241)
      {
        new DebugRegistersView.SubRegister(Main_STAT_CURRENT_0, "STAT_OUTPUT1_MODE", 7, 4, DebugRegistersView.eProtection.RO, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Mission Trace Driver <= SD rate"), new KeyValuePair<uint, string>(1, "Mission Trace Driver HD rate"), new KeyValuePair<uint, string>(2, "Mission Trace Driver 3G rate"), new KeyValuePair<uint, string>(4, "Mission Trace Driver Bypass"), new KeyValuePair<uint, string>(6, "Muted"), new KeyValuePair<uint, string>(7, "Disabled") });
        new DebugRegistersView.SubRegister(Main_STAT_CURRENT_0, "STAT_OUTPUT0_MODE", 3, 0, DebugRegistersView.eProtection.RO, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Mission Trace Driver <= SD rate"), new KeyValuePair<uint, string>(1, "Mission Trace Driver HD rate"), new KeyValuePair<uint, string>(2, "Mission Trace Driver 3G rate"), new KeyValuePair<uint, string>(4, "Mission Trace Driver Bypass"), new KeyValuePair<uint, string>(6, "Muted"), new KeyValuePair<uint, string>(7, "Disabled") });
      }
      else if (Model == 3281)
      {
        // 3281 reports cable-driver slew modes 0 to 2 plus Balanced (5), Muted (6) and Disabled
        // (7). Codes 3 and 4 are not labelled.
        new DebugRegistersView.SubRegister(Main_STAT_CURRENT_0, "STAT_OUTPUT1_MODE", 7, 4, DebugRegistersView.eProtection.RO, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Mission Cable Driver SD/MADI slew"), new KeyValuePair<uint, string>(1, "Mission Cable Driver HD/3G slew"), new KeyValuePair<uint, string>(2, "Mission Cable Driver Bypass slew"), new KeyValuePair<uint, string>(5, "Balanced"), new KeyValuePair<uint, string>(6, "Muted"), new KeyValuePair<uint, string>(7, "Disabled") });
        new DebugRegistersView.SubRegister(Main_STAT_CURRENT_0, "STAT_OUTPUT0_MODE", 3, 0, DebugRegistersView.eProtection.RO, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Mission Cable Driver SD/MADI slew"), new KeyValuePair<uint, string>(1, "Mission Cable Driver HD/3G slew"), new KeyValuePair<uint, string>(2, "Mission Cable Driver Bypass slew"), new KeyValuePair<uint, string>(5, "Balanced"), new KeyValuePair<uint, string>(6, "Muted"), new KeyValuePair<uint, string>(7, "Disabled") });
      }
      else if (Model == 12150)
      {
        // 12150 labels codes 0 to 4 as trace-driver rates, with code 4 covering both 12G and 10G.
        // Code 5 has no label.
        new DebugRegistersView.SubRegister(Main_STAT_CURRENT_0, "STAT_OUTPUT1_MODE", 7, 4, DebugRegistersView.eProtection.RO, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Mission Trace Driver <= SD rate"), new KeyValuePair<uint, string>(1, "Mission Trace Driver HD rate"), new KeyValuePair<uint, string>(2, "Mission Trace Driver 3G rate"), new KeyValuePair<uint, string>(3, "Mission Trace Driver 6G rate"), new KeyValuePair<uint, string>(4, "Mission Trace Driver 12/10G rate"), new KeyValuePair<uint, string>(6, "Muted"), new KeyValuePair<uint, string>(7, "Disabled") });
        new DebugRegistersView.SubRegister(Main_STAT_CURRENT_0, "STAT_OUTPUT0_MODE", 3, 0, DebugRegistersView.eProtection.RO, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Mission Trace Driver <= SD rate"), new KeyValuePair<uint, string>(1, "Mission Trace Driver HD rate"), new KeyValuePair<uint, string>(2, "Mission Trace Driver 3G rate"), new KeyValuePair<uint, string>(3, "Mission Trace Driver 6G rate"), new KeyValuePair<uint, string>(4, "Mission Trace Driver 12/10G rate"), new KeyValuePair<uint, string>(6, "Muted"), new KeyValuePair<uint, string>(7, "Disabled") });
      }
      else if ((Model == 12241) || (Model == 12341))
      {
        // 12241 and 12341 share 12150's codes except that code 4 is labelled for 12G only, since
        // these models have no 10G rate in their rate lists.
        new DebugRegistersView.SubRegister(Main_STAT_CURRENT_0, "STAT_OUTPUT1_MODE", 7, 4, DebugRegistersView.eProtection.RO, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Mission Trace Driver <= SD rate"), new KeyValuePair<uint, string>(1, "Mission Trace Driver HD rate"), new KeyValuePair<uint, string>(2, "Mission Trace Driver 3G rate"), new KeyValuePair<uint, string>(3, "Mission Trace Driver 6G rate"), new KeyValuePair<uint, string>(4, "Mission Trace Driver 12G rate"), new KeyValuePair<uint, string>(6, "Muted"), new KeyValuePair<uint, string>(7, "Disabled") });
        new DebugRegistersView.SubRegister(Main_STAT_CURRENT_0, "STAT_OUTPUT0_MODE", 3, 0, DebugRegistersView.eProtection.RO, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Mission Trace Driver <= SD rate"), new KeyValuePair<uint, string>(1, "Mission Trace Driver HD rate"), new KeyValuePair<uint, string>(2, "Mission Trace Driver 3G rate"), new KeyValuePair<uint, string>(3, "Mission Trace Driver 6G rate"), new KeyValuePair<uint, string>(4, "Mission Trace Driver 12G rate"), new KeyValuePair<uint, string>(6, "Muted"), new KeyValuePair<uint, string>(7, "Disabled") });
      }
      else if (Model == 12281)
      {
        // 12281's labels match 3281's structure, with the third slew mode for 6G/12G instead of
        // Bypass. For an unrecognised model, no branch matches and bits 7..0 of CURRENT_STATUS_0
        // stay undescribed.
        new DebugRegistersView.SubRegister(Main_STAT_CURRENT_0, "STAT_OUTPUT1_MODE", 7, 4, DebugRegistersView.eProtection.RO, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Mission Cable Driver SD/MADI slew"), new KeyValuePair<uint, string>(1, "Mission Cable Driver HD/3G slew"), new KeyValuePair<uint, string>(2, "Mission Cable Driver 6G/12G slew"), new KeyValuePair<uint, string>(5, "Balanced"), new KeyValuePair<uint, string>(6, "Muted"), new KeyValuePair<uint, string>(7, "Disabled") });
        new DebugRegistersView.SubRegister(Main_STAT_CURRENT_0, "STAT_OUTPUT0_MODE", 3, 0, DebugRegistersView.eProtection.RO, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Mission Cable Driver SD/MADI slew"), new KeyValuePair<uint, string>(1, "Mission Cable Driver HD/3G slew"), new KeyValuePair<uint, string>(2, "Mission Cable Driver 6G/12G slew"), new KeyValuePair<uint, string>(5, "Balanced"), new KeyValuePair<uint, string>(6, "Muted"), new KeyValuePair<uint, string>(7, "Disabled") });
      }
      // CURRENT_STATUS_1 bits 15..10 are three per-output pairs (disable, mute, retimer bypass),
      // output 1 above output 0. They match the control bits in CONTROL_OUTPUT_DISABLE,
      // CONTROL_OUTPUT_MUTE and CONTROL_RETIMER_BYPASS.
      new DebugRegistersView.SubRegister(Main_STAT_CURRENT_1, "STAT_OUTPUT1_DISABLE", 15, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_STAT_CURRENT_1, "STAT_OUTPUT0_DISABLE", 14, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_STAT_CURRENT_1, "STAT_OUTPUT1_MUTE", 13, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_STAT_CURRENT_1, "STAT_OUTPUT0_MUTE", 12, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_STAT_CURRENT_1, "STAT_OUTPUT1_RETIMER_BYPASS", 11, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_STAT_CURRENT_1, "STAT_OUTPUT0_RETIMER_BYPASS", 10, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      // The secondary carrier-detect flag (bit 9) exists only for the group that also has the
      // secondary sticky counter. The primary flag on bit 8 is shown for every model.
      if ((Model == 3241) || (Model == 12241) || (Model == 12341))
        new DebugRegistersView.SubRegister(Main_STAT_CURRENT_1, "STAT_SEC_CD", 9, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_STAT_CURRENT_1, "STAT_PRI_CD", 8, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      // The cable-equalizer bypass status (bit 7) is limited to the same group that has
      // CABLE_EQ_BYPASS_MODE.
      if ((Model == 3241) || (Model == 12241) || (Model == 12341))
        new DebugRegistersView.SubRegister(Main_STAT_CURRENT_1, "STAT_CEQ_BYPASS", 7, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      // Slew-rate status uses two bits per output (6..5 and 4..3) only on the models with manual
      // slew control. Its three labels repeat the CTRL_OUTPUTn_MANUAL_SLEW labels for the same
      // model.
      if (Model == 3281)
      {
        new DebugRegistersView.SubRegister(Main_STAT_CURRENT_1, "STAT_OUTPUT1_SLEW_RATE", 6, 5, DebugRegistersView.eProtection.RO, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "SD/MADI slew"), new KeyValuePair<uint, string>(1, "HD/3G slew"), new KeyValuePair<uint, string>(2, "Bypass slew") });
        new DebugRegistersView.SubRegister(Main_STAT_CURRENT_1, "STAT_OUTPUT0_SLEW_RATE", 4, 3, DebugRegistersView.eProtection.RO, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "SD/MADI slew"), new KeyValuePair<uint, string>(1, "HD/3G slew"), new KeyValuePair<uint, string>(2, "Bypass slew") });
      }
      else if (Model == 12281)
      {
        new DebugRegistersView.SubRegister(Main_STAT_CURRENT_1, "STAT_OUTPUT1_SLEW_RATE", 6, 5, DebugRegistersView.eProtection.RO, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "SD/MADI slew"), new KeyValuePair<uint, string>(1, "HD/3G slew"), new KeyValuePair<uint, string>(2, "6G/12G slew") });
        new DebugRegistersView.SubRegister(Main_STAT_CURRENT_1, "STAT_OUTPUT0_SLEW_RATE", 4, 3, DebugRegistersView.eProtection.RO, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "SD/MADI slew"), new KeyValuePair<uint, string>(1, "HD/3G slew"), new KeyValuePair<uint, string>(2, "6G/12G slew") });
      }
      // STAT_DETECTED_RATE is bits 2..0. Code 0 means Unlocked and codes 1 to 4 step from MADI to
      // 3G, so a reading of 3 shows HD (1.485Gb/s). 6G and 12G are added for the newer models, 10G
      // (code 7) only for 12150, and unrecognised models get no field.
      if ((Model == 3241) || (Model == 3281))
        new DebugRegistersView.SubRegister(Main_STAT_CURRENT_1, "STAT_DETECTED_RATE", 2, 0, DebugRegistersView.eProtection.RO, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Unlocked"), new KeyValuePair<uint, string>(1, "MADI (125Mb/s)"), new KeyValuePair<uint, string>(2, "SD (270Mb/s)"), new KeyValuePair<uint, string>(3, "HD (1.485Gb/s)"), new KeyValuePair<uint, string>(4, "3G (2.97Gb/s)") });
      else if (Model == 12150)
        new DebugRegistersView.SubRegister(Main_STAT_CURRENT_1, "STAT_DETECTED_RATE", 2, 0, DebugRegistersView.eProtection.RO, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Unlocked"), new KeyValuePair<uint, string>(1, "MADI (125Mb/s)"), new KeyValuePair<uint, string>(2, "SD (270Mb/s)"), new KeyValuePair<uint, string>(3, "HD (1.485Gb/s)"), new KeyValuePair<uint, string>(4, "3G (2.97Gb/s)"), new KeyValuePair<uint, string>(5, "6G (5.94Gb/s)"), new KeyValuePair<uint, string>(6, "12G (11.88Gb/s)"), new KeyValuePair<uint, string>(7, "10G (10.3125Gb/s)") });
      else if ((Model == 12241) || (Model == 12341) || (Model == 12281))
        new DebugRegistersView.SubRegister(Main_STAT_CURRENT_1, "STAT_DETECTED_RATE", 2, 0, DebugRegistersView.eProtection.RO, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Unlocked"), new KeyValuePair<uint, string>(1, "MADI (125Mb/s)"), new KeyValuePair<uint, string>(2, "SD (270Mb/s)"), new KeyValuePair<uint, string>(3, "HD (1.485Gb/s)"), new KeyValuePair<uint, string>(4, "3G (2.97Gb/s)"), new KeyValuePair<uint, string>(5, "6G (5.94Gb/s)"), new KeyValuePair<uint, string>(6, "12G (11.88Gb/s)") });
      // An eight-bit cable-length indication on EQ_GAIN_IND, using the same three-model test that
      // created the register, so the null local for the other models is never used.
      if ((Model == 3241) || (Model == 12241) || (Model == 12341))
        new DebugRegistersView.SubRegister(Main_CABLE_EQ_IND, "STAT_CABLE_LEN_INDICATION", 7, 0, DebugRegistersView.eProtection.RO);
      // The PRBS error count takes the whole 16-bit register with no labels. It is read-only and
      // not split into fields.
      new DebugRegistersView.SubRegister(Main_PRBS_CHECK_CTR, "STAT_PRBS_CHK_ERR_CNT", 15, 0, DebugRegistersView.eProtection.RO);
      // PRBS_CHK_STATUS carries a no-data flag (bit 9), a last-run-aborted flag (bit 8) and a
      // two-bit state (1..0). Bits 7..2 have no field.
      new DebugRegistersView.SubRegister(Main_PRBS_CHECK_STATUS, "STAT_PRBS_CHECK_NODATA", 9, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      new DebugRegistersView.SubRegister(Main_PRBS_CHECK_STATUS, "STAT_PRBS_CHECK_LAST_ABORT", 8, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
      // The state labels form a cycle: 0 idle and ready, 1 running, 2 completed successfully, 3
      // aborted or failed. STAT_EYE in EYE_MON_STATUS uses the same four codes for the eye
      // monitor.
      new DebugRegistersView.SubRegister(Main_PRBS_CHECK_STATUS, "STAT_PRBS_CHECK_STATUS", 1, 0, DebugRegistersView.eProtection.RO, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Idle - ready for new operation"), new KeyValuePair<uint, string>(1, "in progress"), new KeyValuePair<uint, string>(2, "Operation completed (success)"), new KeyValuePair<uint, string>(3, "Aborted or failed") });
      // The eye image size takes all 16 bits of EYE_MON_SCAN_SIZE_OUTPUT and is shown as a plain
      // number.
      new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_MON_LEVEL, "STAT_EYE_IMAGE_SIZE", 15, 0, DebugRegistersView.eProtection.RO);
      // Each of the four eye-shape registers (left, positive, right, negative edge) splits into an
      // offset in the upper byte and a phase in the lower byte. All eight fields are eight bits
      // wide, 0 to 255.
      new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_MON_1, "STAT_EYE_SHAPE_LEFT_EDGE_OFFSET", 15, 8, DebugRegistersView.eProtection.RO);
      new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_MON_1, "STAT_EYE_SHAPE_LEFT_EDGE_PHASE", 7, 0, DebugRegistersView.eProtection.RO);
      new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_MON_2, "STAT_EYE_SHAPE_POS_EDGE_OFFSET", 15, 8, DebugRegistersView.eProtection.RO);
      new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_MON_2, "STAT_EYE_SHAPE_POS_EDGE_PHASE", 7, 0, DebugRegistersView.eProtection.RO);
      new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_MON_3, "STAT_EYE_SHAPE_RIGHT_EDGE_OFFSET", 15, 8, DebugRegistersView.eProtection.RO);
      new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_MON_3, "STAT_EYE_SHAPE_RIGHT_EDGE_PHASE", 7, 0, DebugRegistersView.eProtection.RO);
      new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_MON_4, "STAT_EYE_SHAPE_NEG_EDGE_OFFSET", 15, 8, DebugRegistersView.eProtection.RO);
      new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_MON_4, "STAT_EYE_SHAPE_NEG_EDGE_PHASE", 7, 0, DebugRegistersView.eProtection.RO);
      // EYE_MON_STATUS reports whether the last scan was full (0) or partial (1) on bit 8, and the
      // run state on bits 1..0.
      new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_MON_STATUS, "STAT_EYE_SCAN_PARTIAL_OR_FULL", 8, 8, DebugRegistersView.eProtection.RO, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Full scan complete"), new KeyValuePair<uint, string>(1, "partial scan complete") });
      // The last sub-field created. The method then returns with every register and field
      // attached, and the caller holds nothing but the collection it passed in.
      new DebugRegistersView.SubRegister(Main_OUTPUT_LOW_JITTER_MON_STATUS, "STAT_EYE", 1, 0, DebugRegistersView.eProtection.RO, new List<KeyValuePair<uint, string>>() { new KeyValuePair<uint, string>(0, "Idle"), new KeyValuePair<uint, string>(1, "in progress"), new KeyValuePair<uint, string>(2, "complete (success)"), new KeyValuePair<uint, string>(3, "Aborted or failed") });
    }
  }
}
