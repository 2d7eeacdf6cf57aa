/*
 * Arranges seven CharaBody instances on a circle of radius m_r around m_centerPos and spins them.
 * The motion starts from the swipe speed and eases toward defSpeed. Once slow enough, the ring
 * eases onto the nearest slot angle and the lowest-z body is passed to CharaStatusManager.
 * Assigning swipeSpeed restarts the easing clock. Init must run before Show, Update or
 * SetNoTouchWithoutPlus, because it creates the bodies and stores the status manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Tallafen.Units
{
	public class CharaBodyManager : MonoBehaviour
	{
		[SerializeField]GameObject m_bodiesWrapper;
		CharaStatusManager statusManager;
		public float swipeCoff = 100;
		float startTime;

		int charaNum = 7;
		[SerializeField]float defSpeed = 300f;
		float m_swipeSpeed = 10f;
		List<BoxCollider> m_BodyColliderList = new List<BoxCollider>();
		List<CharaBody> m_bodys = new List<CharaBody>();
		public float breakPower = 0.15f;

		public float swipeSpeed {
			get{
				return m_swipeSpeed;
			}
			set {
				m_swipeSpeed = value;
				// Resetting startTime makes Update restart the easing curve from the new speed.
				startTime = Time.time;
			}
		}

		/// <summary>
		/// 360/7 degrees, about 0.898 rad between neighbouring bodies.
		/// </summary>
		float radInterval {
			get {
				return 360f/charaNum
					* Mathf.Deg2Rad;
			}
		}

		[SerializeField]Vector3 m_centerPos;

		public float curRad {
			get { return m_curRad; }
			private set
			{
				// Wraps the angle into [0, 2π] and repeats until a pass changes nothing. Example:
				// -7 becomes -0.717, then 5.566, and stops there.
				while (true) {
					var prev = value;
					if (value < 0) value += 2*Mathf.PI;
					if (value > 2*Mathf.PI) value -= 2*Mathf.PI;

					if (prev == value) {
						break;
					}
				}

				m_curRad = value;
			}
		}

		[SerializeField]float m_r;
		float m_curRad;
		public void Init (CharaStatusManager statusManager)
		{
			this.statusManager = statusManager;

			m_BodyColliderList.Clear();
			for(int i = 0; i < charaNum; ++i){
				// Positions are not set here; the Rotate(0) call below places every body.
				var body = Instantiate(m_prefab.charaBody) as GameObject;
				body.transform.parent = m_bodiesWrapper.transform;
				body.name = "Body" + (i+1);
				m_BodyColliderList.Add(body.GetComponent<BoxCollider>());
				m_bodys.Add(body.GetComponent<CharaBody>());
			}

			Rotate(0);
		}

		public void Show (UnitController controller, ArrayList units, JSONObject jsonUserUnits, JSONObject jsonUserCharas, bool resetRotate, int deckSetID)
		{
			if (resetRotate) {
				Rotate(0);
			}
			else if (deckSetID > 0) {
				// Example: deckSetID 3 rotates back by two slot intervals.
				var deckRad = (deckSetID-1) * radInterval;
				Rotate(-deckRad);
			}

			foreach (JSONObject unit in units) {
				int userCharaId = (int)unit.GetField ("ucId").n;
				int unitDropNumber = (int)unit.GetField ("uNo").n;
				// uNo is 1-based, so uNo 1 drives m_bodys[0].
				CharaBody body = m_bodys[unitDropNumber-1];

				if (userCharaId == 0) {
					body.Init (controller, unitDropNumber);
				} else {
					var userChara = (from js in jsonUserCharas.list.ToArray()
					                 where ((JSONObject)js).GetField("id").n == userCharaId
					                 select js).ElementAt(0);

					body.Init (controller, unitDropNumber, (JSONObject)userChara, jsonUserUnits, unit);
				}
			}
		}

		[Serializable]
		class Prefab {
			public GameObject charaBody;
		}
		[SerializeField]Prefab m_prefab;

		// Update is called once per frame
		void Update () {
			if (startTime == 0)
				startTime = Time.time;

			var timeDiff = (Time.time - startTime);
			float s;

			// 最終到達地点までの時間
			var curveTime = Mathf.Min(Mathf.Abs(swipeSpeed), Mathf.Pow(Mathf.Abs(swipeSpeed), 0.5f)) / 5;
			float t;
			if (curveTime > 0) {
				t = Mathf.Clamp(timeDiff / curveTime, 0, 1);
			}
			else {
				t = 1;
			}

			// n = 1-(1-t)^4 eases out. The speed s blends from |swipeSpeed| at t=0 to defSpeed at
			// t=1 and keeps the swipe's sign.
			var n = -Mathf.Pow(1-t, 4) + 1;
			s = Mathf.Sign(swipeSpeed) * (n*defSpeed + (1-n)*Mathf.Abs(swipeSpeed));

			// For the first 0.1 s after a new swipe, the ring follows the raw swipe speed.
			if (timeDiff < 0.1f) {
				RotateAdd(swipeSpeed * Time.deltaTime * Mathf.Deg2Rad);
			}
			else if (Mathf.Abs(s) > Mathf.Abs(defSpeed)) {
				RotateAdd(s * Time.deltaTime * Mathf.Deg2Rad);

				statusManager.Hide();
			}
			else {
				// Candidate stops are -π/2 + k·interval for k = 0 to 7, wrapped into [0, 2π]. The
				// nearest stop is chosen, and each frame moves breakPower (0.15) of the remaining
				// gap.
				float finalGoal = float.MaxValue;
				for (int i = 0; i < charaNum+1; i++)
				{
					float destination = -Mathf.PI/2 + radInterval * i;

					if (destination > 2*Mathf.PI) destination -= 2*Mathf.PI;
					if (destination < 0)    destination += 2*Mathf.PI;

					if (Mathf.Abs(curRad - destination) < Mathf.Abs(curRad - finalGoal)) {
						finalGoal = destination;
					}
				}
				RotateAdd((finalGoal - curRad)*breakPower);

				// 最も判定からZ値が下がっているのを探す
				CharaBody shortest = m_bodys[0];
				var shortestZ = 0f;
				for (int i = 0; i < m_bodys.Count; ++i) {
					if (m_bodys[i].transform.localPosition.z < shortestZ) {
						shortestZ = m_bodys[i].transform.localPosition.z;
						shortest = m_bodys[i];
					}
				}

				statusManager.Show(shortest);
			}
		}

		public void Rotate (float deltaRad)
		{
			// Sets an absolute angle, so Rotate(0) puts body 0 at -π/2 (stored wrapped as 3π/2).
			// Body i sits at curRad + i·interval.
			curRad = - Mathf.PI/2 + deltaRad;
			for (int i =0; i < charaNum; ++i) {
				float t = curRad + i*radInterval;

				Vector3 pos = m_r * new Vector3(Mathf.Cos(t), 0f, Mathf.Sin(t)) + m_centerPos;

				m_bodys[i].transform.localPosition = pos;
			}
		}
		public void RotateAdd (float deltaRad)
		{
			// Adding π/2 cancels the offset in Rotate, so the net effect is curRad += deltaRad.
			Rotate (curRad +  Mathf.PI/2 + deltaRad);
		}

		public void SetAllColliderEnable(bool enable){
			foreach(BoxCollider collider in m_BodyColliderList){
				collider.enabled = enable;
			}
		}

		// disable touch except plus, when touch plus, swipe is unable fire 
		public void SetNoTouchWithoutPlus(bool enable){
			// Only filled slots (ucId > 0) change; empty plus slots stay tappable.
			for(int i=0; i<m_bodys.Count; ++i){
				if(m_bodys[i].partyThumbInfo.ucId > 0){
					m_bodys[i].NoTouch = enable;
				}
			}
		}
	}
}
