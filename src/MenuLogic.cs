using UnityEngine;

/// <summary>
/// The main menu's online feedback menu, as the facilitator drives it through SendMessage: its
/// status lines, the error panel, and cancelling the online connection.
/// </summary>
public class MenuLogic : MonoBehaviour {

	public bool feedbackMenuOpen;
	public string[] feedbackMenuItems = new string[4];
	public string mpError;

	private MMRGameCenterFacilitator Facilitator {
		get { return GameObject.Find("MMRGameCenterFacilitator").GetComponent<MMRGameCenterFacilitator>(); }
	}

	void ChooseMultiplayerFeedback() {
		feedbackMenuOpen = true;
		Facilitator.OnFeedbackMenu = true;
	}
	// item holds the line's index and its text
	void SetFeedbackMenuItem(string[] item) {
		feedbackMenuItems[int.Parse(item[0])] = item[1];
	}
	void ShowMPError(string error) {
		mpError = error;
	}
	void CloseMPErrorPanel() {
		mpError = null;
	}
	void CancelOnlineConnection() {
		feedbackMenuOpen = false;
		Facilitator.OnFeedbackMenu = false;
		Facilitator.ResetGCFacilitator();
	}

	void OnGUI() {
		if (feedbackMenuOpen) {
			for (int i = 0; i < feedbackMenuItems.Length; i++) {
				GUI.Label(new Rect(40, 100 + 40 * i, Screen.width - 80, 30), feedbackMenuItems[i]);
			}
		}
		if (mpError != null) {
			GUI.Label(new Rect(40, Screen.height - 80, Screen.width - 80, 30), mpError);
		}
	}
}
