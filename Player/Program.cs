// The start: the host's part. It builds scenes "000" (menu) and "001" (game) in code, as scene
// files would, registers the Cube prefab, loads "000", then reads commands from standard input:
// tap NAME, wait SECONDS (runs the frames in real time), show (the screen as text), quit.
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

// Wires a tap on its object to a method of the target (itself when none), as a scene wires a button.
public class Tap : MonoBehaviour {
	/// <summary>
	/// Null sends the message to the tapped object itself; the method is looked up by name on each
	/// MonoBehaviour there, so a name that matches none does nothing.
	/// </summary>
	public GameObject target;
	public string method;
}

public static class Program {
	public static void Main() {
		Register();
		Engine.LoadScene("000");
		string line;
		// Both end of input and quit leave the loop and reach the Save below; commands other than
		// tap, wait and show are ignored.
		while ((line = Console.ReadLine()) != null && line.Trim() != "quit") {
			var words = line.Trim().Split(' ', 2);
			if (words[0] == "tap" && !Tapped(words[1]))
				Console.WriteLine("nothing to tap named " + words[1]);
			else if (words[0] == "wait") {
				var clock = Stopwatch.StartNew();
				// Frames are seconds times 60, rounded: wait 1.5 runs 90 calls of Engine.Frame.
				for (int i = 1; i <= Math.Round(float.Parse(words[1]) * 60); i++) {
					Engine.Frame();
					// Sleeps until frame i's due time, i*1000/60 ms after the start, and never a
					// negative time, so late frames catch up instead of drifting: frame 3 is due
					// at 50 ms, so at 40 ms elapsed it sleeps 10.
					Thread.Sleep((int)Math.Max(0, i * 1000 / 60 - clock.ElapsedMilliseconds));
				}
			}
			else if (words[0] == "show")
				Console.Write(Screen());
		}
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Register must run before LoadScene: the builders are only stored, and with no scene loading
	/// Engine.sleeping is null, so the prefab's behaviours get Awake as they are added.
	/// </summary>
	public static void Register() {
		Engine.scenes["000"] = MenuScene;
		Engine.scenes["001"] = GameScene;
		var cube = new GameObject("Cube");
		cube.AddComponent<SpriteRenderer>().enabled = false;
		cube.AddComponent<Collider2D>();
		cube.AddComponent<Cube>();
		// With no target, a copy's tap reaches that copy itself; Instantiate copies fields
		// shallowly, so a target set here would send every copy's taps to this prefab.
		cube.AddComponent<Tap>().method = "OnClick";
		Engine.AddPrefab(cube);
	}

	static bool OnScreen(GameObject go) {
		// 9.6 is half the background's 1920 pixels at 100 pixels a unit; panels parked at y 12
		// fail this, so their buttons can be neither tapped nor shown until something moves them.
		return go.activeInHierarchy && Math.Abs(go.transform.position.y) < 9.6f;
	}

	// A tap counts only on screen, while the object's Collider2D is enabled.
	public static bool Tapped(string name) {
		// Several objects can share a name, as the game scene's three retry buttons do; the first
		// in creation order that is on screen with an enabled collider and a Tap wins.
		foreach (var go in Engine.objects.Where(g => g.name == name && OnScreen(g)).ToArray()) {
			var collider = go.GetComponent<Collider2D>();
			var tap = go.GetComponent<Tap>();
			if (collider != null && collider.enabled && tap != null) {
				(tap.target ?? go).SendMessage(tap.method, null, SendMessageOptions.DontRequireReceiver);
				return true;
			}
		}
		return false;
	}

	// Each visible sprite with its position and sprite, and each enabled text, top to bottom.
	public static string Screen() {
		var s = new StringBuilder();
		foreach (var go in Engine.objects.Where(OnScreen).OrderBy(g => -g.transform.position.y).ThenBy(g => g.transform.position.x)) {
			var p = go.transform.position;
			var sr = go.GetComponent<SpriteRenderer>();
			// Fully transparent sprites are left out, so the warning, built with alpha 0, appears
			// only once faded in; partial alpha is printed, as in "warning (0.00, 6.00) warning
			// alpha 0.50".
			if (sr != null && sr.enabled && sr.sprite != null && sr.color.a > 0)
				s.AppendLine(string.Format("{0} ({1:0.00}, {2:0.00}) {3}{4}", go.name, p.x, p.y, sr.sprite.name, sr.color.a < 1 ? string.Format(" alpha {0:0.00}", sr.color.a) : ""));
			var text = go.GetComponent<Text>();
			if (text != null && text.enabled)
				s.AppendLine(go.name + ": " + text.text);
		}
		return s.ToString();
	}

	/// <summary>
	/// x and y are local: a child at (-2.4, -2) of the tutorial panel at y 12 sits at world (-2.4,
	/// 10), off screen.
	/// </summary>
	static GameObject Make(string name, float x, float y, GameObject parent = null) {
		var go = new GameObject(name);
		go.transform.parent = parent == null ? null : parent.transform;
		go.transform.localPosition = new Vector3(x, y, 0);
		return go;
	}

	static SpriteRenderer Picture(string name, float x, float y, GameObject parent = null) {
		var sr = Make(name, x, y, parent).AddComponent<SpriteRenderer>();
		sr.sprite = new Sprite(name, 100, 100);
		return sr;
	}

	static Text Label(string name, string text, float x, float y, GameObject parent = null) {
		var t = Make(name, x, y, parent).AddComponent<Text>();
		t.text = text;
		return t;
	}

	static Collider2D Button(string name, float x, float y, GameObject target, string method, GameObject parent = null) {
		var go = Picture(name, x, y, parent).gameObject;
		var tap = go.AddComponent<Tap>();
		tap.target = target;
		tap.method = method;
		return go.AddComponent<Collider2D>();
	}

	/// <summary>
	/// Both scenes call this, so each load builds a fresh camera and background; AdsManager's Awake
	/// keeps the first instance and destroys the object of any later one.
	/// </summary>
	static void Common() {
		var bg = Picture("background", 0, 0);
		bg.sprite = new Sprite("background", 1080, 1920);
		var camera = Make("Camera", 0, 0);
		camera.AddComponent<Camera>();
		camera.AddComponent<GUILayer>();
		camera.AddComponent<MyCamera>().bg = bg;
		var sound = new GameObject("SoundManager").AddComponent<SoundManager>();
		// This works only because the components are added inside LoadScene, which defers Awake
		// until the builder returns; added at any other time, Awake would read dontDestroy before
		// it is set. The same holds for AdsManager below.
		sound.dontDestroy = true;
		sound.audioSources = new[] { sound.gameObject.AddComponent<AudioSource>(), sound.gameObject.AddComponent<AudioSource>() };
		sound.bdSound = new AudioClip { name = "bdSound" };
		sound.sfx = Enumerable.Range(0, 6).Select(i => new AudioClip { name = "sfx" + i }).ToArray();
		new GameObject("AdsManager").AddComponent<AdsManager>().dontDestroy = true;
	}

	static void MenuScene() {
		Common();
		var menu = new GameObject("Menu").AddComponent<Menu>();
		var m = menu.gameObject;
		// The order matters: buyItem below is taken from index 4, the removeAds button.
		menu.buttons = new[] {
			Button("single", 0, 2, m, "OnSinglePlayMode"),
			Button("vs", 0, 0, m, "OnVsMode"),
			Button("leaderboard", -2, -3, m, "OnGameCenter"),
			Button("tutorial", 0, -3, m, "OnShowTutorial"),
			Button("removeAds", 2, -3, m, "BuyItem"),
			Button("music", -2, -5, m, "OnMusicSwitch"),
			Button("website", 2, -5, m, "OnOpenGameURL") };
		menu.soundBtnPool = new[] { new Sprite("musicOff", 100, 100), new Sprite("musicOn", 100, 100) };
		menu.bestNumber = Label("bestNumber", "0", 0, 5);
		menu.logo = Picture("logo", 0, 0);
		menu.logo.enabled = false;
		menu.fading = Picture("fading", 0, 0);
		menu.noBuyItemSprite = new Sprite("removeAds", 100, 100);
		menu.buyItemSprite = new Sprite("adsRemoved", 100, 100);
		menu.buyItem = menu.buttons[4].GetComponent<SpriteRenderer>();
		menu.buyItem.sprite = menu.buyItemSprite;

		var panel = Make("tutorialPanel", 0, 12);
		var tutorial = menu.tutorialPanelScript = panel.AddComponent<TutorialAnimation>();
		// Sprites come in file-name order and the colour indices below go up to 8, so the folder
		// needs at least nine PNGs.
		var pool = Resources.LoadAll<Sprite>("colorCube");
		var colours = new[] { 2, 0, 2, 2, 2, 1, 8, 4, 5, 1, 1, 3, 1, 6 };
		// Five to a row, 1.2 apart: cube 7 is column 2, row 1, at local (0, -0.8).
		tutorial.tutorialCube1 = Enumerable.Range(0, 14).Select(i => Picture("tutorialCube1_" + i, -2.4f + i % 5 * 1.2f, -2 + i / 5 * 1.2f, panel)).ToArray();
		for (int i = 0; i < 14; i++) tutorial.tutorialCube1[i].sprite = pool[colours[i]];
		// Eight cubes 0.8 apart, from x -2.8 to 2.8; the six plus signs below fall midway between
		// the first seven cubes.
		tutorial.tutorialCube2 = Enumerable.Range(0, 8).Select(i => Picture("tutorialCube2_" + i, -2.8f + i * 0.8f, 1.6f, panel)).ToArray();
		tutorial.plus = Enumerable.Range(0, 6).Select(i => Picture("plus" + i, -2.4f + i * 0.8f, 1, panel)).ToArray();
		tutorial.tutorialCount = Label("tutorialCount", "0", 0, 2.2f, panel);
		tutorial.match20Type = Picture("match20Type", -1, -2.3f, panel);
		tutorial.highScoreType = Picture("highScoreType", 1, -2.3f, panel);
	}

	static void GameScene() {
		Common();
		new GameObject("appwarp").AddComponent<appwarp>().dontDestroy = true;
		var manager = new GameObject("Manager").AddComponent<Manager>();
		var m = manager.gameObject;
		manager.pauseButton = Button("pause", 2.4f, 8.5f, m, "OnPause").GetComponent<SpriteRenderer>();
		manager.bestNumber = Label("bestNumber", "0", 0, 9);
		manager.level = Label("level", "LEVEL", -2.4f, 9);
		manager.sceneLevelNumber = Label("sceneLevelNumber", "1", -2.4f, 8.5f);
		manager.sceneScoreNumber = Label("sceneScoreNumber", "0", 0, 8.5f);
		manager.sceneMyName = Label("sceneMyName", "ME", -1.5f, 8);
		manager.sceneVS = Label("sceneVS", "VS", 0, 8);
		manager.sceneGuestName = Label("sceneGuestName", "?", 1.5f, 8);
		manager.matchNumber = Label("matchNumber", "0", 0, 7);
		manager.warning = Picture("warning", 0, 6);
		manager.warning.color = new Color(1, 1, 1, 0);
		manager.loadingCircle = Picture("loadingCircle", 0, 0);
		manager.loadingType = Picture("loadingType", 0, -1.5f);
		manager.loadingCircle.enabled = manager.loadingType.enabled = false;
		manager.readyPanel = Picture("ready", 0, 0);
		manager.goPanel = Picture("go", 0, 0);
		manager.winPanel = Picture("winPanel", 0, 0);
		manager.blocks = Enumerable.Range(0, 7).Select(i => Picture("block" + i, 0, -4.06f + i * 1.2f).gameObject).ToArray();
		// Inactive objects are neither shown nor tapped, get no Start or Update, and lose their
		// coroutines each frame.
		foreach (var go in manager.blocks.Append(manager.readyPanel.gameObject).Append(manager.goPanel.gameObject).Append(manager.winPanel.gameObject))
			go.SetActive(false);
		var fading = Picture("fading", 0, 0);
		fading.enabled = false;
		fading.color = new Color(1, 1, 1, 0);
		manager.fading = fading.gameObject;

		// The three panels are parked at y 12, above the screen; their buttons send to Manager,
		// and their retry and quit buttons share names, which Tapped settles by what is on screen.
		var down = manager.downPanel = Make("downPanel", 0, 12);
		manager.score = Label("score", "SCORE", 0, 3, down);
		manager.newRecords = Picture("newRecords", 0, 3, down);
		manager.newRecords.enabled = false;
		manager.scoreNumber = Label("scoreNumber", "0", 0, 2, down);
		manager.levelNumber = Label("levelNumber", "1", 0, 1, down);
		manager.retryBtn = Button("retry", -1.5f, -2, m, "OnRetry", down).GetComponent<SpriteRenderer>();
		Button("quit", 1.5f, -2, m, "OnQuit", down);

		var vs = manager.vsPanel = Make("vsPanel", 0, 12);
		manager.winType = Picture("winType", -1.48f, 2, vs);
		manager.loseType = Picture("loseType", 1.48f, 2, vs);
		manager.guestName = Label("guestName", "?", 1.48f, 1, vs);
		manager.winNumber = Label("winNumber", "0", 0, 0, vs);
		Button("retry", -1.5f, -2, m, "OnRetry", vs);
		Button("quit", 1.5f, -2, m, "OnQuit", vs);

		var pause = manager.pausePanel = Make("pausePanel", 0, 12);
		Button("resume", 0, 1, m, "OnPause", pause);
		Button("retry", -1.5f, -1, m, "OnRetry", pause);
		Button("quit", 1.5f, -1, m, "OnQuit", pause);
	}
}
