/// <summary>
/// LeanTween event ids that appwarp raises for Manager; 0 and 6 belong to the menu.
/// </summary>
public enum ReceiveEvent {
	showPanel = 10,
	Game,
	leaveRoom,
	nameEnemy
}
