/*
 * Caps the frame rate at 60 and sets the camera's half-height from the background sprite's pixel
 * height, counting 100 pixels per unit. It also publishes its GUILayer through GameData.
 */
using UnityEngine;

[System.Serializable]
public class MyCamera : MonoBehaviour {

	private float fadeSpeed=0.5f, alpha=1;
	private float fadeDir=1;
	private float camDirect = 0;
	public SpriteRenderer bg;

	public virtual void Awake () {
		Debug.Log("set GUILayer.");
		GameData.gLayer = GetComponent<GUILayer>();
	}

	public virtual void Start () {
		Application.targetFrameRate = 60;
		alpha = 1;
		Debug.Log((bg.bounds.max.y - bg.bounds.min.y) * 100);

		Debug.Log(bg.sprite.rect.height);
		// Example: a 960-pixel-tall sprite gives 960 / 2 / 100 = 4.8 units.
		camera.orthographicSize = bg.sprite.rect.height / 2 / 100;
	}

	public virtual void SetCameraPixelPerfect() {
		Debug.Log((bg.bounds.max.y - bg.bounds.min.y) * 100);
		
		Debug.Log(bg.sprite.rect.height);
		camera.orthographicSize = bg.sprite.rect.height / 2 / 100;
	}
}
