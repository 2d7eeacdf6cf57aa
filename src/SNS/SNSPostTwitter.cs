/*
 * Shares a message by opening a URL, with the message URL-escaped into one of two formats. It uses
 * the app-scheme format when IsInstallPackage reports it usable and the web intent format
 * otherwise. IsEnabled is always true, and onPosted fires as soon as the URL is opened.
 */
using UnityEngine;
using System;

namespace SNS
{
	public class SNSPostTwitter : SNSPostBase
	{
		// ================================================================ [ definition ]
		const string format_url = "https://twitter.com/intent/tweet?text={0}";
		const string format_app = "twitter://post?message={0}";

		public SNSPostTwitter()
		{
		}

		protected override string GetTrackPagePath()
		{
			return "/sns/twitter";
		}

		protected override string GetPackageName()
		{
			// Formatting the app URL with an empty message gives the bare scheme URL, which
			// IsInstallPackage passes to the native install check.
			return string.Format( format_app, string.Empty );
		}

		protected override string GetFailureText()
		{
			// 投稿が出来ないデバイスはほぼ無いが、Unknown用に文字を定義
			return "Not available";
		}

		protected override void PostImpl( string message, Action onPosted, Action<string> onFailed )
		{
			// ディープリンクが可能かを確認
			string url = ( IsInstallPackage() )
				? string.Format( format_app, WWW.EscapeURL( message ) )
				: string.Format( format_url, WWW.EscapeURL( message ) );
			
			Native.OpenURL( url );

			if ( onPosted != null )
			{
				onPosted();
			}
		}

		protected override bool IsEnabled()
		{
			return true;
		}

		public override string GetHashTag()
		{
			return base.GetHashTag();
		}
	}
}
