/*
 * On Awake, fills in missing main textures on this object's renderer materials, and optionally on
 * all descendants. Each texture is loaded through PackedManager.LoadTexture from the chosen group,
 * named after its material.
 */
using UnityEngine;
using System.Collections;

public class PackedTextureLoader : MonoBehaviour
{
	public bool loadTexturesForChildren;
	/// <summary>
	/// Local copy of PackedManager.bundleGroups. The chosen value is cast to int and used as that
	/// enum's ordinal, so both enums must list their members in the same order.
	/// </summary>
	public enum bundleGroups
	{
		TextureTrack1,
		TextureTrack2,
		TextureTrack3,
		TextureTrack4,
		TextureTrack5,
		TextureQuickRace,
		TextureCups,
		TextureCars,
		TextureLoading,
		AudioAmbience,
		AudioMusic,
		Atlases,
		Advertisments
	}
	public bundleGroups assetBundleWithTextures;

	void Awake()
	{
		LoadTextureForGameObject(gameObject);

		if(loadTexturesForChildren)
		{
			// GetComponentsInChildren includes this object's own Transform, so the root is visited
			// again. By then only materials still lacking a texture are touched.
			Transform[] gos = gameObject.GetComponentsInChildren<Transform>();
			
			foreach (Transform trans in gos)
			{
				LoadTextureForGameObject(trans.gameObject);
			}
		}
	}

	void LoadTextureForGameObject(GameObject go)
	{
		System.Collections.ArrayList  array = new System.Collections.ArrayList();

		// Reading renderer.materials gives this renderer its own material instances, so the
		// textures assigned below don't change the shared material assets.
		if(go.renderer != null)
		{
			foreach (Material mat in go.renderer.materials)
			{
				if(mat.mainTexture == null)
				{
					array.Add(mat);
				}
			}
		}

		foreach (Material mat in array)
		{
			// Instanced materials carry a ' (Instance)' suffix, which is cut off to get the packed
			// texture name. For example, 'Road (Instance)' becomes 'Road'.
			string referenceName = mat.name.Substring(0, mat.name.IndexOf(" (Instance)"));

			mat.mainTexture = PackedManager.LoadTexture((int)assetBundleWithTextures, referenceName, false);
		}
	}
}
