/*
 * Spins this object and lays a list of cards out in a row of child holders. Awake makes numCards
 * empty holders. PushToRotator re-randomises the layout and starts a coroutine that detaches the
 * cards, finds the Theme object and pushes one card every 0.15 seconds. PushCard moves the next
 * holder into place, parents the card to it, plays a big effect for the first card and a small one
 * on every thirteenth. Once all holders are filled, FixedUpdate may call Restart, and its reset of
 * cardsPushed makes the coroutine lay the cards out again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class SLRotator : MonoBehaviour
{
    private List<GameObject> cardHolders;
    private float offset;
    private float offsetY;

    private int cardsPushed;

    public int numCards;

    public Vector3 rotate;

    private USTheme theme;

    private IEnumerator cr;

    private void SpawnPrefab(Transform parent, GameObject prefab)
    {
        var effect = Instantiate(prefab);
        effect.gameObject.SetActive(true);
        effect.transform.parent = parent;
        effect.transform.localPosition = Vector3.zero;
        effect.GetComponent<ParticleSystem>().Play();
    }


    private void Awake()
    {
        cardHolders = new List<GameObject>(numCards);
        for (int i = 0; i < numCards; i++)
        {
            var holder = new GameObject();
            cardHolders.Add(holder);
            holder.transform.parent = transform;
        }
    }

    public void Restart()
    {
        cardsPushed = 0;
        // The integer overload is used, so offset is a whole number from -3 to 2.
        offset = Random.Range(-3, 3);
        offsetY = Random.Range(-0.1f, 0.1f);
        var maxSpin = 3f;

        rotate = new Vector3(Random.Range(-maxSpin, maxSpin),
            Random.Range(-maxSpin, maxSpin),
            Random.Range(-maxSpin, maxSpin));
    }

    public void PushCard(USAnimatableCard card)
    {
        // Indexes by cardsPushed, so pushing more than numCards cards reads past the holders.
        var holder = cardHolders[cardsPushed];

        if (cardsPushed == 0)
        {
            SpawnPrefab(holder.transform, theme.winPrefabBig);
        }
        cardsPushed++;
        // X runs from 3/numCards - offset up to 3 - offset, and y climbs by offsetY with each
        // card.
        holder.transform.position = new Vector3(cardsPushed / (float)numCards * 3 - offset, offsetY * cardsPushed, 0);
        card.transform.SetParent(holder.transform, true);
        card.duration = 1;
        card.LerpToTransform(holder.transform);

        if (cardsPushed % 13 == 0)
        {
            SpawnPrefab(holder.transform, theme.winPrefabSmall);
        }
    }

    private void Update()
    {
        transform.Rotate(rotate);
        foreach (var holder in cardHolders)
        {
            // Resets world rotation every frame so the cards stay upright while the parent spins.
            holder.transform.eulerAngles = new Vector3(0, 0, 0);
        }
    }

    private void FixedUpdate()
    {
        if (cardsPushed == numCards)
        {
            // Rolls 0 to 2 restart the layout, about 3 in every 1000 physics steps.
            if (UnityEngine.Random.Range(0, 1000) <= 2)
            {
                Restart();
            }
        }
    }

    #region We use these functions:

    public void PushToRotator(List<USAnimatableCard> cards)
    {
        Restart();
        cr = PushToRotatorCR(cards);
        StartCoroutine(cr);
    }

    public void StopPushingToRotator()
    {
        if (cr != null)
        {
            StopCoroutine(cr);
            cr = null;
        }

    }
    #endregion

    private IEnumerator PushToRotatorCR(List<USAnimatableCard> cards)
    {

        while (true)
        {
            if (cardsPushed < cards.Count)
            {
                foreach (var card in cards)
                {
                    card.lerpToPosition = false;
                    card.transform.SetParent(null, true);
                }

                theme = GameObject.Find("Theme").GetComponent<USTheme>();

                foreach (var card in cards)
                {
                    PushCard(card);
                    yield return new WaitForSeconds(.15f);
                }
            }
            else
            {
                yield return null;
            }
        }
    }
}
