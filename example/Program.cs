// The host's part, which Unity plays for the game's scripts: it builds the main menu's scene, runs
// frames, and delivers what the Game Center plug-in would for a two-player match that this device
// hosts. Everything it prints is computed by the scripts in src/.
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;

static class Program
{
	static bool RunFramesUntil(Func<bool> done)
	{
		for (int frame = 0; frame < 3000 && !done(); frame++)
			Host.RunFrame();
		return done();
	}

	static int Main()
	{
		IpCheckServer.Start();
		// This device is behind NAT, which the facilitator counts as able to host.
		Network.publicAddress = false;
		Application.LoadLevel("MainMenu");
		MenuLogic menu = new GameObject("MenuLogic").AddComponent<MenuLogic>();
		new GameObject("GameManager").AddComponent<GameManager>();
		GameObject multiplayer = new GameObject("Multiplayer");
		GameObject facilitatorObject = new GameObject("Facilitator");
		facilitatorObject.transform.parent = multiplayer.transform;
		facilitatorObject.SetActive(false);
		MMRGameCenterFacilitator facilitator = facilitatorObject.AddComponent<MMRGameCenterFacilitator>();
		facilitator.pingTarget = "127.0.0.1";
		facilitator.debug = false;
		facilitatorObject.SetActive(true);
		if (!RunFramesUntil(() => facilitator.WanNetID != string.Empty))
			return 1;

		GameCenterBinding.localPlayerAlias = "Player One";
		facilitator.OnMultiplayerMenu = true;
		GameCenterMultiplayerManager.matchmakerFoundMatch(2);
		// The other player's device answers with its handshake: a slower ping, able to host.
		StringWriter handshake = new StringWriter();
		new XmlSerializer(typeof(HandshakeData)).Serialize(handshake, new HandshakeData(250, "99999999999999999999", true));
		GameCenterMultiplayerManager.receivedRawMessage("MMRGameCenterFacilitator", "recievedHandshakeData", Encoding.UTF8.GetBytes(handshake.ToString()));
		if (!RunFramesUntil(() => GameCenterMultiplayerBinding.sent.Any(m => m.methodName == "recievedHostData")))
			return 1;

		// The other player connects to the server named in the HostData that this device sent.
		HostData hostData = facilitator.decodeHostData(GameCenterMultiplayerBinding.sent.First(m => m.methodName == "recievedHostData").data);
		using (TcpClient otherPlayer = new TcpClient(hostData.ip[0], hostData.port))
		{
			RunFramesUntil(() => Network.connections.Length > 0);
			for (int frame = 0; frame < 40; frame++)
				Host.RunFrame();
			Console.WriteLine("Online menu feedback:");
			foreach (string line in menu.feedbackMenuItems)
				Console.WriteLine("  " + line);
			Console.WriteLine("WanNetID: " + facilitator.WanNetID);
			Console.WriteLine("Players connected to this device's server: " + Network.connections.Length);
		}
		NetService.CloseSession();
		return 0;
	}
}
