/*
 * Plain data holder that pairs an integer type with a text body through get/set properties.
 */
using UnityEngine;

namespace Tallafen.Common
{
	public class Tips
	{
		private int m_type;
		private string m_body;
		
		
		public int type
		{
			get{ return m_type;}
			set{ m_type = value;}
		}
		public string body
		{
			get{ return m_body;}
			set{ m_body = value;}
		}
	}

}
