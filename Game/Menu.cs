/*
 * Runs the main menu. Awake loads saved scores and settings from PlayerPrefs into GameData, hides
 * the logo and disables the buttons. Start applies the sound setting, binds LeanTween event ids 0
 * and 6, and then plays either the logo fade-in and fade-out or just the overlay fade-out. Each of
 * these fade chains ends in OnEnableBtns, which turns the buttons back on. Picking a mode fades
 * the overlay to opaque, and OnFadinLevelComplete then unbinds the events and loads scene "001".
 */
using UnityEngine;
using UnityEngine.UI;
using Soomla.Store;

[System.Serializable]
public class Menu : MonoBehaviour {

	/// <summary>
	/// These colliders are switched on and off together by enableBtns. Index 5 is the sound toggle
	/// whose sprite gets swapped.
	/// </summary>
	public Collider2D[] buttons;
	/// <summary>
	/// Index 0 is shown when sound is off (musicSwitch 0), and index 1 when it is on.
	/// </summary>
	public Sprite[] soundBtnPool;
	public Text bestNumber;
	public SpriteRenderer logo;
	/// <summary>
	/// Full-screen overlay: it is tweened to alpha 0 to reveal the menu and to alpha 1 before a
	/// scene change or the tutorial.
	/// </summary>
	public SpriteRenderer fading;
	public Sprite noBuyItemSprite;
	public Sprite buyItemSprite;
	public SpriteRenderer buyItem;
	public TutorialAnimation tutorialPanelScript;

	public virtual void Awake () {
		GooglePlayGames.PlayGamesPlatform.Activate();
		Color _tmpColor = logo.color;
		_tmpColor.a = 0;
		logo.color = _tmpColor;
		// The buttons stay off until a fade chain reaches OnEnableBtns, so taps made during a fade
		// do nothing.
		enableBtns(false);

		// If a key is missing, the current GameData value is kept.
		if(PlayerPrefs.HasKey("HighScore")) {
			GameData.highScore = PlayerPrefs.GetInt("HighScore");
		}
		if(PlayerPrefs.HasKey("HighVictory")) {
			GameData.highVictory = PlayerPrefs.GetInt("HighVictory");
		}
		if(PlayerPrefs.HasKey("MUSIC_SWITCH")) {
			GameData.musicSwitch = PlayerPrefs.GetInt("MUSIC_SWITCH");
		}
		if(PlayerPrefs.HasKey("IsPlayed")) {
			GameData.isPlayed = PlayerPrefs.GetInt("IsPlayed");
		}
		GameData.isMusic = false;
		bestNumber.text = GameData.highScore.ToString();
	}

	public virtual void Start () {
		if(GameData.musicSwitch == 0) {
			buttons[5].GetComponent<SpriteRenderer>().sprite = soundBtnPool[0];
			SoundManager.instance.OnSoundSwitch(0);
		}
		else {
			buttons[5].GetComponent<SpriteRenderer>().sprite = soundBtnPool[1];
			SoundManager.instance.OnSoundSwitch(1);
		}
		Debug.Log("Menu Start");
		
		if(GameData.isBuyed == false)
			buyItem.sprite = noBuyItemSprite;

		// These listeners stay bound until OnFadinLevelComplete removes them before the next scene
		// loads.
		LeanTween.addListener(this.gameObject, 0, TutorialFinish);
		LeanTween.addListener(this.gameObject, 6, RemoveAdsIcon);

		// The flag is cleared here, so a later Start only fades the overlay unless something sets
		// the flag again.
		if(GameData.isShowLogo) {
			GameData.isShowLogo = false;
			logo.enabled = true;
			LeanTween.alpha(logo.gameObject, 1, 2).setEase(LeanTweenType.easeInOutCubic).setOnComplete(OnLogoFadingTweenComplete);
		}
		else
			LeanTween.alpha(fading.gameObject, 0, 2).setEase(LeanTweenType.easeInOutCubic).setOnComplete(OnEnableBtns);
	}

	public virtual void OnEnableBtns() {
		enableBtns(true);
	}

	public virtual void enableBtns(bool _enabled) {
		foreach (Collider2D _tmpBtn in buttons) {
			_tmpBtn.enabled = _enabled;
		}
	}

	public virtual void TutorialFinish(LTEvent e) {
		Debug.Log("Turorial Finish");
		// Raises the panel to y 12 over 0.5 s, and then OutPanel reveals the menu.
		LeanTween.moveY(tutorialPanelScript.gameObject, 12, 0.5f).setEase(LeanTweenType.easeInCubic).setOnComplete(OutPanel);
	}

	public virtual void OutPanel() {
		LeanTween.alpha(fading.gameObject, 0, 0.5f).setEase(LeanTweenType.easeInOutCubic).setOnComplete(OnEnableBtns);
	}

	public virtual void OnLogoFadingTweenComplete() {
		LeanTween.alpha(logo.gameObject, 0, 2).setEase(LeanTweenType.easeInOutCubic).setOnComplete(OnFadingTweenBegin);
	}

	/// <summary>
	/// On the first run (isPlayed 0) this shows the tutorial and saves IsPlayed = 1, so it appears
	/// only once. Otherwise the overlay fades out over 2 s.
	/// </summary>
	public virtual void OnFadingTweenBegin() {
		if(GameData.isPlayed == 0) {
			InTutorialPanel();
			GameData.isPlayed = 1;
			PlayerPrefs.SetInt("IsPlayed", 1);
			PlayerPrefs.Save();
		}
		else
			LeanTween.alpha(fading.gameObject, 0, 2).setEase(LeanTweenType.easeInOutCubic).setOnComplete(OnEnableBtns);
	}

	/// <summary>
	/// Runs once the overlay is fully opaque.
	/// </summary>
	public virtual void OnFadinLevelComplete() {
		LeanTween.removeListener(this.gameObject, 0, TutorialFinish);
		LeanTween.removeListener(this.gameObject, 6, RemoveAdsIcon);
		Application.LoadLevel("001");
		LeanTween.cancel(fading.gameObject);
	}

	public virtual void OnSinglePlayMode() {
		enableBtns(false);
		GameData.vsMode = false;
		LeanTween.alpha(fading.gameObject, 1, 1).setEase(LeanTweenType.easeOutCubic).setOnComplete(OnFadinLevelComplete);
		SoundManager.instance.OnPlaySfx(2);
	}

	public virtual void OnVsMode() {
		Debug.Log("VS");

		// The scene changes only if authentication succeeds. On failure the buttons stay enabled
		// and nothing else happens.
		Social.localUser.Authenticate((bool success) => {
			if (success) {
				enableBtns(false);
				GameData.vsMode = true;
				LeanTween.alpha(fading.gameObject, 1, 1).setEase(LeanTweenType.easeOutCubic).setOnComplete(OnFadinLevelComplete);
				SoundManager.instance.OnPlaySfx(2);
			}
		});
	}

	public virtual void OnGameCenter() {
		Social.localUser.Authenticate((bool success) => {
			if (success) {
				// Report score
				Social.ReportScore(GameData.highScore, GameData.androidLeaderboard, (bool b) => {
					Debug.Log((b) ? "Reported score successfully" : "Failed to report score");
				});
				// The leaderboard UI opens from this second callback whether or not the report
				// succeeded.
				Social.ReportScore(GameData.highVictory, GameData.androidVictoryboard, (bool b) => {
					Debug.Log((b) ? "Reported victory successfully" : "Failed to report victory");
					GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI();
				});
			}
		});
	}

	/// <summary>
	/// Flips between 0 and 1; any value other than 1 becomes 1. The new value is saved right away.
	/// </summary>
	public virtual void OnMusicSwitch() {
		if(GameData.musicSwitch == 1) {
			GameData.musicSwitch = 0;
			buttons[5].GetComponent<SpriteRenderer>().sprite = soundBtnPool[0];
			SoundManager.instance.OnSoundSwitch(0);
		}
		else {
			GameData.musicSwitch = 1;
			buttons[5].GetComponent<SpriteRenderer>().sprite = soundBtnPool[1];
			SoundManager.instance.OnSoundSwitch(1);
		}

		PlayerPrefs.SetInt("MUSIC_SWITCH", GameData.musicSwitch);
		PlayerPrefs.Save();
	}

	public virtual void BuyItem() {
		StoreInventory.BuyItem("no_ads_lt");
	}

	/// <summary>
	/// Runs when LeanTween event 6 is dispatched.
	/// </summary>
	public virtual void RemoveAdsIcon(LTEvent e) {
		buyItem.sprite = buyItemSprite;
	}

	public virtual void OnShowTutorial() {
		enableBtns(false);
		LeanTween.alpha(fading.gameObject, 1, 1).setEase(LeanTweenType.easeInOutCubic).setOnComplete(InTutorialPanel);
		SoundManager.instance.OnPlaySfx(2);
	}

	public virtual void InTutorialPanel() {
		tutorialPanelScript.Init();
		// The later setEase (easeOutBounce) is the ease that applies.
		LeanTween.moveY(tutorialPanelScript.gameObject, 0, 1f).setEase(LeanTweenType.easeInCubic).setEase(LeanTweenType.easeOutBounce).setOnComplete(InPanelFinish);
	}

	/// <summary>
	/// The coroutine runs on this Menu component.
	/// </summary>
	public virtual void InPanelFinish() {
		StartCoroutine(tutorialPanelScript.AnimationBegin());
	}

	public virtual void OnOpenGameURL() {
		Application.OpenURL("https://game.example/");
	}

}
