/*
 * Game description used by SocialKit. Init fills two hashtables keyed by track name and by
 * achievement name, while the Game Center IDs are derived directly from the names passed in.
 */
using System.Collections;

public class SocialMiniMotor : SocialKitGameDescription
{
	/// <summary>
	/// Keys are track names, both plain and with '_Night', for tracks 1 to 5 and 7 to 12. Values
	/// are boxed longs.
	/// </summary>
	Hashtable _mapOpenFeintLeaderboards;
	Hashtable _mapOpenFeintAchievements;

	public SocialMiniMotor ()
	{
	}
	
	public override void Init()
	{
		InitOpenFeintLeaderbordsMap();
		InitOpenFeintAchievementsMap();
	}
	
	void InitOpenFeintLeaderbordsMap()
	{
		// Calling Init again replaces both tables with new ones. The Hashtable indexer overwrites
		// a repeated key instead of throwing.
		_mapOpenFeintLeaderboards = new Hashtable();

		_mapOpenFeintLeaderboards["Track1"] = 998216L;
		_mapOpenFeintLeaderboards["Track1_Night"] = 998226L;
		_mapOpenFeintLeaderboards["Track2"] = 998236L;
		_mapOpenFeintLeaderboards["Track2_Night"] = 998246L;
		_mapOpenFeintLeaderboards["Track3"] = 998256L;
		_mapOpenFeintLeaderboards["Track3_Night"] = 998266L;
		_mapOpenFeintLeaderboards["Track4"] = 998276L;
		_mapOpenFeintLeaderboards["Track4_Night"] = 998286L;
		_mapOpenFeintLeaderboards["Track5"] = 998296L;
		_mapOpenFeintLeaderboards["Track5_Night"] = 998306L;
		_mapOpenFeintLeaderboards["Track7"] = 998316L;
		_mapOpenFeintLeaderboards["Track7_Night"] = 998326L;
		_mapOpenFeintLeaderboards["Track8"] = 998336L;
		_mapOpenFeintLeaderboards["Track8_Night"] = 998346L;
		_mapOpenFeintLeaderboards["Track9"] = 998356L;
		_mapOpenFeintLeaderboards["Track9_Night"] = 998366L;
		_mapOpenFeintLeaderboards["Track10"] = 998376L;
		_mapOpenFeintLeaderboards["Track10_Night"] = 998386L;
		_mapOpenFeintLeaderboards["Track11"] = 998396L;
		_mapOpenFeintLeaderboards["Track11_Night"] = 998406L;
		_mapOpenFeintLeaderboards["Track12"] = 998416L;
		_mapOpenFeintLeaderboards["Track12_Night"] = 998426L;
		
	}
	
	void InitOpenFeintAchievementsMap()
	{
		_mapOpenFeintAchievements = new Hashtable();
		
		_mapOpenFeintAchievements["FlyMeToTheMoon"] = 1384762L;
		
		_mapOpenFeintAchievements["UpNOver"] = 1384772L;

		_mapOpenFeintAchievements["Collector"] = 1384702L;

		_mapOpenFeintAchievements["Juicy"] = 1384712L;

		// Winter Holidays
		_mapOpenFeintAchievements["HoHoHo"] = 1388512L;

		_mapOpenFeintAchievements["Completionist"] = 1384782L;

		_mapOpenFeintAchievements["MiniMotorChampion"] = 1384662L;

		_mapOpenFeintAchievements["MiniMotorMaster"] = 1384672L;
		
		_mapOpenFeintAchievements["First"] = 1384642L;

		_mapOpenFeintAchievements["Tuner"] = 1384682L;

		_mapOpenFeintAchievements["ProTuner"] = 1384692L;

		_mapOpenFeintAchievements["Pwned"] = 1384752L;

		_mapOpenFeintAchievements["Tourer"] = 1384732L;

		_mapOpenFeintAchievements["ProTourer"] = 1384742L;

		_mapOpenFeintAchievements["MoneyBags"] = 1384722L;

		_mapOpenFeintAchievements["CupGet"] = 1384652L;

	}

	public override string GetGameCenterAchievementId(string achievementName)
	{
		// Adds the 'ach_' prefix. For example, 'Tuner' gives 'ach_Tuner', one of the identifiers
		// that SocialKit.GCAchievementFinished checks.
		return("ach_" + achievementName);
	}

	public override string GetGameCenterLeaderboardId (string trackName)
	{
		// The track name is used unchanged as the leaderboard ID, for example 'Track3_Night'.
		return(trackName);
	}
}
