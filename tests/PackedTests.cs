/*
 * Exercises PackedManager's loading of textures and audio from the packed resource folders, its
 * bundle paths, and the two components that fill materials with those textures. The constructor
 * writes the empty asset files the tests expect under the Resources folder, so loads can find them
 * by path. Failed loads are checked through the message boxes they leave behind.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Groups = PackedManager.bundleGroups;

[Collection("Unity")]
public class PackedTests
{
	const string Packed = "Resources_Packaged/";

	public PackedTests()
	{
		Scene.Art("Black.png", Packed + "Tracks2/Road_Map.png", Packed + "Cars/Body.png", Packed + "Cars/MenuCar_Tyres.png",
			Packed + "Cups/Cup1.png", Packed + "Atlases/Atlas1.png", Packed + "Music/Music_Track3.ogg", Packed + "Music/Music_Track8.ogg",
			Packed + "Ambience/Ambience_Birds.wav");
	}

	[Fact]
	public void TextureNamesFollowTheirBundleGroup()
	{
		Assert.Equal("MenuScreen_PopupErrorBG", PackedManager.LoadTexture(Groups.TextureLoading, "MenuScreen_PopupErrorBG").name);
		Assert.Equal("Black", PackedManager.LoadTexture(Groups.TextureLoading, "Black").name);
		// Some requested names map to a different file. Both road variants come from Road_Map, and
		// Wheel_Front comes from MenuCar_Tyres.
		Assert.Equal("Road_Map", PackedManager.LoadTexture(Groups.TextureTrack2, "Road_transparent").name);
		Assert.Equal("Road_Map", PackedManager.LoadTexture(Groups.TextureTrack2, "Road_reflection").name);
		Assert.Equal("MenuCar_Tyres", PackedManager.LoadTexture(Groups.TextureCars, "Wheel_Front").name);
		Assert.Equal("Cup1", PackedManager.LoadTextureFromProject((int)Groups.TextureCups, "Cup1").name);
		// A texture load from the music group still returns a texture, with width 0.
		Assert.Equal(0, PackedManager.LoadTexture(Groups.AudioMusic, "Track3").width);
		// Splash has no file, so the load returns null and posts a message box naming it.
		Assert.Null(PackedManager.LoadTexture(Groups.TextureLoading, "Splash"));
		Assert.Contains(Scene.MessageBoxes(), b => b.message == "Splash");
	}

	[Fact]
	public void BundlesLieInTheObbOnTheSdCard()
	{
		// Bundles live inside the obb file on the SD card, and each one is addressed with a jar
		// URL into it.
		string obb = "/mnt/sdcard/Android/obb/com.lanvavia.minimoto/main.19.com.lanvavia.minimoto.obb";
		Assert.Equal(obb, PackedManager.obbBundleLocation);
		Assert.Equal("jar:file://" + obb + "!/Cups.unity3d", PackedManager.BundleLocation((int)Groups.TextureCups));
		Assert.Equal("/mnt/sdcard", PackedManager.SDCardLocation());
		// Even though a location is returned, a message box saying the SD card could not be found
		// is expected.
		Assert.Contains(Scene.MessageBoxes(), b => b.message.StartsWith("SD Card could not be found"));
	}

	[Fact]
	public void MusicFallsBackByLevelAndNight()
	{
		// Night levels fall back to the base track's music. The credits and Paris levels both play
		// Music_Track8.
		Application.LoadLevel("Track3_Night");
		Assert.Equal("Music_Track3", PackedManager.LoadAudio(Groups.AudioMusic, "Track3").name);
		Assert.Equal("Music_Track3", PackedManager.LoadAudio(Groups.AudioMusic, "Track3_Night").name);
		// Track4 has no music file, so the load returns null.
		Assert.Null(PackedManager.LoadAudio(Groups.AudioMusic, "Track4"));
		Application.LoadLevel("Track_Credits");
		Assert.Equal("Music_Track8", PackedManager.LoadAudio(Groups.AudioMusic, "Credits").name);
		Application.LoadLevel("TrackProto01_Paris");
		Assert.Equal("Music_Track8", PackedManager.LoadAudio(Groups.AudioMusic, "Paris").name);
		Assert.Equal("Ambience_Birds", PackedManager.LoadAudio(Groups.AudioAmbience, "Birds").name);
		// Loading audio from a texture group still returns an object.
		Assert.NotNull(PackedManager.LoadAudio(Groups.TextureCups, "Cup1"));
	}

	[Fact]
	public void LoaderFillsUntexturedMaterialsOfItsObjectAndChildren()
	{
		Texture glass = new Texture2D(1, 1);
		GameObject car = new GameObject("Car");
		// The object stays inactive while the loader's fields are set, so the loader first runs on
		// activation with those values.
		car.SetActive(false);
		car.AddComponent<Renderer>().materials = new[] { new Material { name = "Body" }, new Material { name = "Glass", mainTexture = glass } };
		GameObject wheel = new GameObject("Wheel");
		wheel.transform.parent = car.transform;
		wheel.AddComponent<Renderer>().materials = new[] { new Material { name = "Wheel" } };
		PackedTextureLoader loader = car.AddComponent<PackedTextureLoader>();
		loader.assetBundleWithTextures = PackedTextureLoader.bundleGroups.TextureCars;
		loader.loadTexturesForChildren = true;
		car.SetActive(true);
		Assert.Equal("Body", car.renderer.materials[0].mainTexture.name);
		// A material that already has a texture keeps it, and only untextured ones are filled.
		// Children are included because loadTexturesForChildren is set.
		Assert.Same(glass, car.renderer.materials[1].mainTexture);
		Assert.Equal("MenuCar_Tyres", wheel.renderer.materials[0].mainTexture.name);
	}

	[Fact]
	public void PreLoaderFillsItsMaterialsAndGoesOnPastAMissingOne()
	{
		PackedTexturePreLoader preLoader = new GameObject("PreLoader").AddComponent<PackedTexturePreLoader>();
		Material atlas = new Material { name = "Atlas1" };
		Material missing = new Material { name = "Atlas9" };
		Material cup = new Material { name = "Cup1" };
		preLoader.materialsToPreLoad = new[] {
			new PackedTexturePreLoader.BundledMaterial { mat = atlas },
			new PackedTexturePreLoader.BundledMaterial { mat = missing },
			new PackedTexturePreLoader.BundledMaterial { mat = cup, bundle = Groups.TextureCups } };
		// One frame lets the preloader run. The absent Atlas9 leaves its material empty and raises
		// a box, yet Cup1 after it still loads from the cups bundle.
		Host.RunFrame();
		Assert.Equal("Atlas1", atlas.mainTexture.name);
		Assert.Null(missing.mainTexture);
		Assert.Equal("Cup1", cup.mainTexture.name);
		Assert.Contains(Scene.MessageBoxes(), b => b.message == "Atlas9");
	}

	[Fact]
	public void SetActiveRecursivelySetsTheObjectAndItsChildren()
	{
		GameObject parent = new GameObject("Parent");
		new GameObject("Child").transform.parent = parent.transform;
		// A child under an inactive parent is no longer found by GameObject.Find.
		parent.SetActiveRecursively(false);
		Assert.False(parent.activeSelf);
		Assert.Null(GameObject.Find("Child"));
		parent.SetActiveRecursively(true);
		Assert.NotNull(GameObject.Find("Child"));
	}
}
