/*
 * Defines the base state component and the four community states. Each state's OnEnter sets the
 * controller's CurrentRoot to its screen before showing that screen's camera. Each OnExit hides
 * the camera again. Input routing and display therefore move to the new screen together.
 */
using UnityEngine;

namespace Tallafen
{
	/// <summary>
	/// Base for states added as components; StateManager.AddState assigns Owner before any enter or
	/// exit call.
	/// </summary>
	public class State<T> : MonoBehaviour
	{
		private T m_Owner;
		public T Owner
		{
			set { m_Owner = value; }
			get { return m_Owner; }
		}

		public virtual void OnEnter() { }
		public virtual void OnExit() { }
	}
}

namespace Tallafen.Community
{

	public class State_CommunityRoot : State<CommunityController>
	{
		

		public override void OnEnter()
		{
			Owner.CurrentRoot = Owner.CommunityRoot;
			Owner.CommunityRoot.Camera.Show();
		}

		public override void OnExit()
		{
			Owner.CommunityRoot.Camera.Hide();
		}
	}


	public class State_FriendList : State<CommunityController>
	{
		

		public override void OnEnter()
		{
			Owner.CurrentRoot = Owner.FriendList;
			// Rows are built on every enter and destroyed on every exit, so re-entering the state
			// rebuilds them.
			Owner.FriendList.createFriendList();
			Owner.FriendList.Camera.Show();
		}

		public override void OnExit()
		{
			Owner.FriendList.destroyFriendList();
			Owner.FriendList.Camera.Hide();
		}
	}


	public class State_FriendSearch : State<CommunityController>
	{
		

		public override void OnEnter()
		{
			Owner.CurrentRoot = Owner.FriendSearch;
			Owner.FriendSearch.Camera.Show();
		}

		public override void OnExit()
		{
			Owner.FriendSearch.Camera.Hide();
		}
	}

	public class State_MailRoot : State<CommunityController>
	{
		

		public override void OnEnter()
		{
			Owner.CurrentRoot = Owner.MailRoot;
			Owner.MailRoot.Camera.Show();
		}

		public override void OnExit()
		{
			Owner.MailRoot.Camera.Hide();
		}
	}
}
