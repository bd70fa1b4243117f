/*
 * Checks single rules of a round by setting and reading Manager's state directly, on a solo round
 * or on scene 001 loaded in versus mode: the cap of 20 on taps, the speed-up per level, SortChar
 * keeping its characters, and how GameReceive settles equal and unequal times.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The rules that the jobs rest on.
public class RuleTests : Play {
	[Fact]
	public void A_tap_that_would_pass_20_is_refused_and_a_second_tap_deselects() {
		Solo();
		var cubes = Cubes();
		// Worth 6 and 2 on a count of 15: 6 would make 21 and is refused, 2 makes 17, and tapping
		// it again brings the count back to 15.
		cubes[0].CubeIndex = 5;
		cubes[1].CubeIndex = 1;
		Manager.instance.CubeNumberCount = 15;
		Tap(cubes[0].gameObject.name);
		Assert.False(cubes[0].IsTouch);
		Assert.Equal(15, Manager.instance.CubeNumberCount);
		Tap(cubes[1].gameObject.name);
		Assert.Equal("17", Text("matchNumber"));
		Tap(cubes[1].gameObject.name);
		Assert.False(cubes[1].IsTouch);
		Assert.Equal(15, Manager.instance.CubeNumberCount);
	}

	[Fact]
	public void Every_10_clears_raise_the_level_and_rise_5_percent_faster() {
		Solo();
		for (int i = 0; i < 10; i++) {
			Assert.Equal("1", Text("sceneLevelNumber"));
			// A count of 20 triggers a clear, and 0.6 seconds let it finish.
			Manager.instance.CubeNumberCount = 20;
			Engine.Run(0.6f);
		}
		Assert.Equal("2", Text("sceneLevelNumber"));
		// At level 2 the music pitch is 1.02 and levelSecond is 4.75, 5 percent under 5 seconds.
		Assert.Equal(1.02f, SoundManager.instance.audioSources[0].pitch);
		Assert.Equal(4.75f, (float)typeof(Manager).GetField("levelSecond", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Manager.instance));
	}

	[Fact]
	public void SortChar_keeps_every_character() {
		Solo();
		var sorted = Manager.instance.SortChar("1123456789");
		Assert.Equal("1123456789", string.Concat(sorted.OrderBy(c => c)));
	}

	[Fact]
	public void GameReceive_gives_a_tie_to_this_player_and_a_longer_time_to_the_other() {
		GameData.vsMode = true;
		Engine.LoadScene("001");
		Engine.Frame();
		// This player has stopped at 5000 ms; an equal 5000 from the other side puts winType at
		// -1.48, and 5001 puts it at 1.48.
		Set("selfIsStop", true);
		Set("millisecond", 5000);
		Manager.instance.GameReceive(new LTEvent(0, 5000));
		Assert.Equal(-1.48f, Manager.instance.winType.transform.position.x);
		Manager.instance.GameReceive(new LTEvent(0, 5001));
		Assert.Equal(1.48f, Manager.instance.winType.transform.position.x);
	}
}
