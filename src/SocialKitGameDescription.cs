/// <summary>
/// Base for a game's Game Center naming: Init, then leaderboard and achievement ID lookups.
/// </summary>
public abstract class SocialKitGameDescription
{
	public abstract void Init();

	public abstract string GetGameCenterLeaderboardId(string levelName);
	public abstract string GetGameCenterAchievementId(string achievementName);
}
