/*
 * A clickable sprite cube that can be selected and deselected, slid vertically with LeanTween, and
 * blown up with a short frame animation. It shares state with the Manager singleton: each move
 * clears Manager.Processing, and moves that attach OnSceneComplete set it back to true when the
 * tween ends. Clicks report the cube's column, height and count value to Manager. Init hides the
 * cube and parks it below view, and Bloom calls Init again after its animation, so the cube can be
 * reused.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class Cube : MonoBehaviour {
	public Sprite block;
	
	Sprite[] bombSprites;

	bool isTouch;
	bool onScene;
	bool onSceneOver;

	int cubeIndex;
	int columnIndex;
	public int rowIndex;

	/// <summary>
	/// Drop distance collected for this cube; Down(float) uses it up and sets it back to zero.
	/// </summary>
	float downDist;

	/// <summary>
	/// Advance sets this from its type, and it holds 6 after every Advance call.
	/// </summary>
	float advanceNum = 8.4f;
	/// <summary>
	/// Target y of the latest tween. Down(float) subtracts from it, so it needs an earlier Advance
	/// or Down to have set it.
	/// </summary>
	float afterPosy;

	Sprite touchCube;
	Sprite normalCube;

	void Start () {
		bombSprites = Resources.LoadAll<Sprite>("bomb001");
	}
	
	public void Init() {
        GetComponent<SpriteRenderer>().enabled = false;
        GetComponent<SpriteRenderer>().sortingLayerName = "Cube";
		float normalPositiony = -10.06f;
		Vector3 position = transform.position;
		position.y = normalPositiony;
		transform.position = position;
		isTouch = false;
		onScene = false;
		onSceneOver = false;
		cubeIndex = 0;
		rowIndex = 0;
		downDist = 0;
	}
	
	/// <summary>
	/// Each frame shows bombSprites[index], and index goes up once 0.07 s have passed, so frames 0
	/// to 4 play over about 0.35 s. It needs Start to have loaded at least five sprites.
	/// </summary>
	public IEnumerator Bloom() {
		bool isTrue = true;
		int index = 0;
		float currentTime = 0;
		while(isTrue){
			currentTime += Time.deltaTime;
			GetComponent<SpriteRenderer>().sprite = bombSprites[index];
			if(currentTime >= 0.07f){
				// The timer goes back to zero rather than keeping the extra time, so each frame
				// can last slightly longer than 0.07 s.
				currentTime = 0;
				index++;
			}
			if(index >= 5)isTrue = false;
			yield return null;
		}
		Init();
	}
	
	public void ChangeToBlock() {
		GetComponent<SpriteRenderer>().sprite = block;
	}
	
	/// <summary>
	/// Type 0 aims 8.4 above the current y and type 1 aims 6 above it, so a cube at -10.06 with
	/// type 0 targets -1.66.
	/// </summary>
	public void Advance(int type) {
		Manager.instance.Processing = false;
		if(type == 0) {
			advanceNum = 8.4f;
			advanceNum = transform.position.y + advanceNum;
		}
		else if(type == 1) {
			advanceNum = 6f;
			advanceNum = transform.position.y + advanceNum;
		}
		afterPosy = transform.position.y;
		// A cube that is not on the scene slides to the advanced target, and OnSceneComplete then
		// sets Processing again. An on-scene cube rises only 1.2 and has no completion callback.
		if(onScene == false) {
			afterPosy = advanceNum;
			LeanTween.moveY(this.gameObject, advanceNum, 0.3f).setEase(LeanTweenType.easeInOutCubic).setOnComplete(OnSceneComplete);
		}
		else {
 			afterPosy += 1.2f;
			LeanTween.moveY(this.gameObject, afterPosy, 0.3f).setEase(LeanTweenType.easeInOutCubic);
		}
		
		advanceNum = 6f;
	}
	
	public void OnSceneComplete() {
		Manager.instance.Processing = true;
	}
	
	/// <summary>
	/// Drops from afterPosy by the collected downDist, so afterPosy 2.0 with downDist 2.4 gives
	/// -0.4.
	/// </summary>
	public void Down(float _second) {
		Manager.instance.Processing = false;
		afterPosy -= downDist;
		LeanTween.moveY(this.gameObject, afterPosy, _second).setEase(LeanTweenType.easeInCubic).setEase(LeanTweenType.easeOutBounce).setOnComplete(OnSceneComplete);
		downDist = 0;
	}
	
	/// <summary>
	/// Measures from the current position, not afterPosy, and leaves downDist as it is.
	/// </summary>
	public void Down(float _second, float _dist) {
		Manager.instance.Processing = false;
		afterPosy = transform.position.y;
		afterPosy -= _dist;
		LeanTween.moveY(this.gameObject, afterPosy, _second).setEase(LeanTweenType.easeInCubic).setEase(LeanTweenType.easeOutBounce).setOnComplete(OnSceneComplete);
	}

	public void OnClick() {
		// The sound plays on every click, including refused ones.
		SoundManager.instance.OnPlaySfx(3);
		if(!isTouch) {	
			// Selection is allowed only while the Manager count plus this cube's value stays at
			// most 20, so a count of 16 with cubeIndex 4 gives 21 and the click is refused.
			if(Manager.instance.CubeNumberCount + cubeIndex + 1 <= 20) {
				isTouch = true;
        		GetComponent<SpriteRenderer>().sortingLayerName = "Effects";
				GetComponent<SpriteRenderer>().sprite = touchCube;
				Manager.instance.SetColumnDict(columnIndex, 1);
				Manager.instance.SetColumnArrayDictDownDist(columnIndex, transform.position.y, 1.2f);
				Manager.instance.CubeNumberCount = cubeIndex + 1;
				if(Manager.instance.CubeNumberCount != 0) {
					// The cube grows to double size in 0.05 s. The scaleX tween alone chains
					// BackComplete, which shrinks it back over 0.2 s, and BackComplete2 then moves
					// it to the Touch layer.
					LeanTween.scaleX(this.gameObject, 2f, 0.05f).setEase(LeanTweenType.easeOutCubic).setOnComplete(BackComplete);
					LeanTween.scaleY(this.gameObject, 2f, 0.05f).setEase(LeanTweenType.easeOutCubic);
				}
			}
		}
		else {
			// Deselecting undoes each Manager update with -1, -1.2 and the negated count value.
			isTouch = false;
        	GetComponent<SpriteRenderer>().sortingLayerName = "Cube";
			GetComponent<SpriteRenderer>().sprite = normalCube;
			Manager.instance.SetColumnDict(columnIndex, -1); 
			Manager.instance.SetColumnArrayDictDownDist(columnIndex, transform.position.y, -1.2f);
			Manager.instance.CubeNumberCount = -(cubeIndex + 1);
		}
	}
	
	public void BackComplete() {
			LeanTween.scaleX(this.gameObject, 1f, 0.2f).setEase(LeanTweenType.easeOutBack).setOnComplete(BackComplete2);
			LeanTween.scaleY(this.gameObject, 1f, 0.2f).setEase(LeanTweenType.easeOutBack);
	}
	
	public void BackComplete2() {
		GetComponent<SpriteRenderer>().sortingLayerName = "Touch";
	}
	
    public bool OnScene {
        get { return onScene; }
        set { onScene = value; }
    }
    
    public bool OnSceneOver {
        get { return onSceneOver; }
    }
    
    public bool IsTouch {
    	get { return isTouch; }
    }
    
    public float DownDist {
    	get { return downDist; }
    	set { downDist = value; }
    }
    
    public int ColumnIndex {
        get{ return columnIndex; }
        set{ columnIndex = value; }
    }
    
    public int RowIndex {
        get{ return rowIndex; }
        set{ rowIndex = value; }
    }
    
    public int CubeIndex {
        get{ return cubeIndex; }
        set{ cubeIndex = value; }
    }
    
    public Sprite NormalCube {
        // Setting the normal sprite also shows it right away, while TouchCube is only stored until
        // the cube is selected.
        set{ normalCube = value; 
				GetComponent<SpriteRenderer>().sprite = normalCube;
			}
    }
    
    public Sprite TouchCube {
        set{ touchCube = value; }
    }


}
