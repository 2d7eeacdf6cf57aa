/*
 * Shows the average frame rate over each update interval in a box centered near the bottom of the
 * screen, refreshed each time the interval runs out.
 */
using UnityEngine;

public class FPSCounter : MonoBehaviour
{
	private float m_Accumulated = 0f; // FPS accumulated over the interval
	public float m_UpdateInterval = 1f; // How often should the number update

	float m_TimeUntilNextInterval;

	private string m_Fps = "FPS:";

	private int m_NumFrames = 0;
	
	void Start()
	{
		m_TimeUntilNextInterval = m_UpdateInterval;
	}

	void Update()
	{
		m_TimeUntilNextInterval -= Time.deltaTime;
		// Adds this frame's rate scaled by time scale; for example, deltaTime 0.02 at scale 1 adds
		// 50.
		m_Accumulated += Time.timeScale / Time.deltaTime;
		++m_NumFrames;

		if( m_TimeUntilNextInterval <= 0.0f )
		{
			float fps = m_Accumulated / m_NumFrames;
			m_Fps = System.String.Format("FPS: {0:F2}", fps);

			m_TimeUntilNextInterval = m_UpdateInterval;
			m_Accumulated = 0.0f;
			m_NumFrames = 0;
		}
	}

	public void OnGUI()
	{
		Rect position = new Rect((Screen.width/2)-(100/2), Screen.height - 40, 100, 30);
		GUI.TextArea(position, m_Fps);
		
	}
}
