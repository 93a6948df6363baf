/*
 * Holds one theme's card textures, win prefabs and music. At Awake it publishes itself as
 * USTheme.instance and builds lookup tables from suits and ranks to textures.
 */
using UnityEngine;
using System.Collections.Generic;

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

	/// <summary>
	/// Suit symbol per suit; texturesFaces below maps the same four suits to a second set of
	/// textures.
	/// </summary>
	public Dictionary<USFace, Texture> textures = new Dictionary<USFace, Texture>();
	public Dictionary<USValue, Texture> texturesSpecial = new Dictionary<USValue, Texture>();
	public Dictionary<USFace, Texture> texturesFaces = new Dictionary<USFace, Texture>();
	public Dictionary<USValue, Texture> texturesValues = new Dictionary<USValue, Texture>();

	/// <summary>
	/// instance is overwritten on every Awake, so the most recently woken theme wins. The tables
	/// stay empty until Awake runs, and Dictionary.Add throws if a key is added twice.
	/// </summary>
	void Awake() {
		instance = this;
		textures.Add(USFace.Heart, hearts);
		textures.Add(USFace.Spade, spades);
		textures.Add(USFace.Diamond, diamonds);
		textures.Add(USFace.Club, clubs);

		// texturesSpecial covers only the ace and the court cards. texturesValues below covers
		// all thirteen ranks.
		texturesSpecial.Add(USValue.King, king);
		texturesSpecial.Add(USValue.Jack, jack);
		texturesSpecial.Add(USValue.Queen, queen);
		texturesSpecial.Add(USValue.Ace, ace);

		texturesFaces.Add(USFace.Heart, faceHearts);
		texturesFaces.Add(USFace.Spade, faceSpades);
		texturesFaces.Add(USFace.Diamond, faceDiamonds);
		texturesFaces.Add(USFace.Club, faceClubs);

		texturesValues.Add(USValue.Ace, vA);
		texturesValues.Add(USValue.Two, v2);
		texturesValues.Add(USValue.Three, v3);
		texturesValues.Add(USValue.Four, v4);
		texturesValues.Add(USValue.Five, v5);
		texturesValues.Add(USValue.Six, v6);
		texturesValues.Add(USValue.Seven, v7);
		texturesValues.Add(USValue.Eight, v8);
		texturesValues.Add(USValue.Nine, v9);
		texturesValues.Add(USValue.Ten, v10);
		texturesValues.Add(USValue.Jack, vJ);
		texturesValues.Add(USValue.Queen, vQ);
		texturesValues.Add(USValue.King, vK);
	}
}
