/*
 * Plays a trailer: shows a loading screen and loads the trailer bytes as a text asset. It writes
 * them to trail.mp4 in the temporary cache, hides the loading screen, plays the file full screen,
 * then invokes the callback at most once.
 */
using UnityEngine;
using System;
using Tallafen.Common;

namespace Tallafen.Episode
{
	public class TrailerPlayer
	{
		public static void Play(int trailId, Action callback)
		{
			bool callbackCalled = false;

			UiController uiController = UiController.GetInstance();
			if(uiController != null)
			{
				uiController.NativeSceneManager.ShowLoadingScreenWithoutFade(false, null);
			}

			try
			{
				AstHelper.LoadFromTrailereAsTextAssetAsync(Ast.Trailer, trailId, (TextAsset textAsset)=>
				{
					string path = Application.temporaryCachePath + "/trail.mp4";

					// Every trailer shares this path, so any earlier file is replaced.
					if(System.IO.File.Exists(path)) System.IO.File.Delete(path);
					System.IO.File.WriteAllBytes(path, textAsset.bytes);

					if(uiController != null)
					{
						uiController.NativeSceneManager.HideLoadingScreenWithoutFade(null);
					}
					Handheld.PlayFullScreenMovie(path, Color.black, FullScreenMovieControlMode.Hidden);

					if(!callbackCalled && callback != null)
					{
						callbackCalled = true;
						callback();
					}
				});

			}
			catch
			{
				if(uiController != null)
				{
					uiController.NativeSceneManager.HideLoadingScreenWithoutFade(null);
				}
				if(!callbackCalled && callback != null)
				{
					callbackCalled = true;
					callback();
				}
			}
		}
	}
}
