/*
 * Carries all RPC traffic between server and clients through the NetworkView on the
 * network-instantiated object. On arrival it looks up the Net and Monitor objects at the scene
 * root and registers itself in Net.netSync. On a client it then reports the client version and the
 * client's transmit-time and image-rate preferences to the server. Each Send method names its
 * Receive method by string, so those names must stay equal; the Receive methods forward to
 * Monitor. Static helpers pack objects with BinaryFormatter and unpack only primitive types.
 */
using UnityEngine;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

public class NetSync : MonoBehaviour {

	private NetworkView netView;
	private Net net;
	private Monitor  monitor;

	private void Awake ()
	{
		netView = GetComponent <NetworkView> ();
	}

	void OnNetworkInstantiate (NetworkMessageInfo info)
	{
		// Needs root objects named Net and Monitor; without them the lookup fails with a null
		// reference.
		net = GameObject.Find ("/Net").GetComponent <Net> ();
		monitor = GameObject.Find ("/Monitor").GetComponent <Monitor> ();
		// On the server, drops any buffered RPCs on this view.
		if (Network.isServer)
			Network.RemoveRPCs (netView.viewID);
			
		net.netSync = this;
		if (Network.isClient) {
			net.SendClientVersion	();
			net.SendTransmissionAndImages	();
		}
			
	}

	public void SendVideoDimension ()
	{
		netView.RPC ("ReceiveVideoDimension", RPCMode.Others, monitor.GetVideoDimension ());
	}
	
	public void SendServerVersion ()
	{
		netView.RPC ("ReceiveServerVersion", RPCMode.Others, Game.VERSION);
	}
	
	public void SendClientVersion ()
	{
		netView.RPC ("ReceiveClientVersion", RPCMode.Server, Game.VERSION);
	}
	
	public void SendTransmissionAndImages ()
	{
		// The client's values overwrite the server's stored preferences in
		// ReceiveTransmissionAndImages.
		netView.RPC ("ReceiveTransmissionAndImages", RPCMode.Server, monitor.state.GetPreferenceTransmitTime (), monitor.state.GetPreferenceImagesPerSecond ());
	}
	
	public void SendStartServerTalkToBaby ()
	{
		// Start passes the client's address as an argument, while stop takes it from the sender
		// info on the server side.
		netView.RPC ("ReceiveStartServerTalkToBaby", RPCMode.Server, Network.player.ipAddress);
	}
	
	public void SendStopServerTalkToBaby ()
	{
		netView.RPC ("ReceiveStopServerTalkToBaby", RPCMode.Server);
	}
	
	/// <summary>
	/// Unity fills the message info; the sender passes no arguments.
	/// </summary>
	[RPC]
	public void ReceiveStopServerTalkToBaby (NetworkMessageInfo info)
	{
		monitor.ReceiveStopServerTalkToBaby	(info.sender.ipAddress);
	}
	
	
	[RPC]
	public void ReceiveStartServerTalkToBaby (string ipAddress)
	{
		monitor.ReceiveStartServerTalkToBaby	(ipAddress);
	}

	[RPC]
	public void ReceiveVideoDimension (Vector3 dimension)
	{
		monitor.SetVideoDimension (dimension);
	}

	[RPC]
	public void ReceiveServerVersion (int version)
	{
		monitor.CompareServerVersion	(version);
	}
	
	[RPC]
	public void ReceiveClientVersion (int version)
	{
		monitor.CompareClientVersion	(version);
	}
	
	[RPC]
	public void ReceiveTransmissionAndImages (int transmitTimeOfClient, int imagesPerSecondOfClient)
	{

		monitor.state.SetPreferenceTransmitTime	(transmitTimeOfClient);
		monitor.state.SetPreferenceImagesPerSecond	(imagesPerSecondOfClient);
	}

	public void SendAudio (byte[] opusBytes)
	{
		// Both audio senders target ReceiveAudioOpus: the server sends to all clients, a talking
		// client only to the server, and Monitor keys the buffer by sender address.
		netView.RPC ("ReceiveAudioOpus", RPCMode.Others, opusBytes);
	}
	
	public void SendAudioTalkToBaby (byte[] opusBytes)
	{
		netView.RPC ("ReceiveAudioOpus", RPCMode.Server, opusBytes);
	}


	public void SendAudio (float[] samples)
	{
		// Overload packing raw samples with BinaryFormatter instead of Opus bytes.
		byte[] ba = Serialize (samples);
		netView.RPC ("ReceiveAudio", RPCMode.Others, ba);

	}
	
	[RPC]
	public void ReceiveAudioOpus (byte[] ba, NetworkMessageInfo info)
	{
		monitor.AddOpusBytesToAudioBuffer (ba, info.sender.ipAddress);
	}
	

	public void SendVideo (byte[] ba)
	{

		netView.RPC ("ReceiveVideo", RPCMode.Others, ba);
	}

	[RPC]
	public void ReceiveVideo (byte[] ba)
	{
	
		monitor.SetVideoFrame (ba);
	}




	public void SendSensitivityKnobPosToClients (int pos)
	{
		netView.RPC ("ReceiveSensitivityKnobPos", RPCMode.Others, pos);
	}
	
	public void SendSensitivityKnobPosToServer (int pos)
	{
		netView.RPC ("ReceiveSensitivityKnobPos", RPCMode.Server, pos);
	}
	
	[RPC]
	public void ReceiveSensitivityKnobPos (int pos)
	{
		monitor.ReceiveSensitivityKnobPos	(pos);
	}
	
	[RPC]
	public void ReceiveContinueVideoOnClients ()
	{
		monitor.ReceiveContinueVideoOnClients	();
	}
	
	[RPC]
	public void ReceiveContinueVideoOnServer ()
	{
		monitor.ReceiveContinueVideoOnServer	();
	}
	
	
	[RPC]
	public void ReceivePauseVideoOnClients ()
	{
		monitor.ReceivePauseVideoOnClients	();
	}
	
	[RPC]
	public void ReceiveTrialTimerEnded ()
	{
		monitor.ReceiveTrialTimerEnded	();
	}
	
	
	
	public void SendBatteryRecordingState (int s)
	{
		// The lamp state travels as an int because RPC arguments cannot be enums;
		// ReceiveBatteryRecordingState casts it back.
		netView.RPC ("ReceiveBatteryRecordingState", RPCMode.Others, s);
	}
	
	[RPC]
	public void ReceiveBatteryRecordingState (int s)
	{
		monitor.SetBatteryRecordingLamp	((Lamp.State)s);
	}
	
	
	
	
	
	public void SendBatteryRecordingLevel (float s)
	{
		netView.RPC ("ReceiveBatteryRecordingLevel", RPCMode.Others, s);
	}
	
	[RPC]
	public void ReceiveBatteryRecordingLevel (float level)
	{

		// Uses the float overload of the same Monitor method, unlike the state receiver.
		monitor.SetBatteryRecordingLamp	(level);


	}
	
	public void SendContinueVideoToServer ()
	{
		netView.RPC ("ReceiveContinueVideoOnServer", RPCMode.Server);
	}
	
	public void SendContinueVideoToClients (){
	
	netView.RPC ("ReceiveContinueVideoOnClients", RPCMode.Others);
	}
	
	public void SendPauseVideoToClients ()
	{
		netView.RPC ("ReceivePauseVideoOnClients", RPCMode.Others);
	}
	public void SendTrialTimerEnded ()
	{
		netView.RPC ("ReceiveTrialTimerEnded", RPCMode.Others);
	}
	

	
	private byte[] ToByteArray (float[] fa)
	{
		// Four bytes per float in machine byte order: 256 samples become 1024 bytes.
		byte[] ba = new byte[fa.Length * 4];
		System.Buffer.BlockCopy (fa, 0, ba, 0, ba.Length);
		return ba;
	}
	
	private float[] ToFloatArray (byte[] ba)
	{
		// Expects a length that is a multiple of four: 1024 bytes give 256 floats.
		float[] fa = new float[ba.Length / 4];
		System.Buffer.BlockCopy (ba, 0, fa, 0, ba.Length);
		return fa;
	}
	
	
	
	
	public static byte[] Serialize	 (object toSerialize)
	{
		BinaryFormatter bf = new BinaryFormatter ();
		MemoryStream ms = new MemoryStream ();
		bf.Serialize		(ms, toSerialize);
		return ms.ToArray ();
	}
	
	public static T	 Deserialize<T> (byte[] toDeserialize)
	{
		BinaryFormatter bf = new BinaryFormatter ();
		// Restricts the types the stream may create, see PrimitiveTypesBinder; the final cast
		// throws InvalidCastException if the object is not a T.
		bf.Binder = new PrimitiveTypesBinder ();
		
		MemoryStream ms = new MemoryStream (toDeserialize);
		return (T)bf.Deserialize	(ms);
	}
	
	private sealed class PrimitiveTypesBinder : SerializationBinder
	{
		public override System.Type BindToType (string assemblyName, string typeName)
		{
			// Accepts primitives, strings and arrays of primitives. A float[] passes, while a
			// List<float> or a name that cannot be resolved throws SerializationException.
			System.Type t = System.Type.GetType (typeName + ", " + assemblyName);
			if (t != null && (t.IsPrimitive || t == typeof(string) || (t.IsArray && t.GetElementType ().IsPrimitive)))
				return t;
			throw new SerializationException ("Type not allowed: " + typeName);
		}
	}
	
}
