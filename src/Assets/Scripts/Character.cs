/*
 * Holds one character's data: a starting location, min/max X and Y bounds, UI objects for its
 * follow token and direction arrow, and its dialogue and sound strings. The constructor fills in
 * these values and leaves currentLocation and the text fields at their defaults.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class Character
{
		public string title;
		public int startingLocation;
		public int currentLocation;
		public int minX, maxX, minY, maxY;
		public bool following;
		public GameObject followToken;
		public Image dirnImage;
		public RectTransform dirnToken;
		public RectTransform arrowTrans;
		public string pickupText;
		public string partingText;
		public string partingTextX;
		public string partingTextY;
		public string byeSound;
		public string hiSound;
		public int turnsToStart = 8;
		public List<string> teleportText = new List<string>();
		public List<bool> teleportTargets = new List<bool>();

		public Character (int start, int X1, int X2, int Y1, int Y2, GameObject follow, RectTransform dirn, RectTransform dirnArrow, Image dirnImg)
		{
				startingLocation = start;
				minX = X1;
				maxX = X2;
				minY = Y1;
				maxY = Y2;
				// Gives indices 0 to 3 each a false flag, while teleportText gets no matching
				// entries.
				for (int x = 0; x < 4; x++) {
						teleportTargets.Add (false);
				}
				dirnToken = dirn;
				followToken = follow;
				arrowTrans = dirnArrow;
				dirnImage = dirnImg;
		}
}
