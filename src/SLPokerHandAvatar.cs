/*
 * Holds the icon, index, name and hand label widgets for one entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class SLPokerHandAvatar : MonoBehaviour
{
    public Image iconImage;

    public Text indexText;

    public Text nameText;

    public Text handText;
}
