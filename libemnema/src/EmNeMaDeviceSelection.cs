using System;

namespace libemnema
{
	/// <summary>
	/// An EmNeMadeviceSelection provides information where
	/// devices to connect to are selected or can be accessed
	/// </summary>
	public interface EmNeMaDeviceSelection
	{
		/// <summary>
		/// An event which can be registered and will be fired 
		/// if device selection is changed
		/// </summary>
		event Action<object, EmNeMaDevice> SelectedDeviceChanged;

		/// <summary>
		/// The selected EmNeMa device
		/// </summary>
		EmNeMaDevice SelectedDevice { get; set; }
	}
}
