/*
 * Connects the game to Google Play Games: it signs the player in at startup, turns won and lost
 * games into achievements, events and leaderboard scores, and opens the platform's leaderboard and
 * achievement screens. Start subscribes OnGameWon and OnGameLost to the shared event manager,
 * optionally sets up turn-based multiplayer delegates, and then authenticates. Every reporting
 * path first checks that the local user is signed in. All achievement and leaderboard ids come
 * from SLConfig, so the config must be loaded before any game ends. Sign-in progress is published
 * as LOGGING_IN followed by LOGGED_IN or LOGIN_FAILED.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Events;

using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;

using Firebase.Analytics;

public class SLPlayGames : MonoBehaviour {
    /// <summary>
    /// Raised when the platform delivers a multiplayer invitation, and only when PvP was enabled at
    /// Start, because that is the only path that registers the delegate.
    /// </summary>
    public event EventHandler<InvitationReceivedEventArgs> InvitationReceived;
    /// <summary>
    /// Raised when the platform hands over a turn-based match; this is registered in Start along
    /// with InvitationReceived.
    /// </summary>
    public event EventHandler<GotMatchEventArgs> GotMatch;
    public class InvitationReceivedEventArgs : EventArgs {
        public bool ShouldAutoAccept;
        public Invitation Invitation;
        public InvitationReceivedEventArgs(bool shouldAutoAccept, Invitation invitation) {
            ShouldAutoAccept = shouldAutoAccept;
            Invitation = invitation;
        }
    }
    public class GotMatchEventArgs : EventArgs {
        public bool ShouldAutoLaunch;
        public TurnBasedMatch Match;
        public GotMatchEventArgs(bool shouldAutoLaunch, TurnBasedMatch match) {
            ShouldAutoLaunch = shouldAutoLaunch;
            Match = match;
        }
    }


    private static SLPlayGames _instance;
    public static SLPlayGames instance {
        get {
            // Unity's overloaded bool test treats a destroyed object as null, so the scene lookup
            // runs again after the cached instance is destroyed. If no active object is found, an
            // error is logged and null is returned.
            if (!_instance) {
                _instance = FindObjectOfType(typeof(SLPlayGames)) as SLPlayGames;
                
                if (!_instance) {
                    Debug.LogError("There needs to be one active SLPlayGames script on a GameObject in your scene.");
                }
            }
            
            return _instance;
        }
    }

    /// <summary>
    /// Reads the id set from the config on each access rather than caching it, so it always
    /// reflects the config that is currently loaded.
    /// </summary>
    private GPGIdsDto ids {
        get {
            return SLConfig.instance.config.gpg_ids;
        }
    }

    /// <summary>
    /// The win and loss listeners are attached before sign-in and whatever its outcome; each
    /// handler checks authentication itself, so games finished while signed out report nothing.
    /// </summary>
    void Start () {
        USEventManager.StartListening(SLEvents.GAME_WON, OnGameWon);
        USEventManager.StartListening(SLEvents.GAME_LOST, OnGameLost);

        // Only the PvP path sets a client configuration, which is what registers the invitation
        // and match delegates; without it no multiplayer callbacks reach this class.
        if (SLConfig.instance.config.enablePvp) {

            PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
                .WithInvitationDelegate(OnInvitationReceived).WithMatchDelegate(OnGotMatch).Build();
            
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.DebugLogEnabled = true;
        }
        
        // Activate runs in both cases and makes Play Games the active Social platform, which is
        // why the Social.localUser checks further down see this sign-in.
        PlayGamesPlatform.Activate();

        // LOGGING_IN is sent before the asynchronous call, and exactly one of LOGGED_IN or
        // LOGIN_FAILED follows from the callback.
        USEventManager.TriggerEvent(SLEvents.LOGGING_IN);
        PlayGamesPlatform.Instance.Authenticate((bool success) => {
            Debug.Log("Play Games login success=" + success);
            if (success) {
                // The user id is stored only on a successful sign-in; a failed attempt leaves any
                // earlier value untouched.
                USData.instance.SetValue("userId", PlayGamesPlatform.Instance.localUser.id);
            }
            USEventManager.TriggerEvent(success ? SLEvents.LOGGED_IN : SLEvents.LOGIN_FAILED);
        });
    }

    public void OnInvitationReceived(Invitation invitation, bool shouldAutoAccept) {
        // Wraps the platform callback's arguments in event args; nothing is raised when no handler
        // is subscribed.
        if (null != InvitationReceived) InvitationReceived(this, new InvitationReceivedEventArgs(shouldAutoAccept, invitation));
    }

    private void OnGotMatch(TurnBasedMatch match, bool shouldAutoLaunch) {
        if (null != GotMatch) GotMatch(this, new GotMatchEventArgs(shouldAutoLaunch, match));  
    }

    /// <summary>
    /// Takes an object so it can be called with plain id strings. It reports 100 percent progress,
    /// which unlocks the achievement in one step, and does nothing while signed out.
    /// </summary>
    public void OnUnlockAchievement(object achievementIdObj) {
        if (!PlayGamesPlatform.Instance.localUser.authenticated) {
            return;
        }
        string achievementId = (string)achievementIdObj;

        // The analytics event is logged inside the callback whatever the success flag is, so a
        // failed report is still logged as an unlock.
        Social.ReportProgress(achievementId, 100, (bool success) => {
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventUnlockAchievement, FirebaseAnalytics.ParameterAchievementId, achievementId);
        });

    }

    /// <summary>
    /// The order is: incremental win counters, mode and difficulty achievements, leaderboard
    /// scores, then either the impossible-game achievement or the theme, move and time
    /// achievements. The argument must be an SLEvents.WinEvent.
    /// </summary>
    private void OnGameWon(object objWinEvent) {
        if (!PlayGamesPlatform.Instance.localUser.authenticated) {
            return;
        }

        // Each win adds one step to all three tiered achievements; each one unlocks on the server
        // once its own step total is reached.
        PlayGamesPlatform.Instance.IncrementAchievement(ids.achievement_beginner, 1, (bool success) => {
            Debug.Log("Won games incremented success=" + success);
        });
        PlayGamesPlatform.Instance.IncrementAchievement(ids.achievement_intermediate, 1, (bool success) => {
            Debug.Log("Won games incremented success=" + success);
        });
        PlayGamesPlatform.Instance.IncrementAchievement(ids.achievement_master, 1, (bool success) => {
            Debug.Log("Won games incremented success=" + success);
        });

        SLEvents.WinEvent winEvent = (SLEvents.WinEvent)objWinEvent;

        PlayGamesPlatform.Instance.Events.IncrementEvent(ids.event_games_won, 1);

        // Card match unlocks one achievement for any difficulty. For the other three modes only
        // EASY, INTERMEDIATE and HARD unlock one, and any other difficulty unlocks none.
        if (USSettings.instance.gameMode == USConstants.CARD_MATCH) {
            OnUnlockAchievement(ids.achievement_card_match_win_a_game_on_any_difficulty);
        }
        if (USSettings.instance.gameMode == USConstants.KLONDIKE) {
            if (USSettings.instance.difficulty == USConstants.EASY) {
                OnUnlockAchievement(ids.achievement_classic_win_a_game_on_easy_difficulty);
            } else if (USSettings.instance.difficulty == USConstants.INTERMEDIATE) {
                OnUnlockAchievement(ids.achievement_classic_win_a_game_on_intermediate_difficulty);
            } else if (USSettings.instance.difficulty == USConstants.HARD) {
                OnUnlockAchievement(ids.achievement_classic_win_a_game_on_hard_difficulty);
            }
        } else if (USSettings.instance.gameMode == USConstants.FREECELL) {
            if (USSettings.instance.difficulty == USConstants.EASY) {
                OnUnlockAchievement(ids.achievement_freecell_win_a_game_on_easy_difficulty);
            } else if (USSettings.instance.difficulty == USConstants.INTERMEDIATE) {
                OnUnlockAchievement(ids.achievement_freecell_win_a_game_on_intermediate_difficulty);
            } else if (USSettings.instance.difficulty == USConstants.HARD) {
                OnUnlockAchievement(ids.achievement_freecell_win_a_game_on_hard_difficulty);
            }
        } else if (USSettings.instance.gameMode == USConstants.SPIDER) {
            if (USSettings.instance.difficulty == USConstants.EASY) {
                OnUnlockAchievement(ids.achievement_spider_win_a_game_on_easy_difficulty);
            } else if (USSettings.instance.difficulty == USConstants.INTERMEDIATE) {
                OnUnlockAchievement(ids.achievement_spider_win_a_game_on_intermediate_difficulty);
            } else if (USSettings.instance.difficulty == USConstants.HARD) {
                OnUnlockAchievement(ids.achievement_spider_win_a_game_on_hard_difficulty);
            }
        }

        // These stay null for a mode that is not listed, and the checks below then skip every
        // leaderboard report.
        string leaderboardHighScore = null;
        string leaderboardLeastMoves = null;
        string leaderBoardFastestTime = null;
        if (USSettings.instance.gameMode == USConstants.KLONDIKE) {
            leaderboardHighScore = ids.leaderboard_classic_highest_scores;
            leaderboardLeastMoves = ids.leaderboard_classic_least_moves;
            leaderBoardFastestTime = ids.leaderboard_classic_fastest_times;
        } else if (USSettings.instance.gameMode == USConstants.FREECELL) {
            leaderboardHighScore = ids.leaderboard_freecell_highest_scores;
            leaderboardLeastMoves = ids.leaderboard_freecell_least_moves;
            leaderBoardFastestTime = ids.leaderboard_freecell_fastest_times;
        } else if (USSettings.instance.gameMode == USConstants.SPIDER) {
            leaderboardHighScore = ids.leaderboard_spider_highest_scores;
            leaderboardLeastMoves = ids.leaderboard_spider_least_moves;
            leaderBoardFastestTime = ids.leaderboard_spider_fastest_times;
        } else if (USSettings.instance.gameMode == USConstants.CARD_MATCH) {
            leaderboardHighScore = ids.leaderboard_card_match_highest_scores;
            leaderboardLeastMoves = ids.leaderboard_card_match_least_moves;
            leaderBoardFastestTime = ids.leaderboard_card_match_fastest_times;
        }

        // A missing or empty id in the config skips that one board; the three reports do not
        // depend on each other.
        if (leaderboardHighScore != null && leaderboardHighScore != string.Empty) {
            PlayGamesPlatform.Instance.ReportScore(winEvent.finalScore, leaderboardHighScore, (bool success) => {
                Debug.Log("Report score leaderboard high score success=" + success);
            });
        }

        if (leaderBoardFastestTime != null && leaderBoardFastestTime != string.Empty) {
            // Converts whole seconds to milliseconds for a time leaderboard; 75 seconds is
            // reported as 75000. The cast widens to long before scaling.
            PlayGamesPlatform.Instance.ReportScore((long)winEvent.time * 1000, leaderBoardFastestTime, (bool success) => {
                Debug.Log("Report score fastest times success=" + success);
            });
        }

        if (leaderboardLeastMoves != null && leaderboardLeastMoves != string.Empty) {
            // The raw move count is sent unchanged, for example 120 moves is reported as 120.
            PlayGamesPlatform.Instance.ReportScore(winEvent.moves, leaderboardLeastMoves, (bool success) => {
                Debug.Log("Report score least moves success=" + success);
            });
        }


        // An impossible win unlocks only the theme's impossible achievement and skips the theme,
        // three-card, move and time achievements below. The counters, events and leaderboard
        // scores above are still reported.
        if (winEvent.impossible) {
            OnUnlockAchievement(USTheme.instance.playStoreAchievementIdImpossible);
        } else {

            string achievementThemeComplete = null;
            // The theme id is cast to the Theme enum; a value with no case leaves the id null.
            switch ((Theme)USTheme.instance.themeId) {
            case Theme.POND:
                achievementThemeComplete = SLConfig.instance.config.gpg_ids.achievement_win_in_zen_pond;
                break;
            case Theme.SPOOKY:
                achievementThemeComplete = SLConfig.instance.config.gpg_ids.achievement_win_in_spooky_hill;
                break;
            case Theme.ALIEN:
                achievementThemeComplete = SLConfig.instance.config.gpg_ids.achievement_win_in_friendly_planet;
                break;
            case Theme.CANDY:
                achievementThemeComplete = SLConfig.instance.config.gpg_ids.achievement_win_in_candy_land;
                break;
            case Theme.RETRO:
                achievementThemeComplete = SLConfig.instance.config.gpg_ids.achievement_win_in_retro_metro;
                break;
            case Theme.PIRATES:
                achievementThemeComplete = SLConfig.instance.config.gpg_ids.achievement_win_in_land_ahoy;
                break;
                        
            }
            OnUnlockAchievement(achievementThemeComplete);

            // The three-card theme achievements apply only to Klondike played with three-card
            // draw, in addition to the general theme achievement above.
            if (USSettings.instance.gameMode == USConstants.KLONDIKE && USSettings.instance.threeCard) {
                string achievementThemeComplete3Card = null;
                switch ((Theme)USTheme.instance.themeId) {
                case Theme.POND:
                    achievementThemeComplete3Card = SLConfig.instance.config.gpg_ids.achievement_win_3_card_draw_in_zen_pond;
                    break;
                case Theme.SPOOKY:
                    achievementThemeComplete3Card = SLConfig.instance.config.gpg_ids.achievement_win_a_3_card_draw_in_spooky_hill;
                    break;
                case Theme.ALIEN:
                    achievementThemeComplete3Card = SLConfig.instance.config.gpg_ids.achievement_win_a_3_card_draw_in_friendly_planet;
                    break;
                case Theme.CANDY:
                    achievementThemeComplete3Card = SLConfig.instance.config.gpg_ids.achievement_win_a_3_card_draw_in_candy_land;
                    break;
                case Theme.RETRO:
                    achievementThemeComplete3Card = SLConfig.instance.config.gpg_ids.achievement_win_a_3_card_draw_in_retro_metro;
                    break;
                case Theme.PIRATES:
                    achievementThemeComplete3Card = SLConfig.instance.config.gpg_ids.achievement_win_a_3_card_draw_in_land_ahoy;
                    break;
                }
                OnUnlockAchievement(achievementThemeComplete3Card);
            }

            // The move thresholds overlap, so one win can unlock several: 90 moves unlocks all
            // three, 100 moves unlocks the under-110 and under-150 ones, and 149 moves unlocks
            // only the under-150 one.
            if (winEvent.moves < 95) {
                OnUnlockAchievement(ids.achievement_win_in_under_95_moves);
            }
            if (winEvent.moves < 110) {
                OnUnlockAchievement(ids.achievement_win_in_under_110_moves);
            }
            if (winEvent.moves < 150) {
                OnUnlockAchievement(ids.achievement_win_a_game_in_under_150_moves);
            }
            // The time checks overlap in the same way, using the same seconds value that is scaled
            // for the leaderboard: 45 unlocks all three, 100 unlocks the under-2 and under-3
            // minute ones, and 150 unlocks only the under-3 minute one.
            if (winEvent.time < 60) {
                OnUnlockAchievement(ids.achievement_win_a_game_in_under_1_minute);
            }
            if (winEvent.time < 120) {
                OnUnlockAchievement(ids.achievement_win_a_game_in_under_2_minutes);
            }
            if (winEvent.time < 180) {
                OnUnlockAchievement(ids.achievement_win_a_game_in_under_3_minutes);
            }
        }
    }

    /// <summary>
    /// A loss only adds one to the games-lost event; no achievements or leaderboards are touched.
    /// </summary>
    private void OnGameLost() {
        if (!PlayGamesPlatform.Instance.localUser.authenticated) {
            return;
        }
        PlayGamesPlatform.Instance.Events.IncrementEvent(ids.event_games_lost, 1);
    }


    /// <summary>
    /// When signed out, this starts a sign-in and returns at once; the leaderboard screen opens
    /// later from the callback, and only if sign-in succeeds.
    /// </summary>
    public void ShowLeaderboards() {
        if (!Social.localUser.authenticated) {
            PlayGamesPlatform.Instance.Authenticate((bool success) => {
                Debug.Log("Play Games login success=" + success);
                if (success) {
                    Social.ShowLeaderboardUI();
                }
            });
            return;
        }
        Social.ShowLeaderboardUI();
    }


    /// <summary>
    /// Works the same way as ShowLeaderboards: it signs in first if needed and shows the
    /// achievements screen only on success.
    /// </summary>
    public void ShowAchievements() {
        if (!Social.localUser.authenticated) {
            PlayGamesPlatform.Instance.Authenticate((bool success) => {
                Debug.Log("Play Games login success=" + success);
                if (success) {
                    Social.ShowAchievementsUI();
                }
            });
            return;
        }
        Social.ShowAchievementsUI();
    }

    /// <summary>
    /// The callback runs right away when already signed in, runs later after a successful sign-in,
    /// and never runs if sign-in fails.
    /// </summary>
    private void CheckAndLogIn(UnityEngine.Events.UnityAction callback) {
        if (!Social.localUser.authenticated) {
            PlayGamesPlatform.Instance.Authenticate((bool success) => {
                Debug.Log("Play Games login success=" + success);
                if (success) {
                    callback();
                }
            });
            return;
        }
        callback();
    }
}
