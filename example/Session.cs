// The engine's part at run time: starts the main scene, runs frames, delivers taps, drags, drops and
// clicks as typed commands, and shows the table and the visible UI as text.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Example {
	public class Session {
		const float AfterCommand = 0.5f;
		readonly Scene scene = new Scene();
		int logShown;

		public Session(string prefsFile = null) {
			EngineHost.Reset();
			PlayerPrefs.FilePath = prefsFile ?? "playerprefs.json";
			scene.Build();
			EngineHost.Run(3);
		}

		public string Run(string commandLine) {
			string line = (commandLine ?? string.Empty).Trim();
			int space = line.IndexOf(' ');
			string command = space < 0 ? line : line.Substring(0, space);
			string arg = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
			string result;
			try {
				switch (command.ToLowerInvariant()) {
				case "": return string.Empty;
				case "wait": return Wait(arg);
				case "tap": result = Tap(arg); break;
				case "doubletap": result = DoubleTap(arg); break;
				case "drag": result = Drag(arg); break;
				case "click": result = Click(arg); break;
				case "turn": result = Turn(arg); break;
				case "show": return Show();
				case "log": return Log();
				case "peer":
					result = GooglePlayGames.PlayGamesPlatform.DeliverOpponentMessage(arg) ? "delivered" : "no room to deliver to";
					break;
				case "quit": return "bye";
				default: return "unknown command: " + command + " (wait, tap, doubletap, drag, click, turn, show, log, peer, quit)";
				}
			} catch (Exception e) {
				result = "error: " + e.Message;
			}
			EngineHost.Run(AfterCommand);
			return result;
		}

		// Runs frames for that much game time, paced to the clock (hints and the solvers go by it).
		string Wait(string arg) {
			float seconds;
			if (!float.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds) || seconds < 0 || seconds > 600)
				return "usage: wait <seconds>";
			Stopwatch clock = Stopwatch.StartNew();
			for (float t = 0; t < seconds; t += 1f / 30f) {
				EngineHost.Frame(1f / 30f);
				int ahead = (int)(t * 1000 - clock.ElapsedMilliseconds);
				if (ahead > 0) System.Threading.Thread.Sleep(ahead);
			}
			return "waited " + arg + "s";
		}

		// Turns the device: the screen's orientation, width and height follow.
		static string Turn(string arg) {
			bool landscape = arg == "landscape";
			if (!landscape && arg != "portrait") return "usage: turn portrait|landscape";
			int shortSide = Math.Min(Screen.width, Screen.height), longSide = Math.Max(Screen.width, Screen.height);
			Screen.orientation = landscape ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
			Screen.width = landscape ? longSide : shortSide;
			Screen.height = landscape ? shortSide : longSide;
			return "turned to " + arg;
		}

		// ---- taps, drags and clicks, as the engine delivers them

		string Tap(string arg) {
			USAnimatableCard card = FindCard(arg);
			if (card != null) return TapCard(card) ? "tapped " + Name(card) : Name(card) + " cannot be touched now";
			USDynamicContainer pile = FindPile(arg);
			if (pile == null) return "no card or pile named " + arg;
			if (pile.HasCards()) {
				USAnimatableCard top = pile.GetTopCard();
				return TapCard(top) ? "tapped " + Name(top) + " on " + pile.name : pile.name + " cannot be touched now";
			}
			GameObject place = pile.transform.Find("Place Holder").gameObject;
			if (!place.activeInHierarchy || !place.GetComponent<BoxCollider>().enabled) return pile.name + " cannot be touched now";
			place.SendMessage("OnMouseDown");
			return "tapped " + pile.name;
		}

		bool TapCard(USAnimatableCard card) {
			if (!Touchable(card.gameObject)) return false;
			card.gameObject.SendMessage("OnMouseDown");
			EngineHost.Run(0.05f);
			if (card.gameObject.activeInHierarchy) card.gameObject.SendMessage("OnMouseUp");
			return true;
		}

		// Two taps within the scripts' double-tap time (0.3 s); the second lands only if the card is
		// still where the first found it.
		string DoubleTap(string arg) {
			USAnimatableCard card = FindCard(arg);
			if (card == null) return "no card named " + arg;
			USDynamicContainer pile = card.dc;
			if (!TapCard(card)) return Name(card) + " cannot be touched now";
			EngineHost.Run(0.1f);
			if (card.dc == pile) TapCard(card);
			return "double-tapped " + Name(card);
		}

		// Down on the card, the mouse moves to the pile while dragging, the pile's drop zone reports
		// the card entering it, then up.
		string Drag(string arg) {
			string[] words = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 1; i < words.Length; i++) {
				USAnimatableCard card = FindCard(string.Join(" ", words, 0, i));
				USDynamicContainer pile = FindPile(string.Join(" ", words, i, words.Length - i));
				if (card == null || pile == null) continue;
				if (!Touchable(card.gameObject)) return Name(card) + " cannot be touched now";
				card.gameObject.SendMessage("OnMouseDown");
				EngineHost.Run(0.2f);
				Input.mousePosition = Camera.main.WorldToScreenPoint(pile.transform.position);
				Vector3 before = card.transform.position;
				card.gameObject.SendMessage("OnMouseDrag");
				// Only a card that followed the mouse reaches the drop zone.
				bool moved = card.transform.position != before;
				EngineHost.Frame();
				Collider zone = pile.transform.Find("Drop Zone").GetComponent<Collider>();
				if (zone.enabled && moved) card.gameObject.SendMessage("OnTriggerEnter", zone);
				card.gameObject.SendMessage("OnMouseUp");
				return moved ? "dragged " + Name(card) + " to " + pile.name : Name(card) + " did not follow the mouse";
			}
			return "usage: drag <card> <pile>";
		}

		static bool Touchable(GameObject go) {
			BoxCollider collider = go.GetComponent<BoxCollider>();
			return go.activeInHierarchy && collider != null && collider.enabled;
		}

		// A button by name, by path ending ("Settings Window/Close") or by its label; a toggle flips.
		string Click(string arg) {
			foreach (Button b in Live<Button>())
				if (Matches(b.gameObject, arg)) {
					string said = "clicked " + Named(b);
					b.onClick.Invoke();
					return said;
				}
			foreach (Toggle t in Live<Toggle>())
				if (Matches(t.gameObject, arg)) { t.isOn = !t.isOn; return t.name + (t.isOn ? " on" : " off"); }
			return "no button or toggle named " + arg;
		}

		static bool Matches(GameObject go, string arg) {
			string a = arg.ToLowerInvariant();
			return Path(go).ToLowerInvariant().EndsWith(a) && (Path(go).Length == a.Length || Path(go)[Path(go).Length - a.Length - 1] == '/')
				|| string.Equals(Caption(go), arg, StringComparison.OrdinalIgnoreCase);
		}

		static string Path(GameObject go) {
			return go.transform.parent == null ? go.name : Path(go.transform.parent.gameObject) + "/" + go.name;
		}

		// "Restart (New game)": the button's name and, when it differs, its label.
		static string Named(Button b) {
			string caption = Caption(b.gameObject);
			// The chosen difficulty's tick (an image-only child) shows beside its button.
			bool ticked = b.GetComponentsInChildren<Image>().Any(i => i.name.EndsWith(" Tick"));
			return b.name + (!string.IsNullOrEmpty(caption) && caption != b.name ? " (" + caption + ")" : "") + (ticked ? " ✓" : "");
		}

		static string Caption(GameObject go) {
			Text label = go.GetComponentInChildren<Text>();
			return label == null ? null : label.text;
		}

		// ---- naming cards and piles

		static readonly string Suits = "CDSH";

		static string Name(USAnimatableCard card) {
			return USConstants.USSymbol[(int)card.Rank - 1] + Suits[(int)card.Suit];
		}

		// Live objects of a type in the order they were made.
		static List<T> Live<T>() where T : Component {
			var order = new Dictionary<GameObject, int>();
			foreach (GameObject go in EngineHost.AllObjects()) order[go] = order.Count;
			return UnityEngine.Object.FindObjectsOfType<T>().Where(c => c.gameObject.activeInHierarchy)
				.OrderBy(c => order.TryGetValue(c.gameObject, out int i) ? i : int.MaxValue).ToList();
		}

		static USDynamicContainer FindPile(string name) {
			return Live<USDynamicContainer>().FirstOrDefault(p => string.Equals(p.name, name.Trim(), StringComparison.OrdinalIgnoreCase));
		}

		// "QH", "10S" (face-up first when the game has two), or "Pile 3/1" (top card of Pile 3).
		static USAnimatableCard FindCard(string name) {
			name = name.Trim();
			int slash = name.LastIndexOf('/');
			if (slash > 0 && int.TryParse(name.Substring(slash + 1), out int place) && place > 0) {
				USDynamicContainer pile = FindPile(name.Substring(0, slash));
				return pile == null ? null : pile.GetCardFromTop(place);
			}
			return Live<USAnimatableCard>().Where(c => string.Equals(Name(c), name, StringComparison.OrdinalIgnoreCase))
				.OrderBy(c => c.card.faceDown).FirstOrDefault();
		}

		// ---- the text view

		string Show() {
			var s = new StringBuilder();
			s.Append("game: ").Append(USSettings.instance.gameMode);
			if (USTheme.instance != null) s.Append(", theme: ").Append(Scene.ThemeButtons[USTheme.instance.themeId]);
			s.AppendLine(", lang: " + USSettings.instance.lang);
			foreach (USDynamicContainer pile in Live<USDynamicContainer>()) {
				s.Append(pile.name).Append(pile.particlesHint.gameObject.activeSelf ? "*" : "").Append(':');
				for (int i = pile.NumCards(); i >= 1; i--) {
					USAnimatableCard c = pile.GetCardFromTop(i);
					if (!c.gameObject.activeInHierarchy) continue;
					s.Append(' ').Append(c.card.faceDown ? "[" + Name(c) + "]" : Name(c) + (c.highlighted ? "*" : ""));
				}
				s.AppendLine();
			}
			s.AppendLine("windows: " + string.Join(", ", scene.Windows.Where(w => w.activeInHierarchy).Select(w => w.name)));
			foreach (Text t in Live<Text>())
				if (!string.IsNullOrEmpty(t.text) && t.GetComponentInParent<Button>() == null && t.GetComponentInParent<Toggle>() == null)
					s.AppendLine(t.name + ": " + t.text.Replace("\n", " / "));
			s.AppendLine("buttons: " + string.Join(", ", Live<Button>().Select(Named)));
			s.Append("toggles: " + string.Join(", ", Live<Toggle>().Select(t => t.name + (t.isOn ? " on" : " off"))));
			return s.ToString();
		}

		// The log lines since the last "log" (at most the last 60).
		string Log() {
			List<string> lines = Debug.Lines;
			int from = Math.Max(Math.Min(logShown, lines.Count), lines.Count - 60);
			logShown = lines.Count;
			return string.Join("\n", lines.Skip(from));
		}
	}

	public static class Program {
		public static int Main(string[] args) {
			Session session = new Session(args.Length > 0 ? args[0] : null);
			Console.WriteLine(session.Run("show"));
			string line;
			while ((line = Console.ReadLine()) != null) {
				Console.WriteLine(session.Run(line));
				if (line.Trim().ToLowerInvariant() == "quit") break;
			}
			return 0;
		}
	}
}
