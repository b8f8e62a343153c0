using UnityEngine;
using System.Net;
using System.Net.Sockets;
using System.Text;

/// <summary>
/// Finds the baby unit on the local network over UDP on the broadcast-port preference: a running
/// server announces itself every second, and a searching client joins the first server it hears.
/// </summary>
public class LANBroadcastService : MonoBehaviour
{
	public delegate void delJoinServer(string ip);
	public delegate void delStartServer();

	/// <summary>
	/// Where the announcements go; the LAN broadcast address unless the host points it elsewhere.
	/// </summary>
	public string broadcastAddress = "255.255.255.255";
	public string ipAddress;

	private static string ANNOUNCE_MESSAGE = "MONITOR_SERVER";
	private static float ANNOUNCE_INTERVAL = 1f;

	private Game game;
	private UdpClient udp;
	private bool isSearching;
	private delJoinServer joinServer;

	public void Initialize(Game g)
	{
		game = g;
	}

	public void StartSearchBroadCasting(delJoinServer join, delStartServer start)
	{
		StopBroadCasting();
		joinServer = join;
		udp = new UdpClient();
		udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
		udp.Client.Bind(new IPEndPoint(IPAddress.Any, game.state.GetPreferenceBroadcastPort()));
		isSearching = true;
	}

	public void StartAnnounceBroadCasting()
	{
		StopBroadCasting();
		udp = new UdpClient();
		udp.EnableBroadcast = true;
		InvokeRepeating("Announce", 0f, ANNOUNCE_INTERVAL);
	}

	public void StopBroadCasting()
	{
		CancelInvoke("Announce");
		isSearching = false;
		if (udp != null)
		{
			udp.Close();
			udp = null;
		}
	}

	private void Announce()
	{
		byte[] message = Encoding.ASCII.GetBytes(ANNOUNCE_MESSAGE);
		udp.Send(message, message.Length, broadcastAddress, game.state.GetPreferenceBroadcastPort());
	}

	/// <summary>
	/// The first announcement heard is joined once, and the search stops.
	/// </summary>
	void Update()
	{
		while (isSearching && udp != null && udp.Available > 0)
		{
			IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
			byte[] message = udp.Receive(ref sender);
			if (Encoding.ASCII.GetString(message) == ANNOUNCE_MESSAGE)
			{
				StopBroadCasting();
				joinServer(sender.Address.ToString());
			}
		}
	}

	void OnDisable()
	{
		StopBroadCasting();
	}
}
