/*
 * Logs a message, then sets the object's active state with SetActive.
 */
using UnityEngine;

public static class MyExtensions
{
	public static void SetActiveRecursively(this GameObject go, bool active)
	{
		Debug.Log ("Setting active recursively");
		go.SetActive (active);
	}
}
