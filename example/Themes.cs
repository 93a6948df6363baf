// The theme scenes (USConstants.THEME_SCENES): each holds an object "Theme" with USTheme (blank
// placeholder textures, music and win effects), a table, a camera rig and its decorations.
using UnityEngine;
using UnityEngine.UI;
using static Example.Kit;

namespace Example {
	partial class Scene {
		/// <summary>
		/// Indexed by theme id, and index 0 is unused. A theme's name prefixes every texture, clip
		/// and renderer name it loads; for example, id 1 gives "Pond Table" and "Pond Music".
		/// </summary>
		static readonly string[] ThemeNames = { null, "Pond", "Spooky", "Aliens", "Candy", "Retro", "Pirates", "Plain" };
		/// <summary>
		/// The last entry is null, so Plain (id 7) gets a null impossible-game achievement id,
		/// while the others get the fixed prefix plus this suffix.
		/// </summary>
		static readonly string[] ImpossiblePlaces = { null, "zen_pond", "spooky_hill", "friendly_planet", "candy_land", "retro_metro", "land_ahoy", null };
		/// <summary>
		/// Each theme's decoration kinds, built in this order by Decoration.
		/// </summary>
		static readonly string[][] Decorations = {
			null,
			new[] { "Lily", "Flare", "Cloud" },
			new[] { "Bats", "Flicker", "Cloud" },
			new[] { "Sparkles", "Planet", "Flare" },
			new[] { "Foundation Burst", "Candy Sparks", "Planet" },
			new[] { "Neon Sign", "Card Sign", "Sparkles" },
			new[] { "Cloud", "Foundation Burst", "Flicker" },
			new[] { "Card Sign" },
		};

		static GameObject Root(string name) { return Go(name); }

		void BuildTheme(int id) {
			string name = ThemeNames[id];
			GameObject theme = Root("Theme");
			GameObject winSmall = Go("Win Small", theme, false), winBig = Go("Win Big", theme, false);
			// Each win object gets a renderer named after itself ("Win Small" or "Win Big") and
			// its own particle system before USTheme stores it.
			foreach (GameObject win in new[] { winSmall, winBig }) { Rend(win, win.name); win.Add<ParticleSystem>(); }
			theme.Add<USTheme>(t => {
				t.themeId = id;
				t.playStoreAchievementIdImpossible = ImpossiblePlaces[id] == null ? null : "sl.achievement.trigger_an_impossible_game_in_" + ImpossiblePlaces[id];
				t.winPrefabSmall = winSmall;
				t.winPrefabBig = winBig;
				// Fills each public USTheme field whose declared type is exactly Texture with the
				// texture named theme name, space, field name. A field typed as a Texture subclass
				// is left unset.
				foreach (var f in typeof(USTheme).GetFields())
					if (f.FieldType == typeof(Texture)) f.SetValue(t, Tex(name + " " + f.Name));
				t.backgroundMusic = Clip(name + " Music");
			});

			GameObject table = Root("Table");
			Rend(table, name + " Table");
			table.Add<USTable>();
			// The table is built first so the camera rig can be given it as its lookAt target.
			Root("Theme Camera").Add<USCamera>(c => c.lookAt = table);

			foreach (string decoration in Decorations[id]) Decoration(decoration);
		}

		/// <summary>
		/// A kind not matched by any case falls through the switch and builds nothing.
		/// </summary>
		void Decoration(string kind) {
			GameObject g;
			switch (kind) {
			case "Lily":
				Root("Lily").Add<USLily>();
				break;
			case "Flare":
				g = Root("Flare");
				g.Add<Animator>();
				g.Add<USFlare>();
				break;
			case "Cloud":
				// Makes two separate objects, "Cloud 1" and "Cloud 2", each with its own SLCloud.
				for (int i = 1; i <= 2; i++) Root("Cloud " + i).Add<SLCloud>();
				break;
			case "Bats":
				g = Root("Bats");
				Rend(g, "Bat");
				g.Add<ParticleSystem>();
				// The spawner is pointed at its own object, which carries the bat particle system
				// added just above.
				g.Add<SLSpawnParticlesOnScreen>(s => s.batParticleSystemObject = g);
				break;
			case "Flicker":
				g = Root("Flicker");
				GameObject glow = Go("Glow", g);
				glow.Add<Image>();
				// The random switch acts on the child Glow image, not on the Flicker object
				// itself.
				g.Add<SLRandomOnOff>(r => { r.odds = 0.002f; r.target = glow; });
				break;
			case "Sparkles":
				g = Root("Sparkles");
				ParticleSystem sparkles = Particles(g, "Sparkle Particles");
				g.Add<SLPlayParticlesRandom>(p => p.particleSystemObject = sparkles.gameObject);
				break;
			case "Planet":
				Root("Planet").Add<SLConstantRotate>(r => r.rotate = new Vector3(0, 0.2f, 0));
				break;
			case "Foundation Burst":
				g = Root("Foundation Burst");
				GameObject burst = Go("Burst", g, false);
				Rend(burst, "Burst");
				burst.Add<ParticleSystem>();
				burst.Add<CFX_ShurikenThreadFix>();
				// The Burst child object serves as the prefab, spawned on the named foundation
				// event.
				g.Add<SLSpawnPrefab>(s => { s.prefab = burst; s.eventName = "CardPushedToFoundation_transform"; });
				break;
			case "Candy Sparks":
				g = Root("Candy Sparks");
				Particles(g, "Spark A");
				Particles(g, "Spark B");
				g.Add<CFX_ShurikenThreadFix>();
				break;
			case "Neon Sign":
				g = Root("Neon Sign");
				g.Add<Animator>();
				g.Add<SLAnimationSpeed>(a => a.speed = 0.5f);
				break;
			case "Card Sign":
				Root("Card Sign").Add<USScaledCard>(s => s.multiplier = 1.5f);
				break;
			}
		}
	}
}
