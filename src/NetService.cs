using UnityEngine;

/// <summary>
/// Starts and closes the game's network session over TCP (Unity's Network) or GameKit, and passes
/// each link's notifications on as Unity's network messages, so scripts treat both links alike.
/// </summary>
public static class NetService
{
	public enum ConnectionMode
	{
		TCP,
		GameKit,
	}

	private static ConnectionMode _connectionMode = ConnectionMode.TCP;
	private static NetConnection  _connection     = null;

	public static bool StartSession (ConnectionMode cmode, NetConnection.SessionMode smode)
	{
		_connectionMode = cmode;
		
		if (cmode == ConnectionMode.GameKit)
		{
			GameObject netServiceObject = GameObject.Find ("NetService");
			if (netServiceObject == null)
			{
				netServiceObject = new GameObject ("NetService");
				Object.DontDestroyOnLoad (netServiceObject);
			}
			_connection = netServiceObject.AddComponent<NetConnectionGameKit> ();
			return _connection.StartSession (smode);
		}
		
		// A TCP client has nothing to start: the facilitator connects once it has the host's data.
		if (smode == NetConnection.SessionMode.Client)
		{
			return true;
		}
		return Network.InitializeServer (MMRGameCenterFacilitator.MAX_PLAYERS, MMRGameCenterFacilitator.GAME_PORT, !Network.HavePublicAddress ()) == NetworkConnectionError.NoError;
	}

	public static void CloseSession ()
	{
		if (_connectionMode == ConnectionMode.GameKit && _connection != null)
		{
			_connection.CloseSession ();
			// A new session starts from a new connection.
			Object.Destroy (_connection);
			_connection = null;
		}
		else
		{
			Network.Disconnect ();
		}
	}

	public static void OnServerInitialized ()
	{
		SendToEveryObject ("OnServerInitialized", null);
	}

	public static void OnServerPlayerConnected (string playerID)
	{
		SendToEveryObject ("OnPlayerConnected", playerID);
	}

	public static void OnServerPlayerDisconnected (string playerID)
	{
		SendToEveryObject ("OnPlayerDisconnected", playerID);
	}

	public static void OnClientConnectedToServer (string serverID)
	{
		SendToEveryObject ("OnConnectedToServer", serverID);
	}

	public static void OnDisconnectedFromServer ()
	{
		SendToEveryObject ("OnDisconnectedFromServer", null);
	}

	private static void SendToEveryObject (string message, object value)
	{
		foreach (GameObject go in Object.FindObjectsOfType (typeof(GameObject)))
		{
			go.SendMessage (message, value, SendMessageOptions.DontRequireReceiver);
		}
	}
}
