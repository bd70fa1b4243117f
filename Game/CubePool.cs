/*
 * Holds two sprite arrays, cubePool and touchedPool, set in the Inspector.
 */
using UnityEngine;

[System.Serializable]
public class CubePool : MonoBehaviour {
	public Sprite[] cubePool;
	public Sprite[] touchedPool;
}
