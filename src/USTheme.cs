using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One theme's card textures, win effects and music. The most recently woken theme becomes
/// instance.
/// </summary>
public class USTheme : MonoBehaviour {

	public static USTheme instance;
	public int themeId;
	public string playStoreAchievementIdImpossible;

	public GameObject winPrefabSmall;
	public GameObject winPrefabBig;

	public Texture cardBack;
	public Texture hearts;
	public Texture clubs;
	public Texture diamonds;
	public Texture spades;
	public Texture king;
	public Texture jack;
	public Texture queen;
	public Texture ace;
	public Texture faceHearts;
	public Texture faceDiamonds;
	public Texture faceClubs;
	public Texture faceSpades;
	public Texture vA;
	public Texture v2;
	public Texture v3;
	public Texture v4;
	public Texture v5;
	public Texture v6;
	public Texture v7;
	public Texture v8;
	public Texture v9;
	public Texture v10;
	public Texture vJ;
	public Texture vQ;
	public Texture vK;
	public AudioClip backgroundMusic;

	public Dictionary<USFace, Texture> materials = new Dictionary<USFace, Texture>();
	public Dictionary<USValue, Texture> materialsSpecial = new Dictionary<USValue, Texture>();
	public Dictionary<USFace, Texture> materialsFaces = new Dictionary<USFace, Texture>();
	public Dictionary<USValue, Texture> materialsValues = new Dictionary<USValue, Texture>();

	/// <summary>
	/// Builds the lookup tables from the inspector fields. Dictionary.Add throws on a duplicate
	/// key, so each table must be filled only once per component.
	/// </summary>
	void Awake() {
		instance = this;
		materials.Add(USFace.Heart, hearts);
		materials.Add(USFace.Spade, spades);
		materials.Add(USFace.Diamond, diamonds);
		materials.Add(USFace.Club, clubs);

		// materialsSpecial covers only the ace and the court cards. materialsValues below covers
		// all thirteen ranks.
		materialsSpecial.Add(USValue.King, king);
		materialsSpecial.Add(USValue.Jack, jack);
		materialsSpecial.Add(USValue.Queen, queen);
		materialsSpecial.Add(USValue.Ace, ace);

		materialsFaces.Add(USFace.Heart, faceHearts);
		materialsFaces.Add(USFace.Spade, faceSpades);
		materialsFaces.Add(USFace.Diamond, faceDiamonds);
		materialsFaces.Add(USFace.Club, faceClubs);

		materialsValues.Add(USValue.Ace, vA);
		materialsValues.Add(USValue.Two, v2);
		materialsValues.Add(USValue.Three, v3);
		materialsValues.Add(USValue.Four, v4);
		materialsValues.Add(USValue.Five, v5);
		materialsValues.Add(USValue.Six, v6);
		materialsValues.Add(USValue.Seven, v7);
		materialsValues.Add(USValue.Eight, v8);
		materialsValues.Add(USValue.Nine, v9);
		materialsValues.Add(USValue.Ten, v10);
		materialsValues.Add(USValue.Jack, vJ);
		materialsValues.Add(USValue.Queen, vQ);
		materialsValues.Add(USValue.King, vK);
	}
}
