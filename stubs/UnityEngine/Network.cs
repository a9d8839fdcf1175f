// Stand-in for the Unity engine's networking (Unity can't be had here): Network over real TCP,
// Ping over real ICMP and WWW over real HTTP, each working in the background.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum NetworkConnectionError { NoError, CreateSocketOrThreadFailure, ConnectionFailed, EmptyConnectTarget }

	public struct NetworkPlayer
	{
		public string guid;
	}

	public class HostData
	{
		public bool useNat;
		public string gameType;
		public string gameName;
		public int connectedPlayers;
		public int playerLimit;
		public string[] ip;
		public int port;
		public bool passwordProtected;
		public string comment;
		public string guid;
	}

	public static class Network
	{
		public static NetworkPlayer player = new NetworkPlayer { guid = ((ulong)Random.Shared.NextInt64()).ToString() };
		// Set by the host part; when null, this machine's interfaces tell.
		public static bool? publicAddress;
		static TcpListener server;
		static TcpClient client;
		static readonly List<TcpClient> clients = new List<TcpClient>();

		public static bool isServer { get { return server != null; } }
		public static bool isClient { get; private set; }
		/// <summary>
		/// Each entry here is an empty NetworkPlayer, unlike Unity, whose entries identify the
		/// connected players.
		/// </summary>
		public static NetworkPlayer[] connections { get { lock (clients) return clients.Select(c => new NetworkPlayer()).ToArray(); } }

		public static bool HavePublicAddress()
		{
			return publicAddress ?? NetworkInterface.GetAllNetworkInterfaces()
				.SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address.GetAddressBytes())
				.Any(b => b.Length == 4 && b[0] != 127 && b[0] != 10 && !(b[0] == 172 && b[1] >= 16 && b[1] < 32) && !(b[0] == 192 && b[1] == 168) && !(b[0] == 169 && b[1] == 254));
		}

		/// <summary>
		/// The useNat argument is ignored here, and no OnServerInitialized message is sent, unlike
		/// Unity, which sends it to scripts once the server is up.
		/// </summary>
		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			TcpListener listener = new TcpListener(IPAddress.Any, listenPort);
			try
			{
				listener.Start();
			}
			catch (SocketException e)
			{
				Debug.LogError(e.Message);
				return NetworkConnectionError.CreateSocketOrThreadFailure;
			}
			server = listener;
			Task.Run(async () =>
			{
				while (true)
				{
					TcpClient c = await listener.AcceptTcpClientAsync();
					lock (clients)
					{
						// A client accepted here raises no OnPlayerConnected message, unlike
						// Unity, which sends one on the server for each player that connects.
						if (clients.Count < connections)
							clients.Add(c);
						else
							c.Close();
					}
				}
			});
			return NetworkConnectionError.NoError;
		}

		public static NetworkConnectionError Connect(HostData host)
		{
			if (string.IsNullOrEmpty(host.ip[0]))
				return NetworkConnectionError.EmptyConnectTarget;
			TcpClient c = new TcpClient();
			c.ConnectAsync(host.ip[0], host.port).ContinueWith(t => Host.fromBackground.Enqueue(() =>
			{
				if (!t.IsCompletedSuccessfully)
				{
					SendToAll("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
					return;
				}
				client = c;
				isClient = true;
				SendToAll("OnConnectedToServer", null);
			}));
			return NetworkConnectionError.NoError;
		}

		/// <summary>
		/// No OnDisconnectedFromServer message is sent here, unlike Unity, which sends one after
		/// Disconnect.
		/// </summary>
		public static void Disconnect()
		{
			server?.Stop();
			server = null;
			lock (clients)
			{
				clients.ForEach(c => c.Close());
				clients.Clear();
			}
			client?.Close();
			client = null;
			isClient = false;
		}

		static void SendToAll(string message, object value)
		{
			foreach (GameObject go in Object.FindObjectsOfType(typeof(GameObject)))
				go.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
		}
	}

	public class Ping
	{
		// Milliseconds that the host part adds to each reply (loopback answers in 0 ms).
		public static int delay;
		volatile bool done;
		volatile int milliseconds = -1;

		public bool isDone { get { return done; } }
		public int time { get { return milliseconds; } }

		public Ping(string address)
		{
			int added = delay;
			Task.Run(async () =>
			{
				PingReply reply = await new System.Net.NetworkInformation.Ping().SendPingAsync(address, 1000);
				if (reply.Status != IPStatus.Success)
					return;
				await Task.Delay(added);
				milliseconds = (int)reply.RoundtripTime + added;
				done = true;
			});
		}
	}

	public class WWW
	{
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		volatile bool done;

		public string text = string.Empty;
		public string error;
		public bool isDone { get { return done; } }

		public WWW(string url)
		{
			Task.Run(async () =>
			{
				try
				{
					HttpResponseMessage response = await http.GetAsync(url);
					text = await response.Content.ReadAsStringAsync();
					if (!response.IsSuccessStatusCode)
						error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
				catch (Exception e)
				{
					error = e.Message;
				}
				done = true;
			});
		}
	}
}
