/*
 * Runs one round of a five-column cube-stacking game, solo or versus another player or an AI.
 * Start builds a pool of 5×7 cube objects and seeds three per column. In versus mode LoadingBegin
 * waits for a match, and then BeginGame starts ReadyGo, CubeCoroutine and ShowDownPanel together.
 * CubeCoroutine raises the stacks on a timer and drops in cubes sent by the opponent or the AI;
 * touched cubes are counted through CubeNumberCount and cleared by ClearCube once 20 are reached.
 * Shared flags tie these together: processing gates the timers and clearing, isTrueForCubeCoro
 * ends the main loop, and blockShowPanel holds back the end panel until an outcome is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[Serializable]
public class Manager : MonoBehaviour{

    public bool dontDestroy;
	public bool AI;
	
	public GameObject downPanel;
	
	public GameObject vsPanel;	
	public GameObject pausePanel;
	public GameObject fading;
	public GameObject[] blocks;
	public SpriteRenderer newRecords;

	public SpriteRenderer warning;
	public SpriteRenderer pauseButton;

	public SpriteRenderer winType;
	public SpriteRenderer loseType;
	public SpriteRenderer loadingCircle;
	public SpriteRenderer loadingType;
	public SpriteRenderer readyPanel;
	public SpriteRenderer goPanel;
	public SpriteRenderer winPanel;
	public SpriteRenderer retryBtn;

	public UnityEngine.UI.Text guestName;
	public UnityEngine.UI.Text sceneMyName;
	public UnityEngine.UI.Text sceneGuestName;
	public UnityEngine.UI.Text sceneVS;
	public UnityEngine.UI.Text matchNumber;
	public UnityEngine.UI.Text level;
	public UnityEngine.UI.Text score;
	public UnityEngine.UI.Text levelNumber;
	public UnityEngine.UI.Text sceneLevelNumber;
	public UnityEngine.UI.Text bestNumber;
	public UnityEngine.UI.Text scoreNumber;
	public UnityEngine.UI.Text sceneScoreNumber;
	public UnityEngine.UI.Text winNumber;

	int levelNumberCount;
	/// <summary>
	/// Running total of touched cubes; it changes through CubeNumberCount, except in ClearCube,
	/// which resets it straight to 0.
	/// </summary>
	int cubeNumberCount;
	int rowLimit = 1;// Limit mean how many cube in a line
	/// <summary>
	/// Tracks the AI's side as one number: each AI drop lowers it by one (not below 0), and each
	/// local clear raises it by one (up to 7). Reaching 7 ends the round as a local win.
	/// </summary>
	int AiRowLimit = 3;
	int currentLevel = 1;
	int clearCount;
	/// <summary>
	/// Touched cubes added by SetColumnDict since the last score; SetCurrentScore squares it and
	/// then resets it.
	/// </summary>
	int touchCount;

	float currentScore;

	/// <summary>
	/// Milliseconds of scaled time since CubeCoroutine began; it is sent to the opponent and
	/// compared in GameReceive to decide who lasted longer.
	/// </summary>
	int millisecond;
	int receive;
	/// <summary>
	/// Seconds between rises of the stacks; Awake sets 10 in versus mode and 5 otherwise, and
	/// ClearCube shortens it as the level rises.
	/// </summary>
	float levelSecond = 5f;
	float loadingTimeout;

	/// <summary>
	/// While false, the rise timer, the AI timer and ClearCube all wait; disableEventSys and
	/// enableEventSys set it together with the cube colliders.
	/// </summary>
	bool processing = true;
	bool isPause;
	bool isTrueForCubeCoro = true;
	/// <summary>
	/// True when this side stopped first in a networked match, so it sends its time and then
	/// settles the result in GameReceive.
	/// </summary>
	bool selfIsStop;
	/// <summary>
	/// ShowDownPanel spins until this turns false, which happens only once an outcome is set.
	/// </summary>
	bool blockShowPanel = true;
	bool enemyLeave;// If one of the players left the room

	Sprite[] cubePool;
	Sprite[] touchCubePool;

	/// <summary>
	/// Spawn point of every pooled cube; the first seeded cube of a column sits at this y, and each
	/// later one sits 1.2 lower.
	/// </summary>
	Vector2 cubeInitPoint = new Vector2(0,-10.06f);
	/// <summary>
	/// World x of columns 0 to 4, spaced 1.2 apart around 0.
	/// </summary>
	float[] xPosArray = {-2.4f, -1.2f, 0, 1.2f, 2.4f};

	/// <summary>
	/// Per column, the running count passed to SetColumnDict; ClearCube takes one off per cleared
	/// cube, and dropped cubes get a DownDist of 1.2 per count.
	/// </summary>
	Dictionary<int , int> columnDict = new Dictionary<int , int>();
	/// <summary>
	/// Per column, how many of its seven slots are showing; CompareLimit copies the largest into
	/// rowLimit.
	/// </summary>
	Dictionary<int , int> maxColumnDict = new Dictionary<int , int>();
	/// <summary>
	/// Per column, the seven pooled cube objects; a slot is in use when its SpriteRenderer is
	/// enabled.
	/// </summary>
	Dictionary<int , GameObject[]> columnArrayDict = new Dictionary<int , GameObject[]>();
	/// <summary>
	/// All 35 cube colliders (5 columns × 7), switched together to block or allow touches.
	/// </summary>
	Collider2D[] cubeColliders;

	/// <summary>
	/// Seconds between AI drops, picked by a random index from 0 to 19, so 3, 4 and 5 each come up
	/// a quarter of the time.
	/// </summary>
	int[] aiDownCubeRate = {2,2,3,3,3,3,3,4,4,4,4,4,5,5,5,5,5,6,6,6};
	int[] aiDownCubeIndex = {0,0,0,1,1,1,2,2,2,3,3,3,4,4,5,5,6,7,8,9};
	/// <summary>
	/// CubeCoroutine reads each entry digit by digit, and a digit d becomes sprite index d - 1.
	/// </summary>
	int[] aiDownCubeGroup = {992, 884, 776, 875, 668, 5555, 44444, 44228, 33347, 23339};

	string sceneIndex; // What the scene that next level will load
	/// <summary>
	/// playerStr collects the digits of cleared cubes to send; yourReceive holds the outcome, "Win"
	/// or "Lose", that the end animation reads.
	/// </summary>
	string playerStr, yourReceive;

	[NonSerialized]
	public static Manager instance;

	/// <summary>
	/// Keeps the first Manager as instance; a later one destroys its own GameObject, though the
	/// rest of this method still runs for it.
	/// </summary>
	public virtual  void Awake(){
		if (instance == null)
			instance = this;
		else
			Destroy(this.gameObject);

		if (dontDestroy)
			DontDestroyOnLoad(this);

		levelSecond = (GameData.vsMode) ? 10f : 5f ;

	}

	public virtual  bool Processing{
		get{ // Called whenever a read of the property (ex: var a = MyClass.MyVar;) occurs
			return processing;
		}
		set{
			processing = value;
		}
	}

	/// <summary>
	/// Assigning adds rather than replaces: CubeNumberCount = 1 adds one, and = -1 removes one. The
	/// label never shows less than 0, and each assignment that leaves the total at 20 or more
	/// starts a ClearCube pass.
	/// </summary>
	public virtual  int CubeNumberCount{
		get{ // Called whenever a read of the property (ex: var a = MyClass.MyVar;) occurs
			return cubeNumberCount;
		}
		set{
			cubeNumberCount += value;
			matchNumber.text = Mathf.Max(cubeNumberCount, 0).ToString();
			if( cubeNumberCount >= 20 )
				StartCoroutine(ClearCube());
		}
	}

	public virtual  void Start(){
		if(Social.localUser.authenticated)
			appwarp.instance.gameCenterName = Social.localUser.userName;
		// Both pools are indexed by the same CubeIndex, so entry n of one pairs with entry n of
		// the other; random picks use 0 to 8, so each folder needs at least nine sprites.
		cubePool = Resources.LoadAll<Sprite>("colorCube");
		touchCubePool = Resources.LoadAll<Sprite>("singleCube");
		// Sized for 5 columns × 7 slots; j in the loop below fills it in that order.
		cubeColliders = new Collider2D[35];

		// Network events arrive through LeanTween's event dispatch; OnPanelOutTweenComplete
		// removes these same four before the scene changes.
		LeanTween.addListener(gameObject, (int)ReceiveEvent.showPanel, ShowPanelReceive);
		LeanTween.addListener(gameObject, (int)ReceiveEvent.Game, GameReceive);
		LeanTween.addListener(gameObject, (int)ReceiveEvent.leaveRoom, UserLeaveRoomReceive);
		LeanTween.addListener(gameObject, (int)ReceiveEvent.nameEnemy, GetEnemyName);

		var posY = cubeInitPoint.y;
		int randomNum = 0;
		var j = 0;
		bestNumber.text = GameData.highScore.ToString();
		LevelSpeed(currentLevel);
		// Builds the whole pool up front: cubes are shown or hidden during the round and never
		// created or destroyed.
		for (var i = 0; i < 5; i++) {
			columnDict.Add(i , 0);
			maxColumnDict.Add(i , 0);
			columnArrayDict.Add(i , new GameObject[7]);
			for (var k  = 0; k < 7; k++){
				GameObject cube = Instantiate(UnityEngine.Resources.Load("Cube", typeof(GameObject)), cubeInitPoint, Quaternion.identity) as GameObject;
				// For example, column 2, slot 4 is named "2Cube4".
				cube.name = i + "Cube" + k;
				cube.transform.position = new Vector3(xPosArray[i], cube.transform.position.y, cube.transform.position.z);
				cube.GetComponent<Cube>().ColumnIndex = i;
				cubeColliders[j] = cube.GetComponent<Collider2D>();
				columnArrayDict[i][k] = cube;
				j ++;
			}
		}

		// Seeds three random cubes per column with row indices 3, 2 and 1, placed at y -10.06,
		// -11.26 and -12.46 before they rise.
		for(var i = 0; i < 5; i++){
			var rowIndex = 3;
			for(var k = 0; k < 3; k++){
				randomNum = UnityEngine.Random.Range(0, 9);
				columnArrayDict[i][k].GetComponent<Cube>().CubeIndex = randomNum;
				columnArrayDict[i][k].GetComponent<Cube>().NormalCube = cubePool[randomNum];
				columnArrayDict[i][k].GetComponent<Cube>().TouchCube = touchCubePool[randomNum];
				columnArrayDict[i][k].GetComponent<Cube>().RowIndex = rowIndex;
				columnArrayDict[i][k].transform.position = new Vector3(columnArrayDict[i][k].transform.position.x, posY, columnArrayDict[i][k].transform.position.z);
				columnArrayDict[i][k].GetComponent<SpriteRenderer>().enabled = true;
				// They rise 8.4 onto rows 3, 2 and 1 and count in their column's height.
				columnArrayDict[i][k].GetComponent<Cube>().Advance(0);
				columnArrayDict[i][k].GetComponent<Cube>().OnScene = true;
				maxColumnDict[i] += 1;
				posY -= 1.2f;
				rowIndex--;
			}
			posY = cubeInitPoint.y;
		}
		// Every column holds three cubes here, so rowLimit starts at 3.
		CompareLimit();

		// Touches and the rise timer stay off until ReadyGo finishes its countdown.
		disableEventSys();

		if (GameData.vsMode) {
			pauseButton.enabled = false;
			sceneScoreNumber.enabled = false;
			sceneLevelNumber.enabled = false;
			level.enabled = false;
			StartCoroutine(LoadingBegin());
		}
		else {
			sceneMyName.enabled = false;
			sceneVS.enabled = false;
			sceneGuestName.enabled = false;
			pauseButton.enabled = true;
			StartCoroutine(BeginGame());
		}
	}

	/// <summary>
	/// Spins the loading circle until appwarp reports a match. After more than 15 seconds it marks
	/// the wait as done, drops the connection and switches to the AI, so the loop ends on its next
	/// check. isLoaded is reset afterwards so a later wait starts fresh.
	/// </summary>
	public virtual  IEnumerator LoadingBegin(){
		loadingCircle.enabled = true;
		loadingType.enabled = true;
		appwarp.instance.Init();
		while( !appwarp.instance.isLoaded) {   // Find someone to match
			loadingTimeout += Time.deltaTime;
			loadingCircle.transform.Rotate(Vector3.forward * (180 * Time.deltaTime));
			if (loadingTimeout > 15){
				// If initial matching was NOT successful, AI gets to play.
				appwarp.instance.isLoaded = true;
				appwarp.instance.DeleteConnect();
				AI = true;  // start AI
				loadingTimeout = 0;
			}
			yield return null;
		}
		appwarp.instance.isLoaded = false;
		loadingCircle.enabled = false;
		loadingType.enabled = false;
		StartCoroutine(BeginGame());
	}

	/// <summary>
	/// Starts the countdown, the main board loop and the end-panel watcher side by side; none of
	/// them waits for another.
	/// </summary>
	public virtual  IEnumerator BeginGame(){
		SoundManager.instance.OnPlayBdSound(true);
		StartCoroutine(ReadyGo());
		StartCoroutine(CubeCoroutine());
		StartCoroutine(ShowDownPanel());
		yield return null;
	}

	/// <summary>
	/// Also used to resume from pause. It clears isPause, restores timeScale and parks pausePanel
	/// at y 12. After 1.5 seconds it shows Go, fades it out over 0.7 seconds and turns touches back
	/// on.
	/// </summary>
	public virtual  IEnumerator ReadyGo(){
		readyPanel.gameObject.SetActive(true);
		pausePanel.transform.position = new Vector3(pausePanel.transform.position.x,12,pausePanel.transform.position.z);
		isPause = false;
		Time.timeScale = 1;
		yield return new WaitForSeconds(1.5f);
		readyPanel.gameObject.SetActive(false);
		goPanel.gameObject.SetActive(true);
		var color = goPanel.color;
		color.a = 1;
		goPanel.color = color;
		LeanTween.alpha(goPanel.gameObject, 0, 0.7f).setEase(LeanTweenType.easeInCubic);
		// Before this, touchEvent was disabled
		enableEventSys();
	}

	/// <summary>
	/// On a win it waits 0.7 seconds after the sound. Any other outcome reveals blocks[0] to
	/// blocks[6], one every 0.2 seconds, the first after 0.8 seconds because the timer starts at
	/// -0.6, so blocks needs at least seven entries.
	/// </summary>
	public virtual  IEnumerator ReceiveAnimationCoroutine(){
		var isTrue = true;
		var currentTime = -0.6f;
		var compareIndex = 0;

		if(yourReceive == "Win"){
			if(GameData.vsMode)
				winPanel.gameObject.SetActive(true);
			SoundManager.instance.OnPlaySfx(4);
			yield return new WaitForSeconds(0.7f);
		}
		else{
			while(isTrue){
				currentTime += Time.deltaTime;
				if(currentTime >= 0.2f){
					SoundManager.instance.OnPlaySfx(1);
					currentTime = 0;
					blocks[compareIndex].SetActive(true);
					compareIndex ++;
					if(compareIndex >= 7)
						isTrue = false;
				}
				yield return null;
			}
		}
	}

	/// <summary>
	/// Flashes the warning sprite. The timer starts at 1, so the first frame sets full alpha; each
	/// frame then moves alpha 5% of the way to 0, and it refills every second. It stops and hides
	/// the sprite once rowLimit is no longer 6; the sound plays only if rowLimit is exactly 6 at
	/// the start.
	/// </summary>
	public virtual  IEnumerator WarningCoroutine(){
		var isTrue = true;
		var currentTime = 1f;

		if(rowLimit == 6)
			SoundManager.instance.OnPlaySfx(5);

		while(isTrue){
			currentTime += Time.deltaTime;
			if(currentTime >= 1){
				currentTime = 0;
				var full = warning.color;
				full.a = 1;
				warning.color = full;
			}
			var faded = warning.color;
			faded.a = Mathf.Lerp(warning.color.a, 0, 0.05f);
			warning.color = faded;
			if (rowLimit < 6 || rowLimit >= 7)
				isTrue = false;
			yield return null;
		}
		var cleared = warning.color;
		cleared.a = 0;
		warning.color = cleared;
	}

	public virtual  void OnFadInTweenComplete(){
		fading.GetComponent<SpriteRenderer>().enabled = false;
	}

	/// <summary>
	/// Main loop, one pass per frame until isTrueForCubeCoro turns false. levelTime runs every
	/// frame, but the rise and AI timers count only while processing is true, so pauses and the
	/// countdown freeze them. After the loop it reports the stop time if this side stopped, locks
	/// input and saves a new high score.
	/// </summary>
	public virtual  IEnumerator CubeCoroutine(){
		float currentTime = 0;
		int ran = 0;
		float aiCurrentTime = 0;
		int asDownSec = 0;
		int grpNum = 0;
		string grpStr = null;
		// Height at which cubes from the opponent or the AI appear before they fall.
		float yPos = 7.94f;
		int byteCount= 0;
		float levelTime = 0;

		ran = UnityEngine.Random.Range(0, 20);
		asDownSec = aiDownCubeRate[ran];

		while (isTrueForCubeCoro) {
			levelTime += Time.deltaTime;
			// For example, 62.3456 seconds gives 62345.
			millisecond = (int)(levelTime * 1000);
			if (processing) {
				currentTime += Time.deltaTime;
				if (currentTime >= levelSecond) {
					SoundManager.instance.OnPlaySfx(1);
					// Raised directly instead of through CompareLimit: a tick adds a cube to each
					// column with a free slot, so the tallest column grows by one. At 6 the
					// warning starts, and at 7 the round ends as a loss.
					rowLimit++;
					if(rowLimit >= 6)
						StartCoroutine(WarningCoroutine());
					if (rowLimit >= 7) {
						disableEventSys();
						isTrueForCubeCoro = false;
						blockShowPanel = false;
						yourReceive = "Lose";
						// Only a real opponent needs the stop time; against the AI the result is
						// final.
						if(GameData.vsMode && !AI)
							selfIsStop = true;
					}
					currentTime = 0;
					// In each column, shown cubes move up a row and the first hidden slot becomes
					// a new cube at row 1; a column with all seven showing gets no new cube.
					for (var i = 0; i < 5; i++) {
						var oneLimit = false;
						for (var j = 0; j < 7; j++) {
							if(columnArrayDict[i][j].GetComponent<SpriteRenderer>().enabled == true){ 
								columnArrayDict[i][j].GetComponent<Cube>().Advance(1);
								columnArrayDict[i][j].GetComponent<Cube>().RowIndex += 1;
							}
							else{
								if(oneLimit == false){
									oneLimit = true ;
									ran = UnityEngine.Random.Range(0, 9);
									columnArrayDict[i][j].GetComponent<SpriteRenderer>().enabled = true;
									// Only the new cube is counted here; the shifted ones were
									// already counted.
									maxColumnDict[i] += 1;
									columnArrayDict[i][j].GetComponent<Cube>().RowIndex = 1;
									columnArrayDict[i][j].GetComponent<Cube>().CubeIndex = ran;
									columnArrayDict[i][j].GetComponent<Cube>().NormalCube = cubePool[ran];
									columnArrayDict[i][j].GetComponent<Cube>().TouchCube = touchCubePool[ran];
									columnArrayDict[i][j].GetComponent<Cube>().Advance(1);
									columnArrayDict[i][j].GetComponent<Cube>().OnScene = true;
								}
							}
						}
					}
				}

				if (GameData.vsMode) {
					if (AI) { // AI is down the cube by itself
						aiCurrentTime += Time.deltaTime;
						if(aiCurrentTime >= asDownSec){
							SoundManager.instance.OnPlaySfx(1);
							AiRowLimit = Mathf.Max(AiRowLimit - 1, 0);
							aiCurrentTime = 0;
							// 0 ~ 19
							ran = UnityEngine.Random.Range(0, 20);
							asDownSec = aiDownCubeRate[ran];
							ran = UnityEngine.Random.Range(0, 10);
							grpNum = aiDownCubeGroup[ran];
							// Only the first half of the digits is used, rounded up: 44228 has 5
							// digits and ceil(2.5) = 3, so it drops sprite indices 3, 3 and 1.
							byteCount = (int)Mathf.Ceil(grpNum.ToString().Length * 0.5f);
							int aiReturnIndex = 0;
							for(var i = 0; i < byteCount; i ++){
								// Each digit goes to a random column, possibly the same one twice;
								// if that column is full, the digit is dropped without a retry.
								aiReturnIndex = UnityEngine.Random.Range(0, 5);
								for(var j = 0; j < 7; j++){
									if(maxColumnDict[aiReturnIndex] < 7 && columnArrayDict[aiReturnIndex][j].GetComponent<SpriteRenderer>().enabled == false){
										ran = int.Parse(grpNum.ToString().Substring(i, 1)) - 1;
										columnArrayDict[aiReturnIndex][j].GetComponent<Cube>().CubeIndex = ran;
										columnArrayDict[aiReturnIndex][j].GetComponent<Cube>().NormalCube = cubePool[ran];
										columnArrayDict[aiReturnIndex][j].GetComponent<Cube>().TouchCube = touchCubePool[ran];
										columnArrayDict[aiReturnIndex][j].GetComponent<Cube>().RowIndex = maxColumnDict[aiReturnIndex];
										columnArrayDict[aiReturnIndex][j].transform.position = new Vector3(columnArrayDict[aiReturnIndex][j].transform.position.x, yPos, columnArrayDict[aiReturnIndex][j].transform.position.z);
										columnArrayDict[aiReturnIndex][j].GetComponent<SpriteRenderer>().enabled = true;
										// The second argument grows as the column gets shorter:
										// with 3 cubes it is 4.8 + 1.2 × 3 = 8.4.
										columnArrayDict[aiReturnIndex][j].GetComponent<Cube>().Down(0.8f, 4.8f + 1.2f * (6 - maxColumnDict[aiReturnIndex]) );
										columnArrayDict[aiReturnIndex][j].GetComponent<Cube>().OnScene = true;
										columnArrayDict[aiReturnIndex][j].GetComponent<Cube>().DownDist = 1.2f * columnDict[aiReturnIndex];
										maxColumnDict[aiReturnIndex] += 1;
										break;
									}
								}
							}
							// Recomputes rowLimit from the new heights so the checks below see the
							// drop.
							CompareLimit();
							if(rowLimit >= 6)
								StartCoroutine(WarningCoroutine());
							if (rowLimit >= 7) {
								loseType.transform.position = new Vector3(-1.48f, loseType.transform.position.y, loseType.transform.position.z);
								winType.transform.position = new Vector3(1.48f, winType.transform.position.y, winType.transform.position.z);
								disableEventSys();
								isTrueForCubeCoro = false;
								blockShowPanel = false;
								yourReceive = "Lose";
							}
						}
						// Checked every frame, so a clear that lifts AiRowLimit to 7 ends the
						// round on the next pass.
						if(AiRowLimit >= 7){
							isTrueForCubeCoro = false;
							blockShowPanel = false;
							yourReceive = "Win";
						}
					}
					else { // Get AppWarp message to down the cube
						// Takes one message per frame and clears the flag first so the same
						// message is not read twice.
						if(appwarp.instance.isReceive){
							appwarp.instance.SetIsReceive(false);
							grpStr = appwarp.instance.receiveStr;
							// A "lose" message adds no cubes but still runs the limit checks
							// below.
							if(grpStr != "lose"){
								SoundManager.instance.OnPlaySfx(1);
								byteCount = (int)Mathf.Ceil(grpStr.Length * 0.5f);
								Debug.Log("username : " + appwarp.instance.username + " " + appwarp.instance.receiveStr);
								int returnIndex = 0;
								for(var i = 0; i < byteCount; i ++){
									returnIndex = UnityEngine.Random.Range(0, 5);
									// Digits '1' to '9' become indices 0 to 8; any other
									// character, or an index past either sprite pool, is skipped.
									// As with the AI, only the first half of the string, rounded
									// up, is read: "31572" uses '3', '1' and '5', giving indices
									// 2, 0 and 4.
									ran = grpStr[i] - '1';
									if(ran < 0 || ran > 8 || ran >= cubePool.Length || ran >= touchCubePool.Length)
										continue;
									for(var j = 0; j < 7; j++){
										if(maxColumnDict[returnIndex] < 7 && columnArrayDict[returnIndex][j].GetComponent<SpriteRenderer>().enabled == false){
											columnArrayDict[returnIndex][j].GetComponent<Cube>().CubeIndex = ran;
											columnArrayDict[returnIndex][j].GetComponent<Cube>().NormalCube = cubePool[ran];
											columnArrayDict[returnIndex][j].GetComponent<Cube>().TouchCube = touchCubePool[ran];
											columnArrayDict[returnIndex][j].GetComponent<Cube>().RowIndex = maxColumnDict[returnIndex];
											columnArrayDict[returnIndex][j].transform.position = new Vector3(columnArrayDict[returnIndex][j].transform.position.x, yPos, columnArrayDict[returnIndex][j].transform.position.z);
											columnArrayDict[returnIndex][j].GetComponent<SpriteRenderer>().enabled = true;
											columnArrayDict[returnIndex][j].GetComponent<Cube>().Down(0.8f, 4.8f + 1.2f * (6 - maxColumnDict[returnIndex]) );
											columnArrayDict[returnIndex][j].GetComponent<Cube>().OnScene = true;
											columnArrayDict[returnIndex][j].GetComponent<Cube>().DownDist = 1.2f * columnDict[returnIndex];
											maxColumnDict[returnIndex] += 1;
											break;
										}
									}
								}
								CompareLimit();
							}
							if(rowLimit >= 6)
								StartCoroutine(WarningCoroutine());
							if(rowLimit >= 7){					
								isTrueForCubeCoro = false;
								selfIsStop = true;
								yourReceive = "Lose";
							}
						}
					}
				}
			}
			yield return null;

		}
		
		Debug.Log("Cube Coroutine is Finish");
		Debug.Log("selfIsStop : " + selfIsStop);
		// Passes this side's stop time so the opponent can compare it in its own GameReceive.
		if (selfIsStop)
			appwarp.instance.SendGameReceive(millisecond);
		disableEventSys();
		// New record! Score!!
		if( currentScore > GameData.highScore ){
			newRecords.enabled = true;
			score.enabled = false;
			// The float score is truncated to int for storage.
			GameData.highScore = (int)currentScore;
			PlayerPrefs.SetInt("HighScore", GameData.highScore);
			if(Social.localUser.authenticated)
				ReportScore(GameData.highScore, GameData.androidLeaderboard);
		}
		else{
			newRecords.enabled = false;
			score.enabled = true;
		}
	}
		
	/// <summary>
	/// Leaderboard upload through Unity's Social API; the result is only logged.
	/// </summary>
	public virtual  void ReportScore(long score , string leaderboardID ){
		Debug.Log("Reporting score " + score + " on leaderboard " + leaderboardID);
		Social.ReportScore(score, leaderboardID, success => {
		           Debug.Log(success ? "Reported score successfully" : "Failed to report score");}
		);
	}

	/// <summary>
	/// Sent by the opponent from its GameReceive, meaning this side stopped first and lost:
	/// loseType goes to x -1.48, winType to 1.48, and the end panel is released.
	/// </summary>
	public virtual  void ShowPanelReceive(LTEvent e) {
		loseType.transform.position = new Vector3(-1.48f, loseType.transform.position.y, loseType.transform.position.z);
		winType.transform.position = new Vector3(1.48f, winType.transform.position.y, winType.transform.position.z);
		blockShowPanel = false;
	}

	/// <summary>
	/// If this side is still playing, the opponent stopped first, so this side wins, stops its loop
	/// and tells the opponent to show its panel. Otherwise both sides have stopped and the
	/// opponent's time in e.data decides: receive 61000 against millisecond 60500 means the
	/// opponent lasted longer and this side loses. Equal times count as a win.
	/// </summary>
	public virtual  void GameReceive(LTEvent e) {
		if(!selfIsStop){
			isTrueForCubeCoro = false;
			loseType.transform.position = new Vector3(1.48f, loseType.transform.position.y, loseType.transform.position.z);
			winType.transform.position = new Vector3(-1.48f, winType.transform.position.y, winType.transform.position.z);
			blockShowPanel = false;
			appwarp.instance.SendShowPanelReceive();
			yourReceive = "Win";
		}
		else{
			receive = int.Parse(e.data.ToString());
			if(receive > millisecond){
				loseType.transform.position = new Vector3(-1.48f, loseType.transform.position.y, loseType.transform.position.z);
				winType.transform.position = new Vector3(1.48f, winType.transform.position.y, winType.transform.position.z);
				yourReceive = "Lose";
			}
			else{
				loseType.transform.position = new Vector3(1.48f, loseType.transform.position.y, loseType.transform.position.z);
				winType.transform.position = new Vector3(-1.48f, winType.transform.position.y, winType.transform.position.z);
				yourReceive = "Win";
			}
			blockShowPanel = false;
		}
	}

	/// <summary>
	/// The opponent left, so the round continues against the AI from the current board.
	/// </summary>
	public virtual  void UserLeaveRoomReceive(LTEvent e) {
		Debug.Log("Change To AI");
		appwarp.instance.DeleteConnect();
		AI = true;
	}

	/// <summary>
	/// Puts the opponent's name into both name labels.
	/// </summary>
	public virtual  void GetEnemyName(LTEvent e) {
		Debug.Log("GetEnemyName : " + e.data);
		sceneGuestName.text = e.data.ToString();
		guestName.text = e.data.ToString();
	}

	/// <summary>
	/// Blocks touches and the timers for just over half a second, then restores both.
	/// </summary>
	public virtual  IEnumerator HoldDisableSys(){
		var isTrue = true;
		float currentTime = 0;
		disableEventSys();
		while(isTrue){
			currentTime += Time.deltaTime;
			if(currentTime > 0.5f){
				enableEventSys();
				isTrue = false;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Relies on Start having filled all 35 collider slots before the first call.
	/// </summary>
	public virtual  void disableEventSys(){
		foreach (Collider2D cubeCollider in cubeColliders)
			cubeCollider.enabled = false;
		processing = false;
	}

	public virtual  void enableEventSys(){
		foreach (Collider2D cubeCollider in cubeColliders)
			cubeCollider.enabled = true;
		processing = true;
	}

	/// <summary>
	/// Adds to the column's count and to the touch tally that SetCurrentScore squares; a negative
	/// value takes a touch back.
	/// </summary>
	public virtual  void SetColumnDict(int _index , int _value){
		columnDict[_index] += _value; 
		touchCount += _value;
	}

	/// <summary>
	/// Only updates the two level labels; ClearCube changes the rise speed itself.
	/// </summary>
	public virtual  void LevelSpeed(int value){
		levelNumberCount = value; 
		levelNumber.text = levelNumberCount.ToString(); 
		sceneLevelNumber.text = levelNumberCount.ToString();
	}

	public virtual  void SetCurrentScore(){
		// Points grow with the square of the touched cubes: 4 touched with a scoreUnit of 10 adds
		// 160. The total is capped at 9999999999.
		currentScore = Mathf.Min(currentScore + GameData.scoreUnit * (touchCount * touchCount), 9999999999);
		sceneScoreNumber.text = currentScore.ToString();
		scoreNumber.text = currentScore.ToString();
		// In solo mode the best label follows a score that beats it; the stored best is written
		// only at the end of the round.
		if(!GameData.vsMode)
			if( currentScore > GameData.highScore ){
				bestNumber.text = currentScore.ToString();
			}
		touchCount = 0;
	}

	/// <summary>
	/// Adds dist to the DownDist of each shown cube in column col that sits above posy, leaving
	/// lower ones alone.
	/// </summary>
	public virtual  void SetColumnArrayDictDownDist(int col, float posy, float dist){
		for(int i = 0; i < 7; i++){
			if(columnArrayDict[col][i].GetComponent<SpriteRenderer>().enabled == true){
				if(columnArrayDict[col][i].transform.position.y > posy)
					columnArrayDict[col][i].GetComponent<Cube>().DownDist += dist;
			}
		}
	}

	/// <summary>
	/// Waits a frame at a time until processing is true, then makes exactly one clearing pass and
	/// ends.
	/// </summary>
	public virtual  IEnumerator ClearCube(){
		var isTrue = true;
		while (isTrue) {
			if (processing) {
				SoundManager.instance.OnPlaySfx(0);
				SetCurrentScore();
				clearCount ++;
				// Every tenth clear raises the level, up to 999.
				if (clearCount >= 10) {
					clearCount = 0;
					currentLevel = Mathf.Min(currentLevel + 1, 999);
					LevelSpeed(currentLevel);
					if(currentLevel <= 33){
						SoundManager.instance.BdSoundPitch = 1 + currentLevel * 0.01f;
						// Cuts levelSecond by 5% per level up to level 33, so 5 seconds becomes
						// 4.75, then 4.5125. Past level 33, solo mode fixes it at 1 second and
						// versus mode keeps the last value.
						levelSecond -= levelSecond * 0.05f;
					}
					else
						levelSecond = (!GameData.vsMode) ? 1 : levelSecond;
					Debug.Log("currentLevel:" + currentLevel);
				}

				if (GameData.vsMode) 
					if (!AI) // AI will not receive cube connection
						playerStr = string.Empty;
				// Reset directly, because the setter of CubeNumberCount adds instead of replacing.
				cubeNumberCount = 0;
				for (int i = 0; i < 5; i++) {
					for (int j = 0; j < 7; j++) {
						if (columnArrayDict[i][j].GetComponent<SpriteRenderer>().enabled == true) {
							// Touched cubes bloom and are taken off their column's counts;
							// untouched ones get Down(0.5).
							if (columnArrayDict [i] [j].GetComponent<Cube> ().IsTouch == true) {
								StartCoroutine (columnArrayDict [i] [j].GetComponent<Cube> ().Bloom ());
								if (GameData.vsMode) 
									if (!AI) // AI will not receive cube connection
										playerStr += (columnArrayDict [i] [j].GetComponent<Cube> ().CubeIndex + 1).ToString ();
								maxColumnDict [i] -= 1;
								columnDict [i] -= 1;
							} else {
								columnArrayDict [i] [j].GetComponent<Cube> ().Down (0.5f);
							}
						}
					}
				}
				CompareLimit();
				matchNumber.text = "0";
				if(GameData.vsMode)
					if(!AI)// AI will not receive cube connection
						appwarp.instance.SetData(SortChar(playerStr));
				if(AI)
					AiRowLimit = Mathf.Min(AiRowLimit + 1, 7);
				isTrue = false;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Sets rowLimit to the tallest column's cube count; with every column empty it is 0.
	/// </summary>
	public virtual  void CompareLimit(){
		var tmp = 0;
		for(int i = 0; i < 5; i++){
			if(maxColumnDict[i] > tmp)
				tmp = maxColumnDict[i];
		}
		rowLimit = tmp;
	}

	/// <summary>
	/// Waits for an outcome, plays the win or lose animation and counts a versus win, then fades in
	/// the cover over one second and calls InPanel.
	/// </summary>
	public virtual  IEnumerator ShowDownPanel(){
		while(blockShowPanel)
			yield return null;
		yield return StartCoroutine(ReceiveAnimationCoroutine());

		if(GameData.vsMode){
			if(yourReceive == "Win"){
				GameData.highVictory ++;
				PlayerPrefs.SetInt("HighVictory", GameData.highVictory);
				if(Social.localUser.authenticated)
					ReportScore(GameData.highVictory, GameData.androidVictoryboard);
			}
			winNumber.text = GameData.highVictory.ToString();
		}

		if(!selfIsStop)
			SoundManager.instance.OnPlaySfx(4);

		fading.GetComponent<SpriteRenderer>().enabled = true;
		LeanTween.alpha(fading, 1, 1).setEase(LeanTweenType.easeInOutCubic).setOnComplete(InPanel);
	}

	/// <summary>
	/// Slides the result panel to y 0 over one second; a real match closes its connection, while an
	/// AI match only marks appwarp as out of the scene.
	/// </summary>
	public virtual  void InPanel(){
		if(GameData.vsMode){
			winPanel.gameObject.SetActive(false);
			if(!AI)
				appwarp.instance.QuitConnect();
			else
				appwarp.instance.inScene = false;
			LeanTween.moveY (vsPanel, 0, 1).setEase (LeanTweenType.easeInCubic).setEase (LeanTweenType.easeOutBounce);
		}
		else
			LeanTween.moveY(downPanel , 0 , 1).setEase(LeanTweenType.easeInCubic).setEase(LeanTweenType.easeOutBounce);
	}

	/// <summary>
	/// Works in solo mode only: it toggles between pausing, which freezes time and covers the
	/// board, and resuming through ReadyGo's countdown.
	/// </summary>
	public virtual  void OnPause(){
		SoundManager.instance.OnPlaySfx(2);
		if(!GameData.vsMode){
			if(isPause){
				fading.GetComponent<SpriteRenderer>().enabled = false;
				var color = fading.GetComponent<SpriteRenderer>().color;
				color.a = 0;
				fading.GetComponent<SpriteRenderer>().color = color;
				StartCoroutine(ReadyGo());
			}
			else{
				fading.GetComponent<SpriteRenderer>().enabled = true;
				var color = fading.GetComponent<SpriteRenderer>().color;
				color.a = 1;
				fading.GetComponent<SpriteRenderer>().color = color;
				isPause = true;
				Time.timeScale = 0;
				disableEventSys();
				pausePanel.transform.position = new Vector3(pausePanel.transform.position.x,0,pausePanel.transform.position.z);
			}
		}
	}

	/// <summary>
	/// Scene "000" loads through OnPanelOutTweenComplete once the panel slides out to y 12. No ad
	/// is called when quitting from pause or when GameData.isBuyed is set.
	/// </summary>
	public virtual  void OnQuit(){
		Time.timeScale = 1;
		pausePanel.transform.position = new Vector3(pausePanel.transform.position.x,12,pausePanel.transform.position.z);
		sceneIndex = "000";
		if (GameData.vsMode) { // 連線模式會有讀取時間如果一開始在讀取，所以會卡在讀取而不是來到vs畫面
			if(!AI){
				appwarp.instance.inScene = false;
				appwarp.instance.DeleteConnect();
			}
			LeanTween.moveY(vsPanel, 12, 0.5f).setEase(LeanTweenType.easeInCubic).setOnComplete(OnPanelOutTweenComplete);
		}
		else
			LeanTween.moveY (downPanel, 12, 0.5f).setEase (LeanTweenType.easeInCubic).setOnComplete (OnPanelOutTweenComplete);
		SoundManager.instance.OnPlaySfx(2);
		SoundManager.instance.OnPlayBdSound(false);
		if(!isPause && !GameData.isBuyed){
			AdsManager.instance.CallAds();
		}
		if(isPause)
			isPause = false;
	}

	/// <summary>
	/// Reloads scene "001" the same way; in versus mode no ad is called and the connection isn't
	/// touched here.
	/// </summary>
	public virtual  void OnRetry(){
		Time.timeScale = 1;
		pausePanel.transform.position = new Vector3(pausePanel.transform.position.x,12,pausePanel.transform.position.z);
		sceneIndex = "001";
		if (GameData.vsMode) // 連線模式會有讀取時間如果一開始在讀取，所以會卡在讀取而不是來到vs畫面
			LeanTween.moveY(vsPanel, 12, 0.5f).setEase(LeanTweenType.easeInCubic).setOnComplete(OnPanelOutTweenComplete);        
		else{
			if(!isPause && !GameData.isBuyed)
				AdsManager.instance.CallAds();
			LeanTween.moveY(downPanel , 12 , 0.5f).setEase(LeanTweenType.easeInCubic).setOnComplete(OnPanelOutTweenComplete);
		}
		if(isPause)
			isPause = false;
		SoundManager.instance.OnPlaySfx(2);
		SoundManager.instance.OnPlayBdSound(false);
	}

	/// <summary>
	/// Shuffles the characters at random: at each i it swaps with a position from i to the end (the
	/// int form of Random.Range leaves out its upper bound), so "123" can come back in any of its
	/// six orders. An empty string comes back empty.
	/// </summary>
	public virtual  string SortChar(string value){
		var channelLength = value.Length;
		string[] stringArray = new string[channelLength];
		string tmpStr = null;
		var randomNum = 0;
		for (var i = 0; i < channelLength; i++) 
			stringArray[i] = value.Substring(i, 1);
		for (var i = 0; i < channelLength; i++) {
			tmpStr = stringArray[i];
			randomNum = UnityEngine.Random.Range(i, channelLength);
			stringArray[i] = stringArray[randomNum];
			stringArray[randomNum] = tmpStr;
		}
		tmpStr = string.Empty;
		for (var i = 0; i < channelLength; i++) 
			tmpStr += stringArray[i];
		Debug.Log(tmpStr);
		return tmpStr;
	}
		
	/// <summary>
	/// Removes the four listeners added in Start, resets the music pitch that levels raised, then
	/// loads sceneIndex.
	/// </summary>
	public virtual  void OnPanelOutTweenComplete(){
		LeanTween.removeListener(gameObject, (int)ReceiveEvent.showPanel, ShowPanelReceive);
		LeanTween.removeListener(gameObject, (int)ReceiveEvent.Game, GameReceive);
		LeanTween.removeListener(gameObject, (int)ReceiveEvent.leaveRoom, UserLeaveRoomReceive);
		LeanTween.removeListener(gameObject, (int)ReceiveEvent.nameEnemy, GetEnemyName);
		SoundManager.instance.BdSoundPitch = 1;
		UnityEngine.Application.LoadLevel(sceneIndex);
	}
}
