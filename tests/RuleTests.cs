// The rules that the jobs rest on: moves, companions, tasks, the end text, and music.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class RuleTests {
	[Fact]
	public void MovesStopAtEachEdgeOfTheWorld () {
		Game game = new Game ();
		// Each run of presses ends at an edge room. In the longer runs, presses past the edge
		// leave the room unchanged.
		game.Move ("ssss");
		Assert.Equal ("Utterheart", game.Text ("titleText"));
		game.Move ("aaaa");
		Assert.Equal ("Heart-Day Edgelands", game.Text ("titleText"));
		game.Move ("wwwwwww");
		Assert.Equal ("Mind-Day Edgelands", game.Text ("titleText"));
		game.Move ("ddddddd");
		Assert.Equal ("Mind-Night Edgelands", game.Text ("titleText"));
	}

	[Fact]
	public void AMoveWhileOneIsUnderWayIsIgnored () {
		Game game = new Game ();
		game.Enter ("w");
		// The frame starts the move to Courtly Gardens; the "d" entered while world.updating is
		// true plays no sound and moves nowhere.
		game.Step (1f / 60f);
		game.Move ("d");
		Assert.Equal ("Courtly Gardens", game.Text ("titleText"));
		Assert.Equal (new[] { "Move" }, game.Sounds ());
	}

	[Fact]
	public void CompanionLeavesPastItsNightwardsLimit () {
		Game game = new Game ();
		// After meeting the Friend at Encore, three Nightwards moves take it past its limit: it
		// parts with Bye2 and stops following.
		game.Move ("saaddd");
		Assert.Equal ("Alright, if you'd rather be alone...", game.Text ("npcText"));
		Assert.Equal ("Bye2", game.Sounds ().Last ());
		Assert.False (game.List<GameObject> ("charFollowTokens") [2].activeSelf);
	}

	[Fact]
	public void CompanionLeavesPastItsMindwardsLimitAndItsLineStaysEightSeconds () {
		Game game = new Game ();
		game.Move ("saa");
		// About 5 + 3 = 8 s after the greeting, the parting line still shows, so its eight seconds
		// count from when it appeared.
		game.Run (5f);
		game.Move ("ww");
		Assert.Equal ("You're getting all nerdy again. See ya later.", game.Text ("npcText"));
		Assert.False (game.List<GameObject> ("charFollowTokens") [2].activeSelf);
		game.Run (3f);
		Assert.True (game.Shown ("npcObject"));
		game.Run (5.5f);
		Assert.False (game.Shown ("npcObject"));
	}

	[Fact]
	public void CharacterGoesBackToItsStartAfterEightMovesAway () {
		Game game = new Game ();
		game.Move ("saaw");
		game.Enter ("leave 2");
		// Seven moves after leaving the Friend bring you back to Encore, where it is absent. The
		// eighth, "d", sends it back to its start, so the ninth finds it there again.
		game.Move ("dddaasa");
		Assert.Equal ("Encore", game.Text ("titleText"));
		Assert.False (game.List<GameObject> ("charFollowTokens") [2].activeSelf);
		game.Move ("da");
		Assert.True (game.List<GameObject> ("charFollowTokens") [2].activeSelf);
	}

	[Fact]
	public void TimedTaskFailsWhenItsTurnsRunOutAndTheNextStartsAfterItsGap () {
		Game game = new Game ();
		game.Opening ();
		game.Enter ("leave 2");
		game.Enter ("leave 3");
		game.Move ("d" + "dada");
		Assert.Equal ("Nightwards!", game.Text ("taskTitle"));
		// Seven moves take the counter from the 7 shown at pickup down to "0"; the eighth move
		// fails the task.
		game.Move ("dadadad");
		Assert.True (game.Shown ("taskObject"));
		Assert.Equal ("0", game.Text ("taskTime"));
		game.Move ("a");
		Assert.False (game.Shown ("taskObject"));
		Assert.Equal ("TaskFailed", game.Sounds ().Last ());
		// After the failure, two moves pass with no task and the third brings "Daywards!".
		game.Move ("da");
		Assert.False (game.Shown ("taskObject"));
		game.Move ("d");
		Assert.Equal ("Daywards!", game.Text ("taskTitle"));
	}

	[Fact]
	public void TasksArePickedAsEveryExperimentTwoCornersThreeLifeTasksAndTheEnd () {
		HashSet<int> picked = new HashSet<int> ();
		// Each fresh Game makes its own random picks; the final assert needs every index from 0 to
		// 19 to come up in at least one of the 40 rounds.
		for (int round = 0; round < 40; round++) {
			List<Task> tasks = new Game (false).Field<List<Task>> ("taskList");
			List<int> played = Enumerable.Range (0, tasks.Count).Where (i => tasks [i].played).ToList ();
			Assert.Equal (Enumerable.Range (0, 7), played.Where (i => i < 7));
			Assert.Equal (2, played.Count (i => i >= 7 && i < 11));
			Assert.Equal (3, played.Count (i => i >= 11 && i < 19));
			Assert.Equal (19, played.Last ());
			picked.UnionWith (played);
		}
		Assert.Equal (Enumerable.Range (0, 20), picked.OrderBy (i => i));
	}

	[Fact]
	public void JudgmentGoesByTheNumberOfPlayedTasksWon () {
		Game game = new Game ();
		List<Task> tasks = game.Field<List<Task>> ("taskList");
		List<string> judgments = game.Field<List<string>> ("judgmentTextList");
		List<Task> played = tasks.Where (task => task.played && !task.ending).ToList ();
		// Each row pairs a number of wins with a judgment index. The first n played tasks, ending
		// excluded, are set as won; for example 7 wins give judgment 1 and 8 give judgment 2.
		// Unplayed tasks are set as won too, and the result shows they are not counted.
		int[,] judgmentBySuccesses = { { 2, 0 }, { 3, 1 }, { 7, 1 }, { 8, 2 }, { 9, 2 }, { 10, 3 }, { 11, 3 }, { 12, 4 } };
		for (int row = 0; row < judgmentBySuccesses.GetLength (0); row++) {
			foreach (Task task in tasks) {
				task.success = !task.played || played.IndexOf (task) < judgmentBySuccesses [row, 0];
			}
			game.world.EndGame ();
			// EndGame is called again for each row, rewriting endText, and the judgment must stand
			// on a line of its own.
			Assert.Contains ("\n" + judgments [judgmentBySuccesses [row, 1]] + "\n", game.Text ("endText"));
		}
	}

	[Fact]
	public void SettlingLineGoesByTheRegionYouEndIn () {
		Game game = new Game ();
		List<string> settling = game.Field<List<string>> ("settleTextList");
		int[,] settlingByRoom = { { 1, 1, 0 }, { 2, 1, 1 }, { 4, 1, 1 }, { 5, 1, 2 }, { 1, 2, 3 }, { 1, 4, 3 }, { 2, 2, 4 }, { 4, 4, 4 }, { 5, 4, 5 }, { 1, 5, 6 }, { 4, 5, 7 }, { 5, 5, 8 } };
		for (int row = 0; row < settlingByRoom.GetLength (0); row++) {
			game.SetField ("vertVar", settlingByRoom [row, 0]);
			game.SetField ("horzVar", settlingByRoom [row, 1]);
			game.world.EndGame ();
			Assert.EndsWith ("you finally settled" + settling [settlingByRoom [row, 2]], game.Text ("endText"));
		}
	}

	[Fact]
	public void SwapMusicPlaysTheNewClipOrOnlyStops () {
		Game game = new Game ();
		AudioSource music = game.audioSources [1];
		AudioClip song = new AudioClip { name = "Song" };
		// Music plays on the second AudioSource. A clip sets it and starts playback; calling with
		// no clip only stops it.
		game.audio.SwapMusic (song);
		Assert.Same (song, music.clip);
		Assert.True (music.isPlaying);
		game.audio.SwapMusic ();
		Assert.False (music.isPlaying);
	}
}
