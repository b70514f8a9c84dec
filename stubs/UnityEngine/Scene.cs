// A stand-in for the Unity engine: the scene's objects, and the frame loop that Unity's player runs over them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Scene {
		readonly List<GameObject> objects = new List<GameObject> ();

		public GameObject Add (string name) {
			GameObject gameObject = new GameObject (name);
			objects.Add (gameObject);
			return gameObject;
		}

		//Awake once on every behaviour, in the order they were added.
		public void Awake () {
			foreach (MonoBehaviour behaviour in Behaviours ()) {
				Send (behaviour, "Awake");
			}
		}

		//One frame that took deltaTime seconds: Update on every behaviour, then the coroutines whose wait is over.
		public void Step (float deltaTime) {
			List<MonoBehaviour> behaviours = Behaviours ();
			List<Coroutine> waiting = behaviours.SelectMany (behaviour => behaviour.Waiting (deltaTime)).ToList ();
			foreach (MonoBehaviour behaviour in behaviours) {
				Send (behaviour, "Update");
			}
			foreach (Coroutine coroutine in waiting) {
				coroutine.Resume ();
			}
		}

		//Whether a coroutine has yet to finish.
		public bool Running () {
			return Behaviours ().Any (behaviour => behaviour.coroutines.Exists (coroutine => !coroutine.over));
		}

		List<MonoBehaviour> Behaviours () {
			return objects.SelectMany (gameObject => gameObject.GetComponents<MonoBehaviour> ()).ToList ();
		}

		static void Send (MonoBehaviour behaviour, string message) {
			MethodInfo method = behaviour.GetType ().GetMethod (message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
			method?.Invoke (behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
		}
	}
}
