/*
 * Opens the device mailer with an empty address and subject and the message as the body, then
 * calls onPosted at once without waiting for a result. Because GetPackageName is empty,
 * IsInstallPackage and so IsEnabled always return true, and Post never reaches the empty failure
 * text.
 */
using UnityEngine;
using System;

namespace SNS
{
	public class SNSPostMail : SNSPostBase
	{
		public SNSPostMail()
		{
		}

		protected override string GetTrackPagePath()
		{
			return "/sns/mail";
		}

		protected override string GetPackageName()
		{
			return string.Empty;
		}

		protected override string GetFailureText()
		{
			// メールは起動出来ないことがないので。
			// 失敗するタイミングが起動時のみなので、この処理は起動されない
			return string.Empty;
		}

		protected override void PostImpl( string message, Action onPosted, Action<string> onFailed )
		{
			string addr = string.Empty;
			string subject = string.Empty;
			Native.LaunchMailerInvitation( addr, subject, message );
			if ( onPosted != null )
			{
				onPosted();
			}
		}

		protected override bool IsEnabled()
		{
			return IsInstallPackage();
		}

		public override string GetHashTag()
		{
			// mailは入れない
			return string.Empty;
		}
	}
}
