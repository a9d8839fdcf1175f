/*
 * Walks the Game Center match flow of MMRGameCenterFacilitator: handshake exchange, host choice,
 * repeated host data and joining a peer's server, plus reset, WAN id resolution and the failure
 * paths. Peer messages are injected with Scene.FromPeer, and outgoing ones are read back from the
 * recorded sends with Scene.Sent. The constructor calls Scene.Reset. Tests that change shared
 * state call Reset again midway to begin a second scenario.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class MatchTests
{
	// Longer than this device's guid, which must not contain it to host.
	const string Peer = "99999999999999999999";
	readonly Scene scene;
	readonly MMRGameCenterFacilitator facilitator;

	public MatchTests(Scene scene)
	{
		this.scene = scene;
		facilitator = scene.facilitator;
		scene.Reset();
	}

	// Game Center finds a two-player match while the multiplayer menu shows.
	void MatchFound()
	{
		GameCenterMultiplayerManager.matchmakerFoundMatch(2);
		Assert.True(scene.menu.feedbackMenuOpen);
	}

	[Fact]
	public void HostsAndSendsHostDataUntilAPeerConnects()
	{
		MatchFound();
		Assert.Single(Scene.Sent("recievedHandshakeData"));
		// The peer reports a ping of 1000, far above this device's, so this device is expected to
		// host.
		Scene.FromPeer("recievedHandshakeData", new HandshakeData(1000, "1", true));
		Scene.RunUntil(() => Scene.Sent("recievedHostData").Length == 1);
		Assert.True(Network.isServer);
		HostData host = facilitator.decodeHostData(Scene.Sent("recievedHostData")[0].data);
		Assert.Equal(Network.player.guid, host.guid);
		Assert.Equal(MMRGameCenterFacilitator.GAME_PORT, host.port);
		Assert.Equal("127.0.0.1", host.ip[0]);
		// After 3.5 more seconds a second HostData send is expected, so it repeats on an interval
		// while no peer is connected.
		Scene.RunFor(3.5f);
		Assert.Equal(2, Scene.Sent("recievedHostData").Length);
		using (TcpClient peer = new TcpClient(host.ip[0], host.port))
		{
			Scene.RunUntil(() => Network.connections.Length == 1);
			Scene.RunFor(3.5f);
			int sent = Scene.Sent("recievedHostData").Length;
			// With a connection in place, the count must not grow over the next seven seconds.
			Scene.RunFor(7);
			Assert.Equal(sent, Scene.Sent("recievedHostData").Length);
		}
	}

	// The peer wins: this device has a public address, so it can't host.
	void JoinPeerAt(int port, string ip = "127.0.0.1")
	{
		Network.publicAddress = true;
		MatchFound();
		Scene.FromPeer("recievedHandshakeData", new HandshakeData(50, Peer, true));
		Scene.FromPeer("recievedHostData", new SerializableHostData { ip = new[] { ip }, port = port, guid = Peer });
	}

	[Fact]
	public void JoinsThePeersServerOrGivesUpAfterTenAttempts()
	{
		// Port 0 lets the system choose a free loopback port, which is read back from the
		// listener's endpoint.
		TcpListener server = new TcpListener(IPAddress.Loopback, 0);
		server.Start();
		int port = ((IPEndPoint)server.LocalEndpoint).Port;
		JoinPeerAt(port);
		Scene.RunUntil(() => Network.isClient);
		Assert.Contains("OnConnectedToServer", scene.probe.messages);
		Assert.Equal(MMRGameCenterFacilitator.connectionPhases.unity, facilitator.ConnectionPhase);
		server.Stop();

		// The second run uses the same port with the listener stopped, so each connect attempt
		// fails.
		scene.Reset();
		JoinPeerAt(port);
		// 95 seconds is expected to cover all ten attempts, and the error appears only after the
		// last one.
		Scene.RunFor(95);
		Assert.Equal("Attempting connection 10 of 10", scene.menu.feedbackMenuItems[2]);
		Assert.Null(scene.menu.mpError);
		Scene.RunUntil(() => scene.menu.mpError != null);
		Assert.Equal("Could not connect to peer's server", scene.menu.mpError);
		Scene.RunUntil(() => !scene.menu.feedbackMenuOpen);
		Assert.False(Network.isClient);

		// A connect that fails at once counts as an attempt and waits, not spinning in one frame.
		scene.Reset();
		JoinPeerAt(port, "");
		// An empty IP fails at once. Running the frame loop on a task with a 30-second wait
		// catches a loop that would never return.
		Assert.True(Task.Run(() => Scene.RunUntil(() => scene.menu.mpError != null)).Wait(30000));
		Assert.Equal("Could not connect to peer's server", scene.menu.mpError);
		Scene.RunUntil(() => !scene.menu.feedbackMenuOpen);
	}

	[Fact]
	public void MatchFoundOffTheMultiplayerMenuLoadsTheEmptyTrack()
	{
		// With the multiplayer menu closed, a finished match is a cold start. It loads the empty
		// track and drops MenuLogic, but the facilitator survives the load.
		facilitator.OnMultiplayerMenu = false;
		GameCenterMultiplayerManager.findMatchFinished(2);
		Assert.Equal(MMRGameCenterFacilitator.mpStartStates.coldStartInternal, facilitator.StartState);
		Assert.True(GameObject.Find("/GameManager").GetComponent<GameManager>().loadingScreenShown);
		Assert.Equal("Track_Empty", Application.loadedLevelName);
		Assert.Null(GameObject.Find("/MenuLogic"));
		Assert.NotNull(GameObject.Find("MMRGameCenterFacilitator"));
		GameObject.Find("/GameManager").GetComponent<GameManager>().loadingScreenShown = false;
	}

	[Fact]
	public void FailuresGoBackToTheOnlineMenu()
	{
		Network.publicAddress = true;
		MatchFound();
		// The only peer cannot serve and this device cannot host, so no host exists among the
		// players.
		Scene.FromPeer("recievedHandshakeData", new HandshakeData(50, Peer, false));
		Scene.RunUntil(() => scene.menu.mpError != null);
		Assert.Equal("Wifi Host among players required, but not found . . ", scene.menu.mpError);
		Scene.RunUntil(() => !scene.menu.feedbackMenuOpen);
		Assert.Null(scene.menu.mpError);
		Assert.True(facilitator.OnMultiplayerMenu);

		scene.Reset();
		MatchFound();
		// With no handshake back, 19 seconds must pass without an error. The Game Center failure
		// comes only after that.
		Scene.RunFor(19);
		Assert.Null(scene.menu.mpError);
		Scene.RunUntil(() => scene.menu.mpError != null);
		Assert.Equal("GameCenter connection failed.", scene.menu.mpError);
		Scene.RunUntil(() => !scene.menu.feedbackMenuOpen);
	}

	[Fact]
	public void ResolvesWanIdAndScalesNetSpeedByDevice()
	{
		Assert.Equal("127.0.0.1", facilitator.WanIP);
		Assert.Equal("127.0.0.1|" + Network.player.guid.Substring(Network.player.guid.Length - 6), facilitator.WanNetID);

		// A 100 ms ping on an iPad2 device is expected to appear as 80 in the handshake, so the
		// reported speed is scaled by device generation.
		Ping.delay = 100;
		iPhoneSettings.generation = iPhoneGeneration.iPad2Gen;
		facilitator.ResetGCFacilitator();
		Scene.RunUntil(() => !scene.Resolving);
		GameCenterMultiplayerManager.playerConnected("late");
		Assert.Equal(80, Scene.Handshake(Scene.Sent("recievedHandshakeData").Single()).ping);
		iPhoneSettings.generation = iPhoneGeneration.Unknown;
		Ping.delay = 0;

		// With the ping target changed, resolution is expected to give -1 as the WAN IP. Setting
		// the target back lets the next resolution return the loopback address.
		facilitator.pingTarget = "127.0.0.2";
		facilitator.ResetGCFacilitator();
		Scene.RunUntil(() => facilitator.WanNetID.StartsWith("-1|"));
		facilitator.pingTarget = "127.0.0.1";
		Assert.Equal("-1", facilitator.WanIP);
		Scene.RunUntil(() => facilitator.WanNetID.StartsWith("127.0.0.1|"));
	}

	[Fact]
	public void LateJoinerAndReadyPeersGetTheHandshake()
	{
		GameCenterMultiplayerManager.playerConnected("late");
		RawMessage late = Scene.Sent("recievedHandshakeData").Single();
		Assert.Equal(new[] { "late" }, late.peers);
		Assert.Equal(Network.player.guid, Scene.Handshake(late).guid);

		// With two players expected, the first ready state sends nothing. The second sends a
		// handshake with no peer list, meaning it goes to all players.
		facilitator.ExpectedPlayers = 2;
		facilitator.recieveReadyStates("ready");
		Assert.Single(Scene.Sent("recievedHandshakeData"));
		facilitator.recieveReadyStates("ready");
		Assert.Null(Scene.Sent("recievedHandshakeData")[1].peers);
	}

	[Fact]
	public void ResetClearsTheMatch()
	{
		GameCenterMultiplayerBinding.connectedPlayerIds.Add("peer");
		MatchFound();
		// The host data and handshake from the peer fill the match state that ResetGCFacilitator
		// must clear.
		Scene.FromPeer("recievedHostData", new SerializableHostData { port = 1, guid = Peer });
		Scene.FromPeer("recievedHandshakeData", new HandshakeData(50, Peer, true));
		Assert.Equal(2, facilitator.ExpectedPlayers);
		facilitator.ResetGCFacilitator();
		Assert.Equal(0, facilitator.ExpectedPlayers);
		Assert.Empty(facilitator.peerData);
		Assert.Null(facilitator.ServerHostData);
		Assert.Equal(MMRGameCenterFacilitator.connectionPhases.disconnected, facilitator.ConnectionPhase);
		Assert.Empty(GameCenterMultiplayerBinding.getAllConnectedPlayerIds());
		Assert.Equal("", scene.menu.feedbackMenuItems[0]);
	}

	[Fact]
	public void BestHostIsTheLowestPingThatCanServeWithTiesToTheLargerGuid()
	{
		// This device's own net speed is 0: loopback answers at once.
		GameCenterMultiplayerManager.matchmakerFoundMatch(4);
		// Of the three peers, one cannot serve, one ties this device at ping 0 with guid 1000, and
		// one has ping 3. This device wins the tie against guid 1000, so it hosts.
		Scene.FromPeer("recievedHandshakeData", new HandshakeData(-1, "5", false));
		Scene.FromPeer("recievedHandshakeData", new HandshakeData(0, "1000", true));
		Scene.FromPeer("recievedHandshakeData", new HandshakeData(3, "9", true));
		Scene.RunFor(0.5f);
		Assert.Equal("This Device Will host!", scene.menu.feedbackMenuItems[1]);
		Assert.True(Network.isServer);

		scene.Reset();
		MatchFound();
		// This peer's guid is longer than this device's, so it wins the tie at ping 0, and this
		// device waits for its server info.
		Scene.FromPeer("recievedHandshakeData", new HandshakeData(0, Peer, true));
		Scene.RunFor(0.5f);
		Assert.Equal("Host Found!", scene.menu.feedbackMenuItems[1]);
		Assert.Equal("Waiting for Server Information.", scene.menu.feedbackMenuItems[2]);
		Assert.False(Network.isServer);
	}
}
