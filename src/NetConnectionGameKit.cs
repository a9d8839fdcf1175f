/*
 * Runs the session over GameKit. StartSession subscribes handlers to GameKitManager events and
 * configures GameKitBinding. Those handlers then track the server peer ID and the connection flag,
 * and report changes to NetService. When a peer connects to a server, the server sends its ID to
 * connected peers through RecieveServerInfo. A client that accepts an incoming request switches
 * itself to server mode. Messages travel with the target object's name and the function name, so
 * the receiver can invoke the method by name.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class NetConnectionGameKit : NetConnection
{
	public NetConnectionGameKit ()
	{
	}
	
	private string _localGameKitID       = string.Empty;
	private string _serverGameKitID      = string.Empty;
	private bool   _acceptIncomingConnections = false;

	public override string netID {get {return _localGameKitID;}}
	public override string serverNetID {get {return _serverGameKitID;}}

	//Sending:
	
	[DllImport("__Internal")]
	public static extern string _gameKitSendRawDataToRemoteNetService(string peerId, byte[] bytes, int length, bool reliably);
	
	
	/// <summary>
	/// Handlers are subscribed and incoming connections are enabled before the Bluetooth check. A
	/// false return therefore still leaves them attached until CloseSession.
	/// </summary>
	public override bool StartSession (SessionMode smode)
	{
		_sessionMode = smode;
		
		GameKitManager.peerConnected += OnGameKitPeerConnected;
		GameKitManager.peerDisconnected += OnGameKitPeerDisconnected;
		
		GameKitManager.peerBecameAvailable += OnGameKitPeerBecameAvailable;
		GameKitManager.peerBecameUnavailable += OnGameKitPeerBecameUnavailable;
		
		GameKitManager.acceptConnectionWithPeerFailed += OnGameKitAcceptConnectionWithPeerFailed;
		GameKitManager.receivedConnectionRequestFromPeer += OnGameKitReceivedConnectionRequestFromPeer;
		
		
		_acceptIncomingConnections = true;
		

		if (!IsBluetoothAvailable())
		{
			return false;
		}
		
		// Every mode except Client, including both online modes, maps to the GameKit server mode.
		GameKitSessionMode mode = GameKitSessionMode.Server;

		if (smode == SessionMode.Client)
		{
			mode = GameKitSessionMode.Client;
		}
		
		GameKitBinding.setSessionMode (mode);
		GameKitBinding.setAutoConnectPeers (false);
		GameKitBinding.initializeSessionForOnlineOnly ();
		_localGameKitID = GameKitBinding.getPeerId();
		

		
		// A server is its own server peer, so both IDs match and NetService is notified at once.
		if (isServer)
		{
			_serverGameKitID = _localGameKitID;
			NetService.OnServerInitialized();
		}
		
		return true;
	}
	
	public override void CloseSession ()
	{
		Debug.Log ("CloseSession");
		GameKitManager.peerConnected -= OnGameKitPeerConnected;
		GameKitManager.peerDisconnected -= OnGameKitPeerDisconnected;
		
		GameKitManager.peerBecameUnavailable -= OnGameKitPeerBecameUnavailable;
		GameKitManager.peerBecameAvailable -= OnGameKitPeerBecameAvailable;
		
		GameKitManager.acceptConnectionWithPeerFailed -= OnGameKitAcceptConnectionWithPeerFailed;
		GameKitManager.receivedConnectionRequestFromPeer -= OnGameKitReceivedConnectionRequestFromPeer;
		
		
		
		_acceptIncomingConnections = false;
		
		// Handlers are removed and the flag is cleared first. Invalidating the session is the only
		// step skipped when no Bluetooth is reported.
		if (!IsBluetoothAvailable())
		{
			return;
		}
		
		GameKitBinding.invalidateSession();
	}
	
	public override void BlockIncomingConnections ()
	{
		Debug.Log ("BlockIncomingConnections");
		_acceptIncomingConnections = false;
	}

	#region messages

	/// <summary>
	/// Called by name on the receiving side when a server sends its ID after a peer connects.
	/// Records that ID and marks this side as connected.
	/// </summary>
	public void RecieveServerInfo(string serverID)
	{
		Debug.Log("NetService:RecieveServerInfo: " + serverID);
		_serverGameKitID = serverID;
		_isConnected = true;
		NetService.OnClientConnectedToServer(serverID);
	}
	#endregion



	public static bool IsBluetoothAvailable()
	{
		return false;
	}

	public void OnGameKitPeerDisconnected(string peerId)
	{
		Debug.Log("NetService::OnGameKitPeerDisconnected. " + peerId);
		
		// On a server, losing any peer counts as a player disconnect. A client reacts only when
		// the lost peer is the server.
		if (isServer)
		{
			_isConnected = false;
			NetService.OnServerPlayerDisconnected(peerId);
		}
		else if (peerId == _serverGameKitID)
		{
			_isConnected = false;
			NetService.OnDisconnectedFromServer ();
		}
	}
	public void OnGameKitPeerBecameUnavailable(string peerId)
	{
		Debug.Log("NetService::OnGameKitPeerBecameUnavailable. " + peerId);
		
		if (isServer)
		{
			_isConnected = false;
			NetService.OnServerPlayerDisconnected(peerId);
		}
		else if (peerId == _serverGameKitID)
		{
			_isConnected = false;
			NetService.OnDisconnectedFromServer ();
		}
	}
	
	public void OnGameKitPeerConnected(string peerId)
	{
		Debug.Log("NetService:OnGameKitPeerConnected: " + peerId);
		if (isServer)
		{
			// Refreshes the server ID from the local peer ID, then sends it to every connected
			// peer, including peers that already have it.
			_serverGameKitID = GameKitBinding.getPeerId();
			
			SendMessageToOthers(this, "RecieveServerInfo", _serverGameKitID, true);
			NetService.OnServerPlayerConnected(peerId);
			_isConnected = true;
		}
	}
	
	public void OnGameKitPeerBecameAvailable(string peerId)
	{
		Debug.Log("NetService:OnGameKitPeerBecameAvailable: " + peerId);
		// Only clients start connections, and only while fewer than two peers are connected.
		if (_acceptIncomingConnections && !isServer && GameKitManager.connectedPeers.Count < 2)
		{
			Debug.Log ("Initiating connection");
			GameKitBinding.connectToPeer (peerId);
		}
	}
	
	public void OnGameKitReceivedConnectionRequestFromPeer(string peerId)
	{
		Debug.Log("NetService:OnGameKitReceivedConnectionRequestFromPeer: " + peerId);
		
		if (_acceptIncomingConnections && GameKitManager.connectedPeers.Count < 2)
		{
			// Accepting a request makes this side the server, so the later peer-connected event
			// takes the server branch.
			if (!isServer)
			{
				Debug.Log ("Switching to the server mode");
				_sessionMode = SessionMode.Server;
			}
			Debug.Log ("Accepting connection");
			GameKitBinding.acceptConnectionFromPeer(peerId);
		}
	}
	
	public void OnGameKitAcceptConnectionWithPeerFailed(string peerId)
	{
		Debug.Log("NetService:OnGameKitAcceptConnectionWithPeerFailed: " + peerId);
		
		// While not yet connected, falls back to connecting outward to the same peer.
		if (!_isConnected)
		{
			GameKitBinding.connectToPeer (peerId);
		}
	}

	// RPC
	public override void BroadcastMessageToEveryone( Component destObject, string functionName, string data, bool reliable)
	{
		// Sends to remote peers and also invokes the method locally, so the sender runs it as
		// well.
		GameKitBinding.sendData(destObject.name, functionName, data, reliable);
		destObject.SendMessage(functionName, data, SendMessageOptions.DontRequireReceiver);
	}
	
	public override void SendMessageToServer(Component destObject, string functionName, string data, bool reliable)
	{
		// Targets the server ID set in StartSession, OnGameKitPeerConnected or RecieveServerInfo.
		// The ID is empty until one of those sets it.
		GameKitBinding.sendMessageToPeer(_serverGameKitID, destObject.name, functionName, data, reliable);
	}

	public override void SendMessageToOthers( Component destObject, string functionName, string data, bool reliable)
	{
		string peers = string.Empty;
		
		foreach (string p in GameKitManager.connectedPeers)
		{
			peers += "," + p;
		}
		
		// Drops the leading comma: peers A and B give ",A,B", which becomes "A,B". With no peers
		// the string stays empty.
		if (peers.Length > 1)
		{
			peers = peers.Substring (1);
		}
		
		GameKitBinding.sendMessageToPeer(peers, destObject.name, functionName, data, reliable);
	}
}
