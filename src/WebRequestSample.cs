/*
 * Declares plain classes for a result made of pinpoint locations, each with a link and a name, and
 * a MonoBehaviour holding a JSON string and a plane reference.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeatherResult
{
	public List<PinpointLocation> pinpointLocations;
}

public class PinpointLocation
{
	public string link;
	public string name;
}

public class WebRequestSample : MonoBehaviour 
{
	
	public string jsonStr;
	string Request = "Request";
	string JSONRequest = "JSON Request";
	public GameObject m_Plane;
	
	void OnGUI() {
	}

	
	public void JsonLog<T>(T dataObject) {
		JsonFormatter form = new JsonFormatter();
	}
	
}
