// Stand-in for the sprite library's classes that the game's mirror builds on.
using UnityEngine;

public class SpriteRoot : MonoBehaviour
{
	public bool uvsInitialized;
}

public class SimpleSprite : SpriteRoot
{
	public Vector2 lowerLeftPixel;
	public Vector2 pixelDimensions;
}

public class SpriteRootMirror
{
	public virtual void Mirror(SpriteRoot s)
	{
	}

	public virtual bool DidChange(SpriteRoot s)
	{
		return false;
	}
}
