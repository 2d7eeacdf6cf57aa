/*
 * Drives a scroll bar's thumb from the position of a scrolled object. SetPosition maps the
 * object's offset from its starting y to a thumb y. Each frame, Update clamps the thumb between
 * the origin at the top and the point where it reaches the bottom of the base bar. Init,
 * SetBaseObject and SetBarSize must run before SetPosition or Update, because those read the
 * children, start y, rate and size they set.
 */
using UnityEngine;

namespace Tallafen.Common
{
	public class ScrollBar : MonoBehaviour
	{
		private GameObject m_BaseBar;
		private GameObject m_Bar;
		private Transform m_BaseObj;
		private float m_MaxY;
		private float m_MinY;
		private float m_Rate;
		private float m_Height = 100f;
		private float m_Size = 1f;
		private float m_BaseObj_y;
		private bool m_Enable = true;
		private readonly float SLIDE_MARGIN = 100f;
		private exSpriteBorder m_scrollBarBorder;
		private exSpriteBorder m_scrollBaseBarBorder;
		
		public void Init( float origin )
		{
			m_MinY = origin;
			m_BaseBar = this.transform.FindChild( "BaseBar" ).gameObject;
			m_Bar = this.transform.FindChild( "Bar" ).gameObject;
			m_scrollBaseBarBorder = m_BaseBar.GetComponent<exSpriteBorder>();
		}
		
		public void SetHeight( float height )
		{	
			m_Height = height;
		}
		
		public void SetBarSize( float rate )
		{
			m_Rate = rate;
			// Uses the height from SetHeight, so call that first. Example: a height of 100 and a
			// rate of 0.25 make a thumb 25 tall.
			m_Size = m_Height * rate;
			m_scrollBarBorder = m_Bar.GetComponent<exSpriteBorder>();
			m_scrollBarBorder.height = m_Size;
		}
		
		public void SetEnable( bool state )
		{
			this.transform.gameObject.SetActive( state );
			m_Enable = state;
		}
		
		public void SetBaseObject( Transform obj )
		{
			m_BaseObj = obj;
			m_BaseObj_y = obj.localPosition.y;
		}
		
		public void Move( float moveY )
		{
			if( !m_Enable )
			{
				return;
			}
			if( m_Bar.transform == null )
			{
				return;
			}
		}
		
		public void SetPosition( float y )
		{
			// Example: origin 0, start y 50, rate 0.5 and y 150 give 0 + (50 - 150) * 0.5 = -50,
			// so the thumb moves down as the object moves up.
			y = m_MinY + ( m_BaseObj_y - y ) * m_Rate;
			m_Bar.transform.localPosition = new Vector3( m_Bar.transform.localPosition.x, y, m_Bar.transform.localPosition.z );
		}
		
		public void ResetPosition()
		{
			m_Bar.gameObject.transform.localPosition = new Vector3( m_Bar.gameObject.transform.localPosition.x, m_MinY, m_Bar.gameObject.transform.localPosition.z );
		}
		
		// Update is called once per frame
		private void Update()
		{
			if( !m_Enable )
			{
				return;
			}
			if( m_Bar.transform.localPosition.y > m_MinY )
			{
				m_Bar.transform.localPosition = new Vector3( m_Bar.transform.localPosition.x, m_MinY, m_Bar.transform.localPosition.z );
			}
			else if( m_Bar.transform.localPosition.y < m_MinY - m_scrollBaseBarBorder.height + m_Size )
			{
				m_Bar.transform.localPosition = new Vector3( m_Bar.transform.localPosition.x, m_MinY - m_scrollBaseBarBorder.height + m_Size, m_Bar.transform.localPosition.z );
			}
		}
	}
}
