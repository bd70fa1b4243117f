/*
 * Base of the test classes, making each test a new run: the constructor points PLAYERPREFS at a
 * temp file, deletes it, clears store balances and calls Restart. Restart resets the engine, sets
 * every public static field of GameData back to its value at first use of Play, drops the purchase
 * handler, registers the game again and captures console output in a new writer. Helpers find
 * scene objects by name, tap through Program.Tapped, run frames with Until and choose cubes that
 * sum to 20 with Pick. Test parallelization is off because all of this is process-wide state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using AppWarp;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts as a new run of the game: engine, GameData, store and saved values as new.
public abstract class Play : IDisposable {
	/// <summary>
	/// Read once, when Play is first used, so initial holds the values before any test changes
	/// them.
	/// </summary>
	static readonly FieldInfo[] gameData = typeof(GameData).GetFields(BindingFlags.Public | BindingFlags.Static);
	static readonly object[] initial = gameData.Select(f => f.GetValue(null)).ToArray();
	/// <summary>
	/// One prefs file for every test, which works only because tests never run at the same time.
	/// </summary>
	static readonly string prefs = Path.Combine(Path.GetTempPath(), "game-tests-prefs.txt");
	/// <summary>
	/// 0 until Server has started the room server.
	/// </summary>
	static int serverPort;
	readonly TextWriter console = Console.Out;
	protected StringWriter output = new StringWriter();

	protected Play() {
		Environment.SetEnvironmentVariable("PLAYERPREFS", prefs);
		File.Delete(prefs);
		Soomla.Store.StoreInventory.balances.Clear();
		Restart();
	}

	public void Dispose() { Console.SetOut(console); }

	protected void Restart() {
		Engine.Reset();
		for (int i = 0; i < gameData.Length; i++) gameData[i].SetValue(null, initial[i]);
		Soomla.Store.StoreEvents.OnItemPurchased = null;
		Program.Register();
		Console.SetOut(output = new StringWriter());
	}

	/// <summary>
	/// Takes space-separated key=value pairs and writes them one per line.
	/// </summary>
	protected static void Saved(string values) { File.WriteAllText(prefs, values.Replace(' ', '\n')); }
	protected static string SavedFile() { return File.ReadAllText(prefs); }

	protected static T Find<T>(string name) { return Engine.objects.First(g => g.name == name).GetComponent<T>(); }
	protected static string Text(string name) { return Find<Text>(name).text; }
	protected static float Y(string name) { return Engine.objects.First(g => g.name == name).transform.position.y; }
	/// <summary>
	/// Writes a non-public instance field of the current Manager by name.
	/// </summary>
	protected static void Set(string field, object value) {
		typeof(Manager).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Manager.instance, value);
	}

	/// <summary>
	/// Fails the test if the tap reached nothing.
	/// </summary>
	protected static void Tap(string name) { Assert.True(Program.Tapped(name), "tap " + name); }

	// The menu after the logo, on a run that has seen the tutorial.
	protected void Menu() {
		// Keeps a file the test saved first; otherwise marks the tutorial as seen so it does not
		// delay the menu.
		if (!File.Exists(prefs)) Saved("IsPlayed=1");
		Engine.LoadScene("000");
		Engine.Run(6.2f);
	}

	// A solo round just after "go".
	protected void Solo() {
		Menu();
		Tap("single");
		// Two waits after the tap, of 1.1 and then 1.6 seconds.
		Engine.Run(1.1f);
		Engine.Run(1.6f);
	}

	protected static List<Cube> Cubes() {
		// Only cubes with an enabled sprite count as on screen.
		return Engine.objects.Select(g => g.GetComponent<Cube>()).Where(c => c != null && c.GetComponent<SpriteRenderer>().enabled).ToList();
	}

	protected static float[] Column(int i) {
		// Rounded to two decimals so positions compare exactly.
		return Cubes().Where(c => c.ColumnIndex == i).Select(c => (float)Math.Round(c.transform.position.y, 2)).OrderBy(y => y).ToArray();
	}

	// Taps cubes on screen whose numbers make the running count 20; returns how many were tapped.
	protected static int Make20() {
		// Candidates are cubes not yet selected, tappable, and above y -9.6.
		var free = Cubes().Where(c => !c.IsTouch && c.GetComponent<Collider2D>().enabled && c.transform.position.y > -9.6f).ToList();
		// The target is what the current running count still lacks of 20.
		var pick = Pick(free, 20 - Manager.instance.CubeNumberCount, 0, new HashSet<(int, int)>());
		foreach (var c in pick ?? new List<Cube>()) Tap(c.gameObject.name);
		return pick == null ? 0 : pick.Count;
	}

	/// <summary>
	/// Depth-first subset sum where a cube is worth CubeIndex + 1: each cube from index from on is
	/// tried in order, recursing on the remainder, and failed records (from, target) pairs with no
	/// answer so none is searched twice; null means no answer. The list comes back last choice
	/// first, so values 5, 9, 6 and target 11 give 5 then 9 (too big), then 6 reaching 0, and the
	/// result is [6, 5].
	/// </summary>
	static List<Cube> Pick(List<Cube> cubes, int target, int from, HashSet<(int, int)> failed) {
		if (target == 0) return new List<Cube>();
		if (failed.Contains((from, target))) return null;
		for (int i = from; i < cubes.Count; i++) {
			var rest = cubes[i].CubeIndex + 1 <= target ? Pick(cubes, target - cubes[i].CubeIndex - 1, i + 1, failed) : null;
			if (rest != null) {
				rest.Add(cubes[i]);
				return rest;
			}
		}
		failed.Add((from, target));
		return null;
	}

	// Runs frames until the condition holds, pumping the other player's client; false on time out.
	protected static bool Until(Func<bool> done, float seconds, WarpClient other = null) {
		// Sixty frames per second of game time; the condition is checked before each frame and
		// once after the last, and the 1 ms sleep gives the server thread time to relay.
		for (int i = 0; i < seconds * 60; i++) {
			if (done()) return true;
			Engine.Frame();
			if (other != null) {
				other.Update();
				Thread.Sleep(1);
			}
		}
		return done();
	}

	/// <summary>
	/// Binding port 0 makes the OS pick a free loopback port, which is then released.
	/// </summary>
	protected static int FreePort() {
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		var port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	// The room server stand-in, started once in this process.
	protected static void Server() {
		// Runs the WarpServer assembly's entry point on a background thread and tries a probe
		// connection up to 100 times, 50 ms apart, until it accepts.
		if (serverPort == 0) {
			serverPort = FreePort();
			Environment.SetEnvironmentVariable("WARP_SERVER", "localhost:" + serverPort);
			new Thread(() => Assembly.Load("WarpServer").EntryPoint.Invoke(null, null)) { IsBackground = true }.Start();
			for (int i = 0; i < 100 && !new WarpClient().Connect("probe"); i++) Thread.Sleep(50);
		}
		// Set on every call, since a test may have pointed WARP_SERVER at another port.
		Environment.SetEnvironmentVariable("WARP_SERVER", "localhost:" + serverPort);
	}
}
