// Plays the game as the console player does, through its scene code, with a fixed frame step.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

//Input's axes and AudioManager.audioManager are shared by every scene.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

class Game {
	const float frame = 1f / 60f;
	public readonly GameScene scene = new GameScene ();

	public Game (bool started = true) {
		scene.Awake ();
		if (started) {
			Type ("start");
			Run (1f);
		}
	}

	public void Run (float seconds) {
		for (float t = 0; t < seconds; t += frame) {
			scene.Step (frame);
		}
	}

	public void Type (string line) {
		Assert.Null (scene.Type (line));
	}

	//Each key held for a frame, then the frames until its move is over.
	public void Move (string keys) {
		foreach (char key in keys) {
			Type (key.ToString ());
			Settle ();
		}
	}

	public void Settle () {
		scene.Step (frame);
		while (scene.world.updating) {
			scene.Step (frame);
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

	public string Text (string fieldName) {
		return scene.Get<Text> (fieldName).text;
	}

	public bool Shown (string fieldName) {
		return scene.Get<GameObject> (fieldName).activeSelf;
	}

	public List<string> Sounds () {
		return scene.audioSources [0].played.Select (clip => clip.name).ToList ();
	}

	public T Field<T> (string fieldName) {
		return (T)typeof (WorldManager).GetField (fieldName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue (scene.world);
	}

	public void SetField (string fieldName, object value) {
		typeof (WorldManager).GetField (fieldName, BindingFlags.Instance | BindingFlags.NonPublic).SetValue (scene.world, value);
	}
}
