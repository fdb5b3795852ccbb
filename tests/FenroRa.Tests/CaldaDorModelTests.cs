/*
 * Checks the CaldaDor model classes without any device. The cases are an output port whose source
 * changes only on a device report, ObservableDictionary's change events, hardware parameters
 * joined into one value string, SFPModules keeping its sorted list in port order, and SFP
 * properties that report user edits but not values set from the device. Each test builds its
 * objects directly and records the events they raise.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using CaldaDor;
using Helpers;
using Xunit;

namespace FenroRa.Tests
{
    public class CaldaDorModelTests
    {
        // Device side of an output, as the device classes derive it: requests go out, Source comes back.
        class DeviceOutputPort : Matrix.OutputPort
        {
            /// <summary>
            /// Records every requested source before the base handles it; SourceFromDevice is the
            /// only path here that assigns Source, as a device's report would.
            /// </summary>
            public readonly List<Matrix.InputPort> Sent = new List<Matrix.InputPort>();
            public DeviceOutputPort() : base(1, "OUT1", "", null, null, null, null, null, null) { }
            public override void RequestNewSource(Matrix.InputPort value) { Sent.Add(value); base.RequestNewSource(value); }
            public void SourceFromDevice(Matrix.InputPort value) => Source = value;
        }

        [Fact]
        public void RouteRequestReachesDeviceAndSourceChangesOnlyWhenReported()
        {
            var input = new Matrix.InputPort(3, "IN3", "", null, null, null, null, null);
            var output = new DeviceOutputPort();
            var raised = new List<string>();
            output.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // A request alone leaves Source at NoSourceInstance and raises no PropertyChanged.
            output.RequestNewSource(input);
            Assert.Equal(new[] { input }, output.Sent);
            Assert.Same(Matrix.InputPort.NoSourceInstance, output.Source);
            Assert.Empty(raised);

            output.SourceFromDevice(input);
            Assert.Same(input, output.Source);
            Assert.Equal(new[] { "Source" }, raised);
        }

        [Fact]
        public void ObservableDictionaryRaisesAddReplaceRemoveAndClearAsRemoveOfAllPairs()
        {
            var d = new ObservableDictionary<uint, string>();
            var events = new List<NotifyCollectionChangedEventArgs>();
            d.CollectionChanged += (s, e) => events.Add(e);

            d[1] = "a";
            // Assigning an existing key is a Replace carrying both the old and the new pair. Clear
            // is expected as one Remove event listing every remaining pair, not a Reset.
            d[1] = "b";
            d.Add(2, "c");
            d.Remove(1);
            d.Clear();

            Assert.Equal("Add Replace Add Remove Remove", string.Join(" ", events.Select(e => e.Action)));
            Assert.Equal(new KeyValuePair<uint, string>(1, "b"), events[1].NewItems[0]);
            Assert.Equal(new KeyValuePair<uint, string>(1, "a"), events[1].OldItems[0]);
            Assert.Equal(new KeyValuePair<uint, string>(1, "b"), events[3].OldItems[0]);
            Assert.Equal(new[] { new KeyValuePair<uint, string>(2, "c") }, events[4].OldItems.Cast<KeyValuePair<uint, string>>());
            Assert.Empty(d);
        }

        [Fact]
        public void HardwareParameterEditRaisesReplaceAndValueJoinsParameters()
        {
            var type = new HardwareType(2, "EQ");
            type.SetParameterSpecification(0, "On", "wB");
            type.SetParameterSpecification(1, "Gain", "wI;min=0;max=20");
            type.SetParameterSpecification(2, "Mode", "wE;0=Auto;1=Manual");
            var instance = new HardwareTypeInstance(type);
            var sent = new List<string>();
            instance.Parameters.CollectionChanged += (s, e) => { if (e.Action == NotifyCollectionChangedAction.Replace) sent.Add(instance.Value); };

            // an edit before the device reported any value is a Replace too
            instance.Parameters[1] = "5";
            // Parameters 0 to 2 are specified, so the first edit joins three fields; 0 and 2 are
            // still empty, giving ;5;.
            Assert.Equal(new[] { ";5;" }, sent);

            instance.Value = "1;7";  // from the device: one field less drops parameter 2
            Assert.Equal("1;7", instance.Value);
            Assert.False(instance.Parameters.ContainsKey(2));
            sent.Clear();
            // Value 1;7 filled parameters 0 and 1 only, so editing 0 joins the two left, 0;7.
            instance.Parameters[0] = "0";
            Assert.Equal(new[] { "0;7" }, sent);
        }

        [Fact]
        public void SFPModulesKeepsSortedModulesInPortOrder()
        {
            var sfps = new SFPModules();
            var m = new[] { 3u, 1u, 2u }.Select(i => new SFPModules.SFPModule(i)).ToArray();
            // Modules are added out of order (3, 1, 2), and SortedModules is expected to place
            // each by PortIndex as it is added.
            foreach (var module in m) sfps.SortedModules.Add(module);
            Assert.Equal(new[] { 1u, 2u, 3u }, sfps.SortedModules.Select(x => x.PortIndex));

            // m[2] has PortIndex 2; after its removal a new module 0 goes to the front, giving 0,
            // 1, 3.
            sfps.SortedModules.Remove(m[2]);
            sfps.SortedModules.Add(new SFPModules.SFPModule(0));
            Assert.Equal(new[] { 0u, 1u, 3u }, sfps.SortedModules.Select(x => x.PortIndex));
        }

        [Fact]
        public void SFPPropertyEditReachesDeviceButValuesFromDeviceDoNot()
        {
            var module = new SFPModules.SFPModule(1);
            var sent = new List<string>();
            module.SFPModulePropertyChanged += (s, e) => sent.Add(e.property.OptionIndex + "=" + e.property.Value);
            // Name, format and value set FromSource raise no SFPModulePropertyChanged, so sent
            // stays empty; wB makes the property a writable boolean holding 1.
            module.SetPropertyNameFromSource(9, "TX disable");
            module.SetPropertyValueFormatFromSource(9, "wB");
            module.SetPropertyValueFromSource(9, "1");
            module.SetPropertyFromSource(12, "Mode", "wE;0=Open;1=MSA", "0");
            var tx = module.Properties.Single(p => p.OptionIndex == 9);
            var mode = module.Properties.Single(p => p.OptionIndex == 12);
            var modeEvents = new List<string>();
            mode.PropertyChanged += (s, e) => modeEvents.Add(e.PropertyName);

            Assert.True(tx.ValueBoolean);
            Assert.True(tx.Writable);
            Assert.Empty(sent);

            // User edits do raise it, as OptionIndex=Value: false goes out as 0 and enum index 1
            // as 1, and the mode property raises Value before ValueEnum.
            tx.ValueBoolean = false;
            mode.ValueInteger = 1;
            Assert.Equal(new[] { "9=0", "12=1" }, sent);
            Assert.Equal(new[] { "Value", "ValueEnum" }, modeEvents);
            // The labels come from the index=label pairs in wE;0=Open;1=MSA.
            Assert.Equal(new[] { "Open", "MSA" }, mode.Enums.Select(e => e.Label));
        }
    }
}
