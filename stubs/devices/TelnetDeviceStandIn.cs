// Stand-in for a device that speaks TelnetObject's line protocol (stubs/, tests only; not any
// device's firmware). It listens on 127.0.0.1 (TCP, a free port) and keeps sections of
// name=value: what the test gives it (Set) and what its clients write. Lines end in '\n'.
// - "[id]": it sends its identity section, then every other section it holds, then ACK.
// - "[section]": selects a section it holds and ACKs; a section it does not hold gets NAK.
// - "name=value" in the selected section: a name the section holds is stored, reported to every
//   client as "[section]" and "name=value", then ACKed; any other name gets NAK.
// Set also reports the value to every client, as a device reports a change of its own.
// Values are kept as they travel on the line: 12, or "text" with the protocol's escapes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FenroRa.Stubs
{
	public sealed class TelnetDeviceStandIn : IDisposable
	{
		public readonly string IdentitySection;
		readonly TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
		readonly List<Socket> Clients = new List<Socket>();
		// section -> name -> value as sent on the line; everything is done under lock (Sections)
		readonly Dictionary<string, Dictionary<string, string>> Sections = new Dictionary<string, Dictionary<string, string>>();

		public TelnetDeviceStandIn(string IdentitySection)
		{
			this.IdentitySection = IdentitySection;
			Sections[IdentitySection] = new Dictionary<string, string>();
			Listener.Start();
			new Thread(Accept) { IsBackground = true, Name = "Telnet device stand-in" }.Start();
		}

		public int Port { get { return ((IPEndPoint)Listener.LocalEndpoint).Port; } }

		/// <summary>
		/// Value is an int or a string.
		/// </summary>
		public void Set(string Section, string Name, object Value)
		{
			string Text = Value is int ? Value.ToString() : "\"" + Escape((string)Value) + "\"";
			lock (Sections)
			{
				if (!Sections.ContainsKey(Section))
					Sections[Section] = new Dictionary<string, string>();
				Sections[Section][Name] = Text;
				Report(Section, Name, Text);
			}
		}

		/// <summary>
		/// The value as it travels on the line, or null when the device does not hold it.
		/// </summary>
		public string Get(string Section, string Name)
		{
			lock (Sections)
				return Sections.ContainsKey(Section) && Sections[Section].ContainsKey(Name) ? Sections[Section][Name] : null;
		}

		static string Escape(string Value)
		{
			var sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(Value))
				if (b == '\n') sb.Append("\\n");
				else if (b == '"' || b == '\\') sb.Append('\\').Append((char)b);
				else if (b >= 32 && b < 127) sb.Append((char)b);
				else sb.Append("\\x").Append(b.ToString("X2"));
			return sb.ToString();
		}

		void Report(string Section, string Name, string Text)
		{
			foreach (Socket s in Clients)
				Send(s, "[" + Section + "]\n" + Name + "=" + Text + "\n");
		}

		static void Send(Socket s, string Text)
		{
			try { s.Send(Encoding.ASCII.GetBytes(Text)); }
			catch (Exception) { }
		}

		void Accept()
		{
			while (true)
			{
				Socket s;
				try { s = Listener.AcceptSocket(); }
				catch (Exception) { return; }
				lock (Sections)
					Clients.Add(s);
				new Thread(() => Serve(s)) { IsBackground = true, Name = "Telnet device stand-in client" }.Start();
			}
		}

		void Serve(Socket s)
		{
			string Selected = null;
			var Line = new List<byte>();
			byte[] Buffer = new byte[4096];
			try
			{
				for (int n; (n = s.Receive(Buffer)) > 0; )
					for (int i = 0; i < n; i++)
					{
						if (Buffer[i] != '\n') { Line.Add(Buffer[i]); continue; }
						string Text = Encoding.ASCII.GetString(Line.ToArray());
						Line.Clear();
						if (Text != "")
							lock (Sections)
								Selected = Answer(s, Text, Selected);
					}
			}
			catch (Exception) { }
			lock (Sections)
				Clients.Remove(s);
			s.Close();
		}

		/// <summary>
		/// Answers one line from a client; returns the section selected after it.
		/// </summary>
		string Answer(Socket s, string Line, string Selected)
		{
			if (Line == "[id]")
			{
				var Dump = new StringBuilder();
				foreach (string Section in Sections.Keys.OrderBy(k => k != IdentitySection))
				{
					Dump.Append("[" + Section + "]\n");
					foreach (KeyValuePair<string, string> v in Sections[Section])
						Dump.Append(v.Key + "=" + v.Value + "\n");
				}
				Send(s, Dump + "ACK\n");
				return Selected;
			}
			if (Line[0] == '[' && Line[Line.Length - 1] == ']')
			{
				Selected = Line.Substring(1, Line.Length - 2);
				if (!Sections.ContainsKey(Selected))
					Selected = null;
				Send(s, Selected != null ? "ACK\n" : "NAK\n");
				return Selected;
			}
			int i = Line.IndexOf('=');
			string Name = i > 0 ? Line.Substring(0, i) : null;
			if (Selected == null || Name == null || !Sections[Selected].ContainsKey(Name))
			{
				Send(s, "NAK\n");
				return Selected;
			}
			Sections[Selected][Name] = Line.Substring(i + 1);
			Report(Selected, Name, Line.Substring(i + 1));
			Send(s, "ACK\n");
			return Selected;
		}

		public void Dispose()
		{
			Listener.Stop();
			lock (Sections)
				foreach (Socket s in Clients)
					s.Close();
		}
	}
}
