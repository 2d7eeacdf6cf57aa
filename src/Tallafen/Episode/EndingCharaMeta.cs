/*
 * Holds one character entry for an ending: an id, an image id, a name and a cv string, each a
 * plain get/set property over a private field with no checks.
 */
namespace Tallafen.Episode
{
	public class EndingCharaMeta
	{
		private int m_charaId;
		private int m_charaImageId;
		private string m_name;
		private string m_cv;

		public int charaId
		{
			get 
			{
				return m_charaId;
			}
			set 
			{
				m_charaId = value;
			}
		}

		public int charaImageId
		{
			get 
			{
				return m_charaImageId;
			}
			set 
			{
				m_charaImageId = value;
			}
		}

		public string name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}

		public string cv
		{
			get
			{
				return m_cv;
			}
			set
			{
				m_cv = value;
			}
		}
	}
}
