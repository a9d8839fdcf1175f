/*
 * Static front end for Game Center. Scores and achievements are reported only while Game Center is
 * available and the player is signed in. Names are turned into IDs by a game descriptor created in
 * the first instance's Awake. Each instance listens for finished achievement reports and records
 * the known ones as flags in P31Prefs.
 */
using UnityEngine;

public class SocialKit : MonoBehaviour
{
	public enum Mode
	{
		GameCenter
	}
	
	public static Mode preferableNetwork = Mode.GameCenter;
	
	/// <summary>
	/// Both checks must pass; otherwise every reporting method below does nothing.
	/// </summary>
	public static bool isGameCenterActive { get { return ( GameCenterBinding.isGameCenterAvailable() && GameCenterBinding.isPlayerAuthenticated() ); } }
	
	public static string playerAlias 
	{
		get 
		{
			// Only one Mode exists, so both paths give the Game Center alias when it is active and
			// 'Player' otherwise.
			if( preferableNetwork == Mode.GameCenter )
			{
				if( isGameCenterActive )
					return GameCenterBinding.playerAlias();
				else
					return "Player";
			}
			
			
			if( isGameCenterActive )
				return GameCenterBinding.playerAlias();
			
			return "Player";
		}
	}
	
	static SocialKit _instance = null;
	
	static SocialKitGameDescription _gameDescriptor = null;
	
	/// <summary>
	/// _gameDescriptor is created in the first Awake, so while Game Center is active these calls
	/// need a SocialKit to have woken first.
	/// </summary>
	public static void SubmitHighScore( long score, string leaderboardName )
	{
		if( isGameCenterActive )
			GameCenterBinding.reportScore (score, _gameDescriptor.GetGameCenterLeaderboardId(leaderboardName));
	}

	public static void UpdateAchievement( float percentageComplete, string achievementName )
	{
		// Clamped to the range 0 to 100. For example, 150 reports 100 and -5 reports 0.
		if(percentageComplete >100)
		{
			percentageComplete = 100;
		}else if(percentageComplete <0)
		{
			percentageComplete = 0;
		}
		if (isGameCenterActive)
			GameCenterBinding.reportAchievement(_gameDescriptor.GetGameCenterAchievementId(achievementName), percentageComplete);
	}

	public static void UnlockAchievement(string achievementName)
	{
		if (isGameCenterActive)
		{
			GameCenterBinding.reportAchievement(_gameDescriptor.GetGameCenterAchievementId(achievementName), 100);
		}  

	}

	void GCAchievementFinished (string identifier)
	{
		Debug.Log("GCAchievementFinished: " + identifier);

		// Each achievement is matched by both its 'ach_' and 'ach_pad_' identifier and stored as 1
		// under one prefs key. Identifiers that aren't listed are only logged.
		if(identifier == "ach_First" || identifier == "ach_pad_First")
		{
			P31Prefs.SetInt("achievmentUnlocked_First", 1);
		}

		if(identifier == "ach_Tourer" || identifier == "ach_pad_Tourer")
		{
			P31Prefs.SetInt("achievmentUnlocked_Tourer", 1);
		}

		if(identifier == "ach_MiniMotorChampion" || identifier == "ach_pad_MiniMotorChampion")
		{
			P31Prefs.SetInt("achievmentUnlocked_MiniMotorChampion", 1);
		}
		
		if(identifier == "ach_Tuner" || identifier == "ach_pad_Tuner")
		{
			P31Prefs.SetInt("achievmentUnlocked_Tuner", 1);
		}
		
		if(identifier == "ach_ProTuner" || identifier == "ach_pad_ProTuner")
		{
			P31Prefs.SetInt("achievmentUnlocked_ProTuner", 1);
		}
		
		if(identifier == "ach_Collector" || identifier == "ach_pad_Collector")
		{
			P31Prefs.SetInt("achievmentUnlocked_Collector", 1);
		}
		
		if(identifier == "ach_Juicy" || identifier == "ach_pad_Juicy")
		{
			P31Prefs.SetInt("achievmentUnlocked_Juicy", 1);
		}
		
		if(identifier == "ach_Powned" || identifier == "ach_pad_Powned")
		{
			P31Prefs.SetInt("achievmentUnlocked_Pwned", 1);
		}  
	}
	
	void GCAchievementFailed (string error)
	{
		Debug.Log("GCAchievementFailed: " + error);
	}
	
	void Awake()
	{
		// Only the first instance sets up the shared state. Later instances keep the existing
		// descriptor but still subscribe in Start.
		if( _instance == null )
		{
			_instance = this;
			
			preferableNetwork = Mode.GameCenter;
			
			_gameDescriptor = new SocialMiniMotor();
			
			// Init must run before any ID lookup.
			_gameDescriptor.Init();
		}
	}
	
	void Start()
	{
		// Paired with the removal in OnDestroy so that the static event never calls a destroyed
		// instance.
		GameCenterManager.reportAchievementFinished += GCAchievementFinished;
	}
	
	void OnDestroy()
	{
		GameCenterManager.reportAchievementFinished -= GCAchievementFinished;
	}
}
