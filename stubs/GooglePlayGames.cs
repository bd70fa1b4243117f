// Stand-in for the Google Play Games sign-in and leaderboards: the leaderboard UI prints each
// board with the best score reported to it through Social.
using System;
using UnityEngine;

namespace GooglePlayGames {
	public class PlayGamesPlatform {
		public static readonly PlayGamesPlatform Instance = new PlayGamesPlatform();

		public static void Activate() { }

		public void ShowLeaderboardUI() {
			foreach (var board in Social.scores)
				Console.WriteLine("leaderboard " + board.Key + ": " + board.Value);
		}
	}
}
