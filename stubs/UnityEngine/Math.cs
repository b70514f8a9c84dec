// A stand-in for the Unity engine: vectors, rotations about z, colours, Mathf and Random.
namespace UnityEngine {
	public struct Vector2 {
		public float x, y;

		public Vector2 (float x, float y) {
			this.x = x;
			this.y = y;
		}
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3 (float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 operator + (Vector3 a, Vector3 b) {
			return new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z);
		}
	}

	//Only rotations about z are made here, so a rotation is kept as its Euler angles, each in [0, 360).
	public struct Quaternion {
		public Vector3 eulerAngles { get; private set; }

		public static Quaternion Euler (float x, float y, float z) {
			return new Quaternion { eulerAngles = new Vector3 (Degrees (x), Degrees (y), Degrees (z)) };
		}

		static float Degrees (float angle) {
			return ((angle % 360f) + 360f) % 360f;
		}
	}

	public struct Color {
		public float r, g, b, a;

		public Color (float r, float g, float b) {
			this.r = r;
			this.g = g;
			this.b = b;
			a = 1f;
		}
	}

	public static class Mathf {
		public const float Rad2Deg = (float)(180.0 / System.Math.PI);

		public static int Clamp (int value, int min, int max) {
			return System.Math.Clamp (value, min, max);
		}

		public static int Max (int a, int b) {
			return System.Math.Max (a, b);
		}

		public static int Min (int a, int b) {
			return System.Math.Min (a, b);
		}

		public static int Abs (int value) {
			return System.Math.Abs (value);
		}

		public static float Atan2 (float y, float x) {
			return System.MathF.Atan2 (y, x);
		}

		public static float Sin (float f) {
			return System.MathF.Sin (f);
		}

		public static float Cos (float f) {
			return System.MathF.Cos (f);
		}

		public static float Lerp (float a, float b, float t) {
			return a + (b - a) * System.Math.Clamp (t, 0f, 1f);
		}
	}

	public static class Random {
		static readonly System.Random random = new System.Random ();

		//An int from minInclusive up to maxExclusive, the upper bound left out.
		public static int Range (int minInclusive, int maxExclusive) {
			return random.Next (minInclusive, maxExclusive);
		}
	}
}
