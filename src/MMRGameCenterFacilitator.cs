/*
 * Coordinates setting up a multiplayer race once GameCenter finds a match. The steps run in order:
 * gkMatchFound counts the expected peers, then each device sends its ping and network details as a
 * handshake. When enough handshakes have arrived, DetermineBestHost picks the host. The host
 * starts a server and keeps broadcasting its host data, while the other devices wait for that data
 * and retry Network.Connect. All of this state lives on one persistent instance, which the static
 * message receivers reach through _instance, and progress is reported to the menu through
 * SendMessage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using System.Text;

public class MMRGameCenterFacilitator : MonoBehaviour {

    public const int GAME_PORT = 25002;
    public const int MAX_PLAYERS = 4;
	/// <summary>
	/// na means the multiplayer menu was already open when the match arrived; the two cold-start
	/// values record whether the match arrived on the main menu or in another level.
	/// </summary>
	public enum mpStartStates {
		na,
		coldStartInternal,
		coldStartExternal
	}
	/// <summary>
	/// gameKit covers the handshake exchanged over GameCenter; unity is set once a host is chosen
	/// and Unity networking takes over.
	/// </summary>
	public enum connectionPhases {
		disconnected,
		gameKit,
		unity
	}
	
	/// <summary>
	/// Set only by the first instance to Awake; the static recieved* receivers read and write
	/// through it.
	/// </summary>
	private static MMRGameCenterFacilitator _instance;
	public bool debug = true;
	private connectionPhases connectionPhase;
	private bool onMultiplayerMenu;
	private bool onFeedbackMenu;
	private mpStartStates startState;
	/// <summary>
	/// While true, PersistentPing leaves netSpeed alone, so the value already sent in a handshake
	/// is not replaced by a later benchmark.
	/// </summary>
	private bool lockPing=false;
	/// <summary>
	/// Set while ResolveWanNetworkID runs, so ResetGCFacilitator does not start a second resolution
	/// on top of it.
	/// </summary>
	private bool resolvingWanNetworkID;
	/// <summary>
	/// Keeps the TimeOutGameCenter countdown running; clearing it, which happens on the first
	/// decoded handshake, stops the countdown early.
	/// </summary>
	private bool timeOutGameCenter;
	
	public HostData hostData;
	private int expectedPlayers = 0;
	private int readyPlayers = 0;
	/// <summary>
	/// Holds one HandshakeData for every handshake message received. Nothing removes duplicates, so
	/// a repeated message counts toward expectedPlayers.
	/// </summary>
	public ArrayList peerData=new ArrayList();
	private bool connecting;
	/// <summary>
	/// Benchmarked ping in milliseconds after device scaling, or the raw ping time; lower values
	/// are preferred when choosing a host.
	/// </summary>
	private int netSpeed;
	private string wanIP=string.Empty;
	/// <summary>
	/// Used both as the ping destination and as the first HTTP endpoint queried for the external
	/// IP.
	/// </summary>
	public string pingTarget = "216.146.38.70";
	private string shortenedGUID=string.Empty;
	private string wanNetID=string.Empty;

    public int ExpectedPlayers {
        get { return expectedPlayers; }
        set { expectedPlayers = value; }
	}
	public string WanNetID {
		get { return wanNetID; }
	}
	public connectionPhases ConnectionPhase {
		get { return connectionPhase; }
        set { connectionPhase = value; }
	}
	public HostData ServerHostData {
		get { return hostData; }
	}
	public bool OnMultiplayerMenu {
		get { return onMultiplayerMenu; }
        set { onMultiplayerMenu = value; }
	}
	public bool OnFeedbackMenu {
		get { return onFeedbackMenu; }
        set { onFeedbackMenu = value; }
	}
	public mpStartStates StartState {
		get { return startState; }
        set { startState = value; }
	}
	public string WanIP {
		get {
			// "-1" is what ResolveExternalIP stores when both lookups fail, so reading the
			// property retries resolution; the caller still gets "-1" this time.
			if(wanIP=="-1"){
				StartCoroutine(ResolveWanNetworkID());
			}
			return wanIP;
		}	
	}
	void ShowMPError(string error){
		// Errors are only shown while the feedback menu is open and are otherwise dropped.
		if (onFeedbackMenu){
			GameObject.Find("/MenuLogic").SendMessage("ShowMPError", error);
		}
	}
	void SetFeedbackMenuItem(int menuItem, string feedbackText){
		if (Application.loadedLevelName.Contains("MainMenu")){ 
			// The menu receives a two-element string array: the row index as text and the message.
			// Rows 0, 1 and 2 track GameCenter, host selection and connection; row 3 shows the
			// wifi-host failure.
			GameObject.Find("/MenuLogic").SendMessage("SetFeedbackMenuItem", new string[]{ menuItem.ToString() , feedbackText });	
		}
	}

    // Make this persistent
    void Awake() {
        // Resolution starts at once so the external IP and the ping are usually ready before a
        // match is found.
        StartCoroutine(ResolveWanNetworkID());
		DontDestroyOnLoad(transform.parent);
        DontDestroyOnLoad(this);
        // findMatchFinished and matchmakerFoundMatch both route to gkMatchFound, and late joiners
        // from auto-matching get their own handshake through autoMatchPlayerConnected.
        GameCenterMultiplayerManager.matchmakerFoundMatch += gkMatchFound;
        GameCenterMultiplayerManager.findMatchFinished += gkMatchFound;
        GameCenterMultiplayerManager.playerConnected += autoMatchPlayerConnected;

        // Renames the GameObject to the class name, the same string given as the receiving object
        // in every sendRawMessage call.
        name = GetType().ToString();

        if (_instance == null) {
            _instance = this;
        }
    }

    void OnDestroy() {
		if(debug){
			Debug.Log("Destroying Facilitator");	
		}
		GameCenterMultiplayerManager.matchmakerFoundMatch -= gkMatchFound;
        GameCenterMultiplayerManager.findMatchFinished -= gkMatchFound;
		GameCenterMultiplayerManager.playerConnected -= autoMatchPlayerConnected;
		GameCenterMultiplayerBinding.disconnectFromMatch();
    }
	IEnumerator ResolveWanNetworkID(){
		shortenedGUID="|"+Network.player.guid.Substring(Network.player.guid.Length-6);
		resolvingWanNetworkID=true;
		// The IP lookup finishes before the ping benchmark starts, because both coroutines are
		// awaited in sequence.
		yield return StartCoroutine(ResolveExternalIP());	
		yield return StartCoroutine(PersistentPing());
		resolvingWanNetworkID=false;
	}
    private void gkMatchFound(int count) {
		if(debug){
			Debug.Log("gkMatchFound - Priming Game for multiplayer Play");
		}
        // Facilitation only goes ahead when the match arrives while the multiplayer menu is
        // already open. In every other case the empty track is loaded and the flow resumes from
        // there.
        if(DetermineMPStartState()) {
			GameObject.Find("/MenuLogic").SendMessage("ChooseMultiplayerFeedback");
			// Both coroutines are started by name so that StopCoroutine with the same string can
			// stop them later.
			StartCoroutine("TimeOutGameCenter");
			SetFeedbackMenuItem(0,"Waiting for other players...");
			connectionPhase=connectionPhases.gameKit;

			const int CUSTOM_MATCH_COUNT=0;
			// A count of zero marks an invite or custom match: the expected number is just the
			// players already connected. Otherwise the remaining automatch slots are added; for
			// example, count 4 with 1 connected gives 1 + 3 = 4.
			if(count==CUSTOM_MATCH_COUNT){
                if(startState==mpStartStates.coldStartInternal || startState==mpStartStates.coldStartExternal) {
					if(debug){
						Debug.Log("gkMatchFound - Cold starting - initialising game for multiplayer via invite");
					}
					GameObject.Find("/MultiplayerMenu").SendMessage("SetOnlineInviteMode");
				}

				expectedPlayers=GameCenterMultiplayerBinding.getAllConnectedPlayerIds().Length;
                if(debug) {
					Debug.Log("gkMatchFound - Setting Players to " + expectedPlayers);
				}
			} else {
                expectedPlayers = GameCenterMultiplayerBinding.getAllConnectedPlayerIds().Length + (count-1);
                if(debug) {
                    Debug.Log("gkMatchFound - AutoMatched with " + expectedPlayers + " players");
                }
            }
			if(debug){
				Debug.Log("gkMatchFound - Match Found, and scene ready, Starting facilitation");
			}
            StartCoroutine("WaitForAllPimedPeers");
        } else {
			if(debug){
				Debug.Log("gkMatchFound - Externally Cold Starting");
			}
			GameObject.Find("/GameManager").SendMessage("showMultiplayerLoadingScreen");
			// Time scale is reset before the level load, because WaitForSecondsCS and the timeouts
			// run on scaled time.
			int NORMAL_TIME_SCALE=1;
			Time.timeScale=NORMAL_TIME_SCALE;
			Application.LoadLevel ("Track_Empty");
		}
    }
	/// <summary>
	/// Returns true only when on the MainMenu level with the multiplayer menu open; the two false
	/// cases record which kind of cold start applies.
	/// </summary>
	private bool DetermineMPStartState(){
		if(Application.loadedLevelName!="MainMenu"){
            if(debug) {
                Debug.Log("DetermineMPStartState - Handling start from external level.");
            }
			startState=mpStartStates.coldStartExternal;
			return false;	
		}else if(!onMultiplayerMenu){
			if(debug){
				Debug.Log("DetermineMPStartState - Cold starting - Moving to Multiplayer Menu.");
			}
			startState=mpStartStates.coldStartInternal;
			return false;
		}else{
			if(debug){
				Debug.Log("DetermineMPStartState - scene already primed");
			}
			startState=mpStartStates.na;
			return true;
		}
	}
    
	private IEnumerator WaitForAllPimedPeers() {
		SetFeedbackMenuItem(0, "Waiting for " + readyPlayers + " of " + expectedPlayers + "players");
        if(debug) {
			Debug.Log("Waiting for multiplayer Menu");	
		}
		// We can be sure the the multiplayer mnu is ready when the feedback menu loads
		while(!onFeedbackMenu){
			yield return null;
		}
		if(debug){
			Debug.Log("All Peers ready for facilitation");
		}
        Handshake();
        StartCoroutine(WaitForHandshake());
    }

	IEnumerator TimeOutGameCenter() {
		if(debug){
			Debug.Log("TimeOutGameCenter started");
		}
        // Counts down from 20 with one-second steps. The loop ends when timeLeft drops below zero,
        // when timeOutGameCenter is cleared, or when the feedback menu closes.
        float timeLeft = 20f;
		timeOutGameCenter=true;
		while (timeLeft >= 0 && timeOutGameCenter && onFeedbackMenu){
            yield return new WaitForSeconds(1);
            SetFeedbackMenuItem(0, "Waiting for other players: " + timeLeft + "s");
            timeLeft-=1;
            yield return null;
        }
		// The loop only runs out of time at timeLeft -1, so this branch means a full timeout. An
		// early exit leaves a positive value and only updates the status text.
		if (timeLeft <= 0){
			if(debug){
				Debug.Log("GameCenter timed out");
			}
            // Stops the handshake wait so no host is chosen after the failure is shown.
            StopCoroutine("WaitForAllPimedPeers");
			ShowMPError("GameCenter connection failed.");
			StartCoroutine(BackToOnlineMenu());
		}else {
            SetFeedbackMenuItem(0, "Waiting for Info from " + readyPlayers + " of " + expectedPlayers + "players.");
        }
    }


	IEnumerator WaitForHandshake(){
		if(debug){
			Debug.Log("Waiting for Handshake, peerdata: " + peerData.Count + " expectedPlayers " + expectedPlayers);
		}
		SetFeedbackMenuItem(0,"Recieved Info from " + peerData.Count + " of " + expectedPlayers + " players");
		if(debug){
			Debug.Log("All must be true: " + (peerData.Count < expectedPlayers) + " " + ((expectedPlayers != 0) || (peerData.Count != 0)));
		}
		// Waits while fewer handshakes than expected have arrived; for example, with
		// expectedPlayers 3 and two entries it keeps yielding. With zero expected players the loop
		// exits immediately.
		while( peerData.Count < expectedPlayers  &&  ( (expectedPlayers != 0)  || (peerData.Count != 0) ) ){
			yield return null;	
		}
		timeOutGameCenter=false;
		if(debug){
			Debug.Log("Progressed, all is now: " + (peerData.Count >= expectedPlayers) + " " + ((expectedPlayers != 0) || (peerData.Count != 0))  );
		}
		if(debug){
			Debug.Log("Handshake Recieved");
		}
		DetermineBestHost();
	}
	
	/// <summary>
	/// Picks the peer with the lowest ping among the NAT-capable entries in peerData, which are the
	/// senders without a public address. This device is also a candidate when it has no public
	/// address of its own. The chosen device starts a server and the rest start clients.
	/// </summary>
	void DetermineBestHost(){
		if(debug){
			Debug.Log("Determining the best host");	
		}
		SetFeedbackMenuItem(1,"Determining the best host from among " + peerData.Count + " peers.");
		int bestPing=int.MaxValue;
		string bestHost=string.Empty;
        bool usedOwnNetSpeed=false;
        // check to see we even have wifi
        if (!Network.HavePublicAddress()){
            usedOwnNetSpeed=true;
            bestPing=netSpeed;
            bestHost=Network.player.guid;
        }

		// Unlocks ping benchmarking again now that the handshake values have been used.
		lockPing=false;
		if(debug){
			Debug.Log("Picking Host from among " + peerData.Count + " peers.");	
		}
		foreach (HandshakeData data in peerData) {
			// Because of the <= test, a peer whose ping ties the current best is checked by GUID.
			// The GUIDs are parsed as numbers and the larger one wins, so every device picks the
			// same host from the same data.
			if(data.natCapable && data.ping <= bestPing){
				usedOwnNetSpeed=true;
				if(data.ping == bestPing){
					if(double.Parse(data.guid) > double.Parse(bestHost)){
						bestPing=data.ping;
						bestHost=data.guid;
					}
				}else{
                    bestPing = data.ping;
                    bestHost = data.guid;
                }
			}
		}
		// Becomes true when at least one candidate exists, either this device or a NAT-capable
		// peer; without one there is no host and the menu falls back.
		if(usedOwnNetSpeed){
			connectionPhase=connectionPhases.unity;
			SetFeedbackMenuItem(1,"Host Found!");
			if(debug){
                Debug.Log("The host has GUID: " + bestHost + " and ping " + bestPing + ", our GUID:" + Network.player.guid + "  our ping is " + netSpeed+ " peerdata lenght "+ peerData.Count);
			}
            bool serverStarted;
            // Contains rather than equality; this device hosts when its own GUID includes the
            // winning GUID.
            if (Network.player.guid.Contains(bestHost)){
                if(debug) {
                    Debug.Log("This device will host");
                }
                SetFeedbackMenuItem(1,"This Device Will host!");
                serverStarted = NetService.StartSession(NetService.ConnectionMode.TCP, NetConnection.SessionMode.Server);
				// Only the host broadcasts its host data; clients wait for it in WaitForHostData,
				// started by name so OnConnectedToServer can stop the connect chain.
				StartCoroutine(ResolveAndShareHostData());
			} else {
                if (debug) {
                    Debug.Log("This device will connect");
                }
                SetFeedbackMenuItem(1,"Host Found!");
                serverStarted = NetService.StartSession(NetService.ConnectionMode.TCP, NetConnection.SessionMode.Client);
				StartCoroutine("WaitForHostData");
            }
			if(!serverStarted){
                ShowMPError("Error starting Network Session");
            }
        } else {
			if(debug){
				Debug.Log("Notify users that a wifi connection is required for hosting");	
			}
			SetFeedbackMenuItem(3,"Wifi Host among players required, but not found . . ");
			ShowMPError("Wifi Host among players required, but not found . . ");
			StartCoroutine(BackToOnlineMenu());
		}
	}
	IEnumerator BackToOnlineMenu(){
		// The session is closed at once, while the menu is only sent back after a three-second
		// pause so the error can be read.
		NetService.CloseSession();
		if(onFeedbackMenu){
        	yield return new WaitForSeconds(3);
			GameObject.Find ("/MenuLogic").SendMessage("CancelOnlineConnection");
			GameObject.Find ("/MenuLogic").SendMessage("CloseMPErrorPanel");
		}
	}
	/// <summary>
	/// Packs this device's server details for peers. The comment field carries netSpeed as text,
	/// and ip is a single-element array built by FormatIPForHostData.
	/// </summary>
	private SerializableHostData ConstructLocalSerializableHostData(string ip){
		return new SerializableHostData {
			useNat = !Network.HavePublicAddress(),
			gameType = "MMR",
			gameName = string.Empty,
			playerLimit = MAX_PLAYERS,
			port = GAME_PORT,
			ip = FormatIPForHostData(ip),
			comment = netSpeed.ToString(),
			guid = Network.player.guid
        };
    }
    /// <summary>
    /// Copies every field into Unity's HostData except connectedPlayers, which is not carried over.
    /// </summary>
    private HostData ReconstructHostData(SerializableHostData hostData) {
        return new HostData {
			useNat = hostData.useNat,
			gameType = hostData.gameType,
			gameName = hostData.gameName,
			playerLimit = hostData.playerLimit,
			port = hostData.port,
			ip = hostData.ip,
			passwordProtected = hostData.passwordProtected,
			comment = hostData.comment,
			guid = hostData.guid
        };
    }
	string[] FormatIPForHostData(string ipAddress){
		return new string[]{ipAddress};
	}
	/// <summary>
	/// Serializes any object with XmlSerializer for its runtime type and returns the text as UTF-8
	/// bytes; both decoders reverse this.
	/// </summary>
	private byte[] encodeData(object data) {
		StringBuilder sb = new StringBuilder();
		XmlSerializer xsSubmit = new XmlSerializer(data.GetType());
		xsSubmit.Serialize(new StringWriter(sb), data);
		return System.Text.Encoding.UTF8.GetBytes(sb.ToString());
	}
	public HostData decodeHostData(byte[] dataBytes){
		string xmlString = System.Text.Encoding.UTF8.GetString(dataBytes);
		XmlReaderSettings readerSettings = new XmlReaderSettings();
		// With no resolver set, the parser does not fetch external resources referenced by the
		// incoming XML.
		readerSettings.XmlResolver = null;
		XmlReader xmlReader = XmlReader.Create(new StringReader(xmlString), readerSettings);
		XmlSerializer xsSubmit = new XmlSerializer(typeof(SerializableHostData));
		SerializableHostData data = (SerializableHostData)xsSubmit.Deserialize(xmlReader);
		return ReconstructHostData(data);
	}
    public HandshakeData decodeHandshakeData(byte[] dataBytes) {
		// Any decoded handshake stops the GameCenter countdown, even before all expected peers
		// have answered.
		timeOutGameCenter=false;
		SetFeedbackMenuItem(0, "Recieved Info ");
		string xmlString = System.Text.Encoding.UTF8.GetString(dataBytes);
		XmlReaderSettings readerSettings = new XmlReaderSettings();
		readerSettings.XmlResolver = null;
		XmlReader xmlReader = XmlReader.Create(new StringReader(xmlString), readerSettings);
		XmlSerializer xsSubmit = new XmlSerializer(typeof(HandshakeData));
		return (HandshakeData)xsSubmit.Deserialize(xmlReader);
	}
	IEnumerator WaitForHostData() {
		if (debug){
			Debug.Log("waiting for HostData");
		}
		SetFeedbackMenuItem(2, "Waiting for Server Information.");
		// Polls each frame until recievedHostData stores the host's broadcast.
		while(hostData== null){
			yield return null;
		}
		if (debug) {
			Debug.Log("HostData Recieved, Connecting");
		}
		SetFeedbackMenuItem(2, "Host Information Received!");
		StartCoroutine("PersistentConnect",hostData);
	}
	/// <summary>
	/// Tries Network.Connect up to ten times, ten seconds apart. A count of exactly 10 means the
	/// retries ran out, and 12 means host data was missing. OnConnectedToServer stops this
	/// coroutine by name once a connection succeeds.
	/// </summary>
	IEnumerator PersistentConnect(HostData serverHostData){
		if(connecting){
			if (debug) {
				Debug.Log("Already connecting, bail out");
			}
			yield return null;
		}else{
        	int connectionAttempts = 0;
	        // connectionPhase is already unity by the time this runs from DetermineBestHost, so in
	        // practice the loop keeps going until Network.isClient is true.
	        while(!Network.isClient || connectionPhase != connectionPhases.unity){
	            if(connectionAttempts>9){
	                break;	
	            }
	            if(hostData != null){
	                NetworkConnectionError err = Network.Connect(hostData);
	                if(err!=NetworkConnectionError.NoError){
	                    if(debug){
	                        Debug.Log(err);
						}
	                }else{
	                    if(debug){
	                        Debug.Log("Attempting connection " + (connectionAttempts + 1) + " of " + 10);	
						}
						SetFeedbackMenuItem(2, "Attempting connection " + (connectionAttempts + 1) + " of " + 10);
	                }
	                // A refused connect counts as an attempt too. Each attempt gets 10 seconds
	                // before the loop checks again.
	                connecting=true;
	                connectionAttempts++;
	                yield return StartCoroutine(WaitForSecondsCS(10));
	            } else {
	                if(!Network.isClient){
	                    // NetworkService.hostdata was null, when it is supposed to be initialized
	                    // Something VERY wrong happened here, bail out.
	                    if(debug) {
	                        Debug.Log("Oh shit! We're connecting without HostData, bail out!!");
	                    }
	                    // Pushes the counter past 10 so the error branch below reports a general
	                    // connection error instead of exhausted retries.
	                    connectionAttempts = 12;
	                }
	                break;
	            }
	        } 
	
	        connecting=false;
	        if(connectionAttempts>=10){
	            if(connectionAttempts == 10) {
					ShowMPError("Could not connect to peer's server");
				} else if (connectionAttempts >= 10) {
					ShowMPError("Error connecting to peer's server");
				}
				if (debug) {
					Debug.Log("Could not connect to peer's server");
				}
				yield return StartCoroutine(WaitForSecondsCS(4));
				// The menu is only cancelled if the player is still on the feedback screen after
				// the four-second pause.
				if(onFeedbackMenu)
					GameObject.Find ("/MenuLogic").SendMessage("CancelOnlineConnection");
	        } else {
	            if(debug){
	                Debug.Log("Connection Established");
	            }
	            SetFeedbackMenuItem(2, "Connection Established!");
	            connectionPhase = connectionPhases.unity;
	        }
		}
    }
	
    IEnumerator PersistentPing() {
        Ping connectionTest = new Ping(pingTarget);
        int connectionTestRetries=0;
        // Unity's Ping.time stays negative until a reply arrives, so a new ping is sent each
        // second, for up to 12 tries.
        while(connectionTest.time<0 && connectionTestRetries<12 ) {
            connectionTest = new Ping(pingTarget);
			yield return StartCoroutine(WaitForSecondsCS(1));
			connectionTestRetries++;
        }
        if(connectionTestRetries>=12){
            if(debug) {
                Debug.Log("Could not retrive IP server, retrying in " + 10);
            }
            netSpeed = -1;
            yield return WaitForSecondsCS(10);
        }

        netSpeed=connectionTest.time;

        int allThePings=0;
        // Twelve pings are sent one after another, each awaited to completion, and their times are
        // summed. The average uses integer division; for example, a total of 606 gives 50.
        Ping[] pings = new Ping[12];
        for(int p=0; p<pings.Length;p++) {
            pings[p] = new Ping(pingTarget);
            while(!pings[p].isDone) {
                yield return null;
            }
            allThePings+=pings[p].time;
        }

        int averagePing=(allThePings/pings.Length);

        // Skipped once a handshake has locked netSpeed, so peers and this device keep comparing
        // the same value.
        if(!lockPing) {   
            netSpeed=BenchmarkDevice(averagePing);
        }
    }
	/// <summary>
	/// Scales the average ping by device generation: 1.2 for the oldest listed models, 1 for the
	/// middle group, 0.8 for iPad 2 and 4th-generation iPod touch, and 0.7 for anything else. Since
	/// lower wins the host choice, this favours newer hardware; for example, a 50 ms ping on an
	/// iPhone 3G becomes 60.
	/// </summary>
	int BenchmarkDevice(int ping){
		double deviceMod;
        switch(iPhoneSettings.generation) {
            case iPhoneGeneration.iPodTouch4Gen:
            case iPhoneGeneration.iPad2Gen:
				deviceMod=.8;
                break;
            case iPhoneGeneration.iPhone3GS:
            case iPhoneGeneration.iPodTouch3Gen:
            case iPhoneGeneration.iPad1Gen:
            case iPhoneGeneration.iPhone4:
                deviceMod=1;
                break;
            case iPhoneGeneration.iPhone:
            case iPhoneGeneration.iPhone3G:
            case iPhoneGeneration.iPodTouch1Gen:
            case iPhoneGeneration.iPodTouch2Gen:
                deviceMod=1.2;
                break;
            default:
				deviceMod=.7;
                break;
        }

        return (int)(deviceMod*ping);
    }
    /// <summary>
    /// Waits on scaled Time.time by polling every frame, so the delay stretches with Time.timeScale
    /// and never ends while it is 0.
    /// </summary>
    private IEnumerator WaitForSecondsCS(float delay) {
        float timer = (Time.time + delay);
        while(Time.time < timer) {
            yield return null;
        }
    }
	IEnumerator ResolveAndShareHostData(){
		if(debug){
			Debug.Log("Resolving Wan IP");
		}
		SetFeedbackMenuItem(2, "Resolving IP address.");
		// The lookup is started but only one frame passes before sharing begins. Each resend below
		// reads wanIP again, so later broadcasts carry the resolved address.
		if(wanIP==string.Empty || wanIP=="-1"){
			StartCoroutine(ResolveExternalIP());
			yield return null;
		}
		yield return wanIP;
		// The host data is resent every three seconds until some client connects or the feedback
		// menu closes, which covers peers that were not ready for the first message.
		do {
			ShareServerDetails(wanIP);
			yield return new WaitForSeconds(3);
		} while(Network.connections.Length==0 && onFeedbackMenu);
	}
	public IEnumerator ResolveExternalIP() {
		string changeMadeToIp;
		if(wanIP==string.Empty){
			changeMadeToIp="Recieved WAN IP as: ";
		}else{
			changeMadeToIp="Updated WAN IP to: ";
		}

        string ipAddress=string.Empty;
        // The response body is expected to hold the address after the first colon.
        string DYNdnsURL = "http://" + pingTarget;
        WWW dynDNSwanIp = new WWW(DYNdnsURL);  
        yield return dynDNSwanIp;
        if (dynDNSwanIp.error == null) {
			//Parse out the Ip (blooody horribly ad-hoc method)
			ipAddress=dynDNSwanIp.text;
			// Keep the text after the first ':' and up to the next '<', if any.
			ipAddress=ipAddress.Substring(ipAddress.IndexOf(":")+1);
			ipAddress=ipAddress.Split('<')[0];
			if(debug){
				Debug.Log(changeMadeToIp + ipAddress);
			}
        } else {
            // Host does not exist or otherwise unreachable
            string NMRService = "http://resolveip.game-host.example";
            WWW nmrWanIpResolver = new WWW (NMRService);
            yield return nmrWanIpResolver;
            if(nmrWanIpResolver.error == null) {
				//Parse out the Ip (blooody horribly ad-hoc method)
				ipAddress=nmrWanIpResolver.text;
				ipAddress=ipAddress.Substring(ipAddress.IndexOf(":")+1);
				ipAddress=ipAddress.Split('<')[0];
				if(debug){
					Debug.Log(changeMadeToIp + ipAddress);
				}
			} else {
                if(debug) {
                    Debug.Log("WWW Error:" + dynDNSwanIp.error);
                }
                ipAddress="-1";
            }
        }
		wanIP=ipAddress;
		wanNetID=wanIP+shortenedGUID;
	}
	private void ShareServerDetails(string ipAddress) {
        if (debug) {
            Debug.Log("Sharing Server HostData");
        }
		// Status rows 0 to 2 are overwritten to show that this device is the host and is waiting.
		SetFeedbackMenuItem(0,"Received Info From " + expectedPlayers + " of " + expectedPlayers );
		SetFeedbackMenuItem(1,"This Device Will host!");
		SetFeedbackMenuItem(2, "Info sent, Waiting for Peers.");
		GameCenterMultiplayerBinding.sendRawMessageToAllPeers("MMRGameCenterFacilitator", "recievedHostData", encodeData(ConstructLocalSerializableHostData(ipAddress)),false);
        if (debug) {
            Debug.Log("HostData Sent.");
        }
    }
    
	private void Handshake(){
		if (debug) {
			Debug.Log("Sending Handshake to " + expectedPlayers + " players");
		}
		GameCenterMultiplayerBinding.sendRawMessageToAllPeers("MMRGameCenterFacilitator","recievedHandshakeData",encodeData(ConstructHandshakeData()),false);
	}
	/// <summary>
	/// Sends the handshake to a single peer, for players who join after the broadcast handshake has
	/// gone out.
	/// </summary>
	private void Handshake(string playerID){
		if (debug) {
			Debug.Log("Sending Handshake to " + playerID);
		}
		string[] peers=new string[]{playerID};
		GameCenterMultiplayerBinding.sendRawMessageToPeers(peers, "MMRGameCenterFacilitator","recievedHandshakeData",encodeData(ConstructHandshakeData()),false);
	}
	
	/// <summary>
	/// Building the handshake freezes the advertised ping by setting lockPing, which stays set
	/// until DetermineBestHost clears it. natCapable is sent as true when this device has no public
	/// address.
	/// </summary>
	private HandshakeData ConstructHandshakeData(){
		if(debug){
			Debug.Log("Constructing handshake Data with " + netSpeed + " " + Network.player.guid	+ " " + !(Network.HavePublicAddress()));
		}
		// lock ping
		lockPing=true;
		StopCoroutine("PersistentPing");
		resolvingWanNetworkID=false;
		return new HandshakeData(netSpeed,
		                         Network.player.guid,
								#pragma warning disable 0618
		                         !(Network.HavePublicAddress()));
								 #pragma warning restore 0618
	}
	private void autoMatchPlayerConnected(string playerID) {
		if (debug) {
			Debug.Log("Handling late connection from player: " + playerID);
		}
		Handshake(playerID);
	}
	/// <summary>
	/// Counts peers reporting ready. Once the count reaches the expected number, this sends the
	/// broadcast handshake and starts the handshake wait, replacing the wait for the feedback menu.
	/// </summary>
	public void recieveReadyStates(string readyFlag){
		readyPlayers++;
		if (debug) {
			Debug.Log("Another Peer ready, (" + readyPlayers + " of " + expectedPlayers + ")");
		}
		SetFeedbackMenuItem(0, "Waiting for " + (expectedPlayers - readyPlayers) + " of " + expectedPlayers + " players.");
	   	if(readyPlayers>= expectedPlayers ) {
            StopCoroutine("WaitForAllPimedPeers");
            Handshake();
            StartCoroutine(WaitForHandshake());
        }
    }

    // Static Methods are unity messages which will eventually(when the system doesnt sleep) get reflected into an applicable member of the appropriate prime actor
    public static void recievedHostData(byte[] hostDataBytes){
		if(_instance.debug){
			Debug.Log("Recieved host data");	
		}
		if(_instance.hostData==null){
			_instance.hostData = _instance.decodeHostData(hostDataBytes);
		}
    }

    public static void recievedHandshakeData(byte[] handshakeDataBytes){
		if(_instance.debug){
			Debug.Log("Recieved handshake data");	
		}
		_instance.peerData.Add(_instance.decodeHandshakeData(handshakeDataBytes));
		if(_instance.debug){
			Debug.Log("Handshake data now at lenght: " + _instance.peerData.Count);	
		}
    }
	/// <summary>
	/// Unity calls this on a successful client connection, and the stop only works because
	/// PersistentConnect was started by its string name.
	/// </summary>
	void OnConnectedToServer() {
		StopCoroutine("PersistentConnect");
	}
	/// <summary>
	/// Returns all match state to its starting values so the next match begins from scratch. WAN
	/// and ping resolution is restarted only if it is not already running, and the three status
	/// rows are cleared.
	/// </summary>
	public void ResetGCFacilitator(){
		GameCenterMultiplayerBinding.disconnectFromMatch();
		GameCenterMultiplayerBinding.cancelProgrammaticMatchRequest();
		connectionPhase=connectionPhases.disconnected;
	    expectedPlayers = 0;
		readyPlayers = 0;
		peerData=new ArrayList();
		startState=mpStartStates.na;
		lockPing=false;
		if(connecting){
	        StopCoroutine("PersistentConnect");
		}
        connecting=false;
		timeOutGameCenter=false;
		hostData=null;
		if(!resolvingWanNetworkID){
			StartCoroutine(ResolveWanNetworkID());	
		}

		SetFeedbackMenuItem(0,string.Empty);
		SetFeedbackMenuItem(1,string.Empty);
		SetFeedbackMenuItem(2,string.Empty);
	}
}

/// <summary>
/// A plain type with public fields and a parameterless constructor, as XmlSerializer needs,
/// mirroring Unity's HostData for sending between peers.
/// </summary>
public class SerializableHostData {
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

    public SerializableHostData() {
        this.useNat = false;
        this.gameType = string.Empty;
        this.gameName = string.Empty;
        this.connectedPlayers = 0;
        this.playerLimit = 0;
        // Defaults to the loopback address when no address is supplied.
        this.ip = new string[]{ "127.0.0.1" };
        this.port = 0;
        this.passwordProtected = false;
        this.comment = string.Empty;
        this.guid = string.Empty;
    }
    public SerializableHostData(bool useNat,
                                string gameType,
                                string gameName,
                                int connectedPlayers,
                                int playerLimit,
                                string[] ip,
                                int port,
                                bool passwordProtected,
                                string comment,
                                string guid) {
        this.useNat = useNat;
        this.gameType = gameType;
        this.gameName = gameName;
        this.connectedPlayers = connectedPlayers;
        this.playerLimit = playerLimit;
        this.ip = ip;
        this.port = port;
        this.passwordProtected = passwordProtected;
        this.comment = comment;
        this.guid = guid;
    }
}

/// <summary>
/// One peer's bid to host: its benchmarked ping, its Unity network GUID and whether it lacks a
/// public address. The parameterless constructor is what XmlSerializer uses when decoding.
/// </summary>
public class HandshakeData{
    public int ping;
	public string guid;
	public bool natCapable;
	
	public HandshakeData(){
		this.ping=0;
		this.guid=string.Empty;
		this.natCapable=false;
	}
	public HandshakeData(int peerPing, string peerGuid, bool canPeerHost){
		this.ping=peerPing;
		this.guid=peerGuid;
		this.natCapable=canPeerHost;
	}
}
