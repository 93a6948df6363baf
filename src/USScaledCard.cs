/*
 * Polls SLLayout every frame and rescales only when the card size changes. x and y become card
 * width and height times 0.95 times multiplier, and z stays 1; a width of 2 with multiplier 1
 * gives 1.9.
 */
using UnityEngine;

public class USScaledCard : MonoBehaviour {
    public float multiplier = 1.0f;

    private Vector3 position;
    private float scale = 0.95f;

    private float lastCardWidth;
    private float lastCardHeight;

    void Update () {
        if (lastCardWidth != SLLayout.instance.cardWidth ||
            lastCardHeight != SLLayout.instance.cardHeight) {

            lastCardWidth = SLLayout.instance.cardWidth;
            lastCardHeight = SLLayout.instance.cardHeight;

            transform.localScale = new Vector3(
                lastCardWidth * scale * multiplier,
                lastCardHeight * scale * multiplier,
                1
            );
        }
    }
}
