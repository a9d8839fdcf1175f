/*
 * Resolves packed game assets by group. Each bundleGroups value is an index into the parallel name
 * tables. LoadTexture and LoadAudio turn a group plus an asset name into a path under the
 * Resources_Packaged folder and load it with Resources.Load. Texture names are first rewritten per
 * group, and a missing texture shows an error message box and yields null. Path helpers also build
 * the location of the expansion OBB on external storage, probing for a storage mount when the
 * class is first initialised. All state is static and shared across the game.
 */
using UnityEngine;
using System.IO;

//Class handles loading and unpacking bundles from asset packs
public static class PackedManager
{
	//VERSION NUMBER FOR OBB
	public const int obbVersion = 19;

	//enums to describe which bundle group is required
	public enum bundleGroups
	{
		/// <summary>
		/// The ordinal of each value indexes bundleGroupNames, bundleGroupMaterialPaths and
		/// bundles, so the values must keep the same order as those arrays. PackedTextureLoader's
		/// copy of this enum is also cast to int and used against the same tables.
		/// </summary>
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

	//array of names that bundle groups can be store by
	public static string[] bundleGroupNames = new string[]{
		"Tracks1",
			"Tracks2",
			"Tracks3",
			"Tracks4",
			"Tracks5",
			"QuickRace",
			"Cups",
			"Cars",
			"Loading",
			"Ambience",
			"Music",
			"Atlases", 
			"Advertisments"
	};

	//array of material paths used in material bundles
	public static string[] bundleGroupMaterialPaths = new string[]
	{
		"MaterialsTracks1",
		"MaterialsTracks2",
		"MaterialsTracks3",
		"MaterialsTracks4",
		"MaterialsTracks5",
		null,
		"MaterialsCar",
		null,
		null,
		null,
		null, 
		"MaterialsAtlases"
	};

	// local variables
	public static AssetBundle[] bundles = new AssetBundle[bundleGroupNames.Length];
	public static bool unpacked = false;
	/// <summary>
	/// Root folder under Resources for every packed lookup. The trailing slash is needed because
	/// group names are appended to it directly.
	/// </summary>
	public const string rawPackagedResources = "Resources_Packaged/";
	public static bool loadFromBundle = false;
	private static string bundleIdentifier = "com.lanvavia.minimoto";
	/// <summary>
	/// Static initialisers run in textual order, so bundleIdentifier must stay declared above this
	/// line. The path is fixed once, as '&lt;sd&gt;/Android/obb/&lt;id&gt;/main.19.&lt;id&gt;.obb',
	/// where &lt;sd&gt; comes from SDCardLocation.
	/// </summary>
	public static string obbBundleLocation = SDCardLocation() + "/Android/obb/" + BundleIdentifier + "/" + "main." + obbVersion + "." + BundleIdentifier + ".obb";
	
	//PUBLIC ACCESSORS
	public static string BundleIdentifier
	{
		get
		{
			return (bundleIdentifier);
		}
	}

	//static function to return the location of the bundle based on type
	public static string BundleLocation(int type)
	{
		return ("jar:file://"+ obbBundleLocation + "!/" + bundleGroupNames[type] + ".unity3d");
	}


	//return the filepath of the first SD card that exists or none if none are found
	public static string SDCardLocation()
	{
		// The mounts are checked in this order, and the first existing directory wins.
		string sdLocationOne = "/mnt/sdcard";
		string sdLocationTwo = "/mnt/emmc";

		if (Directory.Exists(sdLocationOne))
		{
			return(sdLocationOne);
		}
		else if(Directory.Exists(sdLocationTwo))
		{
			return(sdLocationTwo);
		}
		else
		{
			// When neither mount exists, the error box is shown and the first path is still
			// returned, so callers always get a non-null path.
			string messageString = "SD Card could not be found\nPlease check the sdcard is attached\nthen restart the game.";
			MessageBox mBox = new MessageBox();
			mBox.Init("OK", messageString, "MenuScreen_PopupErrorBG", "MenuScreen_PopupErrorButton", MessageBox.messageType.error);
			return sdLocationOne;
		}
	}

	//function to load a texture from the project instead of packaged material
	public static Texture2D LoadTextureFromProject(int type, string textureName)
	{
		return LoadTexture(type, textureName, true);
	}
	//loading textures given bundle group location and name
	public static Texture2D LoadTexture(PackedManager.bundleGroups type, string textureName)
	{
		// Casts to the ordinal that all the table indexing uses.
		return (LoadTexture((int)type, textureName));
	}

	/// <summary>
	/// Rewrites textureName according to the group, then loads 'Resources_Packaged/&lt;group
	/// name&gt;/&lt;name&gt;'. Groups with no branch below, such as the two audio groups, get an
	/// empty 0x0 texture instead.
	/// </summary>
	public static Texture2D LoadTexture(int type, string textureName, bool loadFromProject = false)
	{
		//check if asset exists in bundle group
		if(type == (int)bundleGroups.TextureLoading)
		{
			// Menu screen textures and 'Black' come straight from the Resources root. Other
			// loading textures fall through to 'Resources_Packaged/Loading/'.
			if(textureName.Contains("MenuScreen_") || textureName == "Black")
			{
				return Resources.Load(textureName, typeof(Texture2D)) as Texture2D;
			}
		}
		else if(type == (int)bundleGroups.TextureTrack1 || type == (int)bundleGroups.TextureTrack2 || type == (int)bundleGroups.TextureTrack3 || type == (int)bundleGroups.TextureTrack4 || type == (int)bundleGroups.TextureTrack5)
		{
			// Each Substring cuts from the first occurrence of the suffix to the end. For example,
			// 'Wall_reflection_transparent' first loses '_transparent', then '_reflection', giving
			// 'Wall', and the line below turns that into 'Wall_Map'.
			if(textureName.Contains("_transparent"))
			{
				textureName = textureName.Substring(0, textureName.IndexOf("_transparent"));
			}

			if(textureName.Contains("_reflection"))
			{
				textureName = textureName.Substring(0, textureName.IndexOf("_reflection"));
			}

			textureName += "_Map";
			Debug.Log("assigning texture " + textureName + " from bundle " + bundles[type] + bundleGroupNames[type]);
		}
		else if(type == (int)bundleGroups.TextureCars)
		{
			// Every material whose name contains 'Wheel' shares one texture. For example,
			// 'FrontWheel' loads 'Resources_Packaged/Cars/MenuCar_Tyres'.
			if(textureName.Contains("Wheel"))
				textureName = "MenuCar_Tyres";
		}
		else if(type == (int)bundleGroups.TextureQuickRace || type == (int)bundleGroups.TextureCups || type == (int)bundleGroups.Atlases || type == (int)bundleGroups.Advertisments)
		{
		}
		else
		{
			Debug.LogWarning("This texture type not yet implimented. Blank texture returned");
			return new Texture2D(0,0);
		}
			
		// For example, TextureCars (ordinal 7) gives 'Resources_Packaged/Cars/'.
		string rawResourcesString = rawPackagedResources + bundleGroupNames[type] + "/";

		Texture2D texture = Resources.Load(rawResourcesString + textureName) as Texture2D;

		// A missing asset is reported to the player through BundleError and null is returned, so
		// callers end up assigning null rather than catching an exception.
		if (texture == null)
		{
			BundleError(textureName, rawResourcesString);
			return null;
		}
		else
		{
			return texture;
		}
	}

	//loading music from bundle
	public static AudioClip LoadAudio(bundleGroups type, string audioName)
	{
		// Music first tries 'Resources_Packaged/Music/Music_<name>', then a fallback name. On the
		// two listed levels the fallback is 'Track8'; otherwise a '_Night' suffix is stripped, so
		// 'Track3_Night' retries 'Music_Track3'. The level checks take precedence over the suffix
		// strip, and the second attempt may still return null.
		if(type == bundleGroups.AudioMusic)
		{
			AudioClip a = Resources.Load(rawPackagedResources + bundleGroupNames[(int)type] + "/" + bundleGroupNames[(int)type] + "_"+ audioName) as AudioClip;
			if(a == null)
			{
				if(Application.loadedLevelName == "Track_Credits")
				{
					audioName = "Track8";
				}
				else if(Application.loadedLevelName == "TrackProto01_Paris")
				{
					audioName = "Track8";
				}
				else if(audioName.Contains("_Night"))
				{
					audioName = audioName.Substring(0, audioName.IndexOf("_Night"));
				}

				a = Resources.Load(rawPackagedResources + bundleGroupNames[(int)type] + "/" + bundleGroupNames[(int)type] + "_"+ audioName) as AudioClip;
			}
			return (a);
		}
		else if(type == bundleGroups.AudioAmbience)
		{
			// Ambience gets a single attempt with no fallback and may return null.
			return Resources.Load(rawPackagedResources + bundleGroupNames[(int)type] + "/" + bundleGroupNames[(int)type] + "_"+ audioName) as AudioClip;
		}
		else
		{
			Debug.LogWarning("This audio type not yet implimented. Blank audio clip returned");
			return new AudioClip();
		}
	}

	//show error and debug log message
	private static void BundleError(string missingAsset, string bundleLocation)
	{
		// Logs the folder that was searched and shows the missing asset's name as the error box
		// text.
		Debug.LogWarning("" + missingAsset + " not found in bundle " + bundleLocation + ", " + "Showing Error");
		MessageBox mBox = new MessageBox();
		mBox.Init("OK",missingAsset, "MenuScreen_PopupErrorBG", "MenuScreen_PopupErrorButton", MessageBox.messageType.error);
	}
}
