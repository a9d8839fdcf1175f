/*
 * Provides the shared fixture for every test in the Unity collection, along with helpers to drive
 * frames and inspect traffic. Scene builds the main menu once, starts the IP check server and
 * waits for the facilitator to resolve its WAN id. Reset brings that shared state back to the
 * online menu between scenarios. The static helpers advance frames, serialize and read Game Center
 * messages, create asset files and gather open message boxes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every test class in this collection receives the single Scene instance created by xUnit.
/// </summary>
[CollectionDefinition("Unity")]
public class UnityCollection : ICollectionFixture<Scene>
{
}

// The main menu's scene, built once as Unity would hold it: the facilitator keeps its first
// instance for the static handlers, so every test shares it and resets it.
public class Scene
{
	public MMRGameCenterFacilitator facilitator;
	public Probe probe;

	public Scene()
	{
		IpCheckServer.Start();
		Network.publicAddress = false;
		Application.LoadLevel("MainMenu");
		GameObject parent = new GameObject("Multiplayer");
		GameObject child = new GameObject("Facilitator");
		child.transform.parent = parent.transform;
		// The object is kept inactive while the facilitator is added, so pingTarget is set before
		// the component first runs.
		child.SetActive(false);
		facilitator = child.AddComponent<MMRGameCenterFacilitator>();
		facilitator.pingTarget = "127.0.0.1";
		child.SetActive(true);
		probe = new GameObject("Probe").AddComponent<Probe>();
		// The probe survives level loads, so it keeps collecting messages after Reset reloads
		// MainMenu.
		UnityEngine.Object.DontDestroyOnLoad(probe);
		RunUntil(() => !Resolving);
	}

	public MenuLogic menu { get { return GameObject.Find("/MenuLogic").GetComponent<MenuLogic>(); } }

	/// <summary>
	/// True while the facilitator is still working out its WAN id. Tests wait for it to clear
	/// before starting a match.
	/// </summary>
	public bool Resolving { get { return (bool)typeof(MMRGameCenterFacilitator).GetField("resolvingWanNetworkID", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(facilitator); } }

	// Back on the main menu's online menu with no match, no session and the WAN id resolved.
	public void Reset()
	{
		Network.publicAddress = false;
		Ping.delay = 0;
		if (Application.loadedLevelName != "MainMenu")
			Application.LoadLevel("MainMenu");
		// MenuLogic and GameManager are recreated if an earlier level load removed them.
		if (GameObject.Find("/MenuLogic") == null)
			new GameObject("MenuLogic").AddComponent<MenuLogic>();
		if (GameObject.Find("/GameManager") == null)
			new GameObject("GameManager").AddComponent<GameManager>();
		NetService.CloseSession();
		menu.SendMessage("CancelOnlineConnection");
		menu.mpError = null;
		// What the cancelled match still runs ends within a share of its HostData.
		RunFor(3.5f);
		RunUntil(() => !Resolving);
		// The session is closed again after the wait, because the cancelled match can still act
		// during those seconds.
		NetService.CloseSession();
		Network.Disconnect();
		facilitator.OnMultiplayerMenu = true;
		GameCenterMultiplayerBinding.sent.Clear();
		probe.messages.Clear();
	}

	public static void RunUntil(Func<bool> done, int frames = 3000)
	{
		for (int i = 0; !done(); i++)
		{
			// Stops an endless loop. With the default of 3000, at most 3000 frames run before the
			// assertion fails.
			Assert.True(i < frames, "not done after " + frames + " frames");
			Host.RunFrame();
		}
	}

	public static void RunFor(float seconds)
	{
		// Runs whole frames until Time.time reaches the end, so it can overrun the requested span
		// by part of a frame.
		float end = Time.time + seconds;
		while (Time.time < end)
			Host.RunFrame();
	}

	public static byte[] Xml(object data)
	{
		StringWriter writer = new StringWriter();
		new XmlSerializer(data.GetType()).Serialize(writer, data);
		// Data becomes XML text and then UTF-8 bytes. Handshake reverses this for handshake data.
		return Encoding.UTF8.GetBytes(writer.ToString());
	}

	public static HandshakeData Handshake(RawMessage message)
	{
		return (HandshakeData)new XmlSerializer(typeof(HandshakeData)).Deserialize(new StringReader(Encoding.UTF8.GetString(message.data)));
	}

	public static RawMessage[] Sent(string methodName)
	{
		return GameCenterMultiplayerBinding.sent.Where(m => m.methodName == methodName).ToArray();
	}

	public static void FromPeer(string methodName, object data)
	{
		// Delivers the data as if a peer had sent it to this method on the facilitator.
		GameCenterMultiplayerManager.receivedRawMessage("MMRGameCenterFacilitator", methodName, Xml(data));
	}

	// The files that the packed art stands in for, under the Resources folder beside the tests.
	public static void Art(params string[] paths)
	{
		foreach (string path in paths)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllBytes(file, new byte[0]);
		}
	}

	public static MessageBox[] MessageBoxes()
	{
		// Each open box is found through its MessageBoxDisplay component.
		return UnityEngine.Object.FindObjectsOfType(typeof(MessageBoxDisplay)).Select(d => ((MessageBoxDisplay)d).box).ToArray();
	}
}

// Records the messages that reach its object.
public class Probe : MonoBehaviour
{
	public List<string> messages = new List<string>();

	void OnServerInitialized() { messages.Add("OnServerInitialized"); }
	void OnPlayerConnected(string player) { messages.Add("OnPlayerConnected " + player); }
	void OnPlayerDisconnected(string player) { messages.Add("OnPlayerDisconnected " + player); }
	void OnConnectedToServer() { messages.Add("OnConnectedToServer"); }
	void OnDisconnectedFromServer() { messages.Add("OnDisconnectedFromServer"); }
	void Receive(string data) { messages.Add("Receive " + data); }
	void SuccessProcess() { messages.Add("SuccessProcess"); }
	void FailProcess() { messages.Add("FailProcess"); }
	void RestoreProcess(string id) { messages.Add("RestoreProcess " + id); }
}
