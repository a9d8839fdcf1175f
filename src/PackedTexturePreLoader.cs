/*
 * At Start, assigns a packed texture to each listed material asset, looking it up by the
 * material's own name in its chosen group.
 */
using UnityEngine;

public class PackedTexturePreLoader : MonoBehaviour {

	[System.Serializable]
	public class BundledMaterial
	{
		public Material mat;
		public PackedManager.bundleGroups bundle = PackedManager.bundleGroups.Atlases;	
	}
	public BundledMaterial[] materialsToPreLoad;

	void Start () 
	{
		foreach (BundledMaterial mat in materialsToPreLoad)
		{
			try
			{
				// This sets the shared material asset itself. A missing texture comes back as null
				// through BundleError rather than throwing, so the catch handles other exceptions.
				mat.mat.mainTexture = PackedManager.LoadTexture((int)mat.bundle, mat.mat.name);
			}
			catch
			{
				Debug.Log(mat.mat.name + " not found in bundle " + mat.bundle);
			}
		}
	}
}
