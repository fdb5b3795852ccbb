/*
 * Provides telnet-side support types: a save-data test fixture that registers include sets and
 * items under the "btf1x" section, a port base that pairs a parent TelnetObject with a numeric id,
 * and a hardware-type instance that reports parameter edits to that parent. While ValueFromDevice
 * assigns Value, the change handler is muted, so changes raised during that assignment are not
 * sent back as change requests.
 */
using System;

namespace FenroRa
{
	public class TestTelnetSaveData : TelnetObject.SaveFileData
	{
		public override Object Clone()
		{
			// Builds a fresh instance with the same SaveLoad mode, so all includes and items are
			// recreated by the constructor rather than copied.
			return new TestTelnetSaveData(SaveLoad);
		}

		public TestTelnetSaveData(TelnetObject.SaveFileData.eSaveLoad _SaveLoad) : base(_SaveLoad)
		{


			TelnetObject.SaveFileData.Include All = new TelnetObject.SaveFileData.Include(
				this,
				 "All", TelnetObject.SaveFileData.Include.eFlags.DefaultLoad | TelnetObject.SaveFileData.Include.eFlags.DefaultSave, 2);

			TelnetObject.SaveFileData.Include HeadLoad = new TelnetObject.SaveFileData.Include(
				 this,
				 "Head default Load", TelnetObject.SaveFileData.Include.eFlags.DefaultLoad, 5);

			TelnetObject.SaveFileData.Include HeadSave = new TelnetObject.SaveFileData.Include(
				 this,
				 "Head default Save", TelnetObject.SaveFileData.Include.eFlags.DefaultSave, 4);

			TelnetObject.SaveFileData.Include HeadOnly = new TelnetObject.SaveFileData.Include(
				 this,
				 "test, off by default", TelnetObject.SaveFileData.Include.eFlags.DefaultNever, 0);

			// No item is ever added to this include.
			TelnetObject.SaveFileData.Include Nothing = new TelnetObject.SaveFileData.Include(
				 this,
				 "SHOULD NOT APPEAR", TelnetObject.SaveFileData.Include.eFlags.DefaultLoad | TelnetObject.SaveFileData.Include.eFlags.DefaultSave, 0);

			TelnetObject.SaveFileData.ItemValue model = new TelnetObject.SaveFileData.ItemValue(GetSection("btf1x"), "model", "dummy", 0, TelnetObject.SaveFileData.eAccess.ReadOnly);
			model.AddToIncludedIn(All);
			// Unlike the other items, model's line is also marked Included directly, on top of its
			// membership in All.
			model.TheLine.Included = TelnetObject.SaveFileData.eIncluded.Included;
			TelnetObject.SaveFileData.ItemValue id = new TelnetObject.SaveFileData.ItemValue(GetSection("btf1x"), "id", "123456", 0, TelnetObject.SaveFileData.eAccess.ReadWrite);
			id.AddToIncludedIn(All);
			TelnetObject.SaveFileData.ItemValue foo = new TelnetObject.SaveFileData.ItemValue(GetSection("btf1x"), "foo", 1, 0, TelnetObject.SaveFileData.eAccess.ReadOnly);
			foo.AddToIncludedIn(All);
			foo.AddToIncludedIn(HeadLoad);
			foo.AddToIncludedIn(HeadSave);
			TelnetObject.SaveFileData.ItemValue bar = new TelnetObject.SaveFileData.ItemValue(GetSection("btf1x"), "bar", 1, 0, TelnetObject.SaveFileData.eAccess.ReadWrite);
			bar.AddToIncludedIn(All);
			// This item is added to no include at all.
			TelnetObject.SaveFileData.ItemValue remove = new TelnetObject.SaveFileData.ItemValue(GetSection("btf1x"), "remove", 0, 0, TelnetObject.SaveFileData.eAccess.ReadOnly);

			// Runs after every include and item above is registered.
			GenerateLines();

		}
	}

	internal class TelnetPortBase
	{
		public readonly uint Id;
		public TelnetObject Parent;

		internal TelnetPortBase(TelnetObject Parent, uint Id)
		{
			this.Parent = Parent;

			this.Id = Id;
		}
	}

	internal class HardwareTypeInstanceTelnet : CaldaDor.HardwareTypeInstance
	{
		bool IgnoreChanges;

		readonly TelnetPortBase Owner;

		public void ValueFromDevice(string value)
		{
			// The flag is cleared again right after the assignment, so later parameter
			// replacements are forwarded as usual.
			IgnoreChanges = true;
			Value = value;
			IgnoreChanges = false;
		}

		readonly string Name;

		internal HardwareTypeInstanceTelnet(TelnetPortBase Owner, string Name, CaldaDor.HardwareType InitialHardwareType):base(InitialHardwareType)
		{
			this.Name = Name;
			this.Owner = Owner;

			// This subscription is removed in Dispose.
			Parameters.CollectionChanged += Parameters_CollectionChanged;
		}

		bool disposed;
		protected override void Dispose(bool disposing)
		{


			// The guard unhooks the handler only on the first call, while base.Dispose runs on
			// every call.
			if (!disposed)
			{
				// Unregister event handler to prevent memory leak (in case this object remains live)
				if (Parameters != null)
				{
					Parameters.CollectionChanged -= Parameters_CollectionChanged;
				}
				disposed = true;
			}
			base.Dispose(disposing);
		}


		private void Parameters_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{

			if (IgnoreChanges)
				return;

			// Only Replace actions are forwarded; adds, removes and resets are ignored.
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
			{

				// The key combines the port id, for example Id 3 gives "port.3", and is sent with
				// this instance's Name and current Value.
				Owner.Parent.RequestChange("port." + Owner.Id.ToString(), Name, Value);
			}
		}
	}

}
