using UnityEngine;
using AppWarp;

/// <summary>
/// The versus-online client. Messages to the other player start with one letter: n name,
/// d cleared colours, g milliseconds survived, p show the result panel.
/// </summary>
[System.Serializable]
public class appwarp : MonoBehaviour {

	[System.NonSerialized]
	public static appwarp instance;
	public bool dontDestroy = false;

	public string gameCenterName = "Guest";
	public string username;
	public bool isLoaded;
	public bool isReceive;
	public string receiveStr;
	public bool inScene;

	WarpClient client;
	int usersInRoom;

	public virtual void Awake () {
		if(instance == null)
			instance = this;
		else
			Destroy( gameObject );

		if ( dontDestroy ) DontDestroyOnLoad( this );
	}

	// Messages are handled here, on the game's frames.
	public virtual void Update () {
		if(client != null)
			client.Update();
	}

	public virtual void Init() {
		inScene = true;
		if(!GameData.isAppwarpInited) {
			client = new WarpClient();
			client.OnUserJoined = OnUserJoined;
			client.OnUserLeft = OnUserLeft;
			client.OnMessage = OnMessage;
			GameData.isAppwarpInited = true;
		}
		usersInRoom = 0;
		username = System.Guid.NewGuid().ToString("N");
		// Without a server nothing happens, and Manager hands the round to the AI after 15 s.
		if(client.Connect(username))
			client.JoinRoom();
	}

	public virtual void OnUserJoined(string user) {
		usersInRoom++;
		if(usersInRoom == 2) {
			isLoaded = true;
			client.SendMessage("n" + gameCenterName);
		}
	}

	public virtual void OnUserLeft(string user) {
		if(inScene)
			LeanTween.dispatchEvent((int)ReceiveEvent.leaveRoom);
	}

	public virtual void OnMessage(string message) {
		string data = message.Substring(1);
		switch(message[0]) {
			case 'n': LeanTween.dispatchEvent((int)ReceiveEvent.nameEnemy, data); break;
			case 'd': receiveStr = data; isReceive = true; break;
			case 'g': LeanTween.dispatchEvent((int)ReceiveEvent.Game, data); break;
			case 'p': LeanTween.dispatchEvent((int)ReceiveEvent.showPanel); break;
		}
	}

	public virtual void SetIsReceive(bool value) {
		isReceive = value;
	}

	public virtual void SetData(string data) {
		client.SendMessage("d" + data);
	}

	public virtual void SendGameReceive(int millisecond) {
		client.SendMessage("g" + millisecond);
	}

	public virtual void SendShowPanelReceive() {
		client.SendMessage("p");
	}

	// After a finished match: leave the room and go.
	public virtual void QuitConnect() {
		client.LeaveRoom();
		client.Disconnect();
	}

	// Deletes the room so that nobody joins it later, and goes.
	public virtual void DeleteConnect() {
		client.DeleteRoom();
		client.Disconnect();
	}
}
