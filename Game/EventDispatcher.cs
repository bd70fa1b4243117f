/*
 * A singleton registry that maps event-type strings to listening GameObjects. DispatchEvent sends
 * each listener a SendMessage call named by functionName, with the event as its argument, and
 * removes destroyed listeners from the list as it goes.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class EventDispatcher : MonoBehaviour {
    public bool dontDestroy;
	Hashtable listeners = new Hashtable();
	[System.NonSerialized]
	public static EventDispatcher instance;
	//singleton

	void Awake() { 
		if( instance == null )
				instance = this;
		else
		 		Destroy( this.gameObject );
		if( dontDestroy )
			DontDestroyOnLoad(this);
	}

	public void Listen(string _eventType, Component _component) {
		if(listeners[_eventType] == null)
			listeners[_eventType] = new ArrayList() ;
		ArrayList list = (ArrayList)listeners[_eventType];
		GameObject go = _component.gameObject;
		// The GameObject is stored, not the component, so it is registered only once, and the
		// message reaches every component on it.
		if(!list.Contains(go))
			list.Add(go);
	}

	public void StopListen(string _eventType, Component _component) { 
		ArrayList list = (ArrayList)listeners[_eventType];
		GameObject go = _component.gameObject;
		if(list != null)     
			list.Remove(go);
	}

	public void DispatchEvent(CustomEvent _evt) {
		if(listeners[_evt.eventType] == null) return;
		ArrayList list = (ArrayList)listeners[_evt.eventType];
		
    	int count = list.Count;
		if(list != null) { 
			for(int i = 0; i < count; i++) {  
				GameObject go = (GameObject)list[i];
				// Unity's bool check is false for destroyed objects. Moving i and count back after
				// RemoveAt keeps the loop on the element that shifted into place.
				if(!go) {
					list.RemoveAt(i);
					i--;
					count--;
				} else go.SendMessage(_evt.functionName, _evt, SendMessageOptions.DontRequireReceiver);
			}
		}	
	}
}
