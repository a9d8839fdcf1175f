using UnityEngine;

//Class puts a message with one button on screen until the button is pressed
public class MessageBox
{
	public enum messageType
	{
		error
	}

	public string buttonText;
	public string message;
	public Texture2D backgroundTexture;
	public Texture2D buttonTexture;
	public messageType type;

	//load the textures by name and show the box
	public void Init(string button, string messageText, string backgroundTextureName, string buttonTextureName, messageType boxType)
	{
		buttonText = button;
		message = messageText;
		backgroundTexture = Resources.Load(backgroundTextureName, typeof(Texture2D)) as Texture2D;
		buttonTexture = Resources.Load(buttonTextureName, typeof(Texture2D)) as Texture2D;
		type = boxType;

		GameObject boxObject = new GameObject("MessageBox");
		boxObject.AddComponent<MessageBoxDisplay>().box = this;
	}
}

//draws its message box and closes it when its button is pressed
public class MessageBoxDisplay : MonoBehaviour
{
	public MessageBox box;

	void OnGUI()
	{
		Rect area = new Rect(Screen.width / 4, Screen.height / 4, Screen.width / 2, Screen.height / 2);
		GUI.DrawTexture(area, box.backgroundTexture);
		GUI.Label(new Rect(area.x + 20, area.y + 20, area.width - 40, area.height / 2), box.message);

		Rect buttonArea = new Rect(area.x + area.width / 4, area.y + area.height * 3 / 4, area.width / 2, area.height / 6);
		GUI.DrawTexture(buttonArea, box.buttonTexture);
		if (GUI.Button(buttonArea, box.buttonText))
		{
			Destroy(gameObject);
		}
	}
}
