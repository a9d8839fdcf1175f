using UnityEngine;

/// <summary>
/// Shows the loading screen while a multiplayer match loads its level; it stays across level loads.
/// </summary>
public class GameManager : MonoBehaviour {

	public bool loadingScreenShown;

	void Awake() {
		DontDestroyOnLoad(this);
	}

	void showMultiplayerLoadingScreen() {
		loadingScreenShown = true;
	}

	void OnGUI() {
		if (loadingScreenShown) {
			GUI.Label(new Rect(0, Screen.height / 2, Screen.width, 30), "Loading multiplayer game...");
		}
	}
}
