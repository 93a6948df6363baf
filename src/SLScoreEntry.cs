/*
 * Holds the widgets for one score row and an extra marker object.
 */
using UnityEngine;
using UnityEngine.UI;

public class SLScoreEntry : MonoBehaviour
{
    public Text date;

    public Text score;

    public Text moves;

    public Text time;

    public Text finalScore;

    public GameObject x3;
}
