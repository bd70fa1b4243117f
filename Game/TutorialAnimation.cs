/*
 * Plays a scripted two-round demonstration on preset sprite renderers. Start loads three sprite
 * sets from Resources, Init sets up the starting board, and AnimationBegin, run as a coroutine,
 * taps cubes one at a time through ScaleAni while updating a running count. Each tap pops a cube
 * to double size and back through chained LeanTween callbacks that share the tappedCube field, and
 * fills the next tutorialCube2 slot. After each round Bloom plays a five-frame burst on the tapped
 * cubes and hides them. Translation restores the first round's cubes between rounds, and a
 * LeanTween event is dispatched at the end.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

[System.Serializable] // 애니메이션을 리스트형식으로 사용하기 때문에 꼭 적어줌.
public class TutorialAnimation : MonoBehaviour {

	public SpriteRenderer[] tutorialCube1; //도형 오브젝트.
	public SpriteRenderer[] tutorialCube2; //도형 오브젝트.
	public SpriteRenderer[] plus; //도형 오브젝트.
	public Text tutorialCount;
	public SpriteRenderer match20Type;
	public SpriteRenderer highScoreType;

	private SpriteRenderer tappedCube;
	private Sprite[] cubePool;
	private Sprite[] touchCubePool;
	private Sprite[] bombSprites;

	private int cube2Index;
	
	/// <summary>
	/// Init, Translation and the tap steps index these arrays, so Start must run before any of
	/// them, and cubePool and touchCubePool need at least nine sprites for index 8.
	/// </summary>
	public virtual void Start ()
	{
		cubePool = Resources.LoadAll<Sprite>("colorCube");
		touchCubePool = Resources.LoadAll<Sprite>("singleCube");
		bombSprites = Resources.LoadAll<Sprite>("bomb001");
	}

	private static void SetAlpha(SpriteRenderer _spriteRenderer, float _alpha)
	{
		// Color is a struct, so the copy is edited and assigned back; writing to
		// _spriteRenderer.color.a directly does not compile.
		Color color = _spriteRenderer.color;
		color.a = _alpha;
		_spriteRenderer.color = color;
	}

	public virtual void Init() //현재 상태 초기화.
	{
		// Readies the eight cubes tapped in the second round at full alpha, since Bloom leaves
		// tapped cubes transparent; cubes 1, 6 and 13 are brought back by Translation instead.
		SetAlpha(tutorialCube1[3], 1);
		SetAlpha(tutorialCube1[0], 1);
		SetAlpha(tutorialCube1[5], 1);
		SetAlpha(tutorialCube1[4], 1);
		SetAlpha(tutorialCube1[9], 1);
		SetAlpha(tutorialCube1[2], 1);
		SetAlpha(tutorialCube1[10], 1);
		SetAlpha(tutorialCube1[12], 1);
		tutorialCube1[3].sprite = cubePool[2];
		tutorialCube1[0].sprite = cubePool[2];
		tutorialCube1[5].sprite = cubePool[1];
		tutorialCube1[4].sprite = cubePool[2];
		tutorialCube1[9].sprite = cubePool[1];
		tutorialCube1[2].sprite = cubePool[2];
		tutorialCube1[10].sprite = cubePool[1];
		tutorialCube1[12].sprite = cubePool[1];

		// Hides every tutorialCube2 slot ScaleAni can fill, eight for the longer round.
		SetAlpha(tutorialCube2[0], 0);
		SetAlpha(tutorialCube2[1], 0);
		SetAlpha(tutorialCube2[2], 0);
		SetAlpha(tutorialCube2[3], 0);
		SetAlpha(tutorialCube2[4], 0);
		SetAlpha(tutorialCube2[5], 0);
		SetAlpha(tutorialCube2[6], 0);
		SetAlpha(tutorialCube2[7], 0);
		
		SetAlpha(plus[3], 0);
		SetAlpha(plus[4], 0);
		SetAlpha(plus[5], 0);

        SetAlpha(match20Type, 0);
        SetAlpha(highScoreType, 0);
		tutorialCount.text = "0";
		
        cube2Index = 0;
	}

	public virtual void Translation() //효과가 끝난 후 상태.
	{
		// Round two fills tutorialCube2 from slot 0 again, while the fades below clear slots 0 to
		// 3 used in round one.
		cube2Index = 0;
		// Replaces the burst frames Bloom left on the four round-one cubes and fades them back in
		// from alpha 0.
		tutorialCube1[1].sprite = cubePool[0];
		tutorialCube1[6].sprite = cubePool[8];
		tutorialCube1[3].sprite = cubePool[2];
		tutorialCube1[13].sprite = cubePool[6];
		LeanTween.alpha(tutorialCube1[1].gameObject,1f,0.5f).setEase(LeanTweenType.easeOutCubic);
		LeanTween.alpha(tutorialCube1[6].gameObject,1f,0.5f).setEase(LeanTweenType.easeOutCubic);
		LeanTween.alpha(tutorialCube1[3].gameObject,1f,0.5f).setEase(LeanTweenType.easeOutCubic);
		LeanTween.alpha(tutorialCube1[13].gameObject,1f,0.5f).setEase(LeanTweenType.easeOutCubic);

		LeanTween.alpha(tutorialCube2[0].gameObject,0,0.5f).setEase(LeanTweenType.easeOutCubic);
		LeanTween.alpha(tutorialCube2[1].gameObject,0,0.5f).setEase(LeanTweenType.easeOutCubic);
		LeanTween.alpha(tutorialCube2[2].gameObject,0,0.5f).setEase(LeanTweenType.easeOutCubic);
		LeanTween.alpha(tutorialCube2[3].gameObject,0,0.5f).setEase(LeanTweenType.easeOutCubic);
		LeanTween.alpha(match20Type.gameObject,0,0.5f).setEase(LeanTweenType.easeOutCubic);

		// 최고점 조건 보여줄 +이펙트
		LeanTween.alpha(plus[3].gameObject,1f,0.5f).setEase(LeanTweenType.easeOutCubic);
		LeanTween.alpha(plus[4].gameObject,1f,0.5f).setEase(LeanTweenType.easeOutCubic);
		LeanTween.alpha(plus[5].gameObject,1f,0.5f).setEase(LeanTweenType.easeOutCubic);
	}
	public virtual IEnumerator AnimationBegin()
	{
		// Each displayed count is the previous one plus the tapped cube's _index + 1: indices 0,
		// 8, 2 and 6 give 1, 10, 13 and 20. The 0.8 s gaps exceed ScaleAni's 0.25 s scale cycle,
		// so tappedCube is done with before the next tap replaces it.
		yield return new WaitForSeconds(0.5f);
		ScaleAni(tutorialCube1[1],0);
		tutorialCount.text = "1"; 

		yield return new WaitForSeconds(0.8f);
		ScaleAni(tutorialCube1[6],8);
		tutorialCount.text = "10";

		yield return new WaitForSeconds(0.8f);
		ScaleAni(tutorialCube1[3],2);
		tutorialCount.text = "13";	

		yield return new WaitForSeconds(0.8f);
		ScaleAni(tutorialCube1[13],6);
		tutorialCount.text = "20"; 

		yield return new WaitForSeconds(0.5f);
		// The bursts run in parallel and are not awaited; the 2 s wait below covers their roughly
		// 0.35 s.
		StartCoroutine(Bloom(tutorialCube1[1]));
		StartCoroutine(Bloom(tutorialCube1[6]));
		StartCoroutine(Bloom(tutorialCube1[3]));
		StartCoroutine(Bloom(tutorialCube1[13]));
		
		SetAlpha(match20Type, 1);
		yield return new WaitForSeconds(2f);
		Translation();
		tutorialCount.text = "0";

		yield return new WaitForSeconds(0.8f);
		// Second round: 3, 5, 8, 10, 13, 16, 18 and 20, again adding _index + 1 per tap.
		ScaleAni(tutorialCube1[0],2);
		tutorialCount.text = "3";

		yield return new WaitForSeconds(0.8f);
		ScaleAni(tutorialCube1[5],1);
		tutorialCount.text = "5";		

		yield return new WaitForSeconds(0.8f);
		ScaleAni(tutorialCube1[4],2);
		tutorialCount.text = "8";

		yield return new WaitForSeconds(0.8f);
		ScaleAni(tutorialCube1[9],1);
		tutorialCount.text = "10";

		yield return new WaitForSeconds(0.8f);
		ScaleAni(tutorialCube1[2],2);
		tutorialCount.text = "13";

		yield return new WaitForSeconds(0.8f);
		ScaleAni(tutorialCube1[3],2);
		tutorialCount.text = "16"; 

		yield return new WaitForSeconds(0.8f);
		ScaleAni(tutorialCube1[10],1);
		tutorialCount.text = "18"; 

		yield return new WaitForSeconds(0.8f);
		ScaleAni(tutorialCube1[12],1);
		tutorialCount.text = "20";

		yield return new WaitForSeconds(0.5f);
		StartCoroutine(Bloom(tutorialCube1[0]));
		StartCoroutine (Bloom(tutorialCube1[5]));
		StartCoroutine (Bloom(tutorialCube1[4]));
		StartCoroutine (Bloom(tutorialCube1[9]));
		StartCoroutine (Bloom(tutorialCube1[2]));
		StartCoroutine (Bloom(tutorialCube1[3]));
		StartCoroutine (Bloom(tutorialCube1[10]));
		StartCoroutine (Bloom(tutorialCube1[12]));
		
		SetAlpha(highScoreType, 1);
		yield return new WaitForSeconds(2f);
		// Signals any LeanTween listener registered for event id 0 that the sequence has finished.
		LeanTween.dispatchEvent(0);
	}

	public virtual IEnumerator Bloom(SpriteRenderer _spriteRenderer)
	{
		var isTrue = true;
		var index = 0;
		float currentTime = 0;

		while(isTrue)
		{
			currentTime += Time.deltaTime;
				
			// The frame is set before the check below ends the loop, so index never reaches 5 here
			// and bombSprites needs at least five entries.
			_spriteRenderer.sprite = bombSprites[index];

			// Resetting to zero drops any overshoot, so each frame lasts at least 0.07 s and the
			// five frames take about 0.35 s or longer at low frame rates.
			if(currentTime >= 0.07f)
			{
				currentTime = 0;
				index++;
			}
			if(index >= 5) isTrue = false;

			yield return null;
		}
		// The cube is left transparent; Translation or Init must restore its alpha before it is
		// shown again.
		SetAlpha(_spriteRenderer, 0);
	}

	public virtual void ScaleAni(SpriteRenderer _cube, int _index) //2배 Scale상태로 만드는 애니메이션. 
{

		tappedCube = _cube; //애니메이션 마친 것 일단 저장.

		// Raised while enlarged and set back to 3 by BackComplete2 once the shrink finishes.
		tappedCube.sortingOrder = 4;

		tappedCube.sprite = touchCubePool[_index]; //애니메이션 할 큐브를 터치한 모습으로 변경.
		// cube2Index picks the next tutorialCube2 slot and is never bounded here; the second round
		// taps eight cubes, so tutorialCube2 needs at least eight entries, and Init or Translation
		// must reset cube2Index to 0 before each round.
		tutorialCube2[cube2Index].sprite = cubePool[_index]; //2배한 큐브에게 원래 색 주입.
		// Only the X tween carries the callback; the Y tween has the same duration, so both finish
		// together before BackComplete starts the 0.2 s easeOutBack return to scale 1.
		LeanTween.scaleX(tappedCube.gameObject, 2, 0.05f).setEase(LeanTweenType.easeOutCubic).setOnComplete(BackComplete); // X 스케일 2배
		LeanTween.scaleY(tappedCube.gameObject, 2, 0.05f).setEase(LeanTweenType.easeOutCubic);  // Y 스케일 2배
		LeanTween.alpha(tutorialCube2[cube2Index].gameObject,1f,0.5f).setEase(LeanTweenType.easeOutCubic);
		cube2Index++;
	}
	public virtual void BackComplete()
	{
		LeanTween.scaleX(tappedCube.gameObject, 1, 0.2f).setEase(LeanTweenType.easeOutBack).setOnComplete(BackComplete2);
		LeanTween.scaleY(tappedCube.gameObject, 1, 0.2f).setEase(LeanTweenType.easeOutBack);
	}
	public virtual void BackComplete2()
	{
		tappedCube.sortingOrder = 3;
	}
}
