using System.Collections.Generic;
using UnityEngine;

public class RadarFrame : MonoBehaviour {

	[SerializeField]
	private List<LineRenderer>	m_lines;

	/// <summary>Sets the points.</summary>
	/// <param name="pLB">P1 left bottom.</param>
	/// <param name="pLT">P2 left top.</param>
	/// <param name="pRT">P3 right top.</param>
	/// <param name="pRB">P4 right bottom.</param>
	public void SetPoints( Vector3 pLB, Vector3 pLT, Vector3 pRT, Vector3 pRB )
	{
        // Expects at least four line renderers; the offsets are local to this transform and get
        // turned into world positions.
        LineRenderer line0 = m_lines[0];
        LineRenderer line1 = m_lines[1];
        LineRenderer line2 = m_lines[2];
        LineRenderer line3 = m_lines[3];

		pLB += transform.position;
		pLT += transform.position;
		pRT += transform.position;
		pRB += transform.position;

		// The four segments form a closed loop: left bottom, left top, right top, right bottom,
		// then back to the start.
		line0.SetPosition (0, pLB);
		line0.SetPosition (1, pLT);

		line1.SetPosition (0, pLT);
		line1.SetPosition (1, pRT);

		line2.SetPosition (0, pRT);
		line2.SetPosition (1, pRB);

		line3.SetPosition (0, pRB);
		line3.SetPosition (1, pLB);
	}
}
