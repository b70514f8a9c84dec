/*
 * Holds one timed task's texts and flags. The constructor sets only the trigger time and an
 * optional time limit, which defaults to 0.
 */
using UnityEngine;

public class Task {
	public string title;
	public string taskText;
	public string endFail;
	public string endWin;
	public int timer;
	public int timeGap;
	public bool success;
	public bool played;
	public bool friend;
	public bool link;
	public bool any;
	public bool ending;
	public int horzReq = -1;
	public int vertReq = -1;

	public Task (int triggerTime, int timeLimit = 0)
	{
		timeGap = triggerTime;
		timer = timeLimit;
	}
}
