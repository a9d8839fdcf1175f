// Stand-in for the GameKit plug-in, a device link that can't be had here. The host part raises the
// peer events, keeps connectedPeers and reads what the link was asked to do.
using System;
using System.Collections.Generic;

public enum GameKitSessionMode { Server, Client }

public static class GameKitManager
{
	public static Action<string> peerConnected;
	public static Action<string> peerDisconnected;
	public static Action<string> peerBecameAvailable;
	public static Action<string> peerBecameUnavailable;
	public static Action<string> acceptConnectionWithPeerFailed;
	public static Action<string> receivedConnectionRequestFromPeer;
	public static List<string> connectedPeers = new List<string>();
}

public static class GameKitBinding
{
	static readonly string peerId = Random.Shared.Next().ToString();
	// What the link was asked to do, one line a call, kept for the host part.
	public static List<string> calls = new List<string>();

	public static void setSessionMode(GameKitSessionMode mode)
	{
		calls.Add("setSessionMode " + mode);
	}

	public static void setAutoConnectPeers(bool autoConnect)
	{
		calls.Add("setAutoConnectPeers " + autoConnect);
	}

	public static void initializeSessionForOnlineOnly()
	{
		calls.Add("initializeSessionForOnlineOnly");
	}

	public static string getPeerId()
	{
		return peerId;
	}

	public static void invalidateSession()
	{
		calls.Add("invalidateSession");
	}

	public static void connectToPeer(string peer)
	{
		calls.Add("connectToPeer " + peer);
	}

	public static void acceptConnectionFromPeer(string peer)
	{
		calls.Add("acceptConnectionFromPeer " + peer);
	}

	public static void sendData(string gameObject, string method, string data, bool reliable)
	{
		calls.Add("sendData " + gameObject + " " + method + " " + data);
	}

	public static void sendMessageToPeer(string peers, string gameObject, string method, string data, bool reliable)
	{
		calls.Add("sendMessageToPeer " + peers + " " + gameObject + " " + method + " " + data);
	}
}
