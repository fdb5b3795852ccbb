using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace libemnema
{
	/// <summary>
	/// A unit found by discovery, keyed by its hardware address. The parser builds it from the
	/// identify reply and feeds it the replies that follow; its requests go out through the
	/// LibEmNeMa that found it. Events are raised through that library's EventInvoker.
	/// </summary>
	public class EmNeMaDevice : INotifyPropertyChanged
	{
		public class EventIPconfigArgs : EventArgs
		{
			public List<EmNeMaDeviceIPNetwork> IPConfig { get; private set; }
			/// <summary>
			/// A unit that has not answered yet (null) is passed on as an empty list.
			/// </summary>
			public EventIPconfigArgs(List<EmNeMaDeviceIPNetwork> ipconfig)
			{
				this.IPConfig = ipconfig ?? new List<EmNeMaDeviceIPNetwork>();
			}
		}

		public class EventRoutesArgs : EventArgs
		{
			public List<EmNeMaDeviceRoute> Routes { get; private set; }
			public EventRoutesArgs(List<EmNeMaDeviceRoute> routes)
			{
				this.Routes = routes ?? new List<EmNeMaDeviceRoute>();
			}
		}

		public class EventStringArgs : EventArgs
		{
			public string String { get; private set; }
			public EventStringArgs(string text)
			{
				this.String = text;
			}
		}

		public class EventConfigArgs : EventArgs
		{
			public EmNeMaDeviceConfig Config { get; private set; }
			public EventConfigArgs(EmNeMaDeviceConfig config)
			{
				this.Config = config;
			}
		}

		public class EventUploadResultCodeArgs : EventArgs
		{
			public UploadResultCode Code { get; private set; }
			public EventUploadResultCodeArgs(UploadResultCode code)
			{
				this.Code = code;
			}
		}

		public class EventLogArgs : EventArgs
		{
			public uint Serial { get; private set; }
			public string Source { get; private set; }
			public string Channel { get; private set; }
			public string Message { get; private set; }
			public EventLogArgs(uint serial, string source, string channel, string message)
			{
				this.Serial = serial;
				this.Source = source;
				this.Channel = channel;
				this.Message = message;
			}
		}

		/// <summary>
		/// Result byte of an UPLOAD_CONFIG_ACK.
		/// </summary>
		public enum UploadResultCode
		{
			Ok = 0,
			InvalidData = 1,
			WrongFormat = 2,
			UnknownError = 3
		}

		/// <summary>
		/// Timer ticks an identify reply keeps the device online; the library counts Age down once
		/// per tick and sets Online false at zero.
		/// </summary>
		private const int AgeTicks = 3;

		private readonly LibEmNeMa lib;
		private readonly List<EventLogArgs> log = new List<EventLogArgs>();

		public byte[] HWAddr { get; private set; }
		/// <summary>
		/// The identify label, the model name drivers are picked by, e.g. "BarnMini-05".
		/// </summary>
		public string Model { get; private set; }
		public byte VersionMajor { get; private set; }
		public byte VersionMinor { get; private set; }
		internal int Age { get; set; }

		/// <summary>
		/// Set by the library's timer, cleared when the reply arrives; the timer requests what is
		/// needed on each tick while the device is online.
		/// </summary>
		internal bool NeedIPConfig { get; set; } = true;
		internal bool NeedRoute { get; set; } = true;
		internal bool NeedResolvConf { get; set; } = true;

		/// <summary>Null until the first reply.</summary>
		public List<EmNeMaDeviceIPNetwork> IPConfig { get; private set; }
		public List<EmNeMaDeviceRoute> Routes { get; private set; }
		public string ResolvConf { get; private set; }

		public event EventHandler<EventIPconfigArgs> DeviceIPConfig;
		public event EventHandler<EventRoutesArgs> DeviceRoute;
		public event EventHandler<EventStringArgs> DeviceResolvConf;
		public event EventHandler<EventConfigArgs> DeviceConfig;
		public event EventHandler<EventUploadResultCodeArgs> DeviceUploadResult;
		public event EventHandler<EventLogArgs> DeviceLog;
		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		private bool online;
		public bool Online
		{
			get { return this.online; }
			set
			{
				if (this.online == value)
					return;
				this.online = value;
				NotifyPropertyChanged("Online");
			}
		}

		internal EmNeMaDevice(LibEmNeMa lib, byte[] addr, byte c, byte f, byte d, byte r, byte major, byte minor, byte patch, string label)
		{
			this.lib = lib;
			this.HWAddr = addr;
			InvokeBasicInfoUpdated(c, f, d, r, major, minor, patch, label);
		}

		/// <summary>
		/// Runs on the invoker for every identify reply. The c/f/d/r codes and the patch level are
		/// read by no caller.
		/// </summary>
		internal void InvokeBasicInfoUpdated(byte c, byte f, byte d, byte r, byte major, byte minor, byte patch, string label)
		{
			this.Model = label;
			this.VersionMajor = major;
			this.VersionMinor = minor;
			this.Age = AgeTicks;
		}

		/// <summary>
		/// The key of the library's lookup and the id the device manager stores, e.g.
		/// "00-11-22-33-44-55".
		/// </summary>
		public override string ToString()
		{
			return BitConverter.ToString(this.HWAddr);
		}

		/// <summary>
		/// A request is the frame SendBuffer completes, then the target address at 13..18 so that
		/// only this unit answers.
		/// </summary>
		private byte[] NewRequest(LibEmNeMa.PacketTypes type, int length)
		{
			byte[] buffer = new byte[length];
			buffer[6] = (byte)type;
			this.HWAddr.CopyTo(buffer, 13);
			return buffer;
		}

		internal int RequestIPConfig()
		{
			return this.lib.SendBuffer(NewRequest(LibEmNeMa.PacketTypes.PACKET_TYPE_IPCONFIG_REQUEST, 19));
		}

		internal int RequestRoute()
		{
			return this.lib.SendBuffer(NewRequest(LibEmNeMa.PacketTypes.PACKET_TYPE_ROUTE_REQUEST, 19));
		}

		internal int RequestResolvConf()
		{
			return this.lib.SendBuffer(NewRequest(LibEmNeMa.PacketTypes.PACKET_TYPE_RESOLV_CONF_REQUEST, 19));
		}

		/// <summary>
		/// The reply comes as the DeviceConfig event. Returns the number of packets sent; 0 means
		/// no probe address and no search scope to send to.
		/// </summary>
		public int RequestConfigurationDownload()
		{
			return this.lib.SendBuffer(NewRequest(LibEmNeMa.PacketTypes.PACKET_TYPE_DOWNLOAD_CONFIG_REQUEST, 19));
		}

		/// <summary>
		/// Byte 19 is the format (1 for a V1 config, else 0), the config block follows. The result
		/// comes as the DeviceUploadResult event; the return value is as for the download.
		/// </summary>
		public int RequestConfigurationUpload(EmNeMaDeviceConfig config)
		{
			bool v1 = config is EmNeMaDeviceConfigV1;
			byte[] buffer = NewRequest(LibEmNeMa.PacketTypes.PACKET_TYPE_UPLOAD_CONFIG_REQUEST,
				20 + (v1 ? EmNeMaDeviceConfigV1.Length : EmNeMaDeviceConfig.Length));
			buffer[19] = (byte)(v1 ? 1 : 0);
			config.CopyTo(buffer, 20);
			return this.lib.SendBuffer(buffer);
		}

		internal void InvokeDeviceIPConfig(List<EmNeMaDeviceIPNetwork> ipconfig)
		{
			this.lib.InvokeWhenNeeded(() =>
			{
				this.IPConfig = ipconfig;
				this.NeedIPConfig = false;
				if (DeviceIPConfig != null)
					DeviceIPConfig(this, new EventIPconfigArgs(ipconfig));
			});
		}

		internal void InvokeDeviceRoutes(List<EmNeMaDeviceRoute> routes)
		{
			this.lib.InvokeWhenNeeded(() =>
			{
				this.Routes = routes;
				this.NeedRoute = false;
				if (DeviceRoute != null)
					DeviceRoute(this, new EventRoutesArgs(routes));
			});
		}

		internal void InvokeDeviceResolvConf(string resolvconf)
		{
			this.lib.InvokeWhenNeeded(() =>
			{
				this.ResolvConf = resolvconf;
				this.NeedResolvConf = false;
				if (DeviceResolvConf != null)
					DeviceResolvConf(this, new EventStringArgs(resolvconf));
			});
		}

		internal void InvokeDeviceConfig(EmNeMaDeviceConfig config)
		{
			this.lib.InvokeWhenNeeded(() =>
			{
				if (DeviceConfig != null)
					DeviceConfig(this, new EventConfigArgs(config));
			});
		}

		internal void InvokeDeviceUploadResult(UploadResultCode code)
		{
			this.lib.InvokeWhenNeeded(() =>
			{
				if (DeviceUploadResult != null)
					DeviceUploadResult(this, new EventUploadResultCodeArgs(code));
			});
		}

		/// <summary>
		/// Keeps the entry for GetCompleteLogAndAddEvent and raises DeviceLog.
		/// </summary>
		internal void Log(uint serial, string source, string channel, string message)
		{
			this.lib.InvokeWhenNeeded(() =>
			{
				EventLogArgs entry = new EventLogArgs(serial, source, channel, message);
				lock (this.log)
				{
					this.log.Add(entry);
					if (DeviceLog != null)
						DeviceLog(this, entry);
				}
			});
		}

		/// <summary>
		/// Hands every entry logged so far to handler and subscribes it, under the log lock, so no
		/// entry is missed or given twice.
		/// </summary>
		public void GetCompleteLogAndAddEvent(EventHandler<EventLogArgs> handler)
		{
			lock (this.log)
			{
				foreach (EventLogArgs entry in this.log)
					handler(this, entry);
				DeviceLog += handler;
			}
		}

		/// <summary>
		/// resolv.conf text for display: null reads as empty, NULs are dropped and lines end in
		/// CRLF like the other status texts.
		/// </summary>
		public static string ResolvConfToString(string resolvconf)
		{
			if (resolvconf == null)
				return "";
			return resolvconf.Replace("\0", "").Replace("\r\n", "\n").Replace("\n", "\r\n");
		}
	}
}
