/*
 * Shows a challenge's description with the default icon; OnLoadIcon replaces the sprite later
 * unless the image has been destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class SLChallengeCompletedWindow : MonoBehaviour
{
    public string challengeId;
    public Text description;
    public Image iconImage;
    public Sprite defaultIcon;

    public void Show(string challengeId, string desc)
    {
        iconImage.sprite = defaultIcon;
        description.text = desc;
    }

    void OnLoadIcon(Sprite sprite)
    {
        if (iconImage.IsDestroyed())
        {
            return;
        }
        iconImage.sprite = sprite;
    }
}
