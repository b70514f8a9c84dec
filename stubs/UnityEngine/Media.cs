// A stand-in for the Unity engine: UI transforms, sprites, animators and sound. The art and the sound are missing,
// so sprites and clips are blank and named, an animator's clip is a plain length, and sound is kept, not heard.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class RectTransform : Component {
		public Vector2 anchoredPosition;
		public Quaternion localRotation;

		public void Rotate (Vector3 eulers) {
			Vector3 angles = localRotation.eulerAngles + eulers;
			localRotation = Quaternion.Euler (angles.x, angles.y, angles.z);
		}
	}

	public class Sprite : Object {
	}

	public class AudioClip : Object {
	}

	public class Animator : Component {
		//The length of the clip that a trigger plays, which the scene may set.
		public float clipLength = 0.3f;

		public void SetTrigger (string name) {
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo (int layerIndex) {
			return new AnimatorStateInfo { length = clipLength };
		}
	}

	public struct AnimatorStateInfo {
		public float length;
	}

	public class AudioSource : Component {
		public AudioClip clip;
		//There is no sound device: each clip played is kept here, for the host to show.
		public readonly List<AudioClip> played = new List<AudioClip> ();

		public bool isPlaying { get; private set; }

		public void PlayOneShot (AudioClip clip, float volumeScale) {
			played.Add (clip);
		}

		public void Play () {
			isPlaying = true;
			played.Add (clip);
		}

		public void Stop () {
			isPlaying = false;
		}
	}

	public static class Input {
		static readonly Dictionary<string, float> axes = new Dictionary<string, float> ();

		public static float GetAxis (string axisName) {
			return axes.TryGetValue (axisName, out float value) ? value : 0f;
		}

		//What the keys give the named axis, as the host feeds it in.
		public static void SetAxis (string axisName, float value) {
			axes [axisName] = value;
		}
	}

	public static class Application {
		public static event Action quitting;

		public static void Quit () {
			quitting?.Invoke ();
		}
	}
}

namespace UnityEngine.UI {
	public class Text : Component {
		public string text;
	}

	public class Image : Component {
		public Sprite sprite;
		public Color color;
	}
}

namespace UnityEngine.Audio {
	public class AudioMixer : Object {
	}
}
