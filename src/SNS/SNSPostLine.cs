/*
 * Shares a message through a native post call and is enabled only when the package from
 * GetPackageName is reported installed. Otherwise Post returns the translated install prompt, with
 * line-break markers replaced, through onFailed.
 */
using UnityEngine;
using System;

namespace SNS
{
	public class SNSPostLine : SNSPostBase
	{
		public SNSPostLine()
		{
		}

		protected override string GetTrackPagePath()
		{
			return "/sns/line";
		}

		protected override string GetPackageName()
		{
			return "jp.naver.line.android";
		}

		protected override string GetFailureText()
		{
			return Util.ReplaceBR( Util.Translate( "LOBBY_RECOMMEND_INSTALL_LINE" ) );
		}

		protected override void PostImpl( string message, Action onPosted, Action<string> onFailed )
		{
			Native.PostLine( message, onPosted );
		}

		protected override bool IsEnabled()
		{
			return IsInstallPackage();
		}

		public override string GetHashTag()
		{
			// LINEは入れない
			return string.Empty;
		}
	}
}
