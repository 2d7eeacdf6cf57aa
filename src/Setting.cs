/*
 * Lazily built singleton that holds the server environment and a debug user id, plus static
 * helpers that build URLs from the host names for the current environment. Each URL helper returns
 * an empty string when its host lookup returns empty. The Ajax and character-image helpers build
 * on the base URL helpers, so an empty result carries through. SetEnvironment and SetDebugUserId
 * write to PlayerPrefs as well as to the in-memory instance, while Init only sets PROD.
 */
using UnityEngine;

public partial class Setting
{
	public enum Environment
	{
		[LabeledArrayEnum( new string[] { "www.game.example", "img.game.example", "www.game.example", "ws.game.example" } )]
		PROD = 0,
	}

	private const string ENVIRONMENT_KEY = "setting.environment";
	private const string DEBUG_USER_ID_KEY = "setting.debugUserId";

	private static Setting m_Setting;

	public Environment env { get; private set; }

	public int debugUserId { get; private set; }

	public static Setting I
	{
		get
		{
			return GetInstance();
		}
	}

	public static Setting GetInstance()
	{
		if ( m_Setting == null )
		{
			m_Setting = new Setting();
			m_Setting.Init();
		}
		return m_Setting;
	}

	private void Init()
	{
		env = Environment.PROD;
	}

	public static void SetEnvironment( Environment env )
	{
		I.env = env;
		PlayerPrefs.SetString( ENVIRONMENT_KEY, env.ToString() );
	}

	public static void SetDebugUserId( int debugUserId )
	{
		// Zero or a negative id clears the in-memory value and deletes the PlayerPrefs key instead
		// of storing it, so GetDebugUserId never returns a negative value.
		if ( debugUserId > 0 )
		{
			I.debugUserId = debugUserId;
			PlayerPrefs.SetInt( DEBUG_USER_ID_KEY, debugUserId );
		}
		else
		{
			I.debugUserId = 0;
			PlayerPrefs.DeleteKey( DEBUG_USER_ID_KEY );
		}
	}

	public static int GetDebugUserId()
	{
		if ( I.debugUserId > 0 )
		{
			return I.debugUserId;
		}
		return 0;
	}

	public static string GetHostURL()
	{
		string host = GetHostName();
		if ( host != string.Empty )
		{
			return "http://" + host;
		}
		return string.Empty;
	}

	public static string GetImgHostURL()
	{
		string host = GetImgHostName();
		if ( host != string.Empty )
		{
			return "http://" + host + "/";
		}
		return string.Empty;
	}

	public static string GetMainURL()
	{
		string host = GetHostName();
		if ( host != string.Empty )
		{
			return "http://" + host + "/";
		}
		return string.Empty;
	}

	public static string GetImgURL()
	{
		string host = GetImgHostName();
		if ( host != string.Empty )
		{
			return "http://" + host + "/img/";
		}
		return string.Empty;
	}

	public static string GetSslURL()
	{
		string host = GetSSLHostName();
		if ( host != string.Empty )
		{
			string scheme = "http://";
			// Only PROD gets https; any other environment value keeps plain http for this URL.
			if ( I.env == Environment.PROD )
			{
				scheme = "https://";
			}
			return scheme + host + "/";
		}
		return string.Empty;
	}

	public static string GetWebSocketURL()
	{
		string host = GetWebSocketHostName();
		if ( host != string.Empty )
		{
			return "ws://" + host + "/";
		}
		return string.Empty;
	}

	public static string GetAjaxURL()
	{
		string url = GetMainURL();
		if ( url != string.Empty )
		{
			return url + "ajax/";
		}
		return string.Empty;
	}

	public static string GetSSLAjaxURL()
	{
		string url = GetSslURL();
		if ( url != string.Empty )
		{
			return url + "ajax/";
		}
		return string.Empty;
	}

	/// <summary>
	/// Example: charaId "12" gives the image URL followed by chara/thumb/only/12.png, or an empty
	/// string when there is no image host.
	/// </summary>
	public static string GetCharaBodyUrl( string charaId )
	{
		string url = GetImgURL();
		if ( url != string.Empty )
		{
			return url + "chara/thumb/only/" + charaId + ".png";
		}
		return string.Empty;
	}
}
