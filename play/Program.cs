// The console player, doing the Unity player's part: it builds the scene, runs Awake, then the frame loop in real time,
// takes each typed line as a key or a click, and prints what the screen shows and each sound as it plays.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program {
	public static int Main () {
		bool quit = false;
		Application.quitting += () => quit = true;
		BlockingCollection<string> typed = new BlockingCollection<string> ();
		// A background thread, so a ReadLine still waiting never holds the process open. End of
		// input completes the collection.
		new Thread (() => {
			string line;
			while ((line = Console.ReadLine ()) != null) {
				typed.Add (line);
			}
			typed.CompleteAdding ();
		}) { IsBackground = true }.Start ();

		GameScene game = new GameScene ();
		game.Awake ();
		List<string> shown = new List<string> ();
		// Starts as the empty shown list, so the first screen counts as a change.
		List<string> settling = shown;
		double settlingSince = 0;
		Stopwatch clock = Stopwatch.StartNew ();
		double lastFrame = 0;
		while (!quit) {
			// At most one typed line per frame.
			if (typed.TryTake (out string line)) {
				string answer = game.Type (line);
				if (answer != null) {
					Console.WriteLine (answer);
				}
			}
			// About 60 frames a second, each stepped by the real time since the last.
			Thread.Sleep (16);
			double now = clock.Elapsed.TotalSeconds;
			game.Step ((float)(now - lastFrame));
			lastFrame = now;
			foreach (AudioSource source in game.audioSources) {
				foreach (AudioClip clip in source.played) {
					Console.WriteLine ("Sound: " + clip.name);
				}
				source.played.Clear ();
			}
			//The screen is printed once what it shows has stayed the same for a moment: what changed, and what has gone.
			List<string> screen = game.Screen ();
			if (!screen.SequenceEqual (settling)) {
				settling = screen;
				settlingSince = now;
			} else if (now - settlingSince >= 0.2 && !screen.SequenceEqual (shown)) {
				// A part gone from the screen is named once. Lines still shown unchanged are not
				// printed again.
				foreach (string part in shown.Select (Part).Except (screen.Select (Part))) {
					Console.WriteLine (part + ": (gone)");
				}
				foreach (string shownLine in screen.Except (shown)) {
					Console.WriteLine (shownLine);
				}
				Console.WriteLine ();
				shown = screen;
			}
			//Once the input has ended, the player ends when no coroutine is left to change the screen, and it has printed it.
			if (typed.IsCompleted && !game.Running () && screen.SequenceEqual (shown)) {
				break;
			}
		}
		return 0;
	}

	static string Part (string line) {
		return line.Split (':') [0];
	}
}
