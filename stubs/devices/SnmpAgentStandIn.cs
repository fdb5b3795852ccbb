// Stand-in for a device's SNMP agent (stubs/, tests only; not the device's firmware).
// It listens on 127.0.0.1 (UDP, a free port) and answers SNMPv2c GET, GETNEXT and SET from its
// own table of values: GET and GETNEXT with any community; SET only with its write community (a
// request with another one gets no answer, as an agent drops it) and only for an OID it holds or a
// new row of a column it holds, which creates that cell (else error noCreation). A SET's answer
// carries the values as stored.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SnmpSharpNet;

namespace FenroRa.Stubs
{
	public sealed class SnmpAgentStandIn : IDisposable
	{
		const int NoCreation = 11;
		readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		readonly string WriteCommunity;
		/// <summary>
		/// The agent's state; lock it to read or change it while the agent runs.
		/// </summary>
		public readonly SortedDictionary<Oid, AsnType> Values = new SortedDictionary<Oid, AsnType>();

		public SnmpAgentStandIn(string WriteCommunity)
		{
			this.WriteCommunity = WriteCommunity;
			socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
			new Thread(Run) { IsBackground = true, Name = "SNMP agent stand-in" }.Start();
		}

		public int Port { get { return ((IPEndPoint)socket.LocalEndPoint).Port; } }

		void Run()
		{
			byte[] buffer = new byte[0x10000];
			while (true)
			{
				EndPoint from = new IPEndPoint(IPAddress.Any, 0);
				int length;
				try
				{
					length = socket.ReceiveFrom(buffer, ref from);
				}
				catch (Exception)
				{
					return;
				}
				SnmpV2Packet request = new SnmpV2Packet();
				try
				{
					request.decode(buffer, length);
				}
				catch (FormatException)
				{
					continue;
				}
				Pdu answer = Answer(request);
				if (answer != null)
					socket.SendTo(new SnmpV2Packet(request.Community.ToString()) { Pdu = answer }.encode(), from);
			}
		}

		Pdu Answer(SnmpV2Packet request)
		{
			Pdu answer = new Pdu(PduType.Response) { RequestId = request.Pdu.RequestId };
			lock (Values)
			{
				if (request.Pdu.Type == (byte)PduType.Set)
				{
					if (request.Community.ToString() != WriteCommunity)
						return null;
					int missing = request.Pdu.VbList.TakeWhile(vb => Values.Keys.Any(k => Column(k).Equals(Column(vb.Oid)))).Count();
					if (missing < request.Pdu.VbList.Count)
					{
						answer.ErrorStatus = NoCreation;
						answer.ErrorIndex = missing + 1;
					}
					else
					{
						foreach (Vb vb in request.Pdu.VbList)
							Values[vb.Oid] = vb.Value;
					}
				}
				foreach (Vb vb in request.Pdu.VbList)
				{
					if (request.Pdu.Type == (byte)PduType.GetNext)
					{
						Oid next = Values.Keys.FirstOrDefault(k => k.CompareTo(vb.Oid) > 0);
						answer.VbList.Add(next ?? vb.Oid, next != null ? Values[next] : V2Error.EndOfMibView());
					}
					else
						answer.VbList.Add(vb.Oid, Values.TryGetValue(vb.Oid, out AsnType value) ? value : V2Error.NoSuchObject());
				}
			}
			return answer;
		}

		/// <summary>
		/// The cell's OID without its row index (the last arc).
		/// </summary>
		static Oid Column(Oid cell)
		{
			uint[] arcs = cell.ToArray();
			return new Oid(arcs.Take(arcs.Length - 1).ToArray());
		}

		public void Dispose()
		{
			socket.Close();
		}
	}
}
