// The game's scene, built in code as Unity would load it: its objects, the fields that the editor fills,
// the buttons that can be clicked, and what the screen shows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds WorldManager as the editor would leave it. Awake must run before Buttons or Screen, which
/// read characterTitles.
/// </summary>
public class GameScene {
	static readonly string[] soundNames = { "Hi1", "Hi2", "Hi3", "Hi4", "Bye1", "Bye2", "Bye3", "Bye4", "Move", "Teleport", "TaskGet", "TaskComplete", "TaskFailed" };
	static readonly string[] compassNames = { "Mind", "Night", "Heart", "Day" };

	readonly Scene scene = new Scene ();
	public readonly AudioManager audio;
	public readonly AudioSource[] audioSources;
	public readonly WorldManager world;
	readonly Dictionary<string, object> fields = new Dictionary<string, object> ();
	List<string> characterTitles;

	public GameScene () {
		//A new scene: the last one's AudioManager is gone, as a destroyed object compares equal to null in Unity.
		AudioManager.audioManager = null;
		GameObject audioObject = scene.Add ("AudioManager");
		audio = audioObject.AddComponent<AudioManager> ();
		// Three sources on one object. The tests read effects from the first and music from the
		// second.
		for (int i = 0; i < 3; i++) {
			audioObject.AddComponent<AudioSource> ();
		}
		audioSources = audioObject.GetComponents<AudioSource> ();
		// Names and clips are added in step, so a name's index in soundNameList is its clip's
		// index in soundList.
		foreach (string soundName in soundNames) {
			audio.soundNameList.Add (soundName);
			audio.soundList.Add (new AudioClip { name = soundName });
		}

		world = scene.Add ("WorldManager").AddComponent<WorldManager> ();
		// Each private [SerializeField] field of a reference type gets a new object, kept in
		// fields under the field's name. Value-type fields keep what WorldManager sets.
		foreach (FieldInfo field in typeof (WorldManager).GetFields (BindingFlags.Instance | BindingFlags.NonPublic)) {
			if (field.IsDefined (typeof (SerializeField)) && !field.FieldType.IsValueType) {
				fields [field.Name] = Create (field.FieldType, field.Name);
				field.SetValue (world, fields [field.Name]);
			}
		}

		//What the scene draws or hides before the first frame.
		Get<GameObject> ("endButton").SetActive (false);
		foreach (GameObject token in List<GameObject> ("charLeaveTokens").Concat (List<GameObject> ("charTeleportTokens"))) {
			token.SetActive (false);
		}
		foreach (Image compassPoint in List<Image> ("compassPoints")) {
			// Screen reports each point by its sprite's index in circleImages, so every point
			// starts at 0.
			compassPoint.sprite = List<Sprite> ("circleImages") [0];
		}
		foreach (Image portrait in List<Image> ("charFollowImages")) {
			portrait.sprite = Get<Sprite> ("ambiguousPortrait");
		}
	}

	//An object for each single field, four for each list (one a character or a compass point), five direction sprites.
	object Create (Type type, string name) {
		if (type.IsGenericType) {
			IList list = (IList)Activator.CreateInstance (type);
			// Items are named after their list and index, as "dirnSprites 0" to "dirnSprites 4".
			for (int i = 0; i < (name == "dirnSprites" ? 5 : 4); i++) {
				list.Add (Create (type.GetGenericArguments () [0], name + " " + i));
			}
			return list;
		}
		if (type == typeof (Sprite)) {
			return new Sprite { name = name };
		}
		GameObject gameObject = scene.Add (name);
		// The type must be GameObject or a Component type. Each item gets its own GameObject,
		// whose activeSelf Shown and Screen read.
		return type == typeof (GameObject) ? gameObject : gameObject.AddComponent (type);
	}

	public T Get<T> (string fieldName) {
		return (T)fields [fieldName];
	}

	public List<T> List<T> (string fieldName) {
		return (List<T>)fields [fieldName];
	}

	public void Awake () {
		scene.Awake ();
		// Read once, after every Awake has run. The count bounds the per-character indexes in
		// Buttons and Screen.
		characterTitles = Field<List<Character>> ("characterList").Select (character => character.title).ToList ();
	}

	//One of WorldManager's private fields.
	public T Field<T> (string fieldName) {
		// GetField gives null for a name that does not exist, so a wrong name fails with
		// NullReferenceException.
		return (T)typeof (WorldManager).GetField (fieldName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue (world);
	}

	//One frame; a key is held for that frame only.
	public void Step (float deltaTime) {
		scene.Step (deltaTime);
		Input.SetAxis ("Vertical", 0f);
		Input.SetAxis ("Horizontal", 0f);
	}

	//Whether a coroutine of the game has yet to finish.
	public bool Running () {
		return scene.Running ();
	}

	//A typed line: a key, or a click on a shown button. Anything else is answered with what can be typed now.
	public string Type (string line) {
		line = line.Trim ();
		switch (line) {
		case "w":
		case "s":
			Input.SetAxis ("Vertical", line == "w" ? 1f : -1f);
			return null;
		case "d":
		case "a":
			Input.SetAxis ("Horizontal", line == "d" ? 1f : -1f);
			return null;
		}
		// Built at typing time, so only a button shown now can be clicked. Any other line gets the
		// help text.
		Dictionary<string, Action> buttons = Buttons ();
		if (buttons.TryGetValue (line, out Action click)) {
			click ();
			return null;
		}
		return "You can type: w, a, s, d, " + string.Join (", ", buttons.Keys);
	}

	//The buttons shown now, each with the method it calls. The quit, end and title screens cover what lies under them.
	public Dictionary<string, Action> Buttons () {
		Dictionary<string, Action> buttons = new Dictionary<string, Action> ();
		if (Shown ("quitScreen")) {
			buttons ["yes"] = world.QuitGame;
			buttons ["no"] = world.UndoQuitScreen;
			return buttons;
		}
		if (Shown ("endscreen")) {
			buttons ["restart"] = world.RestartGame;
		} else if (Shown ("titleScreen")) {
			buttons ["start"] = world.LeaveTitle;
		} else {
			for (int i = 0; i < characterTitles.Count; i++) {
				// A copy per pass, since otherwise the lambdas would all see i after the loop,
				// equal to characterTitles.Count.
				int charIndex = i;
				if (List<GameObject> ("charLeaveTokens") [i].activeSelf) {
					buttons ["leave " + i] = () => world.LeaveChar (charIndex);
				}
				if (List<GameObject> ("charTeleportTokens") [i].activeSelf) {
					buttons ["teleport " + i] = () => world.TeleportToChar (charIndex);
				}
			}
			if (Shown ("endButton")) {
				buttons ["end"] = world.EndGame;
			}
		}
		buttons ["quit"] = world.DoQuitScreen;
		return buttons;
	}

	public bool Shown (string fieldName) {
		return Get<GameObject> (fieldName).activeSelf;
	}

	public string Text (string fieldName) {
		return Get<Text> (fieldName).text;
	}

	//What the screen shows: a line for each part that is shown, named before its colon.
	public List<string> Screen () {
		List<string> lines = new List<string> ();
		if (Shown ("titleScreen")) {
			lines.Add ("Title screen");
		}
		lines.Add ("Room: " + Text ("titleText") + " - " + Text ("roomText"));
		Color bg = Get<Image> ("bgImage").color;
		// Each channel runs from 0 to 1 and prints as two hex digits: (195, 210, 240)/255 prints
		// #C3D2F0.
		lines.Add (string.Format ("Background: #{0:X2}{1:X2}{2:X2}", (int)Math.Round (bg.r * 255), (int)Math.Round (bg.g * 255), (int)Math.Round (bg.b * 255)));
		lines.Add ("Compass: " + string.Join (", ", compassNames.Select ((point, i) => point + " " + List<Sprite> ("circleImages").IndexOf (List<Image> ("compassPoints") [i].sprite))));
		if (Shown ("taskObject")) {
			string turns = Text ("taskTime");
			// An empty taskTime prints no turn count.
			lines.Add ("Task: " + Text ("taskTitle") + " - " + Text ("taskText") + (turns == string.Empty ? string.Empty : " (" + turns + " turns left)"));
		}
		if (Shown ("npcObject")) {
			lines.Add ("Speech: " + Text ("npcTitle") + ": \"" + Text ("npcText") + "\"");
		}
		if (Shown ("companionTitle")) {
			lines.Add ("Companions: " + string.Join (", ", Enumerable.Range (0, characterTitles.Count).Where (i => List<GameObject> ("charFollowTokens") [i].activeSelf).Select (i => i + " " + characterTitles [i])));
		}
		for (int i = 0; i < characterTitles.Count; i++) {
			RectTransform token = List<RectTransform> ("charDirnTokens") [i];
			if (token.gameObject.activeSelf) {
				// This is -1, printed as ?, for a sprite outside npcSprites, such as
				// ambiguousPortrait, which Create makes apart from them.
				int portrait = List<Sprite> ("npcSprites").IndexOf (List<Image> ("charFollowImages") [i].sprite);
				// The {n:0} formats round position and arrow angle to whole numbers.
				lines.Add (string.Format ("Token {0} {1}: at ({2:0}, {3:0}), arrow {4:0}, portrait {5}", i, characterTitles [i], token.anchoredPosition.x, token.anchoredPosition.y,
					List<RectTransform> ("charArrowTransforms") [i].localRotation.eulerAngles.z, portrait < 0 ? "?" : characterTitles [portrait]));
			}
		}
		lines.Add ("Buttons: " + string.Join (", ", Buttons ().Keys));
		if (Shown ("endscreen")) {
			lines.Add ("End screen: " + Text ("endText"));
		}
		if (Shown ("quitScreen")) {
			lines.Add ("Quit screen: yes, no");
		}
		return lines;
	}
}
