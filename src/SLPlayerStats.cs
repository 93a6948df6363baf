/*
 * Counts every win that is not marked impossible in PlayerPrefs. Once the count reaches the rating
 * threshold, it asks for a game rating while RATED_GAME is still 0.
 */
using UnityEngine;
using UnityEngine.Events;

public class SLPlayerStats : MonoBehaviour {

    void Awake() {
        USEventManager.StartListening(SLEvents.GAME_WON, OnGameWon);
    }

    private void OnGameWon(object objWinEvent) {
        SLEvents.WinEvent winEvent = (SLEvents.WinEvent)objWinEvent;
        if (!winEvent.impossible) {
            int gamesWon = PlayerPrefs.GetInt(USConstants.STATS_GAMES_WON, 0);
            gamesWon++;
            PlayerPrefs.SetInt(USConstants.STATS_GAMES_WON, gamesWon);
            // Every later qualifying win sends the request again until RATED_GAME is set.
            if (gamesWon >= USConstants.RATE_GAME_THRESHOLD) {
                int ratedGame = PlayerPrefs.GetInt(USConstants.RATED_GAME, 0);
                if (ratedGame == 0) {
                    // time to rate the game!
                    USEventManager.TriggerEvent(SLEvents.REQUEST_RATE_GAME);
                }
            }
        }
    }
}
