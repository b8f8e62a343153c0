/*
 * Wraps the built-in Unity networking so that one device runs as a server for up to four clients,
 * and other devices find it by LAN broadcast and join it. Initialize must run before Start,
 * because Start hands the game to the broadcast service and the start methods read the port from
 * its state. The static connectedClients counter is kept by the connection callbacks. Most Send
 * methods forward to netSync only while that counter is above zero. On the server, each join
 * network-instantiates a fresh NetSync, which registers itself in netSync.
 */
using UnityEngine;

public class Net : MonoBehaviour {

	public GameObject netSyncPrefab;
	public NetSync netSync;
	
	private Game game;
	private LANBroadcastService lanBroadcastService;
	private State state;

	/// <summary>
	/// Set by StopClient and cleared by StartClient; OnDisconnectedFromServer restarts the search
	/// only while it is false.
	/// </summary>
	private bool deliberateStop;
	
	/// <summary>
	/// On the server this is the number of joined players; on a client it is 1 while connected. The
	/// connection callbacks raise and lower it, and each start and stop resets it to zero.
	/// </summary>
	public static int connectedClients;
	
	private static int SEND_RATE = 8;
	
	private static int NUMBER_OF_CONNECTIONS = 4;
	
	/// <summary>
	/// Both sides use this same constant: the server demands it as incomingPassword and
	/// ServerIPFound sends it.
	/// </summary>
	private static string NET_PASSWORD = "NET_PASSWORD_PLACEHOLDER";

	
	
	private void Awake ()
	{
		lanBroadcastService = GetComponent<LANBroadcastService> ();
	}
	
	
	private void OnDisable ()
	{
		Network.Disconnect ();
	}
	
	private void Start	()
	{
		lanBroadcastService.Initialize (game);
	}
	
	public void Initialize (Game g)
	{
		game = g;
		state = game.state;
	}
	
	public void StartServer ()
	{
		connectedClients = 0;
		Network.sendRate = SEND_RATE;
		Network.incomingPassword = NET_PASSWORD;
		// The port comes from stored preferences and must match what clients use in ServerIPFound,
		// or joins fail.
		NetworkConnectionError error = Network.InitializeServer (NUMBER_OF_CONNECTIONS, state.GetPreferenceServerPort (), false);
		// Errors are only logged; on success Unity later calls OnServerInitialized, which starts
		// announcing the server on the LAN.
		if (error != NetworkConnectionError.NoError) {
			Game.MyDebug ("Error initializing Server: " + error);
		} else {
			Game.MyDebug ("Server initialized without errors on port: " + state.GetPreferenceServerPort ());	
		}



	}
	
	public void StopServer	()
	{
		Game.MyDebug ("Stopping server, disconnected all connections");
		Network.Disconnect ();
		connectedClients = 0;
		lanBroadcastService.StopBroadCasting ();
	
	}
	
	public void StartClient	()
	{
	
		connectedClients	= 0;
		deliberateStop = false;
		lanBroadcastService.ipAddress = Network.player.ipAddress;
		// ServerIPFound connects once the broadcast service reports a server; ServerStart is an
		// empty callback.
		LANBroadcastService.delJoinServer joinS = new LANBroadcastService.delJoinServer (ServerIPFound);
		LANBroadcastService.delStartServer startS = new LANBroadcastService.delStartServer (ServerStart);
		lanBroadcastService.StartSearchBroadCasting (joinS, startS);
	
		game.SetConnectionStatus (connectedClients);
	
	}

	public void StopClient	()
	{
		Game.MyDebug ("Stopping client, disconnected all connections");
		connectedClients		= 0;
		// Must be set before Network.Disconnect below, which raises OnDisconnectedFromServer;
		// otherwise that handler would start searching again.
		deliberateStop = true;
		
		if (netSync != null)
			Destroy (netSync.gameObject);
		
		Network.Disconnect ();
		lanBroadcastService.StopBroadCasting ();
	}
	
	
	private void OnServerInitialized ()
	{
		Game.MyDebug ("Server initialized and ready.");
		game.SetConnectionStatus (connectedClients);
		lanBroadcastService.StartAnnounceBroadCasting ();
	}

	
	private void OnPlayerConnected (NetworkPlayer player)
	{
		Game.MyDebug ("player connected " + player.ipAddress);
		connectedClients++;
		// Clears the server's own buffered RPCs and network objects before instantiating a new
		// NetSync, so each join replaces the sync object rather than adding another one.
		Network.RemoveRPCs (Network.player);
		Network.DestroyPlayerObjects (Network.player);
		Network.Instantiate	(netSyncPrefab, Vector3.zero, Quaternion.identity, 0);
		game.SetConnectionStatus (connectedClients);
		SendVideoDimension ();
		SendServerVersion ();
	}
	
	
	private void OnConnectedToServer ()
	{
		connectedClients++;
		game.SetConnectionStatus (connectedClients);
		Game.MyDebug ("Connected to server " + connectedClients);

	}

	private void OnFailedToConnect()
	{
		Game.MyDebug ("Connection to server failed");
	}
	
	
	private void OnPlayerDisconnected (NetworkPlayer p)
	{
		string ipAddress = p.ipAddress;

		Game.MyDebug ("player disconnects " + ipAddress);
		Network.RemoveRPCs (p);
		Network.DestroyPlayerObjects (p);
		connectedClients--;
		game.SetConnectionStatus	(connectedClients);
		// Lets the game end a talk-to-baby session tied to the address that just left.
		game.CheckForOpenTalkToBabyConnection(ipAddress);	
	
	}

	private void OnDisconnectedFromServer (NetworkDisconnection nD)
	{
		// Only a client reconnects: an unexpected drop restarts the LAN search and starts a
		// warning sound loop, while a deliberate StopClient does neither.
		if (Network.isClient) {
			connectedClients--;
			// Destroys the sync object, if one arrived, before reconnecting; a new one arrives
			// through network instantiation on the next join.
			if (netSync != null)
				Destroy (netSync.gameObject);
			netSync = null;
			lanBroadcastService.StopBroadCasting	();

			if (!deliberateStop) {
				StartClient	();
				game.ActivateWarningSoundLoop	();
			}
		} else {
			
			game.SetConnectionStatus (connectedClients);
		}
	}
	
	public void ServerIPFound (string ip)
	{
		NetworkConnectionError error = Network.Connect (ip,	state.GetPreferenceServerPort (), NET_PASSWORD);
		// NoError means only that the attempt began; the outcome arrives later in
		// OnConnectedToServer or OnFailedToConnect.
		if (error == NetworkConnectionError.NoError) {
			Game.MyDebug ("Connected to server on port: " + state.GetPreferenceServerPort ());
		}
	}

	public void ServerStart	()
	{
	}

	public void SendTrialTimerEnded	()
	{
		if (connectedClients > 0)
			netSync.SendTrialTimerEnded ();
	}

	public void SendBatteryRecordingState (Lamp.State s)
	{
		if (connectedClients > 0)
			netSync.SendBatteryRecordingState ((int)s);
	}
	
	
	public void SendBatteryRecordingLevel (float level)
	{
		if (connectedClients > 0)
			netSync.SendBatteryRecordingLevel (level);
	}


	public void SendVideoDimension	()
	{
		if (connectedClients > 0)
		netSync.SendVideoDimension ();
	}

	public void SendServerVersion ()
	{
		// The if guards the whole try statement. Any exception from the send is logged and passed
		// to the game as a version warning.
		if (connectedClients > 0)
		try {
			netSync.SendServerVersion ();
			
		} catch (System.Exception e) {
			Game.MyDebug ("No method available, client is older than server" + e.ToString ());
			game.WarningDueToVersion ();
			
		}
	}
	
	public void SendClientVersion ()
	{
		// Here an exception makes the game abort rather than warn.
		if (connectedClients > 0)
		try {
			netSync.SendClientVersion ();
			
		} catch (System.Exception e) {
			Game.MyDebug ("No method SendClientVersion available, server is older than client " + e.ToString ());
			game.AbortDueToVersion ();
			
		}
	}
	
	public void SendTransmissionAndImages	()
	{
		if (connectedClients > 0)
			try {
				netSync.SendTransmissionAndImages ();
			
		} catch (System.Exception e) {
					Game.MyDebug ("No method  SendTransmissionAndImages available, server is older than client " + e.ToString ());
			
		}
	}


	public void SendAudio (byte[] opusBytes)
	{
		netSync.SendAudio	(opusBytes);
	}

	public void SendAudioTalkToBaby (byte[] opusBytes)
	{
		netSync.SendAudioTalkToBaby (opusBytes);
	}

	public void SendVideo (byte[] pixels)
	{
		netSync.SendVideo	(pixels);
	}

	public void SendSensitivityKnobPos (int pos)
	{
		if (connectedClients > 0) {
			// The server pushes to all clients, a client sends to the server; the same receiver
			// handles both.
			if (Network.isServer) {
				netSync.SendSensitivityKnobPosToClients (pos);
			} else {
				netSync.SendSensitivityKnobPosToServer (pos);
			}
		}
	}
	
	public void SendContinueVideoToServer ()
	{
		if (connectedClients > 0)
		netSync.SendContinueVideoToServer ();
	}
	
	public void SendContinueVideoToClients ()
	{
		
		if (connectedClients > 0)
		netSync.SendContinueVideoToClients ();
	}
	
	public void SendPauseVideoToClients	()
	{
		if (connectedClients > 0)
		netSync.SendPauseVideoToClients ();
	}

	public void SendStartServerTalkToBaby	()
	{
		if (connectedClients > 0)
		netSync.SendStartServerTalkToBaby ();
	}

	public void SendStopServerTalkToBaby()
	{
		if (connectedClients > 0)
		netSync.SendStopServerTalkToBaby ();
	}
}
