/*
 * Base for the share-to-service components. Post first checks IsEnabled; when that fails it
 * reports GetFailureText through onFailed, if given, and stops. Otherwise it records a page view
 * with the subclass's path and hands the message to PostImpl. Subclasses supply the path, package
 * name, failure text, enablement test and the posting itself.
 */
using UnityEngine;
using System;

namespace SNS
{
	public abstract class SNSPostBase : MonoBehaviour
	{
		public INVITATION_MODE invitationMode = INVITATION_MODE.NORMAL;

		// ================================================================ [ abstract method ]
		protected abstract string GetTrackPagePath();
		protected abstract string GetPackageName();
		protected abstract string GetFailureText();
		protected abstract void PostImpl( string message, Action onPosted, Action<string> onFailed );
		protected abstract bool IsEnabled();

		// ================================================================ [ public method ]
		public void Post( string message, Action onPosted = null, Action<string> onFailed = null )
		{
			if ( !IsEnabled() )
			{
				if ( onFailed != null )
				{
					onFailed( GetFailureText() );
				}
				return;
			}
			Native.TrackPageView( GetTrackPagePath() );
			PostImpl( message, onPosted, onFailed );
		}

		public virtual string GetHashTag()
		{
			return "#Majokure";
		}

		/// <summary>
		/// A null or empty package name counts as installed, so services that need no app pass this
		/// check.
		/// </summary>
		public bool IsInstallPackage()
		{
			// パッケージ未設定
			if ( string.IsNullOrEmpty( GetPackageName() ) )
			{
				return true;
			}
			return Native.CheckInstallPackage( GetPackageName() );
		}
	}
}
