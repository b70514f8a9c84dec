// One test for each job in the game's list of jobs.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class JobTests {
	[Fact]
	public void StartShowsTheTitleAndTakesMovesOneSecondAfterLeavingIt () {
		// Passing false runs Awake without typing "start", so the title screen is still up and the
		// first task is already set.
		Game game = new Game (false);
		Assert.True (game.Shown ("titleScreen"));
		Assert.Equal ("Threshold of Entropy", game.Text ("titleText"));
		Assert.Equal ("Find Another Traveler!", game.Text ("taskTitle"));
		// Neither this move nor the one 0.9 s after leaving the title changes the room, as the
		// assert that follows shows.
		game.Move ("w");
		game.Enter ("start");
		Assert.False (game.Shown ("titleScreen"));
		game.Run (0.9f);
		game.Move ("w");
		Assert.Equal ("Threshold of Entropy", game.Text ("titleText"));
		// About 0.9 + 0.15 = 1.05 s have now passed since "start", so this move is past the
		// one-second wait and reaches Courtly Gardens.
		game.Run (0.15f);
		game.Move ("w");
		Assert.Equal ("Courtly Gardens", game.Text ("titleText"));

		//The player, its input ending right after a move, still prints the room that the move leads to.
		AnonymousPipeServerStream pipe = new AnonymousPipeServerStream (PipeDirection.Out);
		// Program.Main's reader thread calls Console.ReadLine, so it now reads whatever the thread
		// below writes into the pipe.
		Console.SetIn (new StreamReader (new AnonymousPipeClientStream (PipeDirection.In, pipe.ClientSafePipeHandle)));
		StreamWriter typing = new StreamWriter (pipe) { AutoFlush = true };
		// The thread types "start", waits 1.5 s so the later key comes after the one-second wait,
		// then types "w". Disposing the writer closes the pipe, ReadLine gives null and the input
		// is marked complete. Main leaves its loop only once no coroutine runs and the settled
		// screen has been printed.
		new Thread (() => {
			typing.WriteLine ("start");
			Thread.Sleep (1500);
			typing.WriteLine ("w");
			typing.Dispose ();
		}).Start ();
		// Console.Out is swapped for a StringWriter so the printed lines can be searched, and is
		// restored after Main returns.
		TextWriter output = Console.Out;
		StringWriter printed = new StringWriter ();
		Console.SetOut (printed);
		Assert.Equal (0, Program.Main ());
		Console.SetOut (output);
		Assert.Contains ("Room: Courtly Gardens", printed.ToString ());
	}

	[Fact]
	public void WalkChangesRoomColourAndCompassAfterTheTransition () {
		Game game = new Game ();
		game.Enter ("w");
		// One frame after the key the title is unchanged; Settle then steps until world.updating
		// is false, by which time the new room shows.
		game.Step (1f / 60f);
		Assert.Equal ("Threshold of Entropy", game.Text ("titleText"));
		game.Settle ();
		Assert.Equal ("Courtly Gardens", game.Text ("titleText"));
		Assert.StartsWith ("The gravel crunches underfoot", game.Text ("roomText"));
		// Color is a struct compared field by field, so the floats must match exactly.
		Assert.Equal (new Color (195f / 255f, 210f / 255f, 240f / 255f), game.Get<Image> ("bgImage").color);
		List<Sprite> circles = game.List<Sprite> ("circleImages");
		// Only the first compass point, Mind, shows circle 1; Screen would print "Mind 1, Night 0,
		// Heart 0, Day 0".
		Assert.Equal (new[] { circles [1], circles [0], circles [0], circles [0] }, game.List<Image> ("compassPoints").Select (point => point.sprite));
		Assert.Equal (new[] { "Move" }, game.Sounds ());
	}

	[Fact]
	public void CompanionFollowsInItsRoomAndItsLineClosesAfterEightSeconds () {
		Game game = new Game ();
		// Index 2 is the Friend. While it shares your room, its follow token shows and its
		// direction token is hidden.
		game.Move ("saa");
		Assert.Equal ("Encore", game.Text ("titleText"));
		Assert.Equal ("The Friend", game.Text ("npcTitle"));
		Assert.Equal ("Hey, good to see you again, friend. How have you been?", game.Text ("npcText"));
		Assert.Contains ("Hi2", game.Sounds ());
		Assert.True (game.List<GameObject> ("charFollowTokens") [2].activeSelf);
		Assert.True (game.Shown ("companionTitle"));
		Assert.False (game.List<RectTransform> ("charDirnTokens") [2].gameObject.activeSelf);
		Assert.Same (game.List<Sprite> ("npcSprites") [2], game.List<Image> ("charFollowImages") [2].sprite);

		//The Lover, four rooms Nightwards and one Heartwards, is pointed at.
		game.Run (2f);
		RectTransform lover = game.List<RectTransform> ("charDirnTokens") [1];
		Assert.Equal (new Vector2 (242f, -60f), lover.anchoredPosition);
		// The stub's Quaternion keeps angles in [0, 360), so an arrow turned to −59° reads as
		// 301°.
		Assert.InRange (game.List<RectTransform> ("charArrowTransforms") [1].localRotation.eulerAngles.z, 300.5f, 301.5f);

		// About 7.5 s after the greeting it still shows; one second later it is gone, which puts
		// the close at about eight seconds.
		game.Run (5.5f);
		Assert.True (game.Shown ("npcObject"));
		game.Run (1f);
		Assert.False (game.Shown ("npcObject"));
	}

	[Fact]
	public void LeavingACompanionShowsItsPartingLine () {
		Game game = new Game ();
		game.Move ("saa");
		// Enter asserts that Type returns null, so "leave 2" has to be a shown button, which needs
		// charLeaveTokens [2] to be active.
		game.Enter ("leave 2");
		Assert.Equal ("Sure, fine, do your own thing. No problem.", game.Text ("npcText"));
		Assert.False (game.List<GameObject> ("charFollowTokens") [2].activeSelf);
		Assert.False (game.List<GameObject> ("charLeaveTokens") [2].activeSelf);
		Assert.True (game.List<RectTransform> ("charDirnTokens") [2].gameObject.activeSelf);
	}

	[Fact]
	public void TwoCompanionsLinkAndTeleportToEachOther () {
		Game game = new Game ();
		game.Opening ();
		Assert.Equal ("A Triangle!", game.Text ("taskTitle"));
		List<GameObject> teleports = game.List<GameObject> ("charTeleportTokens");
		Assert.Equal (new[] { false, false, true, true }, teleports.Select (token => token.activeSelf));
		// Only tokens 2 and 3 are active, so "teleport 1" is not a button and Type answers with
		// the list of what can be typed.
		Assert.NotNull (game.Type ("teleport 1"));

		game.Enter ("leave 3");
		game.Move ("d");
		Assert.Equal ("Sunrise", game.Text ("titleText"));
		game.Run (0.2f);
		// Teleport token 3 is still active after "leave 3", so the button remains available.
		game.Enter ("teleport 3");
		game.Settle ();
		Assert.Equal ("Rainforest", game.Text ("titleText"));
		Assert.Equal ("The Friend", game.Text ("npcTitle"));
		Assert.Equal ("But maybe they have a point, no? I mean, chances are they've been here before.", game.Text ("npcText"));
		Assert.Contains ("Teleport", game.Sounds ());
	}

	[Fact]
	public void TasksFollowEachOtherAndCompleteInTheirRoom () {
		Game game = new Game ();
		game.Opening ();
		game.Enter ("leave 2");
		game.Enter ("leave 3");
		game.Move ("d");
		// Leaving both companions and one move Nightwards completes the triangle task and hides
		// the task panel.
		Assert.Equal ("TaskComplete", game.Sounds ().Last ());
		Assert.False (game.Shown ("taskObject"));
		// Three more moves pass with no task; the fourth brings "Nightwards!" with 7 turns and the
		// TaskGet sound.
		game.Move ("dd");
		game.Move ("a");
		Assert.False (game.Shown ("taskObject"));
		game.Move ("d");
		Assert.Equal ("Nightwards!", game.Text ("taskTitle"));
		Assert.Equal ("7", game.Text ("taskTime"));
		Assert.Equal ("TaskGet", game.Sounds ().Last ());
		game.Move ("dd");
		Assert.Equal ("Utternight", game.Text ("titleText"));
		Assert.False (game.Shown ("taskObject"));
		Assert.Equal ("TaskComplete", game.Sounds ().Last ());
	}

	[Fact]
	public void EndShowsThePlayedLifeTasksTheJudgmentAndWhereYouSettle () {
		Game game = new Game ();
		// "end" is not offered before the final task, so Type returns the help text.
		Assert.NotNull (game.Type ("end"));
		game.PlayToFinalTask ();
		Assert.Equal ("Find Your Own Peace!", game.Text ("taskTitle"));
		game.Enter ("end");
		Assert.True (game.Shown ("endscreen"));
		string endText = game.Text ("endText");
		Assert.StartsWith ("Even the most restless of minds needs some peace eventually.", endText);
		// Indices 11 to 18 are the eight life tasks. Exactly three of their fail lines appear in
		// the end text, and no line from an unplayed one.
		List<Task> lifeTasks = game.Field<List<Task>> ("taskList").GetRange (11, 8);
		Assert.Equal (3, lifeTasks.Count (task => endText.Contains (task.endFail)));
		Assert.All (lifeTasks.Where (task => !task.played), task => Assert.DoesNotContain (task.endFail, endText));
		Assert.Contains ("You stumbled and struggled your way around", endText);
		Assert.EndsWith ("you finally settled and became a famous thespian, acclaimed throughout the Daywards lands for you capacity to mimic emotions and behaviours.", endText);
	}

	[Fact]
	public void RestartPutsWorldCharactersLinksAndTasksBack () {
		Game game = new Game ();
		game.PlayToFinalTask ();
		game.Enter ("end");
		game.Enter ("restart");
		Assert.False (game.Shown ("endscreen"));
		Assert.False (game.Shown ("endButton"));
		Assert.Equal ("Threshold of Entropy", game.Text ("titleText"));
		Assert.Equal ("Find Another Traveler!", game.Text ("taskTitle"));
		Assert.DoesNotContain (game.List<GameObject> ("charFollowTokens"), token => token.activeSelf);
		Assert.DoesNotContain (game.List<GameObject> ("charTeleportTokens"), token => token.activeSelf);
		List<Task> tasks = game.Field<List<Task>> ("taskList");
		Assert.DoesNotContain (tasks, task => task.success);
		// 13 = 7 experiments + 2 corners + 3 life tasks + the ending, the counts RuleTests checks;
		// restarting keeps which tasks were picked but clears every success.
		Assert.Equal (13, tasks.Count (task => task.played));

		//The Friend is back at its start, with no link left: it follows alone.
		game.Move ("saa");
		Assert.Equal ("Hey, good to see you again, friend. How have you been?", game.Text ("npcText"));
		Assert.DoesNotContain (game.List<GameObject> ("charTeleportTokens"), token => token.activeSelf);
		Assert.Equal ("Connect Your Fellow Travelers!", game.Text ("taskTitle"));
	}

	[Fact]
	public void QuitScreenStopsMovesUntilNoAndYesQuits () {
		Game game = new Game ();
		game.Enter ("quit");
		Assert.True (game.Shown ("quitScreen"));
		// Type still sets the axis for "w" while the quit screen shows, since keys are handled
		// before buttons; the world itself ignores the move.
		game.Move ("w");
		Assert.Equal ("Threshold of Entropy", game.Text ("titleText"));
		game.Enter ("no");
		game.Move ("w");
		Assert.Equal ("Courtly Gardens", game.Text ("titleText"));

		bool quit = false;
		Action onQuit = () => quit = true;
		// Application.quitting is a static event, also used by Program.Main, so the handler is
		// removed before the assert and does not outlive the test.
		Application.quitting += onQuit;
		game.Enter ("quit");
		game.Enter ("yes");
		Application.quitting -= onQuit;
		Assert.True (quit);
	}

	[Fact]
	public void SoundPlaysByNameAtMostOnceATenthOfASecondUnlessItIgnoresTheCooldown () {
		Game game = new Game ();
		AudioManager audio = game.audio;
		// TaskGet plays. Move, asked for in the same frame, is dropped. TaskFailed, with its third
		// argument true, plays anyway. Hi1, about 0.05 s later, is dropped. Bye1, about 0.15 s in,
		// plays.
		audio.PlaySound ("TaskGet");
		audio.PlaySound ("Move");
		audio.PlaySound ("TaskFailed", 1f, true);
		game.Run (0.05f);
		audio.PlaySound ("Hi1");
		game.Run (0.1f);
		audio.PlaySound ("Bye1");
		Assert.Equal (new[] { "TaskGet", "TaskFailed", "Bye1" }, game.Sounds ());
	}
}
