/*
 * A WPF user control that shows an EmNeMa device's network configuration for editing and builds a
 * new configuration object from what was entered. PopulateFromConfiguration writes a config into
 * the fields. RetrieveConfigurationV0 or RetrieveConfigurationV1 reads the fields back through the
 * shared RetrieveConfiguration and the *_Parse helpers, which throw on invalid text. The same
 * parse helpers run on text changes to set each field's ErrorMsg, using throwaway arrays. Three
 * help popups are toggled by buttons, at most one at a time, and repositioned next to their
 * buttons whenever the control or the popup changes size.
 */
namespace FenroRa
{ // {{{
using System;
using System.Net;
using System.Net.Sockets;

using System.Windows;
using System.Windows.Controls;

public partial class EmNeMaConfigDisplay : UserControl
{
	/// <summary>
	/// Set by PopulateFromConfiguration from the runtime type of the config; Hostname_TextChanged
	/// skips hostname validation while it is false.
	/// </summary>
	public bool IsVersion1 { get; private set; }

	/// <summary>
	/// The NTP and hostname fields are filled and enabled only for a V1 config, otherwise cleared
	/// and disabled; the V1 settings group is shown from DriverCanSupportV1 alone, independent of
	/// the config's version.
	/// </summary>
	public void PopulateFromConfiguration(libemnema.EmNeMaDeviceConfig config, Boolean DriverCanSupportV1)
	{ // {{{
		PopulateFromConfigurationCommon(config);
		if (config is libemnema.EmNeMaDeviceConfigV1)
		{
			IsVersion1 = true;
			String Tmp = "";
			var config1 = config as libemnema.EmNeMaDeviceConfigV1;
			// Empty NTP entries are unused slots and are skipped, so {"a", "", "b", ""} becomes "a
			// b", the same space-separated form NTPServers_Parse reads back.
			for (int i = 0; i < config1.NTPServers.Length; i++)
			{
				if (config1.NTPServers[i].Length > 0) Tmp += (Tmp.Length > 0 ? " " : "") + config1.NTPServers[i];
			}
			NTPServers.Text = Tmp;
			NTPServers.IsEnabled = true;
			Hostname.Text = config1.Hostname;
			Hostname.IsEnabled = true;
		}
		else
		{
			IsVersion1 = false;
			NTPServers.Text = "";
			NTPServers.IsEnabled = false;
			Hostname.Text = "";
			Hostname.IsEnabled = false;
		}
		GlobalV1Settings.Visibility = DriverCanSupportV1 ? Visibility.Visible : Visibility.Collapsed;
	} // }}}

	/// <summary>
	/// Writes the fields shared by both config versions; unused slots are left out of the text,
	/// matching what the parse helpers write for blank input, so populating and retrieving
	/// round-trips.
	/// </summary>
	private void PopulateFromConfigurationCommon(libemnema.EmNeMaDeviceConfig config)
	{ // {{{
		switch(config.IPv4_Mode)
		{
			// An unrecognised mode checks no radio button, so whichever button was checked before
			// stays checked.
			default: break;
			case libemnema.EmNeMaDeviceConfig.IPv4_Modes.DHCP:          IPv4ConfigurationMode_DHCP.IsChecked     = true; break;
			case libemnema.EmNeMaDeviceConfig.IPv4_Modes.Disabled:      IPv4ConfigurationMode_Disabled.IsChecked = true; break;
			case libemnema.EmNeMaDeviceConfig.IPv4_Modes.LinkLocal: IPv4ConfigurationMode_LinkLocal.IsChecked = true; break;
			case libemnema.EmNeMaDeviceConfig.IPv4_Modes.Static:        IPv4ConfigurationMode_Static.IsChecked   = true; break;
		}
		switch(config.IPv6_Mode)
		{
			default: break;
			case libemnema.EmNeMaDeviceConfig.IPv6_Modes.LinkLocal:          IPv6ConfigurationMode_LinkLocal.IsChecked           = true; break;
			case libemnema.EmNeMaDeviceConfig.IPv6_Modes.LinkLocal_StateFul:  IPv6ConfigurationMode_LinkLocal_StateFul.IsChecked  = true; break;
			case libemnema.EmNeMaDeviceConfig.IPv6_Modes.LinkLocal_StateInfo: IPv6ConfigurationMode_LinkLocal_StateLess.IsChecked = true; break;
			case libemnema.EmNeMaDeviceConfig.IPv6_Modes.LinkLocal_Static: IPv6ConfigurationMode_LinkLocal_Static.IsChecked   = true; break;
		}

		String Tmp;

		// IPv4
		Tmp = "";
		for (int i = 0; i < config.IPv4_Prefixes.Length; i++)
		{
			if (config.IPv4_Prefixes[i] > 0) Tmp += (Tmp.Length > 0 ? " " : "") + config.IPv4_Addresses[i].ToString() + "/" + config.IPv4_Prefixes[i].ToString();
		}
		IPv4StaticConfig_Addresses.Text = Tmp;
		// IPAddress.Any stands for no gateway and is shown as an empty box; IPvX_Gateway_Parse
		// turns empty text back into IPAddress.Any.
		if (!config.IPv4_Gateway.Equals(IPAddress.Any)) IPv4StaticConfig_Gateway.Text = config.IPv4_Gateway.ToString();
		else                                            IPv4StaticConfig_Gateway.Text = "";
		Tmp = "";
		for (int i = 0; i < config.IPv4_NameServers.Length; i++)
		{
			if (!config.IPv4_NameServers[i].Equals(IPAddress.Any)) Tmp += (Tmp.Length > 0 ? " " : "") + config.IPv4_NameServers[i].ToString();
		}
		IPv4StaticConfig_DNSServers.Text = Tmp;
		Tmp = "";
		for (int i = 0; i < config.IPv4_NameSearches.Length; i++)
		{
			if (config.IPv4_NameSearches[i] != "") Tmp += (Tmp.Length > 0 ? " " : "") + config.IPv4_NameSearches[i];
		}
		IPv4StaticConfig_DNSSearches.Text = Tmp;

		// IPv6
		Tmp = "";
		for (int i = 0; i < config.IPv6_Prefixes.Length; i++)
		{
			if (config.IPv6_Prefixes[i] > 0) Tmp += (Tmp.Length > 0 ? " " : "") + config.IPv6_Addresses[i].ToString() + "/" + config.IPv6_Prefixes[i].ToString();
		}
		IPv6StaticConfig_Addresses.Text = Tmp;
		// Same convention as IPv4, with IPAddress.IPv6Any as the empty value.
		if (!config.IPv6_Gateway.Equals(IPAddress.IPv6Any)) IPv6StaticConfig_Gateway.Text = config.IPv6_Gateway.ToString();
		else                                                IPv6StaticConfig_Gateway.Text = "";
		Tmp = "";
		for (int i = 0; i < config.IPv6_NameServers.Length; i++)
		{
			if (!config.IPv6_NameServers[i].Equals(IPAddress.IPv6Any)) Tmp += (Tmp.Length > 0 ? " " : "") + config.IPv6_NameServers[i].ToString();
		}
		IPv6StaticConfig_DNSServers.Text = Tmp;
		Tmp = "";
		for (int i = 0; i < config.IPv6_NameSearches.Length; i++)
		{
			if (config.IPv6_NameSearches[i] != "") Tmp += (Tmp.Length > 0 ? " " : "") + config.IPv6_NameSearches[i];
		}
		IPv6StaticConfig_DNSSearches.Text = Tmp;
	} // }}}

	/// <summary>
	/// Fills Config in place. Any parse exception propagates to the caller and leaves Config partly
	/// filled, since the fields are parsed one after another before the modes are set.
	/// </summary>
	private void RetrieveConfiguration(libemnema.EmNeMaDeviceConfig Config)
	{ // {{{
		IPvX_IPAddresses_Parse(AddressFamily.InterNetwork,   IPv4StaticConfig_Addresses.Text, ref Config.IPv4_Addresses, ref Config.IPv4_Prefixes);
		IPvX_IPAddresses_Parse(AddressFamily.InterNetworkV6, IPv6StaticConfig_Addresses.Text, ref Config.IPv6_Addresses, ref Config.IPv6_Prefixes);
		IPvX_Gateway_Parse(AddressFamily.InterNetwork,   IPv4StaticConfig_Gateway.Text, ref Config.IPv4_Gateway);
		IPvX_Gateway_Parse(AddressFamily.InterNetworkV6, IPv6StaticConfig_Gateway.Text, ref Config.IPv6_Gateway);
		IPvX_DNSServers_Parse(AddressFamily.InterNetwork,   IPv4StaticConfig_DNSServers.Text, ref Config.IPv4_NameServers);
		IPvX_DNSServers_Parse(AddressFamily.InterNetworkV6, IPv6StaticConfig_DNSServers.Text, ref Config.IPv6_NameServers);
		IPvX_DNSSearches_Parse(IPv4StaticConfig_DNSSearches.Text, ref Config.IPv4_NameSearches);
		IPvX_DNSSearches_Parse(IPv6StaticConfig_DNSSearches.Text, ref Config.IPv6_NameSearches);

		// The first checked radio button decides; if none is checked, IPv4_Mode keeps whatever
		// value Config already had.
		if (IPv4ConfigurationMode_DHCP.IsChecked.GetValueOrDefault(false))             Config.IPv4_Mode = libemnema.EmNeMaDeviceConfig.IPv4_Modes.DHCP;
		else if (IPv4ConfigurationMode_Disabled.IsChecked.GetValueOrDefault(false))    Config.IPv4_Mode = libemnema.EmNeMaDeviceConfig.IPv4_Modes.Disabled;
		else if (IPv4ConfigurationMode_LinkLocal.IsChecked.GetValueOrDefault(false))    Config.IPv4_Mode = libemnema.EmNeMaDeviceConfig.IPv4_Modes.LinkLocal;
		else if (IPv4ConfigurationMode_Static.IsChecked.GetValueOrDefault(false))       Config.IPv4_Mode = libemnema.EmNeMaDeviceConfig.IPv4_Modes.Static;

		if (IPv6ConfigurationMode_LinkLocal.IsChecked.GetValueOrDefault(false))           Config.IPv6_Mode = libemnema.EmNeMaDeviceConfig.IPv6_Modes.LinkLocal;
		else if (IPv6ConfigurationMode_LinkLocal_StateFul.IsChecked.GetValueOrDefault(false))  Config.IPv6_Mode = libemnema.EmNeMaDeviceConfig.IPv6_Modes.LinkLocal_StateFul;
		else if (IPv6ConfigurationMode_LinkLocal_StateLess.IsChecked.GetValueOrDefault(false))  Config.IPv6_Mode = libemnema.EmNeMaDeviceConfig.IPv6_Modes.LinkLocal_StateInfo;
		else if (IPv6ConfigurationMode_LinkLocal_Static.IsChecked.GetValueOrDefault(false))   Config.IPv6_Mode = libemnema.EmNeMaDeviceConfig.IPv6_Modes.LinkLocal_Static;
	} // }}}

	/// <summary>
	/// Throws if any field fails to parse.
	/// </summary>
	public libemnema.EmNeMaDeviceConfig RetrieveConfigurationV0()
	{ // {{{
		libemnema.EmNeMaDeviceConfig Tmp = new libemnema.EmNeMaDeviceConfig();
		RetrieveConfiguration(Tmp);
		return Tmp;
	} // }}}

	/// <summary>
	/// Parses the shared fields first, then the V1-only NTP servers and hostname; throws on invalid
	/// input.
	/// </summary>
	public libemnema.EmNeMaDeviceConfigV1 RetrieveConfigurationV1()
	{ // {{{
		libemnema.EmNeMaDeviceConfigV1 Tmp = new libemnema.EmNeMaDeviceConfigV1();
		RetrieveConfiguration(Tmp);
		NTPServers_Parse(NTPServers.Text, ref Tmp.NTPServers);
		Hostname_Parse(Hostname.Text, ref Tmp.Hostname);
		return Tmp;
	} // }}}

	public EmNeMaConfigDisplay()
	{ // {{{
		InitializeComponent();
		this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(this.EmNeMaConfigDisplay_IsEnabledChanged);
		// Runs the hostname check once at startup; IsVersion1 is still false here, so it only
		// clears Hostname.ErrorMsg. The null event args are never read.
		Hostname_TextChanged(Hostname, null);
	} // }}}

	private void EmNeMaConfigDisplay_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
	{ // {{{
		// Only the IPv4 help popup is hidden when the control is disabled.
		if (!this.IsEnabled) helpIPv4.Visibility = Visibility.Collapsed;
	} // }}}

	// ---------------------------------------------------------------------------------------------------------------------

	private static readonly char[] SplitterCharsSpace = { ' ' };

	private void IPvX_IPAddresses_Parse(AddressFamily family, String text, ref IPAddress[] ips, ref byte[] prefixes)
	{ // {{{
		var parts = text.Split(SplitterCharsSpace, StringSplitOptions.RemoveEmptyEntries);
		// The slots are reset before the count check, so input with more than 4 entries leaves the
		// arrays cleared when the exception is thrown.
		for (int i = 0; i < 4; i++)
		{
			ips[i] = family == AddressFamily.InterNetwork ? IPAddress.Any : IPAddress.IPv6Any;
			prefixes[i] = 0;
		}
		var index = 0;
		if (parts.Length > 4) throw new Exception("Too many IP-addresses");
		foreach(var part in parts)
		{
			var idx = part.IndexOf('/');
			if (idx < 0) throw new Exception("Did not find '/'");
			ips[index] = IPAddress.Parse(part.Substring(0, idx));
			if (ips[index].AddressFamily != family) throw new Exception("Wrong address family");
			// Byte.Parse throws on non-numeric text or on values above 255; the range check then
			// limits the prefix to 1–32 for IPv4 and 1–128 for IPv6.
			prefixes[index] = Byte.Parse(part.Substring(idx + 1));
			if (family == AddressFamily.InterNetwork) { if (prefixes[index] <= 0 || prefixes[index] > 32)  throw new Exception("Prefix out of range"); }
			else                                      { if (prefixes[index] <= 0 || prefixes[index] > 128) throw new Exception("Prefix out of range"); }
			index++;
		}
	} // }}}

	/// <summary>
	/// Spaces are removed first, so blank or all-space text means no gateway and yields the
	/// family's Any address.
	/// </summary>
	private void IPvX_Gateway_Parse(AddressFamily family, String text, ref IPAddress gw)
	{ // {{{
		text = text.Replace(" ", "");
		if (text.Length == 0)
		{ gw = family == AddressFamily.InterNetwork ? IPAddress.Any : IPAddress.IPv6Any; return; }
		gw = IPAddress.Parse(text);
		if (gw.AddressFamily != family) throw new Exception("Invalid network family given in gateway");
	} // }}}

	/// <summary>
	/// Same scheme as the address list, but with 3 slots and no prefix; slots not given are reset
	/// to the family's Any address.
	/// </summary>
	private void IPvX_DNSServers_Parse(AddressFamily family, String text, ref IPAddress[] dnsservers)
	{ // {{{
		var parts = text.Split(SplitterCharsSpace, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < 3; i++)
		{
			dnsservers[i] = family == AddressFamily.InterNetwork ? IPAddress.Any : IPAddress.IPv6Any;
		}
		var index = 0;
		if (parts.Length > 3) throw new Exception("Too many DNS-servers");
		foreach(var part in parts)
		{
			dnsservers[index] = IPAddress.Parse(part);
			if (dnsservers[index].AddressFamily != family) throw new Exception("Wrong address family for DNS-server");
			index++;
		}
	} // }}}

	/// <summary>
	/// Accepts only ASCII letters, digits, '-' and '.', and at most 63 characters. Empty text
	/// passes here; Hostname_TextChanged rejects it separately.
	/// </summary>
	private void Hostname_Parse(String text, ref String hostname)
	{ // {{{
 		foreach (var k in text)
		{
			if (k >= 'a' && k <= 'z') continue;
			if (k >= 'A' && k <= 'Z') continue;
			if (k >= '0' && k <= '9') continue;
			if (k == '-' || k == '.') continue;
			throw new Exception("Invalid character in hostname");
		}
		if (text.Length > 63) throw new Exception("Too long hostname");
		hostname = text;
	} // }}}
	/// <summary>
	/// Unlike the address parser, the count is checked before the 4 slots are cleared, so input
	/// with too many names leaves ntpservers untouched. Each name uses the same character and
	/// length rules as Hostname_Parse.
	/// </summary>
	private void NTPServers_Parse(String text, ref String[] ntpservers)
	{ // {{{
		var parts = text.Split(SplitterCharsSpace, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length > 4) throw new Exception("Too many NTP servers");
		for (int i = 0; i < 4; i++)
		{
			ntpservers[i] = "";
		}
		var index = 0;
		foreach (var part in parts)
		{
			foreach (var k in part)
			{
				if (k >= 'a' && k <= 'z') continue;
				if (k >= 'A' && k <= 'Z') continue;
				if (k >= '0' && k <= '9') continue;
				if (k == '-' || k == '.') continue;
				throw new Exception("Invalid character in NTP server");
			}
			if (part.Length > 63) throw new Exception("Too long NTP server name");
			ntpservers[index] = part;
			index++;
		}
	} // }}}

	/// <summary>
	/// Same rules as NTPServers_Parse: at most 4 space-separated names of letters, digits, '-' and
	/// '.', each at most 63 characters; unused slots become empty strings.
	/// </summary>
	private void IPvX_DNSSearches_Parse(String text, ref String[] dnssearches)
	{ // {{{
		var parts = text.Split(SplitterCharsSpace, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length > 4) throw new Exception("Too many DNS-searches");
		for (int i = 0; i < 4; i++)
		{
			dnssearches[i] = "";
		}
		var index = 0;
		foreach (var part in parts)
		{
			foreach (var k in part)
			{
				if (k >= 'a' && k <= 'z') continue;
				if (k >= 'A' && k <= 'Z') continue;
				if (k >= '0' && k <= '9') continue;
				if (k == '-' || k == '.') continue;
				throw new Exception("Invalid character in DNS search");
			}
			if (part.Length > 63) throw new Exception("Too long DNS-search");
			dnssearches[index] = part;
			index++;
		}
	} // }}}

	/// <summary>
	/// Validation only. The parse writes into local arrays, so the config is not touched; the
	/// exception message, or an empty string on success, becomes the field's ErrorMsg.
	/// </summary>
	private void IPv4StaticConfig_Addresses_TextChanged(object sender, TextChangedEventArgs e)
	{ // {{{
		try
		{
			var ips = new IPAddress[4];
			var prefixes = new Byte[4];
			IPvX_IPAddresses_Parse(AddressFamily.InterNetwork, IPv4StaticConfig_Addresses.Text, ref ips, ref prefixes);
			IPv4StaticConfig_Addresses.ErrorMsg = "";
		} catch (Exception exc) { IPv4StaticConfig_Addresses.ErrorMsg = exc.Message; }
	} // }}}

	/// <summary>
	/// A null gateway is passed in because the parser only assigns to it.
	/// </summary>
	private void IPv4StaticConfig_Gateway_TextChanged(object sender, TextChangedEventArgs e)
	{ // {{{
		try
		{
			IPAddress ip = null;
			IPvX_Gateway_Parse(AddressFamily.InterNetwork, IPv4StaticConfig_Gateway.Text, ref ip);
			IPv4StaticConfig_Gateway.ErrorMsg = "";
		} catch (Exception exc) { IPv4StaticConfig_Gateway.ErrorMsg = exc.Message; }
	} // }}}

	private void IPv4StaticConfig_DNSServers_TextChanged(object sender, TextChangedEventArgs e)
	{ // {{{
		try
		{
			var dnsservers = new IPAddress[3];
			IPvX_DNSServers_Parse(AddressFamily.InterNetwork, IPv4StaticConfig_DNSServers.Text, ref (dnsservers));
			IPv4StaticConfig_DNSServers.ErrorMsg = "";
		} catch (Exception exc) { IPv4StaticConfig_DNSServers.ErrorMsg = exc.Message; }
	} // }}}

	private void IPv4StaticConfig_DNSSearches_TextChanged(object sender, TextChangedEventArgs e)
	{ // {{{
		try
		{
			var dnssearch = new String[4];
			IPvX_DNSSearches_Parse(IPv4StaticConfig_DNSSearches.Text, ref dnssearch);
			IPv4StaticConfig_DNSSearches.ErrorMsg = "";
		} catch (Exception exc) { IPv4StaticConfig_DNSSearches.ErrorMsg = exc.Message; }
	} // }}}

	private void IPv6StaticConfig_Addresses_TextChanged(object sender, TextChangedEventArgs e)
	{ // {{{
		try
		{
			var ips = new IPAddress[4];
			var prefixes = new Byte[4];
			IPvX_IPAddresses_Parse(AddressFamily.InterNetworkV6, IPv6StaticConfig_Addresses.Text, ref ips, ref prefixes);
			IPv6StaticConfig_Addresses.ErrorMsg = "";
		} catch (Exception exc) { IPv6StaticConfig_Addresses.ErrorMsg = exc.Message; }
	} // }}}

	private void IPv6StaticConfig_Gateway_TextChanged(object sender, TextChangedEventArgs e)
	{ // {{{
		try
		{
			IPAddress ip = null;
			IPvX_Gateway_Parse(AddressFamily.InterNetworkV6, IPv6StaticConfig_Gateway.Text, ref ip);
			IPv6StaticConfig_Gateway.ErrorMsg = "";
		} catch (Exception exc) { IPv6StaticConfig_Gateway.ErrorMsg = exc.Message; }
	} // }}}

	private void IPv6StaticConfig_DNSServers_TextChanged(object sender, TextChangedEventArgs e)
	{ // {{{
		try
		{
			var dnsservers = new IPAddress[3];
			IPvX_DNSServers_Parse(AddressFamily.InterNetworkV6, IPv6StaticConfig_DNSServers.Text, ref (dnsservers));
			IPv6StaticConfig_DNSServers.ErrorMsg = "";
		} catch (Exception exc) { IPv6StaticConfig_DNSServers.ErrorMsg = exc.Message; }
	} // }}}
	
	private void IPv6StaticConfig_DNSSearches_TextChanged(object sender, TextChangedEventArgs e)
	{ // {{{
		try
		{
			var dnssearch = new String[4];
			IPvX_DNSSearches_Parse(IPv6StaticConfig_DNSSearches.Text, ref dnssearch);
			IPv6StaticConfig_DNSSearches.ErrorMsg = "";
		} catch (Exception exc) { IPv6StaticConfig_DNSSearches.ErrorMsg = exc.Message; }
	} // }}}

	/// <summary>
	/// For a non-V1 config the field is disabled and its error is cleared without any check.
	/// </summary>
	private void Hostname_TextChanged(object sender, TextChangedEventArgs e)
	{ // {{{
		try
		{
			String hostname = "";
			if (!IsVersion1) { Hostname.ErrorMsg = ""; return; }
			if (Hostname.Text.Length == 0) throw new Exception("Hostname can not be empty");
			Hostname_Parse(Hostname.Text, ref hostname);
			Hostname.ErrorMsg = "";
		} catch (Exception exc) { Hostname.ErrorMsg = exc.Message; }
	} // }}}

	private void NTPServers_TextChanged(object sender, TextChangedEventArgs e)
	{ // {{{
		try
		{
			var ntpservers = new String[4];
			NTPServers_Parse(NTPServers.Text, ref ntpservers);
			NTPServers.ErrorMsg = "";
		} catch (Exception exc) { NTPServers.ErrorMsg = exc.Message; }
	} // }}}

	/// <summary>
	/// Positions the IPv4 popup below its button, one unit lower. If the popup is at least as wide
	/// as the button's right edge it is left-aligned at 0; otherwise it is shifted so its right
	/// edge lines up with the button's. Example: button at X=300 and 20 wide with a 200-wide popup
	/// gives a left margin of 120.
	/// </summary>
	private void MoveIPv4Help()
	{ // {{{
		// ActualWidth and the transform are only meaningful once the border is loaded, so nothing
		// is moved before that.
		if (helpIPv4Border.IsLoaded)
		{
			var transform = btnStaticIPv4Help.TransformToAncestor(this);
			var pos = transform.Transform(new Point(0,0));

			helpIPv4Border.Margin = new Thickness(helpIPv4Border.ActualWidth >= pos.X + btnStaticIPv4Help.ActualWidth ? 0 : pos.X + btnStaticIPv4Help.ActualWidth - helpIPv4Border.ActualWidth, pos.Y + btnStaticIPv4Help.ActualHeight+1, 0, 0);
		}
	} // }}}
	/// <summary>
	/// Places the popup's right edge at the button's left edge, level with its top; for example,
	/// button at X=500 and a 150-wide popup gives a left margin of 350.
	/// </summary>
	private void MoveHostnameHelp()
	{ // {{{
		if (helpHostnameBorder.IsLoaded)
		{
			var transform = btnHostnameHelp.TransformToAncestor(this);
			var pos = transform.Transform(new Point(0,0));

			helpHostnameBorder.Margin = new Thickness(pos.X - helpHostnameBorder.ActualWidth, pos.Y, 0, 0);
		}
	} // }}}
	private void MoveNTPServerHelp()
	{ // {{{
		if (helpNTPServerBorder.IsLoaded)
		{
			var transform = btnNTPServerHelp.TransformToAncestor(this);
			var pos = transform.Transform(new Point(0,0));

			helpNTPServerBorder.Margin = new Thickness(pos.X - helpNTPServerBorder.ActualWidth, pos.Y, 0, 0);
		}
	} // }}}

	/// <summary>
	/// The other two popups are closed first so only one is open at a time; the popup is positioned
	/// before it is toggled so it appears in the right place.
	/// </summary>
	private void BtnStaticIPv4Help_Click(object sender, RoutedEventArgs e)
	{ // {{{
		helpHostname.Visibility = Visibility.Collapsed;
		helpNTPServer.Visibility = Visibility.Collapsed;
		MoveIPv4Help();
		helpIPv4.Visibility = helpIPv4.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
	} // }}}
	private void BtnHostnameHelp_Click(object sender, RoutedEventArgs e)
	{ // {{{
		helpIPv4.Visibility = Visibility.Collapsed;
		helpNTPServer.Visibility = Visibility.Collapsed;
		MoveHostnameHelp();
		helpHostname.Visibility = helpHostname.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
	} // }}}
	private void BtnNTPServerHelp_Click(object sender, RoutedEventArgs e)
	{ // {{{
		helpIPv4.Visibility = Visibility.Collapsed;
		helpHostname.Visibility = Visibility.Collapsed;
		MoveNTPServerHelp();
		helpNTPServer.Visibility = helpNTPServer.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
	} // }}}

	/// <summary>
	/// Keeps any open popup attached to its button when the control is resized and the button
	/// moves.
	/// </summary>
	protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
	{ // {{{
		base.OnRenderSizeChanged(sizeInfo);
		if (helpIPv4.Visibility == Visibility.Visible) MoveIPv4Help();
		if (helpHostname.Visibility == Visibility.Visible) MoveHostnameHelp();
		if (helpNTPServer.Visibility == Visibility.Visible) MoveNTPServerHelp();
	} // }}}

	/// <summary>
	/// The popup's margin depends on its own ActualWidth, so it has to be placed again when its
	/// size changes.
	/// </summary>
	private void HelpIPv4_SizeChanged(object sender, SizeChangedEventArgs e)
	{ // {{{
		MoveIPv4Help();
	} // }}}
	private void helpHostname_SizeChanged(object sender, SizeChangedEventArgs e)
	{ // {{{
		MoveHostnameHelp();
	} // }}}
	private void helpNTPServer_SizeChanged(object sender, SizeChangedEventArgs e)
	{ // {{{
		MoveNTPServerHelp();
	} // }}}
} // }}}
}
