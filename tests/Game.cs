// Plays the game as the console player does, through its scene code, with a fixed frame step.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

//Input's axes and AudioManager.audioManager are shared by every scene.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

class Game : GameScene {
	/// <summary>
	/// Run(s) steps about s × 60 frames.
	/// </summary>
	const float frame = 1f / 60f;

	public Game (bool started = true) {
		Awake ();
		if (started) {
			Enter ("start");
			// One second after start, when moves are first taken.
			Run (1f);
		}
	}

	public void Run (float seconds) {
		for (float t = 0; t < seconds; t += frame) {
			Step (frame);
		}
	}

	//A line that the player takes.
	public void Enter (string line) {
		// Null means the line was a key or a shown button.
		Assert.Null (Type (line));
	}

	//Each key held for a frame, then the frames until its move is over.
	public void Move (string keys) {
		foreach (char key in keys) {
			Enter (key.ToString ());
			Settle ();
		}
	}

	public void Settle () {
		Step (frame);
		// Frames go on until WorldManager reports the move done.
		while (world.updating) {
			Step (frame);
		}
	}

	//Friend at Encore, Friend left Mindwards, Parent, then both together: linked, with the triangle task shown.
	public void Opening () {
		Move ("saawwdsa");
	}

	//Back and forth until the final task shows the end button.
	public void PlayToFinalTask () {
		Opening ();
		for (int i = 0; i < 200 && !Shown ("endButton"); i++) {
			Move (i % 2 == 0 ? "w" : "s");
		}
	}

	public List<string> Sounds () {
		return audioSources [0].played.Select (clip => clip.name).ToList ();
	}

	public void SetField (string fieldName, object value) {
		typeof (WorldManager).GetField (fieldName, BindingFlags.Instance | BindingFlags.NonPublic).SetValue (world, value);
	}
}
