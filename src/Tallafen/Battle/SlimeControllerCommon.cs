/*
 * Holds shared helpers for a singleton MonoBehaviour. They fade objects through iTween by
 * rewriting alpha on exSprite, exSpriteFont and TextMesh. They convert between screen and a fixed
 * 640x1136 game space, set or interpolate local positions, schedule delayed actions through one
 * named coroutine, pick atlas sprites by name, and clamp, wrap and round values. They also
 * instantiate prefabs, draw debug GUI controls and compute easing curves. Many static helpers
 * reach the instance through Singleton GetInstance, so coordinate conversion needs displaySize set
 * first, and timeouts run and stop on that instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Battle
{
	public class SlimeControllerCommon : Singleton<SlimeControllerCommon>
	{
		/// <summary>
		/// Each axis is its own bit and the combined members are ORs of them. SetLocalPos and
		/// AddLocalPos test the bits with &amp;, so XZ touches only x and z.
		/// </summary>
		public enum eAxisType : int
		{
			X = 1 << 0,
			Y = 1 << 1,
			Z = 1 << 2,
			XY = X | Y,
			XZ = X | Z,
			YZ = Y | Z,
			XYZ = X | Y | Z,
		}
		
 
		/// <summary>
		/// ゲーム用の解像度.
		/// </summary>
		public static Vector2 GAME_SIZE = new Vector2(640, 1136);
		/// <summary>
		/// GetDisplayPer divides GAME_SIZE.y by this height; a zero y makes the float division give
		/// infinity.
		/// </summary>
		public Vector2			displaySize;
		
		private static System.Action	aze = null;

		public int frameRate = 30;

		//----------------------------------------------------------------------------------
		private void OnGUI()
		{

		}

		//----------------------------------------------------------------------------------
		private static readonly string	kTimeoutCoroutineName = "MyCoroutine";
		//******************************************************************
		/// <summary>
		/// Objectのフェードアニメーションで消す。
		/// </summary>
		//******************************************************************
		public static void ObjectDisableWithAnim(GameObject target)
		{
			// An object that is already inactive is left as is, so it is not faded a second time.
			// The tween drives nowValue from 0 to 1 over 0.4 s and sets alpha to 1 - nowValue, and
			// only oncomplete deactivates the object.
			if (target.activeSelf == false)
				return;
			
			// easeTypeの一覧
			// http://itween.pixelplacement.com/documentation.php?page=ease
			iTween.ValueTo(target
							, iTween.Hash(
								"from", 0.0f
								, "to", 1.0f
								, "time", 0.4
								, "easeType", iTween.EaseType.easeInOutQuad
								, "onupdate", (System.Action<float>)((nowValue) => {
                                                                        Singleton<SlimeControllerCommon>.GetInstance().Ex2dAlphaChange(target, 1 - nowValue);
								})
								, "oncomplete", (System.Action)(() => {
									target.SetActive(false);
								})
								));
		}
		//******************************************************************
		/// <summary>
		/// Objectのフェードアニメーションで出す。
		/// </summary>
		//******************************************************************
		public static void ObjectActiveWithAnim(GameObject target, List<string> excludes = null)
		{
			
			// An object that is already active is left at its current alpha.
			if (target.activeSelf == true  ) 
                return;
			
			// The object must be active before the alpha change and tween; it then starts at alpha
			// 0 and rises to 1 over 0.4 s, skipping children named in excludes.
			target.SetActive(true);
			
			Singleton<SlimeControllerCommon>.GetInstance().Ex2dAlphaChange(target, 0, excludes);
			
			// easeTypeの一覧
			// http://itween.pixelplacement.com/documentation.php?page=ease
			iTween.ValueTo(target
							, iTween.Hash(
								"from", 0.0f
								, "to", 1.0f
								, "time", 0.4
								, "easeType", iTween.EaseType.easeInOutQuad
								, "onupdate", (System.Action<float>)((nowValue) => {
                                                                        Singleton<SlimeControllerCommon>.GetInstance().Ex2dAlphaChange(target, nowValue,excludes);
								})
								, "oncomplete", (System.Action)(() => {
									
								})
								));
			
		}
		//******************************************************************
		/// <summary>
		/// 特定文字おきに特定文字列を挿入する
		/// </summary>
		/// <param name='_baseString'>
		/// _base string.
		/// </param>
		/// <param name='_count'>
		/// _count.
		/// </param>
		/// <param name='_addString'>
		/// _add string.
		/// </param>
		//******************************************************************
		public static string StringInsertChara(string _baseString , int _count , string _addString){
			// Splits the string into chunks of _count characters joined by _addString: "abcdefg",
			// 3, "-" gives baseLen 3 and "abc-def-g". An empty base returns an empty string, and
			// _count 0 throws on the integer division.
			string ret = string.Empty;
			int baseLen = _baseString.Length / _count;
			if(_baseString.Length % _count > 0){
				baseLen++;
			}
			for(int i = 0 ; i < baseLen ; i ++){
				if(i > 0){
					ret += _addString;
				}
				// The last chunk may be shorter, so it takes the remainder rather than a fixed
				// length.
				if((_count * i) + _count > _baseString.Length){
					ret += _baseString.Substring(_count * i);
				}else{
					ret += _baseString.Substring(_count * i , _count);
				}
			}
			return ret;
		}
		//******************************************************************
		/// <summary>
		/// unixtimeを得る
		/// </summary>
		/// <returns>The timestamp.</returns>
		//******************************************************************
		public static uint GetTimestamp()
		{
			// Whole seconds since 1970-01-01 UTC, with the fraction dropped by the uint cast.
			return (uint)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalSeconds;
		}
		//******************************************************************
		/// <summary>
		/// UnixTimeをDateTimeに変換
		/// </summary>
		/// <returns>The timestamp.</returns>
		//******************************************************************
		public static System.DateTime TimestampToUtcDate(uint timestamp)
		{
			// Inverse of GetTimestamp, giving a UTC DateTime.
			return new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddSeconds(timestamp);
		}
		
		
		//******************************************************************
		/// <summary>
		/// スクリーン座標の変換
		/// </summary>
		/// <param name="iVec">I vec.</param>
		//******************************************************************
		public static Vector2 ToGameVector2(Vector3 iVec)
		{
			//レシオ(画面の大きさの計測が終わった後に行わなければならない)
			return ToGameVector2(iVec.x, iVec.y);
		}
		//******************************************************************
		/// <summary>
		/// Uities the vector2.
		/// </summary>
		//******************************************************************
		public static Vector2 ToGameVector2(Vector2 iVec)
		{
			return ToGameVector2(iVec.x, iVec.y);
		}
		//******************************************************************
		/// <summary>
		/// Unityの座標系をゲーム用の座標系に置き換える
		/// </summary>
		//******************************************************************
		public static Vector2 ToGameVector2(float x, float y)
		{
			// Both axes are scaled by the height ratio only: with displaySize.y 568 the ratio is
			// 2, so (100, 50) becomes (200, 100).
			float displayPer = GetDisplayPer();
			return new Vector2(x * displayPer , y * displayPer);
		}
		
		public static float GetDisplayPer(){
			// The ratio of game height 1136 to the measured display height.
			float displayPer = GAME_SIZE.y / Singleton<SlimeControllerCommon>.GetInstance().displaySize.y;
			return displayPer;
		}
		
		//*******************************************
		//指定したtransformのサイズを元に
		//当ディスプレイでのtransform座標系でのサイズを出す。
		//引数perでサイズを調整する。100%なら100
		//*******************************************
		public static float GetTransformSizeByDisplayPer(float per){
			// Returns per percent of the game width: per 50 gives 640 * 0.01 * 50 = 320, and the
			// result is never negative.
			return Math.Abs(GAME_SIZE.x * 0.01f * per);
		}
		
		//******************************************************************
		/// <summary>
		/// Gets the transform right.
		/// 端を取得する
		/// </summary>
		/// <returns>The transform right.</returns>
		//******************************************************************
		public static float GetRightX(){
			// Half the game width, 320, which is the right edge when the centre is the origin.
			return GAME_SIZE.x/2.0f;
		}
		
		public static float GetTopY(){
			// Half the game height, 568.
			return GAME_SIZE.y/2.0f;
		}
		
		/// <summary>
		/// Maps a centred x to a 0..1 ratio: -320 gives 0, 0 gives 0.5 and 320 gives 1.
		/// </summary>
		public static float GetXRtByTransformX(float transformX){
			// 左端を0とした位置にする
			float setPer = transformX + GAME_SIZE.x / 2;
			// 0-1の値にする
			return setPer / GAME_SIZE.x;
		}
		
		//******************************************************************
		/// <summary>
		/// EXスプライトフォントのインスタンスのアルファをかえる。
		/// フェードなどのため
		/// </summary>
		/// <param name="target">Target.</param>
		//******************************************************************
		public static void SetExFontAlpha(exSpriteFont target, float alpha)
		{
			// Keeps each colour's RGB and replaces only alpha on all four font colours.
			target.topColor = new Color(target.topColor.r, target.topColor.g, target.topColor.b, alpha);
			target.botColor = new Color(target.botColor.r, target.botColor.g, target.botColor.b, alpha);
			target.outlineColor = new Color(target.outlineColor.r, target.outlineColor.g, target.outlineColor.b, alpha);
			target.shadowColor = new Color(target.shadowColor.r, target.shadowColor.g, target.shadowColor.b, alpha);
		}
		
		public static void Ex2dAlphaChangeS(GameObject target, float alpha,List<string> excludes = null)
		{
			SlimeControllerCommon slimeCommon = Singleton<SlimeControllerCommon>.GetInstance();
			// Does nothing when no instance exists.
			if(slimeCommon!=null) slimeCommon.Ex2dAlphaChange(target,alpha,excludes);
		}

		
		/// <summary>
		/// Sets alpha on the target's own exSprite, exSpriteFont and TextMesh, then on those found
		/// by GetComponentsInChildren, which also returns the target's own components. Only the
		/// child exSprite loop skips names listed in excludes, so the target's own exSprite and
		/// every font and TextMesh still change.
		/// </summary>
		public void Ex2dAlphaChange(GameObject target, float alpha,List<string> excludes = null)
		{
			exSprite ex = target.GetComponent<exSprite>();
			exSpriteFont exF = target.GetComponent<exSpriteFont>();
			TextMesh tm = target.GetComponent<TextMesh>();
			
			if(ex != null){
				ex.color = new Color(ex.color.r, ex.color.g, ex.color.b, alpha);
			}
			if(exF != null){
				exF.topColor = new Color(exF.topColor.r, exF.topColor.g, exF.topColor.b, alpha);
				exF.botColor = new Color(exF.botColor.r, exF.botColor.g, exF.botColor.b, alpha);
				exF.outlineColor = new Color(exF.outlineColor.r, exF.outlineColor.g, exF.outlineColor.b, alpha);
				exF.shadowColor = new Color(exF.shadowColor.r, exF.shadowColor.g, exF.shadowColor.b, alpha);
			}
			if(tm != null){
				tm.color = new Color(tm.color.r, tm.color.g, tm.color.b, alpha);
			}
			
			exSprite[] exArray = target.GetComponentsInChildren<exSprite>();
			exSpriteFont[] exFArray = target.GetComponentsInChildren<exSpriteFont>();
			TextMesh[] tmArray = target.GetComponentsInChildren<TextMesh>();
			
			if(exArray != null && exArray.Length > 0){
				foreach(exSprite child in exArray){
					// A name is skipped when IndexOf finds it in excludes; a null list excludes
					// nothing.
					if(excludes == null || excludes.IndexOf(child.name) < 0)
						child.color = new Color(child.color.r, child.color.g, child.color.b, alpha);
				}
			}
			if(exFArray != null && exFArray.Length > 0){
				foreach(exSpriteFont child in exFArray){
					child.topColor = new Color(child.topColor.r, child.topColor.g, child.topColor.b, alpha);
					child.botColor = new Color(child.botColor.r, child.botColor.g, child.botColor.b, alpha);
					child.outlineColor = new Color(child.outlineColor.r, child.outlineColor.g, child.outlineColor.b, alpha);
					child.shadowColor = new Color(child.shadowColor.r, child.shadowColor.g, child.shadowColor.b, alpha);
				}
			}
			if(tmArray != null && tmArray.Length > 0){
				foreach(TextMesh child in tmArray){
					child.color = new Color(child.color.r, child.color.g, child.color.b, alpha);
				}
			}
		}
		
		
		//************
		//座標を相対値で動かす
		//************
		public static Vector3 movePosition(GameObject target, Vector3 now, float x=0, float y=0, float z=0){
			// The offset is added to the passed now vector, not to the object's current
			// localPosition.
			Vector3 ret = new Vector3(now.x + x , now.y + y , now.z + z);
			target.transform.localPosition = ret;
			return ret;
		}
		//************
		//座標を指定値で動かす
		//************
		public static Vector3 setPositionX(GameObject target, float x){
			// Reads the current localPosition and replaces only x.
			Vector3 ret =  setPositionX(target,target.transform.localPosition,x);
			return ret; 
		}
		
		//
		public static Vector3 setPositionX(GameObject target, Vector3 now, float x){
			// Takes y and z from now, so a stale now can move those axes as well.
			Vector3 ret = new Vector3(x , now.y  , now.z );
			target.transform.localPosition = ret;
			return ret;
		}
		//
		public static Vector3 setPositionY(GameObject target, float y){
			Vector3 ret =  setPositionY(target,target.transform.localPosition,y);
			return ret; 
		}
		//
		public static Vector3 setPositionY(GameObject target, Vector3 now, float y){
			Vector3 ret = new Vector3(now.x , y  , now.z );
			target.transform.localPosition = ret;
			return ret;
		}
		//
		public static Vector3 setPositionZ(GameObject target, float z){
			Vector3 ret =  setPositionZ(target,target.transform.localPosition,z);
			return ret; 
		}
		//
		public static Vector3 setPositionZ(GameObject target,Vector3 now, float z){
			Vector3 ret = new Vector3(now.x , now.y , z);
			target.transform.localPosition = ret;
			return ret;
		}
		
		//
		public static void setPositionAnimX(GameObject target, float fromPos, float toPos, float rt)
		{
			// Interpolates between fromPos and toPos by rt and writes only x.
			setPositionX(target, CalcPosionAnim(fromPos, toPos, rt));
		}
		//
		public static void setPositionAnimY(GameObject target, float fromPos, float toPos, float rt)
		{
			setPositionY(target, CalcPosionAnim(fromPos, toPos, rt));
		}
		//
		public static void setPositionAnimZ(GameObject target, float fromPos, float toPos, float rt)
		{
			setPositionZ(target, CalcPosionAnim(fromPos, toPos, rt));
		}
		//
		public static void setPositionAnim(GameObject target, Vector3 fromPos, Vector3 toPos, float rt)
		{
			(target.gameObject).transform.localPosition = new Vector3(CalcPosionAnim(fromPos.x, toPos.x, rt), CalcPosionAnim(fromPos.y, toPos.y, rt), CalcPosionAnim(fromPos.z, toPos.z, rt));
		}
		
		// 
		private static float CalcPosionAnim(float fromPos, float toPos, float rt)
		{
			// Linear interpolation without clamping: from 10 to 20 at rt 0.25 gives 12.5, and rt
			// above 1 goes past toPos.
			return (((float)fromPos) * (1f - rt)) + (((float)toPos) * rt);
		}
		
		//
		public static void setScaleAnimXY(GameObject target, Vector3 fromScale, Vector3 toScale, float rt)
		{
			(target.gameObject).transform.localScale = new Vector3(fromScale.x + (toScale.x - fromScale.x) * rt, fromScale.y + (toScale.y - fromScale.y) * rt, fromScale.z);
		}
		//
		
		//******************************************************************
		/// <summary>
		/// 指定座標を設定する
		/// </summary>
		/// <returns>The local position.</returns>
		/// <param name="iTarget">I target.</param>
		/// <param name="iPos">I position.</param>
		/// <param name="iType">I type.</param>
		//******************************************************************
		public static Vector3 SetLocalPos(GameObject iTarget, Vector3 iPos, eAxisType iType)
		{
			return SetLocalPos(iTarget, iPos.x, iPos.y, iPos.z, iType);
		}	//SetLocalPos
		
		//
		public static Vector3 SetLocalPos(GameObject iTarget, float iX, float iY, float iZ, eAxisType iType)
		{
			// Only axes whose bit is set in iType are replaced: XZ with (1, 2, 3) on (5, 5, 5)
			// gives (1, 5, 3).
			Vector3 l_Buffer = iTarget.transform.localPosition;
			
			if((iType & eAxisType.X) != 0)
				l_Buffer.x = iX;
			if((iType & eAxisType.Y) != 0)
				l_Buffer.y = iY;
			if((iType & eAxisType.Z) != 0)
				l_Buffer.z = iZ;
			
			iTarget.transform.localPosition = l_Buffer;
			
			return l_Buffer;
		}	//SetLocalPos
		
		
		//******************************************************************
		/// <summary>
		/// 指定座標を足す
		/// </summary>
		/// <returns>The local position.</returns>
		/// <param name="iTarget">I target.</param>
		/// <param name="iPos">I position.</param>
		/// <param name="iType">I type.</param>
		//******************************************************************
		public static Vector3 AddLocalPos(GameObject iTarget, Vector3 iPos, eAxisType iType)
		{
			// Adds the vector's components on the selected axes only.
			return AddLocalPos(iTarget, iPos.x, iPos.y, iPos.z, iType);
		}	//AddLocalPos
		
		//
		public static Vector3 AddLocalPos(GameObject iTarget, float iX, float iY, float iZ, eAxisType iType)
		{
			// Same axis selection as SetLocalPos, but the values are added to the current
			// position.
			Vector3 l_Buffer = iTarget.transform.localPosition;
			
			if((iType & eAxisType.X) != 0)
				l_Buffer.x += iX;
			if((iType & eAxisType.Y) != 0)
				l_Buffer.y += iY;
			if((iType & eAxisType.Z) != 0)
				l_Buffer.z += iZ;
			
			iTarget.transform.localPosition = l_Buffer;
			
			return l_Buffer;
		}	//AddLocalPos
		
		//******************************************************************
		/// <summary>
		/// time秒後に実行
		/// </summary>
		/// <returns>The timeout.</returns>
		/// <param name="action">Action.</param>
		/// <param name="time">Time.</param>
		//******************************************************************
		public static void SetTimeoutS(System.Action action,float time, GameObject target = null)
		{
			// Runs the timeout on the singleton instance.
			Singleton<SlimeControllerCommon>.GetInstance().SetTimeout(action,time,target);
		}
		public void SetTimeout(System.Action action,float time, GameObject target = null)
		{
			// StartCoroutine by name passes a single argument, so the action, delay and target
			// travel together in one Hashtable.
			Hashtable data = new Hashtable();
			data.Add("action",action);
			data.Add("time", time);
			// With no target given, the controller's own GameObject decides whether the action
			// still runs.
			if( target == null )	data.Add("target", this.gameObject);
			else					data.Add("target", target);
			
			// Each call starts a separate coroutine under the shared name.
			StartCoroutine(kTimeoutCoroutineName, data);
		}
		private IEnumerator MyCoroutine(Hashtable data)
		{
			// The requested time is multiplied by Time.timeScale before being passed to
			// WaitForSeconds, which counts scaled time: 1 s at timeScale 2 becomes
			// WaitForSeconds(2).
			yield return new WaitForSeconds((float)data["time"] * Time.timeScale);
			
			// The cast gives Unity's null comparison, so a target destroyed during the wait skips
			// the action.
			if((GameObject)data["target"] != null)
			{
				System.Action action = (System.Action)data["action"];
				action();
			}
		}	//MyCoroutine

		
		//******************************************************************
		/// <summary>
		/// StopTimeout
		/// </summary>
		//******************************************************************
		public static void StopTimeout()
		{
			// Does nothing when no instance exists.
			if(Singleton<SlimeControllerCommon>.GetInstance() != null)
				Singleton<SlimeControllerCommon>.GetInstance()._StopTimeout();
		}
		private void _StopTimeout()
		{
			// Stopping by name stops every pending timeout started by SetTimeout on this instance,
			// not just one.
			StopCoroutine(kTimeoutCoroutineName);
		}
		
		
		//******************************************************************
		/// <summary>
		/// テクスチャの名前でExSpriteに紐付けを行う
		/// </summary>
		/// <param name="name">Name.</param>
		//******************************************************************
		public static void SetExSpriteByName(GameObject _gameObj,string name) {
			// Objects without an exSprite are skipped.
			exSprite ex = _gameObj.GetComponent<exSprite>();
			if(ex!=null)
				SetExSpriteByName(ex, name);
		}
		//
		public static void SetExSpriteByName(exSprite exsprite,string name) {
			// Returns without change on a null sprite, a null atlas, an empty name or a name the
			// atlas does not contain.
			if(exsprite == null)		return;
			if(exsprite.atlas   == null)	return;
			if(string.IsNullOrEmpty(name) == true)	return;
			
			int num = exsprite.atlas.GetIndexByName(name);
			if(num < 0)	return;
			
			//
			exsprite.SetSprite(exsprite.atlas, num, false);
			// Commit pushes the new sprite to the mesh.
			exsprite.Commit();
		}
		
		//
		public static void SetExSpriteByName(exSpriteBorder exborder,string name) {
			// Returns without change on a null border, a null atlas or an empty name.
			if(exborder == null)		return;
			if(exborder.atlas   == null)	return;
			if(string.IsNullOrEmpty(name) == true)	return;
			
			//
			exborder.SetBorder(exborder.guiBorder , exborder.atlas , exborder.atlas.GetIndexByName(name));
			
			// Commit pushes the new border to the mesh.
			exborder.Commit();
		}
		
		//******************************************************************
		/// <summary>
		/// 値を範囲内に収める
		/// </summary>
		//******************************************************************
		public static T Limit<T>(ref T v, T min, T max) where T : System.IComparable
		{
			// Max is checked before min, so v = 15 with range 0..10 becomes 10; if min is greater
			// than max the result is min. The value is written back through ref and also returned.
			if(v.CompareTo(max) > 0)
				v = max;
			if (v.CompareTo(min) < 0)
				v = min;
			return v;
		}	//Limit
		
		// 指定かみぎのループ
		public static int Loop(int v, int min, int max)
		{
			// Wraps by adding or subtracting max once, and min is only compared: 12 in 0..10 gives
			// 2, -3 gives 7, and 25 gives 15.
			if(v > max)
				v -= max;
			if(v < min)
				v += max;
			return v;
		}	//Loop
		
		
		// 指定かみぎのループfloat
		public static float Loop(float v, float min, float max)
		{
			// Same single wrap as the int version.
			if(v > max)
				v -= max;
			if(v < min)
				v += max;
			return v;
		}	//Loop
		
		
		//******************************************************************
		/// <summary>
		/// FindChildGameObject
		/// </summary>
		//******************************************************************
		public static GameObject FindChildGameObjectByName(GameObject parent ,string name)
		{
			// Looks the name up under parent's transform and returns null when nothing is found.
			Transform trans = parent.transform.FindChild(name);
			if(trans != null)
				return trans.gameObject;
			else
				return null;
		}
		
		// 
		public static TextMesh GetChileTextMesh(GameObject parent, string name)
		{
			Transform trans = parent.transform.FindChild(name);
			if(trans != null)
				return trans.gameObject.GetComponent("TextMesh") as TextMesh;
			else
				return null;
		}
		
		// スクリーン座標の中心を(0,0)とするように変換する。
		public static Vector2 ButtonPosToGamePos(Vector2 displayPos)
		{
			// Moves the origin to the screen centre: (0, 0) becomes (-320, -568).
			return new Vector2(displayPos.x - GetRightX(), displayPos.y - GAME_SIZE.y / 2);
		}
		public static Vector3 ButtonPosToGamePos(Vector2 displayPos, float z)
		{
			return new Vector3(displayPos.x - GetRightX(), displayPos.y - GAME_SIZE.y / 2, z);
		}
		//****
		//ユニティならではの丸め
		//****
		public static float Round(float target,float unit){
			// Rounds to the nearest multiple of unit, with halves going away from zero; the (int)
			// casts truncate toward zero.
			float ret;
			if(target >= 0){
				// Example: 7 with unit 5 has remainder 2 < 2.5 and gives 5; 8 has remainder 3 and
				// gives 5 * (int)2.6 = 10.
				if( target%unit >= unit /2){
					ret = unit * (int)(target/unit+1);
				}else{
					ret = unit * (int)(target/unit);
				}
			}else{
				// Uses the absolute remainder, so -8 gives 5 * (int)(-2.6) = -10.
				if( Mathf.Abs(target)%unit >= unit /2){
					ret = unit * (int)(target/unit-1);
				}else{
					ret = unit * (int)(target/unit);
				}
			}
			return ret;
		}
		
		//
		public static GameObject Instantiate(GameObject prefab, GameObject parent, Vector3 localPos)
		{
			// A null prefab returns null instead of instantiating.
			if(prefab == null)
				return null;
			GameObject go = GameObject.Instantiate(prefab) as GameObject;
			// Parenting is done before localPosition is set, so the position applies relative to
			// the new parent.
			go.transform.parent = parent.transform;
			go.transform.localPosition = localPos;
			return go;
		}
		
		
		public static GameObject Instantiate(GameObject prefab, GameObject parent)
		{
			// Reuses the prefab's own localPosition under the new parent.
			GameObject go = Instantiate(prefab, parent, prefab.transform.localPosition);
			return go;
		}
		
		//
		public static GameObject InstantiateByPath(string path, GameObject parent, Vector3 localPos)
		{
			// Loads the prefab from Resources by path; when Load returns null or a non-GameObject,
			// the as-cast gives null and the result is null.
			GameObject go = Instantiate(Resources.Load(path) as GameObject, parent, localPos);
			return go;
		}
		
		//
		public static GameObject InstantiateByPath(string path, GameObject parent)
		{
			GameObject go = Instantiate(Resources.Load(path) as GameObject, parent);
			return go;
		}
		
		
		//
		public static void DestroyChildren(GameObject root)
		{
			// Children are collected first, so destroying them does not change the transform
			// enumeration while it is being walked.
			List<GameObject> bArray = new List<GameObject>();
			foreach (Transform child in root.transform)
			{
				bArray.Add(child.gameObject);
			}
			
			foreach (GameObject child in bArray)
			{
				// DestroyImmediate removes each child at once rather than at the end of the frame.
				GameObject.DestroyImmediate(child.gameObject);
			}
		}
		//******************************************************************
		/// <summary>
		/// ボタンの設定を行う
		/// </summary>
		/// <param name="left">Left.</param>
		/// <param name="top">Top.</param>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		/// <param name="name">Name.</param>
		/// <param name="action">Action.</param>
		//******************************************************************
		public static void SetGUIButton(float left, float top, float width, float height , string name , System.Action action, bool repeat=false)
		{
			// Immediate-mode GUI, so this must be called from OnGUI each frame; Button fires on
			// release, and RepeatButton fires while held.
			Rect rect = new Rect(left,top,width,height);
			
			if(repeat){
				if(UnityEngine.GUI.RepeatButton(rect, name)){
					action();
				}
			}else{
				if(UnityEngine.GUI.Button(rect, name)){
					action();
				}
			}
		}
		//******************************************************************
		/// <summary>
		/// Screenサイズをもとにボタンの位置指定をして設定を行う
		/// </summary>
		/// <param name="left">Left.</param>
		//******************************************************************
		public static void SetGUIButtonByScreensize(float leftRt , float topRt , float widthRt=0.1f, float heightRt=0.1f ,string name = "" , System.Action action = null ,bool repeat=false){
			// The rect values are truncated to whole pixels. Height is taken from screen width
			// like the width, so the 0.1 defaults give a square button.
			SetGUIButton((int)(UnityEngine.Screen.width * leftRt),
						 (int)(UnityEngine.Screen.height * topRt),
						 (int)(UnityEngine.Screen.width * widthRt),
						 (int)(UnityEngine.Screen.width  * heightRt),
						 name,
						 action,repeat);
		}
		//
		public static void SetGuiScrollbar(float left, float top, float width, float height ,string name , float from , float to , ref float value){
			Rect rect = new Rect(left,top,width,height);
			// The slider writes its value back through ref; the label to its right is 5% of screen
			// height tall, which replaces the height passed in, and shows the value to two
			// decimals.
			value = UnityEngine.GUI.HorizontalSlider(rect,value , from , to);
			
			height = (int)(UnityEngine.Screen.height * 0.05f);
			rect = new Rect(left + width,top,UnityEngine.Screen.width - left - width,height);
			UnityEngine.GUI.Label(rect , name +":" + value.ToString("0.00"));
		}
		//
		public static void SetGuiScrollbarByScreensize(float leftRt , float topRt , float widthRt , float heightRt ,string name , float from , float to , ref float value){
			// Converts the ratios to whole pixels of the current screen before drawing.
			int left 	= (int)(UnityEngine.Screen.width  * leftRt);
			int top 	= (int)(UnityEngine.Screen.height * topRt);
			int width 	= (int)(UnityEngine.Screen.width  * widthRt);
			int height 	= (int)(UnityEngine.Screen.height * heightRt);
			SetGuiScrollbar(left,top,width,height ,name,from,to,ref value);
		}
		
		//
		/** セーブデータをすべて削除 */
		public static void ResetSaveDatafile()
		{
			// Deletes every PlayerPrefs key.
			UnityEngine.PlayerPrefs.DeleteAll();
		}
		
		
		//******************************************************************
		/// <summary>
		/// 加速の設定を行う
		/// </summary>
		/// <param name="time">Time.</param>
		/// <param name="duration">Duration.</param>
		//******************************************************************
		// 加速.
		public static float EaseInQuadratic(float time, float duration)
		{
			// Clamps time to duration and returns (t/d)^2: t = 1, d = 2 gives 0.25, and any t past
			// d gives 1.
			if (time > duration) time = duration;
			time /= duration;
			return time * time;
		}	//EaseInQuadratic
		
		
		// ★TIME以下RTの動き方を変える
		public static float EaseOutQubicRT(float time, float duration)
		{
			// The first half rises 0 to 1 with an ease-out cubic, and the second half mirrors it
			// back to 0. With d = 2, t = 0.5 and t = 1.5 both give 0.875, and t = 2 gives 0.
			if (time > duration) time = duration;
			if( time > duration/2) return EaseOutQubic(time - duration/2, duration/2 , true);
			return EaseOutQubic(time, duration/2, false);
		}	//EaseOutQubicRT
		
		
		// 
		// isReverse = trueでlerp.1->0
		// isReverse = falseでlerp.0->1
		public static float EaseOutQubic(float time, float duration , bool isReverse)
		{
			// Reverse mirrors time, so the curve runs 1 to 0 instead of 0 to 1.
			if (time > duration) time = duration;
			if (isReverse)	time = duration - time;
			//
			time /= duration;
			// Shifting t/d into -1..0 makes (t-1)^3 + 1 fast at the start and flat at the end: t/d
			// = 0.5 gives 0.875.
			time--;
			return (time * time * time) + 1;
		}	//EaseOutQubic
		//******************************************************************
		/// <summary>
		/// Quintic
		/// </summary>
		/// <returns>The out quintic.</returns>
		/// <param name="time">Time.</param>
		/// <param name="duration">Duration.</param>
		//******************************************************************
		public static float EaseOutQuintic(float time, float duration, bool isReverse)
		{
			// Same clamp and mirror as the cubic version.
			if(time > duration)	time = duration;
			if(isReverse)	time = duration - time;
			//
			time /= duration;
			time--;
			// Fifth power: t/d = 0.5 gives 1 - 0.03125 = 0.96875, closer to 1 than the cubic
			// curve.
			return (time * time * time * time * time) + 1;
		}	//EaseOutQuintic
		
	}	//SlimeControllerCommon
}
