/*
 * Keeps one SLConfig per scene and loads the "sl-config" text resource from Resources, parsing it
 * as JSON into ConfigDto. The instance property finds the component on first read and calls Init,
 * whose initialized flag makes later calls do nothing. JsonUtility fills fields whose names match
 * the JSON keys, including the nested gpg_ids object.
 */
using UnityEngine;

public class SLConfig : MonoBehaviour
{
	/// <summary>
	/// Cached by the instance property; it stays null until some code reads instance or Awake runs.
	/// </summary>
	private static SLConfig _instance;

	private bool initialized = false;
	public ConfigDto config;

	/// <summary>
	/// On first read it searches the scene for an SLConfig, logs an error and returns null if none
	/// exists, and otherwise initialises it before returning.
	/// </summary>
	public static SLConfig instance
	{
		get {
            if (!_instance) {
                _instance = FindObjectOfType (typeof(SLConfig)) as SLConfig;
				
				if (!_instance) {
                    Debug.LogError ("There needs to be one active SLConfig script on a GameObject in your scene.");
                }
                else {
					_instance.Init();
                }
            }
			
			return _instance;
        }
    }

	void Awake()
    {
        // Calls through the property, which finds and initialises the instance; a second SLConfig
        // in the scene destroys its own GameObject, while this one, found by an earlier read, stays.
        if (_instance == null)
        {
            // The initialized flag makes this second Init call a no-op, since the property has
            // already initialised the instance it found.
            instance.Init();
        }
        else if (_instance != this) {
            Destroy(gameObject);
        }
    }

	/// <summary>
	/// If the sl-config asset is missing, configTx is null and reading its text throws.
	/// </summary>
	private void Init() {
		if (!initialized) {
			initialized = true;
			var configTx = Resources.Load("sl-config") as TextAsset;
			config = JsonUtility.FromJson<ConfigDto> (configTx.text);
		}
	}
}

/// <summary>
/// Field names must match the JSON keys exactly; any key that is absent leaves its field at the
/// default value.
/// </summary>
[System.Serializable]
public class ConfigDto {

	public string version_url;

	public string play_store_url;
	public string play_store_market;

	public bool singleGameMode;
    public string defaultGameMode;
    public string[] includeGames;

	public bool enablePvp;

	public string adMobAndroidBannerId;

    public string adMobAndroidInterstitialId;

	public string firebaseInviteTitle;
	public string firebaseInviteMessage;
	public string firebaseInviteCallToAction;

	public GPGIdsDto gpg_ids;
}

/// <summary>
/// Filled from the JSON gpg_ids object; each string field receives the value of the key with the
/// same name.
/// </summary>
[System.Serializable]
public class GPGIdsDto {
	public string leaderboard_freecell_highest_scores;
	public string achievement_win_in_under_110_moves;
	public string achievement_win_a_game_in_under_3_minutes;
	public string achievement_win_in_spooky_hill;
	public string achievement_win_in_candy_land;
	public string leaderboard_spider_highest_scores;
	public string achievement_trigger_an_impossible_game_in_friendly_planet;
	public string achievement_classic_win_a_game_on_hard_difficulty;
	public string achievement_win_in_retro_metro;
	public string event_games_lost;
	public string achievement_win_in_land_ahoy;
	public string event_games_won;
	public string achievement_beginner;
	public string leaderboard_classic_fastest_times;
	public string achievement_spider_win_a_game_on_hard_difficulty;
	public string achievement_win_a_game_in_under_1_minute;
	public string achievement_win_a_3_card_draw_in_candy_land;
	public string achievement_win_a_game_in_under_2_minutes;
	public string achievement_win_a_3_card_draw_in_spooky_hill;
	public string achievement_win_a_3_card_draw_in_land_ahoy;
	public string leaderboard_spider_fastest_times;
	public string achievement_classic_win_a_game_on_easy_difficulty;
	public string achievement_win_in_friendly_planet;
	public string achievement_win_a_3_card_draw_in_friendly_planet;
	public string leaderboard_spider_least_moves;
	public string achievement_spider_win_a_game_on_easy_difficulty;
	public string achievement_win_3_card_draw_in_zen_pond;
	public string achievement_trigger_an_impossible_game_in_spooky_hill;
	public string achievement_card_match_win_a_game_on_any_difficulty;
	public string achievement_win_a_3_card_draw_in_retro_metro;
	public string achievement_trigger_an_impossible_game_in_land_ahoy;
	public string achievement_win_in_under_95_moves;
	public string achievement_spider_win_a_game_on_intermediate_difficulty;
	public string leaderboard_freecell_fastest_times;
	public string achievement_win_in_zen_pond;
	public string leaderboard_classic_highest_scores;
	public string achievement_classic_win_a_game_on_intermediate_difficulty;
	public string achievement_freecell_win_a_game_on_easy_difficulty;
	public string achievement_win_a_game_in_under_150_moves;
	public string leaderboard_freecell_least_moves;
	public string achievement_master;
	public string achievement_trigger_an_impossible_game_in_retro_metro;
	public string leaderboard_card_match_highest_scores;
	public string leaderboard_card_match_fastest_times;
	public string leaderboard_card_match_least_moves;
	public string achievement_intermediate;
	public string leaderboard_classic_least_moves;
	public string achievement_freecell_win_a_game_on_intermediate_difficulty;
	public string achievement_freecell_win_a_game_on_hard_difficulty;
	public string achievement_trigger_an_impossible_game_in_candy_land;
	public string achievement_trigger_an_impossible_game_in_zen_pond;
}
