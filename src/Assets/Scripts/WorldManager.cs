/*
 * Runs a small exploration game on a 7 by 7 grid of rooms. Movement keys or a teleport change the
 * player's grid position, and the DoUpdate coroutine then plays a transition and moves or parks
 * the four companion characters. It also refreshes the compass, room text and background colour,
 * shows any queued character line and checks the active task. PickTasks marks which entries of a
 * fixed task list this run plays, and CheckTaskComplete, CheckNextTask, StartTask, CompleteTask
 * and FailTask hand the currentTask index and the currentTimer move counter between them. The
 * `updating` flag lets only one transition run at a time, and the end screen scores the played
 * tasks and picks a closing clause from the final position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WorldManager : MonoBehaviour {
	/// <summary>
	/// Player position. vertVar is the row, which the room lists and tasks treat as 0 Heartwards up
	/// to 6 Mindwards, and horzVar is the column, 0 Daywards up to 6 Nightwards. Both start at 3,
	/// the centre, and the room index is vertVar * horzMax + horzVar, so the start (3, 3) is room
	/// 24.
	/// </summary>
	int vertVar = 3;
	int horzVar = 3;
	/// <summary>
	/// Grid size. Moves clamp positions to 0..6, and a packed location unpacks as row = loc /
	/// horzMax and column = loc % horzMax.
	/// </summary>
	int vertMax = 7;
	int horzMax = 7;
	/// <summary>
	/// Centre coordinate, used to measure how many steps past the middle the player stands, for the
	/// compass and the background colour.
	/// </summary>
	int centreShift = 3;

	//Characters
	List<Character> characterList = new List<Character>();
	/// <summary>
	/// npcSprites and the directional token lists below are read at a character's index in
	/// characterList (0 The Nemesis, 1 The Lover, 2 The Friend, 3 The Parent), so their inspector
	/// order must match that creation order.
	/// </summary>
	[SerializeField]
	List<Sprite> npcSprites;
	[SerializeField]
	Image npcImage;
	[SerializeField]
	GameObject npcObject;
	[SerializeField]
	Text npcText;
	[SerializeField]
	Text npcTitle;

	//Rooms
	List<string> roomStringList = new List<string>();
	/// <summary>
	/// Both room lists hold 49 entries in row-major order: row 0 first, and column 0 first within
	/// each row. Titles and texts are added in pairs so index i of one matches index i of the
	/// other.
	/// </summary>
	List<string> roomTitleList = new List<string>();

	[SerializeField]
	Text roomText;
	[SerializeField]
	Text titleText;

	/// <summary>
	/// While true, CheckForInput ignores movement; LeaveTitle clears it one second after hiding the
	/// title screen.
	/// </summary>
	[SerializeField]
	bool title = true;

	[SerializeField]
	GameObject quitScreen;
	/// <summary>
	/// Set while the quit panel is open, and blocks movement input the same way as title and
	/// ending.
	/// </summary>
	bool quitting;
	
	//Directional characters
	[SerializeField]
	List<RectTransform> charDirnTokens;
	[SerializeField]
	List<GameObject> charFollowTokens;
	/// <summary>
	/// charTeleportTokens[i] stands for character i as a teleport destination; it is shown while
	/// some follower has character i among its teleportTargets.
	/// </summary>
	[SerializeField]
	List<GameObject> charTeleportTokens;
	[SerializeField]
	List<GameObject> charLeaveTokens;
	[SerializeField]
	List<RectTransform> charArrowTransforms;
	[SerializeField]
	List<Image> charFollowImages;

	//Tasks
	[SerializeField]
	GameObject titleScreen;
	/// <summary>
	/// Indices 0-6 hold the tutorial and single-edge tasks that are always played, 7-10 the corner
	/// tasks, 11-18 the life tasks with end texts, and 19 the closing task. PickTasks,
	/// SetupEndscreen and endTextStart depend on these ranges.
	/// </summary>
	List<Task> taskList = new List<Task>();
	[SerializeField]
	GameObject taskObject;
	[SerializeField]
	Text taskText;
	[SerializeField]
	Animator taskAnimator;
	[SerializeField]
	Text taskTime;
	[SerializeField]
	Text taskTitle;
	/// <summary>
	/// Number of moves a character that is not following may spend away from the player before
	/// ReturnToStart sends it back to its starting room. turnsToStart is reset to this on every
	/// follow change.
	/// </summary>
	int maxToStart = 8;
	/// <summary>
	/// currentTask indexes taskList. currentTimer counts moves since the last task started or
	/// ended; StartTask, CompleteTask and FailTask zero it.
	/// </summary>
	int currentTask;
	int currentTimer;
	/// <summary>
	/// doingTask is true while a task is on screen; timing is true only when that task has a
	/// positive timer.
	/// </summary>
	bool doingTask;
	bool timing;
	/// <summary>
	/// Set during UpdateCharacters by CharFollow and PostCharacterSetup, read by CheckTaskComplete
	/// in the same move, then cleared, so they only count for the move in which they happen.
	/// </summary>
	bool madeFriend;
	bool madeLink;

	/// <summary>
	/// -1 means no teleport is pending. Otherwise they hold the follower left behind and the
	/// destination character, used to pick that follower's teleportText; DoUpdate resets both at
	/// its end.
	/// </summary>
	int teleportingFrom = -1;
	int teleportingTo = -1;

	//Dirn-ness reporting
	[SerializeField]
	List<Sprite> circleImages;
	[SerializeField]
	List<Image> compassPoints;

	/// <summary>
	/// True from the start of a move or teleport until DoUpdate finishes; ScreenRefresh and
	/// TeleportToChar do nothing while it is set.
	/// </summary>
	public bool updating;

	[SerializeField]
	Animator npcTextAnimator;

	/// <summary>
	/// Line queued by TriggerNPCText while characters update and shown by DoNPCText after the
	/// transition. Each trigger overwrites the last, so only the final one queued in a move is
	/// shown.
	/// </summary>
	string npcTextString = string.Empty;
	int npcTextIndex;
	/// <summary>
	/// Chooses the character's hi sound (true, on pickup) or bye sound (false) when DoNPCText shows
	/// a line.
	/// </summary>
	bool npcHi;

	//Animation
	float posRadius = 250f;
	/// <summary>
	/// tokenSpeed is the lerp step per frame, so a direction token glides for about 50 frames (1 /
	/// 0.02). colorInc is how far each colour channel, on a 0-255 scale, drops per grid step in
	/// ChangeBGColor.
	/// </summary>
	float tokenSpeed = 0.02f;
	float colorInc = 15f;

	[SerializeField]
	GameObject companionTitle;
	[SerializeField]
	Image bgImage;

	[SerializeField]
	List<Sprite> dirnSprites;
	[SerializeField]
	Image transitionImage;
	[SerializeField]
	Animator transitionAnimator;

	//Ending
	List<string> judgmentTextList = new List<string>();
	/// <summary>
	/// judgmentTextList holds five verdicts chosen by the success count. settleTextList holds nine
	/// clauses, one per 3 by 3 region of the final position, each appended after the word
	/// "settled".
	/// </summary>
	List<string> settleTextList = new List<string>();
	[SerializeField]
	GameObject endscreen;
	[SerializeField]
    GameObject endButton;
	[SerializeField]
	Text endText;
	bool ending;
	/// <summary>
	/// First taskList index whose end text is listed on the end screen; tasks before it only add to
	/// the success count.
	/// </summary>
	int endTextStart = 11;

	/// <summary>
	/// RestartGame puts this back on every direction token; CharFollow replaces it with the
	/// character's own sprite once it follows.
	/// </summary>
	[SerializeField]
	Sprite ambiguousPortrait;

	/// <summary>
	/// Order matters: panels are hidden first, room strings must exist before UpdateText reads
	/// them, characters need the token lists, and InitialiseTasks ends with StartTask showing the
	/// task panel that InitialiseObjects has just hidden.
	/// </summary>
	void Awake () {
		InitialiseObjects ();
		InitialiseRoomStrings();
		InitialiseCharacters();
		InitialiseTasks();
		InitialiseEnding();
		ChangeBGColor();
	}

	/// <summary>
	/// Shared by Awake and RestartGame: shows only the title screen and hides the NPC, task, end,
	/// companion and quit panels.
	/// </summary>
	void InitialiseObjects(){
		npcObject.SetActive(false);
		taskObject.SetActive(false);
		titleScreen.SetActive(true);
		endscreen.SetActive(false);
		companionTitle.SetActive(false);
		quitScreen.SetActive(false);
	}

	public void DoQuitScreen(){
		quitScreen.SetActive(true);
		quitting = true;
	}

	public void UndoQuitScreen(){
		quitting = false;
		quitScreen.SetActive(false);
	}

	//These strings are rendered to look like they are coming from all quadrants, with those on the Mind side more coldly literal, and those of the Heart side more emotional and metaphorical.
	void InitialiseRoomStrings(){
		// The first seven pairs form row 0 (vertVar 0), from column 0 to column 6.
		roomTitleList.Add("Heart-Day Edgelands");
		roomStringList.Add("Nobody returns from the fleshy angle that borders with pure sensation.");

		roomTitleList.Add("Heartwards Borderlands");
		roomStringList.Add("A fiercely unpatrolled zone where your pulse keeps tabs on your lovers.");

		roomTitleList.Add("Heartwards Bogs");
		roomStringList.Add("Here be sobs.");

		roomTitleList.Add("Utterheart");
		roomStringList.Add("Where feeling can't feel itself any more.");

		roomTitleList.Add("Far to Heartwards");
		roomStringList.Add("Feeling's first grave.");

		roomTitleList.Add("Heartwards Swamps");
		roomStringList.Add("Impassable, feeling-clogged hearts all the way to nowhere.");

		roomTitleList.Add("Heart-Night Edgelands");
		roomStringList.Add("...For in that lonesome dream what sleep may come?");

		roomTitleList.Add("Daywards Dateline");
		roomStringList.Add("Extroversion and intuition toasting over an imaginary deal.");

		roomTitleList.Add("Kalendas");
		roomStringList.Add("There is a sudden cloudburst of salty blossoms over the maze of terraces. It catches your party in the middle of an intense exchange, bodies writhing under a white and pink deluge. A salty breeze blows it into the glimmering sea.");

		roomTitleList.Add("Cana");
		roomStringList.Add("The wedding has been going on for so long you can't seem to remember who's getting married. The brides don't know and the grooms have left, so you all decide to float down the river, arms linked, laughing at every winefall.");

		roomTitleList.Add("Broken Walls");
		roomStringList.Add("There are three walls, and on the other one there is a crack through which you can see three people toiling away at their computers. Nothing to see here, please move on.");

		roomTitleList.Add("Serenissima");
		roomStringList.Add("A masked multitude promenades through the silent alleys, whispering their nightly poetry along each canal and every vine-covered bridge. The darkness carries a faint perfume of incense and secrets. You breathe it deeply, feeling its wintry tendrils tickle your bronchia. All is well.");

		roomTitleList.Add("Nightweave");
		roomStringList.Add("Stitching together each stolen hour you have knitted yourself a clandestine calendar. It contains only nights and wastes no wool on dawns. ");

		roomTitleList.Add("Nightwards Maelstrom");
		roomStringList.Add("The obsidian womb of sentience.");

		roomTitleList.Add("Daywards Ocean");
		roomStringList.Add("Wide pregnant sails in the photon breeze.");

		roomTitleList.Add("Encore");
		roomStringList.Add("As you lay dead in an open coffin the multitude puts on an impressive fusillade of sour grapes. You can't help but laugh like a madman, and thus lose the bet. You can't wait to do it all over again.");

		roomTitleList.Add("Dog Days");
		roomStringList.Add("This is one of three olive groves where blood has never been shed. Its shade is as dusty as it is welcome. You wipe off sweat and expectations. The trees sing with guitar voices, their oil-shined backs turned mockingly to the brains, as if mooning the Mindwards horizon.");

		roomTitleList.Add("Labyrinth");
		roomStringList.Add("There are still some extant walls and a trail of petrified bullshit. You twinelessly follow its twisting entrails as they snake their way Heartwards.");

		roomTitleList.Add("Gourmand");
		roomStringList.Add("At this inn the specialty is tear soup. It is a deep red umami, meaty with well-aged sorrow – not overdone as in sonnets, but exquisitely balanced with a fruity giggle. It puts you in the mood for love.");

		roomTitleList.Add("Quasi-stellar");
		roomStringList.Add("Swinging from the outstretched arm of a nebula, you slide over the swirling spiral of the galaxy, head-butting stars. Each makes a tiny cristalline noise. There is nobody to clap in time, but it's fine.");

		roomTitleList.Add("Nightwards Sea");
		roomStringList.Add("The ferryman is also you.");

		roomTitleList.Add("Utterday");
		roomStringList.Add("The brighter the start the brighter the star.");

		roomTitleList.Add("Rainforest");
		roomStringList.Add("The library is a rainforest, surely, but also a disco. You find yourself screaming ecstatically in an unknown language, chorused by each book and every bark that was a book before. Exhilarating.");

		roomTitleList.Add("Sunrise");
		roomStringList.Add("Dawns break across the horizon, rosy fingers poking through the cracks in the sky. Towards Dayside, a laughing breeze pulls at your hair and tickles you ears.");

		roomTitleList.Add("Threshold of Entropy");
		roomStringList.Add("For each mountain a valley, for each uttered word and each human deed another perfectly measured counterbalance. The scales of reality stand still, forever wanting and sated, stuck and sensitive, awaiting the drop of a feather to swing.");

		roomTitleList.Add("Architecture of Koans");
		roomStringList.Add("An old man asks you an impossible question that matches your answer. He kneads them both into a pulsating paste that sprouts arches and columns in all directions in an orgy of architectural promiscuity. You walk the winding alleys where replies breed requests.");

		roomTitleList.Add("Solitude");
		roomStringList.Add("Few have been this far towards Nightside, and all of them are you. The other yous are quite friendly, and you sit down for tea and confidences, hands touching and cups clinking in the dark. There is little to learn from listening further to oneself, so you and all the others enjoy the shared silence.");

		roomTitleList.Add("Utternight");
		roomStringList.Add("The darker the night the darker the night.");

		roomTitleList.Add("Daywards Sea");
		roomStringList.Add("Stare not too much into it, lest it becomes you.");

		roomTitleList.Add("Junktown");
		roomStringList.Add("Words have no more use for you, so you dump them on the kerbside. They soak in the rain and breathe in the gale. Over time, the village of your ancestors will sprout here.");

		roomTitleList.Add("Mountain Pass");
		roomStringList.Add("A steely wind brushes the rocky snowcaps. You pause for a sip of butter tea and think of flying. Mind and Day cling to their invisible borders in the air, fingers clasped tightly, a mineral marriage.");

		roomTitleList.Add("Courtly Gardens");
		roomStringList.Add("The gravel crunches underfoot, strechtes Mindwards in a rigidly geometric pattern of indulgent flowerbeds and severe platoons of cypresses. A blur of powdered wigs and silk stockings fails to dazzle you.");

		roomTitleList.Add("Vespertinisation");
		roomStringList.Add("In the afternoon we come into a land where land becomes afternoons. You observe the little curling tips of the earth: instead of curving downwards as they should, they bend Nightwards and dissolve into an inky breeze. You hasten your pace, lest you get caught in the encroaching nocturnity.");

		roomTitleList.Add("Escher");
		roomStringList.Add("The flight of stairs keeps spiralling downwards no matter which way you spin it. Each step is a hypothesis, chalked on the inside wall of your veins.");

		roomTitleList.Add("Nightwards Ocean");
		roomStringList.Add("Ithaca gave up on us a long time ago.");

		roomTitleList.Add("Daywards Fjords");
		roomStringList.Add("Nobody sails alone.");

		roomTitleList.Add("Hivemind");
		roomStringList.Add("Intelligence and volition sizzles and arcs around you, each fingertip a trembling synapse, locked in a ballet of logic gates. Your toes curl parabolically.");

		roomTitleList.Add("Zen Gardens");
		roomStringList.Add("Your pupils are welcome, as long as they add just the right amount of chaos to the scenery. In every disturbed sand swirl you read the ripples of time passing through matter.");

		roomTitleList.Add("Solar Terminator");
		roomStringList.Add("You stand on the border beween hemispheres, one eye blinded by the light, the other one shrouded in blackness. Still, still, fixed in place by will alone, one tear frozen, one boiling away.");

		roomTitleList.Add("Icewrecked");
		roomStringList.Add("And these wastes remind you so of your childhood, you dictate as your close your eyes. Clear, pure, sterile. But inside each hill you have written a vengeance of sapphire.");

		roomTitleList.Add("Vectors");
		roomStringList.Add("Each of the vertices in your face has a different idea, every plane of your mesh holds a mathematical opinion. There is no equation in your mind that you do not command with a tungsten fist. Entropy retreats, beaten into inexistence. Peace whispers in logarithms.");

		roomTitleList.Add("Nightwards Cliffs");
		roomStringList.Add("The rock and the foam belong to Night, the sea and its fractals are Mind's.");

		roomTitleList.Add("Mind-Day Edgelands");
		roomStringList.Add("A corner of white-hot light at the end of the world.");

		roomTitleList.Add("Mindwards Permafrost");
		roomStringList.Add("Not a single subjective lichen survives here.");

		roomTitleList.Add("Mindwards Mark");
		roomStringList.Add("Nobody unversed in geometry shall enter.");

		roomTitleList.Add("Uttermind");
		roomStringList.Add("Where reason goes to unreasonable extremes.");

		roomTitleList.Add("Far to Mindwards");
		roomStringList.Add("Logic's last cradle.");

		roomTitleList.Add("Mindwards Borderlands");
		roomStringList.Add("The knife-edge where the self and her arguments stare each other down.");

		roomTitleList.Add("Mind-Night Edgelands");
		roomStringList.Add("A sliver of blackless blackness forever stretching towards pure reason.");

		// Fills the room title and text for the starting position, which needs all 49 entries to
		// be present.
		UpdateText();
	}

	void InitialiseCharacters(){
		//Illegitimate Child

		int charIndex = 0;
		// The nemesis is created with charIndex 0, so it reads entry 0 of each per-character token
		// list, and each later character takes the next index.
		Character nemesis = new Character(40, 3, 0, 3, 0, charFollowTokens[charIndex], charDirnTokens[charIndex], charArrowTransforms[charIndex], charFollowImages[charIndex]);
		nemesis.title = "The Nemesis";
		nemesis.pickupText = "You knew this was inevitable, as with all of your other mistakes.";
		nemesis.partingText = "Do all the pathetic soul-searching you want. You still can't shake me.";
		nemesis.partingTextX = "Yes, go hide in the crowd, get lost among the herd. I shall await here.";
		nemesis.partingTextY = "Please, can we dispense with all that cheap sentimentality? I'm off.";
		// teleportText is indexed by destination character. The entry at a character's own index
		// is empty, since PostCharacterSetup never links a character to itself.
		nemesis.teleportText.Add(string.Empty);
		nemesis.teleportText.Add("You are alone and always will be. Alone in love, alone in hate, what's the difference?");
		nemesis.teleportText.Add("Please, go bother one of your emo party animal friends, will you?");
		nemesis.teleportText.Add("Like parent like child, generation after generation of accomplishing nothing.");
		nemesis.hiSound = "Hi4";
		nemesis.byeSound = "Bye4";
		characterList.Add(nemesis);

		//Lowercase Lover

		charIndex ++;
		Character lover = new Character(12, 3, 0, 0, 3, charFollowTokens[charIndex], charDirnTokens[charIndex], charArrowTransforms[charIndex], charFollowImages[charIndex]);
		lover.title = "The Lover";
		lover.pickupText = "Did you miss me, love?";
		lover.partingText = "I should have seen it coming. I hope we can still be friends...";
		lover.partingTextX = "I thought we were going to be alone. Well, go on then, don't be late.";
		lover.partingTextY = "Why is it so hard to talk about feelings with you?";
		lover.teleportText.Add("This is not who you are, love. I hate it when you act that way.");
		lover.teleportText.Add(string.Empty);
		lover.teleportText.Add("I never had a problem introducing you to my friends.");
		lover.teleportText.Add("You know, you remind me of your parents with that attitude of yours...");
		lover.hiSound = "Hi1";
		lover.byeSound = "Bye1";
		characterList.Add(lover);

		//The Friendly Partner

		charIndex ++;
		Character friend = new Character(15, 0, 3, 0, 3, charFollowTokens[charIndex], charDirnTokens[charIndex], charArrowTransforms[charIndex], charFollowImages[charIndex]);
		friend.title = "The Friend";
		friend.pickupText = "Hey, good to see you again, friend. How have you been?";
		friend.partingText = "Sure, fine, do your own thing. No problem.";
		friend.partingTextX = "Alright, if you'd rather be alone...";
		friend.partingTextY = "You're getting all nerdy again. See ya later.";
		friend.teleportText.Add("I know you don't want to hear this, but they're poison. Right, okay, not listening to me then...");
		friend.teleportText.Add("I'll leave you two alone, I guess...");
		friend.teleportText.Add(string.Empty);
		friend.teleportText.Add("But maybe they have a point, no? I mean, chances are they've been here before.");
		friend.hiSound = "Hi2";
		friend.byeSound = "Bye2";
		characterList.Add(friend);

		//Daddy Issues

		charIndex ++;
		Character dad = new Character(30, 0, 3, 3, 0, charFollowTokens[charIndex], charDirnTokens[charIndex], charArrowTransforms[charIndex], charFollowImages[charIndex]);
		dad.title = "The Parent";
		dad.pickupText = "You know we love you, kid. But why do you have to keep changing like that?";
		dad.partingText = "I guess you youngsters hafta find your own way. Hmph. Be safe, please?";
		dad.partingTextX = "Why do you insist on cloistering yourself like that? I'm off to the café.";
		dad.partingTextY = "The way I was brought up, you kept your shit together. I'm not going to get all icky like that.";
		dad.teleportText.Add("I would forbid it if I could, kid. But I guess you can go see whoever you want now...");
		dad.teleportText.Add("Well, go meet your better half if you must.");
		dad.teleportText.Add("Yeah, a good kid if I ever saw one. I'm glad you're friends, it's been a good influence on you.");
		dad.teleportText.Add(string.Empty);
		dad.hiSound = "Hi3";
		dad.byeSound = "Bye3";

		characterList.Add(dad);

		// Puts each character in its starting room, hides its follow token and starts its
		// direction token gliding toward it.
		for (int i = 0; i < characterList.Count; i++){
			Character theChar = characterList[i];
			theChar.currentLocation = theChar.startingLocation;
			theChar.followToken.SetActive(false);
			PositionDirnToken (theChar);
		}
	}

	void Update(){
		CheckForInput ();
	}

	/// <summary>
	/// Keeps movement input blocked for one second after the title screen disappears.
	/// </summary>
	IEnumerator TitleDelay(){
		yield return new WaitForSeconds (1f);
		title = false;
	}

	public void LeaveTitle(){
		titleScreen.SetActive (false);
		StartCoroutine ("TitleDelay");
	}

	/// <summary>
	/// GetAxis is read every frame, so a held key calls ScreenRefresh again on the first frame
	/// after the previous move's DoUpdate clears `updating`. Only one direction is taken per frame,
	/// in the order up, right, down, left.
	/// </summary>
	void CheckForInput(){
		if (!title && !ending && !quitting) {
			//AWSD keys
			bool right = Input.GetAxis ("Horizontal") > 0f;
			bool left = Input.GetAxis ("Horizontal") < 0f;
			bool up = Input.GetAxis ("Vertical") > 0f;
			bool down = Input.GetAxis ("Vertical") < 0f;

			if (up) {
				ScreenRefresh (0);
			} else if (right) {
				ScreenRefresh (1);
			} else if (down) {
				ScreenRefresh (2);
			} else if (left) {
				ScreenRefresh (3);
			}
		}
    }

	void InitialiseTasks(){
		//TUTORIAL

		//Find a friend

		Task friendTask = new Task (0, 0);
		// The friend task adds a condition on top of position: it completes only in a move in
		// which some character started following (madeFriend).
		friendTask.friend = true;
		friendTask.title = "Find Another Traveler!";
		friendTask.taskText = "You finally reached a balance in your life, but you are without company. Follow your Heart or Mind, Day or Night, and find someone.";
		taskList.Add (friendTask);

		Task linkTask = new Task (0, 0);
		// Completes only in a move in which PostCharacterSetup linked two followers (madeLink).
		linkTask.link = true;
		linkTask.title = "Connect Your Fellow Travelers!";
		linkTask.taskText = "You met a kindred spirit, your selves are now connected. Could you connect to a third soul, linked by your shared wanderings?";
		taskList.Add (linkTask);

		Task threeTask = new Task (0, 0);
		// any sets no condition beyond position, so this task completes on its position check
		// alone.
		threeTask.any = true;
		threeTask.title = "A Triangle!";
		threeTask.taskText = "Your two other selves are now linked to each other. Whenever you meet one of them, you can instantly follow the silver cord to the other.";
		taskList.Add (threeTask);

		//Find Nightwards
		Task nightTask = new Task (8, 7);
		// horzReq and vertReq are compared for equality with horzVar and vertVar; a task that sets
		// only one leaves the other at the Task default.
		nightTask.horzReq = horzMax - 1;
		nightTask.title = "Nightwards!";
		nightTask.taskText = "What can be found in extreme isolation, alone in the intimate dark? Explore to the ends of Nightwards and find out.";
		taskList.Add (nightTask);

		Task dayTask = new Task (5, 7);
		dayTask.horzReq = 0;
		dayTask.title = "Daywards!";
		dayTask.taskText = "The world is full of other living things, buzzing with warmth. Explore the extremes of Daywards to bask in that sunshine.";
		taskList.Add (dayTask);

		Task mindTask = new Task (5, 7);
		mindTask.vertReq = vertMax - 1;
		mindTask.title = "Mindwards!";
		mindTask.taskText = "The clockwork paradise of reason holds more wonders than any dream. Explore the furthest reaches to Mindwards to find it.";
		taskList.Add (mindTask);

		Task heartTask = new Task (5, 7);
		heartTask.vertReq = 0;
		heartTask.title = "Heartwards!";
		heartTask.taskText = "Far into the territory of pure intuition, there is a point where feelings peak. Explore to Heartwards and find just that place.";
		taskList.Add (heartTask);

		Task mdTask = new Task (6, 7);
		mdTask.vertReq = vertMax - 1;
		mdTask.horzReq = 0;
		mdTask.title = "Mindwards, Daywards";
		mdTask.taskText = "Rationality and company are fair-weather friends at best. Navigate your way to that point.";
		taskList.Add (mdTask);

		Task hdTask = new Task (6, 7);
		hdTask.vertReq = 0;
		hdTask.horzReq = 0;
		hdTask.title = "Heartwards, Daywards";
		hdTask.taskText = "Past the sunny orgies and the throbs of sensation there must be a corner where intensity comes to a standstill. Find it.";
		taskList.Add (hdTask);

		Task hnTask = new Task (6, 7);
		hnTask.vertReq = 0;
		hnTask.horzReq = horzMax - 1;
		hnTask.title = "Heartwards, Nightwards";
		hnTask.taskText = "Intuition is a nocturnal animal. You might follow it carefully to its nest, but try not to hunt it.";
		taskList.Add (hnTask);

		Task mnTask = new Task (6, 7);
		mnTask.vertReq = vertMax - 1;
		mnTask.horzReq = horzMax - 1;
		mnTask.title = "Mindwards, Nightwards";
		mnTask.taskText = "Logic loves no company like it loves its own. It thrives in isolation and introspection.";
		taskList.Add (mnTask);

		//Boss Fights

		//Job!
		Task jobTask = new Task (3, 5);
		// Life tasks (indices 11-18) carry endWin and endFail texts, which SetupEndscreen lists
		// for every played one.
		jobTask.vertReq = 5;
		jobTask.horzReq = 1;
		jobTask.title = "Get A Job!";
		jobTask.taskText = "Survival requires nourishment, shelter and resources. You need to show your smarter and more sociable facets.";
		jobTask.endWin = "Your sociability and smarts were a great asset when finding a job.";
		jobTask.endFail = "You thought you had aced that job interview, but perhaps you were a bit too emotional, or too shy...";
		taskList.Add (jobTask);

		//Home!
		Task homeTask = new Task (3, 5);
		homeTask.vertReq = 5;
		homeTask.horzReq = 1;
		homeTask.title = "Find A Home!";
		homeTask.taskText = "Home is where the mind settles. And it involves many people and a lot of cold calculations.";
		homeTask.endWin = "Finding a place to call home took a lot of tough decisions and soft-talking, but you pulled it off.";
		homeTask.endFail = "Finding a place to call home was too much for you – you lacked the resources and the will to persevere.";
		taskList.Add (homeTask);

		//Love!
		Task loveTask = new Task (3, 5);
		loveTask.vertReq = 1;
		loveTask.horzReq = 1;
		loveTask.title = "Find Love!";
		loveTask.taskText = "There are kinds of company and qualities of connection. Love awaits in heartfelt company.";
		loveTask.endWin = "Your sincere feelings and exuberance guided you towards love.";
		loveTask.endFail = "True love eluded you, in spite of your efforts to meet people and open your heart to them.";
		taskList.Add (loveTask);

		//Death!
		Task deathTask = new Task (3, 5);
		deathTask.vertReq = 1;
		deathTask.horzReq = 1;
		deathTask.title = "Accept Death!";
		deathTask.taskText = "You have to bid farewell to a very dear fellow traveler. Letting someone go is predictably public and deeply emotional.";
		deathTask.endWin = "It was hard, but you said your last goodbye to a loved one and let them go.";
		deathTask.endFail = "You clinged to your memories of a deceased loved one, unable to move on.";
		taskList.Add (deathTask);

		//Book!
		Task bookTask = new Task (3, 5);
		bookTask.vertReq = 1;
		bookTask.horzReq = 5;
		bookTask.title = "Write A Book!";
		bookTask.taskText = "Telling a story is an involved process. It wants peace and quiet on the outside... but a storm within.";
		bookTask.endWin = "Putting your feelings in writing was difficult, but through patience and passion you managed to finish a book.";
		bookTask.endFail = "You tried to write a book, but inspiration faltered and people kept distracting you until you quit.";
		taskList.Add (bookTask);

		//Family!
		Task familyTask = new Task (3, 5);
		familyTask.vertReq = 1;
		familyTask.horzReq = 5;
		familyTask.title = "Family life!";
		familyTask.taskText = "The subtle everyday interactions of a family require a lot of introspection and a deep knowledge of feelings.";
		familyTask.endWin = "You enjoyed the love and support of your closest relatives.";
		familyTask.endFail = "You always missed the warmth and affection of your closest family.";
		taskList.Add (familyTask);

		//Science!
		Task sciTask = new Task (3, 5);
		sciTask.vertReq = 5;
		sciTask.horzReq = 5;
		sciTask.title = "Study Science!";
		sciTask.taskText = "The natural universe beyond the self piques your curiosity. Scientific pursues need time, space and headspace.";
		sciTask.endWin = "With a sharp intellect you probed the mysteries of science, exploring the boundaries of nature.";
		sciTask.endFail = "Science required too much discipline and isolation for a sentimental extrovert like you.";
		taskList.Add (sciTask);

		//Library
		Task libTask = new Task (3, 5);
		libTask.vertReq = 5;
		libTask.horzReq = 5;
		libTask.title = "Create Software!";
		libTask.taskText = "Writing the thought-orders of working machines requires time, patience and an implacable logic.";
		libTask.endWin = "Learning to code was like speaking a language of precision, logic and perfect clarity for you.";
		libTask.endFail = "The cold logic of code and machines eluded you, in spite of your best efforts.";
		taskList.Add (libTask);

		//ENDING
		Task finalTask = new Task (3, 0);
		// An ending task never meets its conditions in CheckTaskComplete; StartTask shows the end
		// button for it instead.
		finalTask.ending = true;
		finalTask.title = "Find Your Own Peace!";
		finalTask.taskText = "All through these years you have reached far and wide within yourself. It is time to settle.";
		taskList.Add (finalTask);

		// Tasks must be picked before the first start. StartTask then opens the friend task at
		// index 0 silently, since no move has happened yet.
		PickTasks ();

		StartTask (taskList [0], false);
	}

	/// <summary>
	/// Runs once per move, at the end of DoUpdate. Position checks start as passed and only fail
	/// when a requirement is set and differs. If a task is active, it completes on success or has
	/// its timer checked; otherwise the move counts toward the gap before the next task.
	/// </summary>
	void CheckTaskComplete(){
		if (doingTask) {
			bool vertFound = true;
			bool horzFound = true;
			bool otherConditionsMet = true;

			Task theTask = taskList [currentTask];

			if (theTask.any) {
				otherConditionsMet = true;
			}

			// Forces the closing task to stay open; it ends only through EndGame.
			if (theTask.ending) {
				otherConditionsMet = false;
			}

			if (theTask.friend) {
				otherConditionsMet = false;
				if (madeFriend) {
					otherConditionsMet = true;
				}
			}

			if (theTask.link) {
				otherConditionsMet = false;
				if (madeLink) {
					otherConditionsMet = true;
				}
			}

			// A negative requirement leaves that axis unchecked.
			if (theTask.horzReq >= 0) {
				horzFound = false;
				if (theTask.horzReq == horzVar) {
					horzFound = true;
				}
			}

			if (theTask.vertReq >= 0) {
				vertFound = false;
				if (theTask.vertReq == vertVar) {
					vertFound = true;
				}
			}

			if (vertFound && horzFound && otherConditionsMet) {
				CompleteTask ();
			} else {
				CheckTaskTime ();
			}

		} else {
			// Between tasks each move adds to currentTimer here as well as at the start of
			// DoUpdate, so CheckNextTask sees two counts per move.
			currentTimer++;
			CheckNextTask ();
		}

		// Clears madeFriend and madeLink whether or not they were used.
		ResetTaskConditions ();
	}

	/// <summary>
	/// Marks success before advancing currentTask. Because currentTimer is zeroed first,
	/// CheckNextTask can start the next task straight away only when its timeGap is 0, and then
	/// without the TaskGet sound.
	/// </summary>
	void CompleteTask(){
		AudioManager.audioManager.PlaySound ("TaskComplete", 1f, true);
		taskObject.SetActive (false);
		currentTimer = 0;
		taskList [currentTask].success = true;
		currentTask++;
		timing = false;
		doingTask = false;
		CheckNextTask ();
	}

	/// <summary>
	/// Example: with a timer of 5, the display reads 5 at the start and 0 after five moves, and the
	/// task fails on the sixth move, when currentTimer exceeds the timer.
	/// </summary>
	void CheckTaskTime(){
		Task theTask = taskList [currentTask];
		if (timing) {
			taskTime.text = (theTask.timer - currentTimer).ToString ();
			if (currentTimer > theTask.timer) {
				FailTask ();
			}
		}
	}

	/// <summary>
	/// Same flow as CompleteTask, but success stays false, which SetupEndscreen reads as a failure.
	/// </summary>
	void FailTask(){
		AudioManager.audioManager.PlaySound ("TaskFailed");
		taskObject.SetActive (false);
		currentTimer = 0;
		currentTask++;
		timing = false;
		doingTask = false;
		CheckNextTask ();
	}

	/// <summary>
	/// Skips unplayed tasks by advancing currentTask. The loop stops because PickTasks always marks
	/// the last task played. The sound is muted when currentTimer is 0, which happens only straight
	/// after a task ended.
	/// </summary>
	void CheckNextTask(){
		bool shouldPlaySound = true;
		if (currentTimer == 0) {
			shouldPlaySound = false;
		}
		Task upcomingTask = taskList [currentTask];
		while (!upcomingTask.played) {
			currentTask++;
			upcomingTask = taskList [currentTask];
		}
		if (upcomingTask.timeGap <= currentTimer) {
			StartTask (upcomingTask, shouldPlaySound);
		}
	}

	/// <summary>
	/// Resets the move counter and shows the countdown only for timed tasks. The panel text and
	/// "Appear" trigger run for every task, and the closing task also reveals the end button.
	/// </summary>
	void StartTask(Task theTask, bool withSound=true){
		doingTask = true;
		currentTimer = 0;
		if (theTask.timer > 0) {
			timing = true;
			taskTime.text = theTask.timer.ToString ();
		} else {
			taskTime.text = string.Empty;
		}
		taskObject.SetActive (true);
		taskText.text = theTask.taskText;
		taskTitle.text = theTask.title;
		taskAnimator.SetTrigger ("Appear");
		if (withSound) {
			AudioManager.audioManager.PlaySound ("TaskGet", 1f, false);
		}
		if (theTask.ending) {
			endButton.SetActive (true);
		}
	}

	void ResetTaskConditions(){
		madeFriend = false;
		madeLink = false;
	}

	/// <summary>
	/// Direction 0 raises vertVar, 1 raises horzVar, 2 lowers vertVar and 3 lowers horzVar, each
	/// clamped to 0..6. A move into an edge still plays the transition and counts as a move.
	/// StopAllCoroutines halts direction tokens mid-glide so the next glide starts from where they
	/// stopped.
	/// </summary>
	public void ScreenRefresh(int dirnIndex){
		if (!updating) {
			updating = true;
			switch (dirnIndex) {
			case 0:
				vertVar++;
				vertVar = Mathf.Clamp (vertVar, 0, vertMax - 1);
				break;
			case 1:
				horzVar++;
				horzVar = Mathf.Clamp (horzVar, 0, horzMax - 1);
				break;
			case 2:
				vertVar--;
				vertVar = Mathf.Clamp (vertVar, 0, vertMax - 1);
				break;
			case 3:
				horzVar--;
				horzVar = Mathf.Clamp (horzVar, 0, horzMax - 1);
				break;
			}
			StopAllCoroutines ();
			AudioManager.audioManager.PlaySound ("Move", 0.5f, false);
			StartCoroutine (DoUpdate (dirnIndex));
		}
	}

	/// <summary>
	/// Each compass point shows how many steps past the centre the player is in one direction: up,
	/// right, down, left, from 0 to 3. For example, vertVar 5 and horzVar 1 give sprites 2, 0, 0,
	/// 2, so circleImages needs at least centreShift + 1 entries.
	/// </summary>
	void UpdateCompass(){
		int cpIndex = 0;
		int cfIndex = 0;

		//Vertical
		cfIndex = Mathf.Max (0, vertVar - centreShift);
		compassPoints [cpIndex].sprite = circleImages [cfIndex];
		cpIndex++;

		//Horizontal
		cfIndex = Mathf.Max (0, horzVar - centreShift);
		compassPoints [cpIndex].sprite = circleImages [cfIndex];
		cpIndex++;

		//Vertical further
		cfIndex = Mathf.Max (0, centreShift - vertVar);
		compassPoints [cpIndex].sprite = circleImages [cfIndex];
		cpIndex++;

		//Horizontal further
		cfIndex = Mathf.Max (0, centreShift - horzVar);
		compassPoints [cpIndex].sprite = circleImages [cfIndex];
	}

	/// <summary>
	/// Stops a companion from following, parks its direction token at the centre and shows its
	/// parting line. The character stays in the player's room, and the sound follows whatever npcHi
	/// was last set to.
	/// </summary>
	public void LeaveChar(int charIndex){
		CharFollow (characterList [charIndex], false, charIndex);
		charDirnTokens [charIndex].anchoredPosition = new Vector2 (0f, 0f);
		DoNPCText (characterList [charIndex].partingText, charIndex);
	}

	/// <summary>
	/// Sends a character back to its starting room and restarts its countdown. Its token is only
	/// moved on the next PositionDirnToken call.
	/// </summary>
	void ReturnToStart(int charIndex){
		Character theChar = characterList [charIndex];
		theChar.currentLocation = theChar.startingLocation;
		theChar.turnsToStart = maxToStart;
	}

	/// <summary>
	/// Every follower is dropped and left in the current room. Any follower linked to the target is
	/// recorded as the teleport source, the last one winning. The player then jumps to the target's
	/// room, for example location 40 becomes horzVar 5 and vertVar 5. DoUpdate(4) then finds the
	/// target in the player's room and picks it up.
	/// </summary>
	public void TeleportToChar(int charIndex){
		if (!updating) {
			updating = true;
			for (int i = 0; i < characterList.Count; i++) {
				Character theChar = characterList [i];
				if (theChar.following) {
					CharFollow (theChar, false, i);
					if (theChar.teleportTargets [charIndex]) {
						teleportingTo = charIndex;
						teleportingFrom = i;
					}
				}
			}
			Character nChar = characterList [charIndex];
			horzVar = nChar.currentLocation % horzMax;
			vertVar = nChar.currentLocation / horzMax;
			StopAllCoroutines ();
			AudioManager.audioManager.PlaySound ("Teleport", 1f, false);
			StartCoroutine (DoUpdate (4));
		}
	}

	/// <summary>
	/// Empty text just hides the panel. Otherwise the panel shows the character's title, sprite and
	/// line, plays its hi or bye sound, and starts an eight-second auto-hide. The coroutine is
	/// started and stopped by name so repeated calls replace the pending hide.
	/// </summary>
	public void DoNPCText(string txt, int npcIndex){
		StopCoroutine ("DelayedNPCRemove");
		if (txt == string.Empty) {
			npcObject.SetActive (false);
		} else {
			npcObject.SetActive (true);
			npcText.text = txt;
			npcTitle.text = characterList [npcIndex].title;
			npcImage.sprite = npcSprites [npcIndex];
			npcTextAnimator.SetTrigger ("Appear");
			string theSoundName = string.Empty;
			if (npcHi) {
				theSoundName = characterList [npcIndex].hiSound;
			} else {
				theSoundName = characterList[npcIndex].byeSound;
			}
			AudioManager.audioManager.PlaySound (theSoundName);
			StartCoroutine ("DelayedNPCRemove");
		}
	}

	/// <summary>
	/// Only queues the line; DoUpdate shows it after the second half of the transition.
	/// </summary>
	void TriggerNPCText(string txt, int index){
		npcTextString = txt;
		npcTextIndex = index;
	}

	/// <summary>
	/// Clears the panel and queued line, then handles each character in index order. A follower
	/// that passes one of its row limits leaves with partingTextY, row limits being checked before
	/// column limits. A follower that passes a column limit leaves with partingTextX. A follower
	/// within its limits moves with the player. A non-follower in the player's room joins; any
	/// other counts down toward returning home.
	/// </summary>
	void UpdateCharacters(){
		DoNPCText (string.Empty, 0);
		TriggerNPCText (string.Empty, 0);
		npcHi = false;

		for (int i = 0; i < characterList.Count; i++) {
			// A limit of 0 means no limit on that side, so a character with minY 0 follows the
			// player down to row 0.
			Character theChar = characterList [i];

			//If it's following, should it leave?
			if (theChar.following) {
				//If it's following and it's hit one of its vertical limits, take it out of follow mode
				if ((theChar.minY!=0 && vertVar<theChar.minY) || (theChar.maxY!=0 && vertVar>theChar.maxY)) {
					CharFollow (theChar, false, i);
					PositionDirnToken (theChar);
					TriggerNPCText (theChar.partingTextY, i);
					npcHi = false;
					//If it reaches one of its horizontal limits, take it out of follow mode
				} else if ((theChar.minX!=0 && horzVar<theChar.minX) || (theChar.maxX!=0 && horzVar>theChar.maxX)) {
					CharFollow (theChar, false, i);
					PositionDirnToken (theChar);
					TriggerNPCText (theChar.partingTextX, i);
					npcHi = false;
					//Otherwise, set their location to our location, because they should be following.
				} else {
					// Packs the position the same way as the room index; for example (vert 5, horz
					// 2) gives 37.
					theChar.currentLocation = vertVar * horzMax + horzVar;
				}
			//If it's not following but our location matches their location, follow the character.
			} else if (theChar.currentLocation == vertVar * horzMax + horzVar) {
				CharFollow (theChar, true, i);
				TriggerNPCText (theChar.pickupText, i);
				npcHi = true;
				//Otherwise it's not following and not in the same location, and should be returned to its starting position after a certain time.
			} else {
				PositionDirnToken (theChar);
                // Counts only moves in which the character is neither following nor in the
                // player's room.
                theChar.turnsToStart--;
				if (theChar.turnsToStart <= 0) {
					ReturnToStart (i);
				}
			}
		}
		// Links followers before the teleport line is queued, so a teleport line replaces any
		// pickup line queued in the loop above.
		PostCharacterSetup ();

		if (teleportingTo != -1 && teleportingFrom != -1) {
			TriggerNPCText (characterList [teleportingFrom].teleportText [teleportingTo],teleportingFrom);
			npcHi = false;
		}
	}

	//For each character, a directional token at the edge of the screen should point in the direction they are in.
	void PositionDirnToken(Character theChar){
		//Calculate relative position.
		int charLoc = theChar.currentLocation;
		// Example: a character at location 40 (column 5, row 5) seen from (3, 3) gives dx 2 and dy
		// 2, an angle of 45 degrees, and a token position of (176, 176) after truncation. A
		// character in the player's room gives atan2(0, 0) = 0, so its token sits at (250, 0).
		int charX = charLoc % horzMax;
		int charY = charLoc / horzMax;
		
		float dirnY = (charY - vertVar);
		float dirnX = (charX - horzVar);
		
		//From the relative position, calculate the polar coordinates and convert them into cartesian
		float angle = Mathf.Atan2 (dirnY, dirnX);
		dirnY = (int)(Mathf.Sin (angle) * posRadius);
		dirnX = (int)(Mathf.Cos (angle) * posRadius);

		StartCoroutine (MoveDirnToken (theChar, new Vector2 (dirnX, dirnY), angle));
	}
	
	//Shift it to the new cartesian coordinates to place it in the correct dirn.
	IEnumerator MoveDirnToken(Character theChar, Vector2 finalPosition, float finalAngle){

		// Waits 0.8 seconds, then over about 50 frames glides the token toward finalPosition and
		// turns the arrow in equal steps. A last Rotate snaps the arrow so its local z ends at the
		// direction angle minus 45 degrees.
		RectTransform tokenTrans = theChar.dirnToken;
		RectTransform arrowTrans = theChar.arrowTrans;
		Vector2 oldPosition = new Vector2 (tokenTrans.anchoredPosition.x, tokenTrans.anchoredPosition.y);
		float arrowAngleShift = 45f;
		float angleDegrees = finalAngle * Mathf.Rad2Deg;
		float t = 0;

		Vector3 oldRotation = arrowTrans.localRotation.eulerAngles + new Vector3 (0, 0, arrowAngleShift);
		// C# % keeps the sign, so the difference is folded into -180..180 to turn the short way.
		// Example: current z 300 (345 with the shift) toward 10 degrees gives -335, folded to +25,
		// so the arrow turns 0.5 degrees per frame.
		float angleDiff = (angleDegrees - oldRotation.z)%360f;

		if (angleDiff > 180f) {
			angleDiff -= 360f;
		} else if (angleDiff < -180f) {
			angleDiff += 360f;
		}

		float rotateInc = (angleDiff) * tokenSpeed;

		yield return new WaitForSeconds (0.8f);

		while (t < 1) {
			yield return null;
			t += tokenSpeed;
			arrowTrans.Rotate (new Vector3 (0, 0, rotateInc));
			tokenTrans.anchoredPosition = new Vector2 (Mathf.Lerp (oldPosition.x, finalPosition.x, t), Mathf.Lerp (oldPosition.y, finalPosition.y, t));
		}
		// Removes any drift left by the per-frame steps, whose count depends on float accumulation
		// of t.
		arrowTrans.Rotate(new Vector3(0, 0, angleDegrees-arrowTrans.localRotation.eulerAngles.z - arrowAngleShift));

	}

	//If a character is following the player and shouldn't be, change that. Also, change if they should.
	void CharFollow(Character theChar, bool shouldFollow, int charIndex){
		// Switches a character between following and not: it swaps its follow token and direction
		// token, shows its leave token, and shows or hides the teleport tokens of its linked
		// targets. madeFriend takes the value of the latest call.
		theChar.following = shouldFollow;
		madeFriend = shouldFollow;

		theChar.followToken.SetActive (shouldFollow);
		theChar.dirnToken.gameObject.SetActive (!shouldFollow);
		charLeaveTokens[charIndex].SetActive(shouldFollow);

		for (int i = 0; i < theChar.teleportTargets.Count; i++) {
			if (theChar.teleportTargets [i]) {
				charTeleportTokens [i].SetActive (shouldFollow);
			}
		} 

		// When a character stops following, the companion title is turned back on if any other
		// character still follows.
		companionTitle.SetActive (shouldFollow);

		// Reveals the character's own portrait on its direction token the first time it follows.
		if (shouldFollow) {
			theChar.dirnImage.sprite = npcSprites [charIndex];
		} else {
			for (int i = 0; i < characterList.Count; i++) {
				if (characterList [i].following) {
					companionTitle.SetActive (true);
				}
			}
		}
		theChar.turnsToStart = maxToStart;
	}

	/// <summary>
	/// Rebuilds the companion title and teleport links from the current followers. Any two
	/// followers become linked both ways, and links are never cleared here, so they last until
	/// RestartGame. Each loop over teleportTargets also indexes characterList, so each character's
	/// teleportTargets needs one entry per character.
	/// </summary>
	void PostCharacterSetup(){
		companionTitle.SetActive (false);
		for (int i = 0; i < characterList.Count; i++) {
			Character theChar = characterList [i];
			if (theChar.following) {
				companionTitle.SetActive (true);
				for (int j = 0; j < theChar.teleportTargets.Count; j++) {
					if (j != i) {
						if (characterList [j].following) {
							theChar.teleportTargets [j] = true;
							characterList [j].teleportTargets [i] = true;
							madeLink = true;
						}
					}
					if (theChar.teleportTargets [j]) {
						charTeleportTokens [j].SetActive (true);
					}
				}
			}
		}
	}

	void UpdateText(){
		// Out-of-range positions blank both texts; at (3, 3) the index is 3 * 7 + 3 = 24.
		if (vertVar < vertMax && vertVar>=0 && horzVar<horzMax && horzVar>=0) {
			roomText.text = roomStringList [vertVar * horzMax + horzVar];
			titleText.text = roomTitleList [vertVar * horzMax + horzVar];
		} else {
			roomText.text = string.Empty;
			titleText.text = string.Empty;
		}
	}

	void ChangeBGColor(){
		// Each grid step away from Day-Heart darkens the colour by colorInc. Example: at the start
		// (3, 3) vertShift is 0, so r and g are (255 - 45) / 255 and b is 1. The largest drop, (6
		// + 3) * 15 = 135, keeps every channel at or above 120 / 255.
		int vertShift = vertVar - centreShift;
		float r = ((255 - (horzVar + Mathf.Max (0, vertShift)) * colorInc)) / 255f;
		float g = ((255 - (horzVar - Mathf.Min (0, vertShift)) * colorInc)) / 255f;
		float b = ((255 - Mathf.Abs(vertShift) * colorInc)) / 255f;
		Color newColor = new Color (r, g, b);
		bgImage.color = newColor;
	}

	public void QuitGame(){
		Application.Quit ();
	}

	/// <summary>
	/// Counts the move, plays the direction's transition (the teleport, 4, reuses the "Right"
	/// trigger with its own sprite) and waits out the current animator state. Then it updates
	/// characters, compass, text and colour, and waits out the next state. Finally it shows the
	/// queued line, checks the task and releases `updating`.
	/// </summary>
	IEnumerator DoUpdate(int dirnIndex){
		StopCoroutine ("DelayedNPCRemove");
		currentTimer++;

		transitionImage.sprite = dirnSprites [dirnIndex];
		string dirnTrigger = string.Empty;
		switch (dirnIndex) {
		case 0:
			dirnTrigger = "Up";
			break;
		case 1:
			dirnTrigger = "Right";
			break;
		case 2:
			dirnTrigger = "Down";
			break;
		case 3:
			dirnTrigger = "Left";
			break;
		case 4:
			dirnTrigger = "Right";
			break;
		} 
		transitionAnimator.SetTrigger (dirnTrigger);

		// Waits one frame so the animator has entered the triggered state before its length is
		// read.
		yield return null;
		AnimatorStateInfo animState = transitionAnimator.GetCurrentAnimatorStateInfo (0);
		float waittime = animState.length;
		yield return new WaitForSeconds (waittime);
		UpdateCharacters ();
		UpdateCompass ();
		UpdateText ();
		ChangeBGColor ();

		yield return null;
		waittime = transitionAnimator.GetCurrentAnimatorStateInfo (0).length;
		yield return new WaitForSeconds (waittime);
		// Runs after UpdateCharacters so the shown line, npcHi and the madeFriend and madeLink
		// flags checked next all come from this move.
		DoNPCText (npcTextString, npcTextIndex);
		CheckTaskComplete ();

		updating = false;
		teleportingFrom = -1;
		teleportingTo = -1;
	}

	/// <summary>
	/// Hides the NPC panel eight seconds after a line appears unless DoUpdate or DoNPCText stops it
	/// first.
	/// </summary>
	IEnumerator DelayedNPCRemove(){
		yield return new WaitForSeconds (8f);
		npcObject.SetActive (false);
	}

	void InitialiseEnding(){
		settleTextList.Add (" into the life of a dashing mercenary, fighting for the Daywards revolutionaries now and the Heartwards army later, feared and loved equally.");

		settleTextList.Add (" and became a famous thespian, acclaimed throughout the Daywards lands for you capacity to mimic emotions and behaviours.");

		settleTextList.Add ("... as much as that is settling, as a fearless explorer of the wild wastes between Mind and Day, living a life of danger and flamboyance worthy of a novel.");

		settleTextList.Add(" on a life of extravagant sensuality, spending the rest of your days in luxury, cavorting with the beautiful and the damned in your palace on Serenissima.");

		settleTextList.Add (", becoming an impartial judge, keeping and even-handed balance between the quarrels of Mind and Heart and the encroachments and Night and Day. ");

		settleTextList.Add (" on constant research and discovery, surrounded by thinking machines in your laboratory complex on the Mindwards tundra.");

		settleTextList.Add (", writing sonnets on butterfly wings, exiled in the secrecy of the Nightweave, where your sublime words will never reach an undeserving ear.");

		settleTextList.Add(" on accepting your own extinction, to disappear into the abyssal depths of the Utternight and become one with her.");

		settleTextList.Add (" and wrote a sixty-volume philosophical treaty on many abstruse aspects of pure logic and the nature of the self.");

		judgmentTextList.Add ("Through incompetence or lack of mental flexibility, you have nothing to show for all these years' efforts.");

		judgmentTextList.Add ("You stumbled and struggled your way around, trying to fit in and managing to have some modest successes.");

		judgmentTextList.Add ("You managed and accommodated, reaching many of your goals.");

		judgmentTextList.Add ("Your wandering brought you many accomplishments, a testament to the flexibility of your soul.");

		judgmentTextList.Add ("The versatility of your spirit is the stuff of legends, told all across the Double Axis.");
	}

	/// <summary>
	/// Blocks movement input and shows the end screen text.
	/// </summary>
	public void EndGame(){
		ending = true;
		endscreen.SetActive (true);
		SetupEndscreen ();
	}

	void SetupEndscreen(){
		endText.text = "Even the most restless of minds needs some peace eventually.";
		endText.text += "\n\n";

		int successes = 0;

		//Get the experiment successes.
		for (int i = 0; i < endTextStart; i++) {
			// Tutorial, edge and corner tasks (indices 0-10) add to the count without printing
			// anything.
			Task theTask = taskList [i];
			if (theTask.played && theTask.success) {
				successes++;
			}
		}

		//Get the success set
		for (int i = endTextStart; i < taskList.Count-1; i++) {
			// Lists the played life tasks (11 up to, but not including, the closing task),
			// printing endWin or endFail for each.
			Task theTask = taskList [i];
			if (theTask.played) {
				if (theTask.success) {
					endText.text += theTask.endWin;
					successes++;
				} else {
					endText.text += theTask.endFail;
				}
				endText.text += "\n";
			}
		}

		endText.text += "\n";

		// With 7 fixed, 2 corner and 3 life tasks, the most successes is 12. Example: all seven
		// fixed tasks, one corner and two life tasks give 10, which selects judgmentTextList[3].
		if(successes<3){
			endText.text += judgmentTextList [0];
        }else if(successes<8){
			endText.text += judgmentTextList [1];
        }else if(successes<10){
			endText.text += judgmentTextList [2];
		}else if(successes<12){
			endText.text += judgmentTextList [3];
		}else{
			endText.text += judgmentTextList [4];
		}

		endText.text += "\n";


		endText.text += "And come the autumn of your wandering years, you finally settled";

		int roomIndex = 0;
		// Columns and rows each fall into bands 0-1, 2-4 and 5-6, and roomIndex = 3 * column band
		// + row band. Example: ending at column 3, row 6 gives 5, the Mindwards laboratory clause.
		if (horzVar < 2) {
			if (vertVar < 2) {
				roomIndex = 0;
			} else if (vertVar < 5) {
				roomIndex = 1;
			} else {
				roomIndex = 2;
			}
        } else if (horzVar < 5) {
			if (vertVar < 2) {
				roomIndex = 3;
			} else if (vertVar < 5) {
				roomIndex = 4;
			} else {
				roomIndex = 5;
			}
		} else {
			if (vertVar < 2) {
				roomIndex = 6;
			} else if (vertVar < 5) {
				roomIndex = 7;
			} else {
				roomIndex = 8;
			}
		}

		endText.text += settleTextList [roomIndex];
	}

	public void RestartGame(){
		//Reset World
		horzVar = 3;
		// Puts the player back at the centre used at startup and resets every character to its
		// start, unlinked and hidden behind the ambiguous portrait.
		vertVar = 3;

		//Characters
		for (int i = 0; i < characterList.Count; i++) {
			Character theChar = characterList[i];
			theChar.currentLocation = theChar.startingLocation;
			theChar.turnsToStart = maxToStart;
			theChar.dirnImage.sprite = ambiguousPortrait;
			theChar.followToken.SetActive (false);
			CharFollow (theChar, false, i);
			PositionDirnToken (theChar);
			for (int j = 0; j < theChar.teleportTargets.Count; j++) {
				theChar.teleportTargets [j] = false;
			}
			charTeleportTokens [i].SetActive (false);
		}
		InitialiseObjects ();
		// InitialiseObjects re-shows the title screen, so it is hidden again at once to drop the
		// player straight into play.
		titleScreen.SetActive (false);

		//Tasks
		for (int i = 0; i < taskList.Count; i++) {
			Task theTask = taskList [i];
			theTask.success = false;
			theTask.played = false;
		}
		currentTask = 0;
		currentTimer = 0;

		// played flags were all cleared above, so this draw starts a fresh random task set.
		PickTasks ();
		StartTask (taskList [0], false);

		//Compass
		UpdateText ();
		ChangeBGColor ();
		UpdateCompass ();

		//Ending
		ending = false;
		endButton.SetActive (false);
	}

	/// <summary>
	/// Marks indices 0-6 as played, then two random corner tasks from 7-10, three random life tasks
	/// from 11-18, and the final task.
	/// </summary>
	void PickTasks(){
		//Experiment
		int minVal = 0;
		int maxVal = minVal + 7 - 1;

		for (int i = minVal; i <= maxVal; i++) {
			taskList [i].played = true;
		}

		//Positives
		minVal = maxVal + 1;
		maxVal = minVal + 4 - 1;
		int maxNum = 2;

		PickRandomTasks (minVal, maxVal, maxNum);

		//Negatives
		minVal = maxVal + 1;
		maxVal = minVal + 8 - 1;
		maxNum = 3;

		PickRandomTasks (minVal, maxVal, maxNum);

		//Endgame
		taskList [taskList.Count - 1].played = true;
	}

	//Create a number of tasks from a subarray of tasks
	void PickRandomTasks(int groupStart, int groupEnd, int maxFromGroup){
		// Draws random indices and keeps only new ones until maxFromGroup distinct tasks are
		// chosen, so maxFromGroup must not exceed the group size or the loop never ends. It only
		// sets played flags and never clears them.
		int randNum = 0;
		List<int> numsChosen = new List<int> ();
		bool numFound = false;
		while (numsChosen.Count < maxFromGroup) {
			// The integer Random.Range excludes its upper bound, hence groupEnd + 1 so the last
			// task in the group can be chosen.
			randNum = UnityEngine.Random.Range (groupStart, groupEnd + 1);
			for (int i = 0; i < numsChosen.Count; i++) {
				if (randNum == numsChosen [i]) {
					numFound = true;
				}
			}
			if (!numFound) {
				numsChosen.Add (randNum);
			}
			numFound = false;
		}

		for (int i = 0; i < numsChosen.Count; i++) {
			taskList [numsChosen [i]].played = true;
		}
	}
}
