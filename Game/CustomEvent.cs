using UnityEngine;

[System.Serializable]
public class CustomEvent {
	
	public string eventType;
	public string functionName;
	public object data;
	
	public CustomEvent(string _eventType, object _data) {
		eventType = _eventType;
		// functionName copies eventType so that DispatchEvent's SendMessage calls the method named
		// after the event.
		functionName = _eventType;	// eventType과 functionName을 같이 쓰기 위한 조치
		data = _data;
	}
}
