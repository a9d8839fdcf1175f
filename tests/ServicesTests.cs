/*
 * Covers the purchase handler, the social kit, the JSON helper extensions and the sprite mirror,
 * each checked against recorded platform state. The purchase test depends on order: products owned
 * at Init in the Garage level are restored only after MainMenu loads. Later purchases report to
 * the object set in productToUpdate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class ServicesTests
{
	[Fact]
	public void PurchasesRestoreOwnedProductsAndFailUnpaid()
	{
		Application.LoadLevel("Garage");
		GameObject shop = new GameObject("Shop");
		Object.DontDestroyOnLoad(shop);
		shop.AddComponent<PurchaseHandler>();
		Probe probe = shop.AddComponent<Probe>();
		PurchaseHandler.productToUpdate = null;
		GoogleIAB.owned.AddRange(new[] { "unlockcars", "tier.2" });
		PurchaseHandler.Init("key");
		Scene.RunFor(1);
		Assert.Empty(probe.messages);
		// Init keeps only unlockcars as owned. The restore messages for both products arrive once
		// MainMenu has loaded.
		Assert.Equal(new[] { "unlockcars" }, GoogleIAB.owned);
		Application.LoadLevel("MainMenu");
		Scene.RunFor(1);
		Assert.Equal(new[] { "RestoreProcess unlockcars", "RestoreProcess tier.2" }, probe.messages);

		probe.messages.Clear();
		PurchaseHandler.productToUpdate = shop;
		PurchaseHandler.Init("key");
		PurchaseHandler.PurchaseProduct("unlocktracks");
		GoogleIAB.owned.Add("tier3");
		PurchaseHandler.PurchaseProduct("tier3");
		// Three results are expected in this order, and the owned list stays at just unlockcars.
		Assert.Equal(new[] { "SuccessProcess", "FailProcess", "FailProcess" }, probe.messages);
		Assert.Equal(new[] { "unlockcars" }, GoogleIAB.owned);
		Object.Destroy(shop);
		GoogleIAB.owned.Clear();
	}

	[Fact]
	public void SocialReportsScoresAndAchievementsOfTheSignedInPlayer()
	{
		new GameObject("Social").AddComponent<SocialKit>();
		Host.RunFrame();
		GameCenterBinding.localPlayerAlias = null;
		// With no alias the player is named Player, and high scores are not submitted.
		Assert.Equal("Player", SocialKit.playerAlias);
		SocialKit.SubmitHighScore(10, "Track1");
		Assert.Empty(GameCenterBinding.scores);

		GameCenterBinding.localPlayerAlias = "Ann";
		Assert.Equal("Ann", SocialKit.playerAlias);
		SocialKit.SubmitHighScore(500, "Track2_Night");
		Assert.Equal(500, GameCenterBinding.scores["Track2_Night"]);
		SocialKit.UpdateAchievement(150, "Juicy");
		SocialKit.UpdateAchievement(-5, "Tuner");
		SocialKit.UnlockAchievement("First");
		// Progress is clamped to 0..100, so 150 becomes 100 and -5 becomes 0. Achievement ids gain
		// the ach_ prefix.
		Assert.Equal(100, GameCenterBinding.achievements["ach_Juicy"]);
		Assert.Equal(0, GameCenterBinding.achievements["ach_Tuner"]);
		Assert.Equal(100, GameCenterBinding.achievements["ach_First"]);
		// Unlocks are also recorded in prefs, including Juicy once its progress reached 100.
		Assert.Equal(1, P31Prefs.ints["achievmentUnlocked_First"]);
		Assert.Equal(1, P31Prefs.ints["achievmentUnlocked_Juicy"]);
		GameCenterBinding.localPlayerAlias = null;
	}

	[Fact]
	public void JsonHelpersEncodeAndDecode()
	{
		Hashtable table = new Hashtable { { "speed", 3 }, { "car", "red" } };
		Hashtable back = table.toJson().hashtableFromJson();
		// Numbers come back from JSON as doubles, so 3 decodes as 3.0.
		Assert.Equal(3.0, back["speed"]);
		Assert.Equal("red", back["car"]);
		Assert.Equal("{\"k\":\"v\"}", new Dictionary<string, string> { { "k", "v" } }.toJson());
		ArrayList list = "[1, \"two\", true, null, {\"n\": []}]".arrayListFromJson();
		Assert.Equal(new object[] { 1.0, "two", true, null }, list.GetRange(0, 4).ToArray());
		Assert.Empty((ArrayList)((Hashtable)list[4])["n"]);
		// Decoding into the wrong shape, or from malformed text, returns null.
		Assert.Null("[1]".hashtableFromJson());
		Assert.Null("{not json".arrayListFromJson());
	}

	[Fact]
	public void SpriteMirrorDetectsChangedPixelsAndResetsUvs()
	{
		SimpleSprite sprite = new GameObject("Sprite").AddComponent<SimpleSprite>();
		sprite.lowerLeftPixel = new Vector2(1, 2);
		sprite.pixelDimensions = new Vector2(3, 4);
		sprite.uvsInitialized = true;
		SimpleSpriteMirror mirror = new SimpleSpriteMirror();
		mirror.Mirror(sprite);
		// An unchanged sprite leaves uvsInitialized set. A moved lower-left pixel reports a change
		// and clears it.
		Assert.False(mirror.DidChange(sprite));
		Assert.True(sprite.uvsInitialized);
		sprite.lowerLeftPixel = new Vector2(5, 2);
		Assert.True(mirror.DidChange(sprite));
		Assert.False(sprite.uvsInitialized);

		mirror.Mirror(sprite);
		sprite.uvsInitialized = true;
		sprite.pixelDimensions = new Vector2(3, 9);
		// A changed pixel size is detected and clears uvsInitialized as well.
		Assert.True(mirror.DidChange(sprite));
		Assert.False(sprite.uvsInitialized);
	}
}
