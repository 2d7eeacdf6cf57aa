/*
 * Parses the clear-time reply into plain fields that the popup reads. Each value is taken from the
 * nested recordJson object only if its key is present. Absent keys leave the times at 0, the flag
 * false and the title null.
 */
using System.Globalization;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Quest
{
	public class ClearTimeRecordDatas
	{
		public float m_NationalBestRecordTime;
		public float m_NationalAverageRecordTime;
		public float m_MyBestRecordTIme;
		public string m_StoryTitle;
		public bool m_IsShowRankingButton;

		public ClearTimeRecordDatas(JSONObject data)
		{
			JSONObject recordJson = data.GetField("recordJson");

			if (recordJson.HasField("nationalBestRecordTime"))
			{
				// The JSON value is turned back into text and parsed with the invariant culture,
				// so a decimal point is read the same way on every device locale. A failed parse
				// sets the field to 0.
				float.TryParse(recordJson.GetField("nationalBestRecordTime").ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out m_NationalBestRecordTime);
			}

			if (recordJson.HasField("nationalAverageRecordTime"))
			{
				float.TryParse(recordJson.GetField("nationalAverageRecordTime").ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out m_NationalAverageRecordTime);
			}

			if (recordJson.HasField("myBestRecordTIme"))
			{
				float.TryParse(recordJson.GetField("myBestRecordTIme").ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out m_MyBestRecordTIme);
			}
			
			if (recordJson.HasField("isShowRankingButton"))
			{
				m_IsShowRankingButton = recordJson.GetField("isShowRankingButton").b;
			}
			
			if (recordJson.HasField("storyTitle"))
			{
				m_StoryTitle = recordJson.GetField("storyTitle").str;
			}
		}
	}
}
