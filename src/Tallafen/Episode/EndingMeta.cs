/*
 * Plain data for one ending entry: section, episode, number and title, a background id, three
 * character picture slots (1, 2 and center), and five character name and cv pairs. Each picture
 * slot is described by four values: an id, an image type id, a face type id and a reverse flag.
 * Every property is a plain get/set over its backing field with no checks. GetCharaName and
 * GetCharaVoice read the name and cv pairs by slot number, so callers can loop over 1 to 5 instead
 * of naming each property.
 */
namespace Tallafen.Episode
{
	public class EndingMeta
	{
		private int m_sectionId;
		private int m_episodeNo;
		private int m_number;
		private string m_title;
		private string m_bgId;
		/// <summary>
		/// This is picture slot 1, and slot 2 and the center slot below repeat the same four-field
		/// pattern.
		/// </summary>
		private string m_picChara1Id;
		private int m_picChara1ImageTypeId;
		private string m_picChara1FaceTypeId;
		private bool m_picChara1Reverse;
		private string m_picChara2Id;
		private int m_picChara2ImageTypeId;
		private string m_picChara2FaceTypeId;
		private bool m_picChara2Reverse;
		private string m_picCharaCenterId;
		private int m_picCharaCenterImageTypeId;
		private string m_picCharaCenterFaceTypeId;
		private bool m_picCharaCenterReverse;
		/// <summary>
		/// Names and cvs come in numbered pairs from 1 to 5, and the same number links a name to
		/// its cv through GetCharaName and GetCharaVoice.
		/// </summary>
		private string m_charaName1;
		private string m_charaCv1;
		private string m_charaName2;
		private string m_charaCv2;
		private string m_charaName3;
		private string m_charaCv3;
		private string m_charaName4;
		private string m_charaCv4;
		private string m_charaName5;
		private string m_charaCv5;

		public int sectionId
		{
			get 
			{
				return m_sectionId;
			}
			set 
			{
				m_sectionId = value;
			}
		}

		public int episodeNo
		{
			get 
			{
				return m_episodeNo;
			}
			set 
			{
				m_episodeNo = value;
			}
		}

		public int number
		{
			get 
			{
				return m_number;
			}
			set 
			{
				m_number = value;
			}
		}

		public string title
		{
			get 
			{
				return m_title;
			}
			set 
			{
				m_title = value;
			}
		}

		public string bgId
		{
			get 
			{
				return m_bgId;
			}
			set 
			{
				m_bgId = value;
			}
		}

		public string picChara1Id
		{
			get
			{
				return m_picChara1Id;
			}
			set
			{
				m_picChara1Id = value;
			}
		}

		public int picChara1ImageTypeId
		{
			get
			{
				return m_picChara1ImageTypeId;
			}
			set
			{
				m_picChara1ImageTypeId = value;
			}
		}

		public string picChara1FaceTypeId
		{
			get
			{
				return m_picChara1FaceTypeId;
			}
			set
			{
				m_picChara1FaceTypeId = value;
			}
		}

		public bool picChara1Reverse
		{
			get
			{
				return m_picChara1Reverse;
			}
			set
			{
				m_picChara1Reverse = value;
			}
		}

		public string picChara2Id
		{
			get
			{
				return m_picChara2Id;
			}
			set
			{
				m_picChara2Id = value;
			}
		}

		public int picChara2ImageTypeId
		{
			get
			{
				return m_picChara2ImageTypeId;
			}
			set
			{
				m_picChara2ImageTypeId = value;
			}
		}

		public string picChara2FaceTypeId
		{
			get
			{
				return m_picChara2FaceTypeId;
			}
			set
			{
				m_picChara2FaceTypeId = value;
			}
		}

		public bool picChara2Reverse
		{
			get
			{
				return m_picChara2Reverse;
			}
			set
			{
				m_picChara2Reverse = value;
			}
		}

		public string picCharaCenterId
		{
			get
			{
				return m_picCharaCenterId;
			}
			set
			{
				m_picCharaCenterId = value;
			}
		}

		public int picCharaCenterImageTypeId
		{
			get
			{
				return m_picCharaCenterImageTypeId;
			}
			set
			{
				m_picCharaCenterImageTypeId = value;
			}
		}

		public string picCharaCenterFaceTypeId
		{
			get
			{
				return m_picCharaCenterFaceTypeId;
			}
			set
			{
				m_picCharaCenterFaceTypeId = value;
			}
		}

		public bool picCharaCenterReverse
		{
			get
			{
				return m_picCharaCenterReverse;
			}
			set
			{
				m_picCharaCenterReverse = value;
			}
		}

		public string charaName1
		{
			get
			{
				return m_charaName1;
			}
			set
			{
				m_charaName1 = value;
			}
		}

		public string charaCv1
		{
			get
			{
				return m_charaCv1;
			}
			set
			{
				m_charaCv1 = value;
			}
		}

		public string charaName2
		{
			get
			{
				return m_charaName2;
			}
			set
			{
				m_charaName2 = value;
			}
		}

		public string charaCv2
		{
			get
			{
				return m_charaCv2;
			}
			set
			{
				m_charaCv2 = value;
			}
		}

		public string charaName3
		{
			get
			{
				return m_charaName3;
			}
			set
			{
				m_charaName3 = value;
			}
		}

		public string charaCv3
		{
			get
			{
				return m_charaCv3;
			}
			set
			{
				m_charaCv3 = value;
			}
		}

		public string charaName4
		{
			get
			{
				return m_charaName4;
			}
			set
			{
				m_charaName4 = value;
			}
		}

		public string charaCv4
		{
			get
			{
				return m_charaCv4;
			}
			set
			{
				m_charaCv4 = value;
			}
		}

		public string charaName5
		{
			get
			{
				return m_charaName5;
			}
			set
			{
				m_charaName5 = value;
			}
		}

		public string charaCv5
		{
			get
			{
				return m_charaCv5;
			}
			set
			{
				m_charaCv5 = value;
			}
		}

		/// <summary>
		/// Maps 1 to 5 onto charaName1 to charaName5, so 3 returns charaName3. An unset slot in
		/// range returns null, since string fields start as null.
		/// </summary>
		public string GetCharaName(int number)
		{
			string result;
			switch(number)
			{
			case 1:
				result = charaName1;
				break;
			case 2:
				result = charaName2;
				break;
			case 3:
				result = charaName3;
				break;
			case 4:
				result = charaName4;
				break;
			case 5:
				result = charaName5;
				break;
			default:
				// Any other number, such as 0, 6 or a negative, gives an empty string instead of
				// throwing. A caller can therefore tell an out-of-range number from an unset slot
				// by empty versus null.
				result = string.Empty;
				break;
			}
			return result;
		}

		/// <summary>
		/// Uses the same mapping as GetCharaName over the cv fields: 1 gives charaCv1, and a number
		/// outside 1 to 5 gives string.Empty.
		/// </summary>
		public string GetCharaVoice(int number)
		{
			string result;
			switch(number)
			{
			case 1:
				result = charaCv1;
				break;
			case 2:
				result = charaCv2;
				break;
			case 3:
				result = charaCv3;
				break;
			case 4:
				result = charaCv4;
				break;
			case 5:
				result = charaCv5;
				break;
			default:
				result = string.Empty;
				break;
			}
			return result;
		}
	}
}
