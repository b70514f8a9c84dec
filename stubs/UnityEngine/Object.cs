// A stand-in for the Unity engine: objects, components, and behaviours with their coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public string name;
	}

	[AttributeUsage (AttributeTargets.Field)]
	public sealed class SerializeField : Attribute {
	}

	public class GameObject : Object {
		readonly List<Component> components = new List<Component> ();

		public bool activeSelf { get; private set; } = true;

		public GameObject (string name) {
			this.name = name;
		}

		/// <summary>
		/// Only the flag changes here; in Unity, deactivating an object also hides its children and
		/// stops the coroutines of its behaviours.
		/// </summary>
		public void SetActive (bool value) {
			activeSelf = value;
		}

		public T AddComponent<T> () where T : Component {
			return (T)AddComponent (typeof (T));
		}

		/// <summary>
		/// Awake is not called here, unlike Unity, which calls it at once on a behaviour added to
		/// an active object; Scene.Awake sends it later.
		/// </summary>
		public Component AddComponent (Type componentType) {
			Component component = (Component)Activator.CreateInstance (componentType);
			component.gameObject = this;
			components.Add (component);
			return component;
		}

		public T[] GetComponents<T> () {
			return components.OfType<T> ().ToArray ();
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }

		public T[] GetComponents<T> () {
			return gameObject.GetComponents<T> ();
		}
	}

	public class MonoBehaviour : Component {
		internal readonly List<Coroutine> coroutines = new List<Coroutine> ();

		public Coroutine StartCoroutine (IEnumerator routine) {
			return Start (routine, null);
		}

		public Coroutine StartCoroutine (string methodName) {
			MethodInfo method = GetType ().GetMethod (methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			return Start ((IEnumerator)method.Invoke (this, null), methodName);
		}

		public void StopCoroutine (string methodName) {
			foreach (Coroutine coroutine in coroutines) {
				if (coroutine.methodName == methodName) {
					coroutine.over = true;
				}
			}
		}

		public void StopAllCoroutines () {
			foreach (Coroutine coroutine in coroutines) {
				coroutine.over = true;
			}
		}

		Coroutine Start (IEnumerator routine, string methodName) {
			Coroutine coroutine = new Coroutine (routine, methodName);
			coroutines.Add (coroutine);
			coroutine.Resume ();
			return coroutine;
		}

		//The coroutines still waiting at the start of a frame, their waits shortened by the time that passed.
		internal List<Coroutine> Waiting (double deltaTime) {
			coroutines.RemoveAll (coroutine => coroutine.over);
			foreach (Coroutine coroutine in coroutines) {
				coroutine.wait -= deltaTime;
			}
			return new List<Coroutine> (coroutines);
		}
	}

	public class Coroutine {
		readonly IEnumerator routine;
		internal readonly string methodName;
		internal double wait;
		internal bool over;

		internal Coroutine (IEnumerator routine, string methodName) {
			this.routine = routine;
			this.methodName = methodName;
		}

		//Runs the routine, once its wait is over, up to its next yield: null waits for the next frame, WaitForSeconds for its time.
		internal void Resume () {
			if (over || wait > 1e-6) {
				return;
			}
			if (!routine.MoveNext ()) {
				over = true;
				return;
			}
			WaitForSeconds waitForSeconds = routine.Current as WaitForSeconds;
			wait = waitForSeconds == null ? 0 : waitForSeconds.seconds;
		}
	}

	public class WaitForSeconds {
		internal readonly float seconds;

		public WaitForSeconds (float seconds) {
			this.seconds = seconds;
		}
	}
}
