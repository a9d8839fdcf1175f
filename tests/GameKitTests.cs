/*
 * Drives the GameKit connection through the static GameKitManager events, then checks the binding
 * calls and Probe messages that result. The constructor closes any session and empties the
 * recorded calls, the connected peers and the probe messages, so each test starts from the same
 * state. Start opens a session in the given mode and returns the NetConnectionGameKit component
 * that the NetService object holds.
 */
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class GameKitTests
{
	readonly Probe probe;

	public GameKitTests(Scene scene)
	{
		probe = scene.probe;
		NetService.CloseSession();
		GameKitBinding.calls.Clear();
		GameKitManager.connectedPeers.Clear();
		probe.messages.Clear();
	}

	static NetConnectionGameKit Start(NetConnection.SessionMode mode)
	{
		// StartSession is expected to return false for GameKit. The component is still attached
		// and its handlers subscribed, as the first test shows.
		Assert.False(NetService.StartSession(NetService.ConnectionMode.GameKit, mode));
		return GameObject.Find("NetService").GetComponent<NetConnectionGameKit>();
	}

	[Fact]
	public void StartIsRefusedWithHandlersSubscribedAndCloseRemovesThem()
	{
		Start(NetConnection.SessionMode.Client);
		GameKitManager.peerBecameAvailable("p1");
		Assert.Contains("connectToPeer p1", GameKitBinding.calls);
		NetService.CloseSession();
		GameKitBinding.calls.Clear();
		// The null-conditional call is needed because, once CloseSession has removed every
		// handler, the event holds no delegate.
		GameKitManager.peerBecameAvailable?.Invoke("p2");
		Assert.Empty(GameKitBinding.calls);
	}

	[Fact]
	public void ServerSendsItsIdToAConnectedPeer()
	{
		Start(NetConnection.SessionMode.Server);
		GameKitManager.connectedPeers.Add("p1");
		GameKitManager.peerConnected("p1");
		Assert.Contains("sendMessageToPeer p1 NetService RecieveServerInfo " + GameKitBinding.getPeerId(), GameKitBinding.calls);
		Assert.Contains("OnPlayerConnected p1", probe.messages);
	}

	[Fact]
	public void ClientConnectsToPeersAndBecomesServerOnRequest()
	{
		NetConnectionGameKit link = Start(NetConnection.SessionMode.Client);
		GameKitManager.acceptConnectionWithPeerFailed("p1");
		Assert.Contains("connectToPeer p1", GameKitBinding.calls);
		GameKitManager.receivedConnectionRequestFromPeer("p2");
		// A connection request from a peer turns the client into the server, and that peer is
		// accepted.
		Assert.True(link.isServer);
		Assert.Contains("acceptConnectionFromPeer p2", GameKitBinding.calls);
		GameKitManager.peerConnected("p2");
		// Once acting as server with a connected peer, a failed accept no longer leads to a new
		// connectToPeer.
		GameKitManager.acceptConnectionWithPeerFailed("p3");
		Assert.DoesNotContain("connectToPeer p3", GameKitBinding.calls);
	}

	[Fact]
	public void ClientLearnsTheServerFromRecieveServerInfo()
	{
		NetConnectionGameKit link = Start(NetConnection.SessionMode.Client);
		GameObject.Find("NetService").SendMessage("RecieveServerInfo", "server");
		Assert.True(link.isConnected);
		Assert.Equal("server", link.serverNetID);
		Assert.Contains("OnConnectedToServer", probe.messages);
	}

	[Fact]
	public void LostPeersNotifyServerAndClient()
	{
		Start(NetConnection.SessionMode.Server);
		GameKitManager.peerDisconnected("p1");
		Assert.Equal(new[] { "OnPlayerDisconnected p1" }, probe.messages);

		NetService.CloseSession();
		probe.messages.Clear();
		NetConnectionGameKit link = Start(NetConnection.SessionMode.Client);
		link.RecieveServerInfo("server");
		// Losing a peer other than the known server leaves the client connected. Only losing the
		// server itself disconnects it.
		GameKitManager.peerBecameUnavailable("other");
		GameKitManager.peerDisconnected("other");
		Assert.True(link.isConnected);
		GameKitManager.peerBecameUnavailable("server");
		Assert.False(link.isConnected);
		Assert.Equal(new[] { "OnConnectedToServer", "OnDisconnectedFromServer" }, probe.messages);
	}

	[Fact]
	public void MessagesGoToServerOthersAndEveryone()
	{
		NetConnectionGameKit link = Start(NetConnection.SessionMode.Client);
		link.RecieveServerInfo("server");
		GameKitManager.connectedPeers.AddRange(new[] { "a", "b" });
		link.SendMessageToServer(probe, "Receive", "1", true);
		link.SendMessageToOthers(probe, "Receive", "2", true);
		link.BroadcastMessageToEveryone(probe, "Receive", "3", true);
		// A message to the server goes to its net id, and a message to others goes to the
		// comma-joined connected peers. A broadcast goes out through sendData and is also
		// delivered locally, as the Receive 3 entry shows.
		Assert.Equal(new[] { "sendMessageToPeer server Probe Receive 1", "sendMessageToPeer a,b Probe Receive 2", "sendData Probe Receive 3" }, GameKitBinding.calls);
		Assert.Contains("Receive 3", probe.messages);
	}
}
