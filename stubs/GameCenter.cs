// Stand-in for the Game Center plug-in, a sign-in and match service that can't be had here, and for
// P31Prefs. The host part signs a local player in, raises the match events, reads what was sent to
// the other devices and delivers their raw messages.
using System;
using System.Collections.Generic;
using System.Linq;

public static class GameCenterBinding
{
	// Alias of the local player that the host part signed in; null when nobody is signed in.
	public static string localPlayerAlias;
	public static Dictionary<string, long> scores = new Dictionary<string, long>();
	public static Dictionary<string, float> achievements = new Dictionary<string, float>();

	public static bool isGameCenterAvailable()
	{
		return true;
	}

	public static bool isPlayerAuthenticated()
	{
		return localPlayerAlias != null;
	}

	public static string playerAlias()
	{
		return localPlayerAlias;
	}

	public static void reportScore(long score, string leaderboardId)
	{
		if (!scores.ContainsKey(leaderboardId) || scores[leaderboardId] < score)
			scores[leaderboardId] = score;
	}

	public static void reportAchievement(string achievementId, float percentComplete)
	{
		achievements[achievementId] = percentComplete;
		GameCenterManager.reportAchievementFinished?.Invoke(achievementId);
	}
}

public static class GameCenterManager
{
	public static Action<string> reportAchievementFinished;
}

public static class GameCenterMultiplayerManager
{
	public static Action<int> matchmakerFoundMatch;
	public static Action<int> findMatchFinished;
	public static Action<string> playerConnected;

	// A raw message from a peer calls the public static method of the class that the sender named.
	public static void receivedRawMessage(string className, string methodName, byte[] data)
	{
		Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).First(t => t != null);
		type.GetMethod(methodName).Invoke(null, new object[] { data });
	}
}

public class RawMessage
{
	public string[] peers; // null: all peers
	public string className;
	public string methodName;
	public byte[] data;
}

public static class GameCenterMultiplayerBinding
{
	public static List<string> connectedPlayerIds = new List<string>();
	// Kept for the host part to pass on to the other devices.
	public static List<RawMessage> sent = new List<RawMessage>();

	public static string[] getAllConnectedPlayerIds()
	{
		return connectedPlayerIds.ToArray();
	}

	public static void sendRawMessageToAllPeers(string className, string methodName, byte[] data, bool reliably)
	{
		sent.Add(new RawMessage { className = className, methodName = methodName, data = data });
	}

	public static void sendRawMessageToPeers(string[] peers, string className, string methodName, byte[] data, bool reliably)
	{
		sent.Add(new RawMessage { peers = peers, className = className, methodName = methodName, data = data });
	}

	public static void disconnectFromMatch()
	{
		connectedPlayerIds.Clear();
	}

	public static void cancelProgrammaticMatchRequest()
	{
	}
}

public static class P31Prefs
{
	public static Dictionary<string, int> ints = new Dictionary<string, int>();

	public static void SetInt(string key, int value)
	{
		ints[key] = value;
	}
}
