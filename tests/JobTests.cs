using System;
using System.Collections.Generic;
using System.Linq;
using AppWarp;
using Soomla.Store;
using UnityEngine;
using Xunit;

// One test a job, played through the start's scenes as a player plays them.
public class JobTests : Play {
	[Fact]
	public void Launch_reads_saved_values_fades_the_logo_once_then_enables_buttons() {
		// Saved writes these pairs one per line; MUSIC_SWITCH=0 shows as the musicOff sprite and
		// IsPlayed=1 keeps the tutorial from playing.
		Saved("HighScore=120 HighVictory=3 MUSIC_SWITCH=0 IsPlayed=1");
		Engine.LoadScene("000");
		Engine.Run(1);
		Assert.Equal("120", Text("bestNumber"));
		Assert.Equal(3, GameData.highVictory);
		Assert.Equal("musicOff", Find<SpriteRenderer>("music").sprite.name);
		Assert.True(Find<SpriteRenderer>("logo").enabled);
		Assert.False(Find<Collider2D>("single").enabled);
		// 5.2 more seconds (6.2 in all, as Menu also waits) enable the single button and leave the
		// tutorial panel at y 12.
		Engine.Run(5.2f);
		Assert.True(Find<Collider2D>("single").enabled);
		Assert.Equal(12, Y("tutorialPanel"));

		// A second load in the same run skips the logo, so 2.1 seconds are enough and the logo
		// stays hidden.
		Engine.LoadScene("000");
		Engine.Run(2.1f);
		Assert.False(Find<SpriteRenderer>("logo").enabled);
		Assert.True(Find<Collider2D>("single").enabled);
	}

	/// <summary>
	/// Records each new value of tutorialCount in order; the condition always returns false, so
	/// Until runs the full time, and only a run of equal values collapses, so a value that comes
	/// back after another is listed again.
	/// </summary>
	static List<string> Counter(float seconds) {
		var seen = new List<string>();
		Until(() => {
			var t = Text("tutorialCount");
			if (seen.Count == 0 || seen[^1] != t) seen.Add(t);
			return false;
		}, seconds);
		return seen;
	}

	[Fact]
	public void Tutorial_plays_on_the_first_run_and_from_its_button() {
		// Two passes of the count, each ending at 20, as Counter samples them.
		var expected = new[] { "0", "1", "10", "13", "20", "0", "3", "5", "8", "10", "13", "16", "18", "20" };
		Engine.LoadScene("000");
		// The fresh saved file has no IsPlayed, so the tutorial plays by itself and then saves
		// IsPlayed=1.
		Assert.Equal(expected, Counter(22));
		Assert.Equal(12, Y("tutorialPanel"));
		Assert.True(Find<Collider2D>("single").enabled);
		Assert.Contains("IsPlayed=1", SavedFile());

		Tap("tutorial");
		Assert.False(Find<Collider2D>("single").enabled);
		// The counter still shows 20 from the first play when the replay starts, hence the leading
		// 20.
		Assert.Equal(expected.Prepend("20"), Counter(20));
	}

	[Fact]
	public void Music_switch_mutes_both_sources_and_is_reapplied_at_the_next_start() {
		Menu();
		Tap("music");
		Assert.Equal("musicOff", Find<SpriteRenderer>("music").sprite.name);
		Assert.All(SoundManager.instance.audioSources, s => Assert.True(s.mute));
		// Restart keeps the saved file, so the mute is applied again at the next start from the
		// saved switch.
		Restart();
		Menu();
		Assert.Equal("musicOff", Find<SpriteRenderer>("music").sprite.name);
		Assert.All(SoundManager.instance.audioSources, s => Assert.True(s.mute));
		Tap("music");
		Assert.All(SoundManager.instance.audioSources, s => Assert.False(s.mute));
	}

	[Fact]
	public void Leaderboards_get_best_score_and_wins_after_sign_in() {
		Saved("HighScore=500 HighVictory=2 IsPlayed=1");
		Menu();
		// With sign-in set to fail, no score reaches Social.scores and a Menu object is still
		// found after the vs tap.
		Social.localUser.fails = true;
		Tap("leaderboard");
		Tap("vs");
		Engine.Run(1.1f);
		Assert.Empty(Social.scores);
		Assert.NotNull(Find<Menu>("Menu"));

		Social.localUser.fails = false;
		Tap("leaderboard");
		// After sign-in the saved best score and wins go to their two boards, and the score post
		// is logged to the console.
		Assert.Equal(500, Social.scores[GameData.androidLeaderboard]);
		Assert.Equal(2, Social.scores[GameData.androidVictoryboard]);
		Assert.Contains("leaderboard " + GameData.androidLeaderboard + ": 500", output.ToString());
	}

	[Fact]
	public void Remove_ads_is_unpaid_until_a_purchase_completes() {
		Menu();
		Tap("removeAds");
		// The tap only logs the unpaid item; payment is completed separately through the store
		// stub.
		Assert.Contains("no_ads_lt not paid", output.ToString());
		Assert.False(GameData.isBuyed);
		Assert.Equal("removeAds", Find<SpriteRenderer>("removeAds").sprite.name);

		StoreInventory.CompletePurchase("no_ads_lt");
		Assert.True(GameData.isBuyed);
		Assert.Equal("adsRemoved", Find<SpriteRenderer>("removeAds").sprite.name);
		// With ads removed, CallAds writes no interstitial line.
		AdsManager.instance.CallAds();
		Assert.DoesNotContain("interstitial", output.ToString());

		// Restart clears neither StoreInventory.balances nor the saved file, so the purchase holds
		// in the next run.
		Restart();
		Menu();
		Assert.True(GameData.isBuyed);
		Assert.Equal("adsRemoved", Find<SpriteRenderer>("removeAds").sprite.name);
	}

	[Fact]
	public void Website_button_opens_the_game_address() {
		Menu();
		Tap("website");
		Assert.Contains("open URL https://game.example/", output.ToString());
	}

	[Fact]
	public void Solo_round_rises_bursts_scores_warns_and_ends_with_a_saved_best() {
		Solo();
		// Each of the five columns starts with three rows 1.2 apart, at -4.06, -2.86 and -1.66;
		// five seconds later a row is added at -0.46.
		for (int i = 0; i < 5; i++) Assert.Equal(new[] { -4.06f, -2.86f, -1.66f }, Column(i));
		Assert.True(SoundManager.instance.audioSources[0].isPlaying);
		Engine.Run(5);
		for (int i = 0; i < 5; i++) Assert.Equal(new[] { -4.06f, -2.86f, -1.66f, -0.46f }, Column(i));

		var before = Cubes().Count;
		// Cubes summing to 20 clear at once: the running count reads 0 again and the score gains
		// 50 times the square of the count cleared, so 4 cubes give 800; after 0.6 seconds they
		// are gone.
		var n = Make20();
		Assert.True(n > 0);
		Assert.Equal("0", Text("matchNumber"));
		var score = 50 * n * n;
		Assert.Equal(score.ToString(), Text("sceneScoreNumber"));
		Engine.Run(0.6f);
		Assert.Equal(before - n, Cubes().Count);

		var warnedAt = 0;
		// Notes the tallest column at the moment the warning sprite first becomes visible, and
		// waits up to 40 seconds for the first block to show.
		Assert.True(Until(() => {
			var tallest = Enumerable.Range(0, 5).Max(i => Column(i).Length);
			if (warnedAt == 0 && Find<SpriteRenderer>("warning").color.a > 0) warnedAt = tallest;
			return Manager.instance.blocks[0].activeSelf;
		}, 40));
		// The warning comes at six rows and the round ends at seven.
		Assert.Equal(6, warnedAt);
		Assert.Equal(7, Enumerable.Range(0, 5).Max(i => Column(i).Length));
		// The down panel then reaches y 0 with all blocks shown, and the score becomes the saved
		// best because the saved file held no HighScore.
		Assert.True(Until(() => Y("downPanel") == 0, 5));
		Assert.All(Manager.instance.blocks, b => Assert.True(b.activeSelf));
		Assert.Equal(score.ToString(), Text("scoreNumber"));
		Assert.Equal(score, PlayerPrefs.GetInt("HighScore"));
		Assert.True(Find<SpriteRenderer>("newRecords").enabled);
	}

	[Fact]
	public void Pause_freezes_the_round_and_resume_goes_on() {
		Solo();
		var cube = Cubes()[0];
		// Pause sets the time scale to 0, so ten seconds of frames add no row and a cube tap is
		// refused.
		Tap("pause");
		Assert.Equal(0, Y("pausePanel"));
		Assert.Equal(0, Time.timeScale);
		Engine.Run(10);
		Assert.Equal(3, Column(0).Length);
		Assert.False(Program.Tapped(cube.gameObject.name));
		Tap("resume");
		// After resume, 1.6 seconds bring the pause panel back to y 12 before a cube tap counts.
		Engine.Run(1.6f);
		Assert.Equal(12, Y("pausePanel"));
		Tap(cube.gameObject.name);
		Assert.True(cube.IsTouch);
	}

	[Fact]
	public void Retry_shows_an_ad_and_quit_from_pause_does_not() {
		Solo();
		// With no taps at all the round tops out and the down panel arrives.
		Assert.True(Until(() => Y("downPanel") == 0, 40));
		var round = Manager.instance;
		Tap("retry");
		Assert.Contains("ad: interstitial shown", output.ToString());
		Assert.False(SoundManager.instance.audioSources[0].isPlaying);
		Engine.Run(0.6f);
		// Retry shows an ad and stops the music, and 0.6 seconds later a new Manager has replaced
		// the old one.
		Assert.True(Manager.instance != null && Manager.instance != round);

		Engine.Run(1.6f);
		Tap("pause");
		// Clearing the output first leaves only what quit writes for the check.
		output.GetStringBuilder().Clear();
		Tap("quit");
		Engine.Run(0.6f);
		Assert.DoesNotContain("interstitial", output.ToString());
		Assert.NotNull(Find<Menu>("Menu"));
	}

	[Fact]
	public void Versus_falls_back_to_the_AI_after_15_seconds_and_a_win_is_saved() {
		// FreePort releases the port and no server is started on it, so no opponent can be found.
		Environment.SetEnvironmentVariable("WARP_SERVER", "localhost:" + FreePort());
		Menu();
		Tap("vs");
		Engine.Run(1.1f);
		// At 14.8 seconds the game is still waiting with the loading sprite on; 0.3 more pass the
		// 15 second mark and the AI takes over.
		Engine.Run(14.8f);
		Assert.False(Manager.instance.AI);
		Assert.True(Find<SpriteRenderer>("loadingType").enabled);
		Engine.Run(0.3f);
		Assert.True(Manager.instance.AI);

		// Waits up to 10 seconds for some cube to rise above y 4.
		Assert.True(Until(() => Cubes().Any(c => c.transform.position.y > 4), 10));
		// Clears raise the AI's stack by one a clear; one short of full, the next clear tops it out.
		Assert.True(Until(() => {
			// Whenever the round takes taps with an empty count, AiRowLimit is set to 6 and a 20
			// is made; the loop ends once the win panel shows.
			if (Manager.instance.Processing && Manager.instance.CubeNumberCount == 0) {
				Set("AiRowLimit", 6);
				Make20();
			}
			return Manager.instance.winPanel.gameObject.activeSelf;
		}, 60));
		// The win panel then gives way to the versus panel at y 0, and the win count 1 is shown
		// and saved.
		Assert.True(Until(() => Y("vsPanel") == 0, 5));
		Assert.False(Manager.instance.winPanel.gameObject.activeSelf);
		Assert.Equal("1", Text("winNumber"));
		Assert.Equal(1, PlayerPrefs.GetInt("HighVictory"));
	}

	// The other player: a client of the room server that answers as the game's appwarp does.
	protected static WarpClient Opponent(List<string> got) {
		// Server starts the room server only once per process but sets WARP_SERVER on every call,
		// undoing a port set by another test.
		Server();
		var other = new WarpClient();
		var users = 0;
		other.OnMessage = got.Add;
		// The opponent sends its name once the second user has joined, its own join being counted
		// too; every message it receives is added to got.
		other.OnUserJoined = u => { if (++users == 2) other.SendMessage("nBob"); };
		Assert.True(other.Connect("bob"));
		other.JoinRoom();
		return other;
	}

	/// <summary>
	/// Goes to vs from the menu and waits up to 10 seconds, pumping the opponent, until the guest
	/// name shows and the first cube is tappable.
	/// </summary>
	protected void Matched(WarpClient other) {
		Menu();
		Tap("vs");
		Engine.Run(1.1f);
		Assert.True(Until(() => Text("sceneGuestName") == "Bob" && Cubes()[0].GetComponent<Collider2D>().enabled, 10, other));
	}

	[Fact]
	public void Versus_online_exchanges_names_and_colours_and_the_first_to_top_out_loses() {
		var got = new List<string>();
		var other = Opponent(got);
		Matched(other);
		// The game has sent its own name with the n prefix and is not playing the AI.
		Assert.Contains("nPlayer", got);
		Assert.False(Manager.instance.AI);

		var before = Cubes().Count;
		// A d message from the opponent adds one cube on this side, and the highest cube then has
		// CubeIndex 3.
		other.SendMessage("d0x4xx");
		Assert.True(Until(() => Cubes().Count == before + 1, 2, other));
		Assert.Equal(3, Cubes().OrderBy(c => -c.transform.position.y).First().CubeIndex);

		// A clear here sends a d message with one digit per cleared cube, the digits summing to
		// 20, such as d5573 for four cubes.
		var n = Make20();
		Assert.True(Until(() => got.Any(m => m[0] == 'd'), 2, other));
		var sent = got.First(m => m[0] == 'd').Substring(1);
		Assert.Equal(n, sent.Length);
		Assert.Equal(20, sent.Sum(c => c - '0'));

		// A g message from the opponent ends the round in this player's favour: the game answers
		// p, shows the versus panel, puts winType at -1.48 and saves one win.
		other.SendMessage("g40000");
		Assert.True(Until(() => Y("vsPanel") == 0, 5, other));
		Assert.Contains("p", got);
		Assert.Equal(-1.48f, Manager.instance.winType.transform.position.x);
		Assert.Equal("1", Text("winNumber"));
		Assert.Equal(1, PlayerPrefs.GetInt("HighVictory"));
	}

	[Fact]
	public void Versus_online_goes_on_against_the_AI_when_the_other_player_leaves() {
		var other = Opponent(new List<string>());
		Matched(other);
		// Dropping the opponent's connection makes the server send left, and the game turns to the
		// AI within 2 seconds.
		other.Disconnect();
		Assert.True(Until(() => Manager.instance.AI, 2, other));
	}

	/// <summary>
	/// A listener whose Hello method records the data of each event it receives.
	/// </summary>
	public class Listener : MonoBehaviour {
		public List<object> got = new List<object>();
		public void Hello(CustomEvent e) { got.Add(e.data); }
	}

	[Fact]
	public void EventDispatcher_reaches_listening_objects_and_drops_destroyed_ones() {
		var events = new GameObject("events").AddComponent<EventDispatcher>();
		var a = new GameObject("a").AddComponent<Listener>();
		var b = new GameObject("b").AddComponent<Listener>();
		var c = new GameObject("c").AddComponent<Listener>();
		// All three listen, then b is destroyed and c stops listening, and Bye has no listeners,
		// so only a receives anything: the 7 once.
		foreach (var l in new[] { a, b, c }) events.Listen("Hello", l);
		UnityEngine.Object.Destroy(b.gameObject);
		events.StopListen("Hello", c);
		events.DispatchEvent(new CustomEvent("Hello", 7));
		events.DispatchEvent(new CustomEvent("Bye", 8));
		Assert.Equal(new object[] { 7 }, a.got);
		Assert.Empty(b.got);
		Assert.Empty(c.got);
	}
}
