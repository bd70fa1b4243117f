// Stand-in for the LeanTween tween library: the calls that the scripts make, tweening for real.
// Each tween moves its value every frame by scaled delta time along its ease, ends exactly on its
// target, then calls its onComplete. It ticks from a hidden object that outlives scene loads.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType { linear, easeInCubic, easeOutCubic, easeInOutCubic, easeOutBounce, easeOutBack }

public class LTEvent {
	public int id;
	public object data;
	public LTEvent(int id, object data) { this.id = id; this.data = data; }
}

public class LTDescr {
	internal GameObject target;
	internal Action<float> apply;
	internal float from, to, time, passed;
	internal LeanTweenType ease;
	internal Action onComplete;

	public LTDescr setEase(LeanTweenType type) { ease = type; return this; }
	public LTDescr setOnComplete(Action action) { onComplete = action; return this; }
}

public class LeanTween : MonoBehaviour {
	static LeanTween ticker;
	readonly List<LTDescr> tweens = new List<LTDescr>();
	readonly List<(GameObject go, int id, Action<LTEvent> listener)> listeners = new List<(GameObject, int, Action<LTEvent>)>();

	static LeanTween Ticker {
		get {
			if (!ticker) {
				var go = new GameObject("LeanTween");
				DontDestroyOnLoad(go);
				ticker = go.AddComponent<LeanTween>();
			}
			return ticker;
		}
	}

	static LTDescr Add(GameObject go, float from, float to, float time, Action<float> apply) {
		var d = new LTDescr { target = go, from = from, to = to, time = time, apply = apply };
		Ticker.tweens.Add(d);
		return d;
	}

	public static LTDescr moveY(GameObject go, float to, float time) {
		var t = go.transform;
		return Add(go, t.position.y, to, time, y => t.position = new Vector3(t.position.x, y, t.position.z));
	}

	public static LTDescr scaleX(GameObject go, float to, float time) {
		var t = go.transform;
		return Add(go, t.localScale.x, to, time, x => t.localScale = new Vector3(x, t.localScale.y, t.localScale.z));
	}

	public static LTDescr scaleY(GameObject go, float to, float time) {
		var t = go.transform;
		return Add(go, t.localScale.y, to, time, y => t.localScale = new Vector3(t.localScale.x, y, t.localScale.z));
	}

	public static LTDescr alpha(GameObject go, float to, float time) {
		var sr = go.GetComponent<SpriteRenderer>();
		return Add(go, sr.color.a, to, time, a => sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, a));
	}

	public static void cancel(GameObject go) { Ticker.tweens.RemoveAll(d => d.target == go); }

	public static void addListener(GameObject go, int id, Action<LTEvent> listener) { Ticker.listeners.Add((go, id, listener)); }

	public static void removeListener(GameObject go, int id, Action<LTEvent> listener) {
		Ticker.listeners.RemoveAll(l => l.go == go && l.id == id && l.listener == listener);
	}

	public static void dispatchEvent(int id) { dispatchEvent(id, null); }

	public static void dispatchEvent(int id, object data) {
		foreach (var l in Ticker.listeners.ToArray())
			if (l.id == id && l.go) l.listener(new LTEvent(id, data));
	}

	void Update() {
		foreach (var d in tweens.ToArray()) {
			if (!tweens.Contains(d)) continue;
			if (!d.target) {
				tweens.Remove(d);
				continue;
			}
			d.passed += Time.deltaTime;
			var t = d.time > 0 ? Math.Min(d.passed / d.time, 1) : 1;
			d.apply(t >= 1 ? d.to : d.from + (d.to - d.from) * Ease(d.ease, t));
			if (t >= 1) {
				tweens.Remove(d);
				d.onComplete?.Invoke();
			}
		}
	}

	static float Ease(LeanTweenType type, float t) {
		switch (type) {
			case LeanTweenType.easeInCubic: return t * t * t;
			case LeanTweenType.easeOutCubic: t -= 1; return t * t * t + 1;
			case LeanTweenType.easeInOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - (float)Math.Pow(2 - 2 * t, 3) / 2;
			case LeanTweenType.easeOutBack: t -= 1; return t * t * (2.70158f * t + 1.70158f) + 1;
			case LeanTweenType.easeOutBounce:
				if (t < 1 / 2.75f) return 7.5625f * t * t;
				if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
				if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
				t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
			default: return t;
		}
	}
}
