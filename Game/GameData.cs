/*
 * Keeps game-wide settings, scores and flags in static fields, so every script shares one copy for
 * the whole run; each field starts at the value shown, and nothing in this class stores or loads
 * them.
 */
using System;

using UnityEngine;


[Serializable]
public class GameData
{
	public static int musicSwitch = 1; //1 待机 0关闭
	public static GUILayer gLayer; 
	public static int levelIndex = 8; //8为普麻列表；1~7为8难度图形选择；
	public static int scoreUnit = 50;
	public static int basicScore = 100;
	/// <summary>
	/// Left unassigned, so the scores and victory count start at zero until assigned.
	/// </summary>
	public static int initScore; 
	public static int currentScore;
	public static int highScore;
	public static int highVictory;
	public static int isPlayed = 0; 
	public static int money = 1000;
	public static bool vsMode = false; 
	public static bool isMusic;
	public static bool isShowLogo = true;
	public static bool isAppwarpInited = false;
    public static bool isInitIAP = false;
    public static bool isBuyed = false;
    public static bool IS_AD_TEST;


	public static string androidLeaderboard = "LEADERBOARD_ID_PLACEHOLDER";
	public static string androidVictoryboard = "VICTORYBOARD_ID_PLACEHOLDER";
}
