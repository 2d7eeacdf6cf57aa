/*
 * Holds two helpers. UniqueRandom hands out each integer in a range once, in random order, until
 * the range is used up. Util is a set of static helpers for timers, translation, image loading,
 * resource instancing, recursive changes over a Transform hierarchy, sprite alpha, text conversion
 * and file writing. Timer, translation and image calls go through one UtilHelper, found in the
 * scene or built from the "UtilHelper" resource and kept alive across scene loads.
 */
using UnityEngine;
using System.Text.RegularExpressions;
using System.IO;
using Tallafen.Common;

/**
 * ランダム取得　クラス
 */
class UniqueRandom {

    private int rand_max;        // 乱数の最大
    private int rand_min;        // 乱数の最小
    private int rand_range;    // 乱数の範囲
    /// <summary>
    /// One flag per value in the range; index k stands for rand_min + k.
    /// </summary>
    private bool[] check;        // 乱数チェックフラグ
    private System.Random rand;    // 乱数オブジェクト
    /// <summary>
    /// Index of the last slot given out; the next search starts just after it.
    /// </summary>
    private int last_num;        // 前回の乱数
    private int remain;        // 残りの乱数の数

    /**
     * コンストラクタ.
     */
    public UniqueRandom(int imin, int imax)
    {
        rand_max        = imax;
        rand_min        = imin;
        // The range is inclusive, so (1, 6) gives 6 slots.
        rand_range        = imax - imin + 1;
        check    = new bool[rand_range];
        Reset();
    }

    /**
     * 初期化処理.
     */
    public void Reset() {

        for(int i = 0; i < rand_range; ++i) {
            check[i] = false;        // すべて未取得状態にする
        }

        rand        = new System.Random();
        last_num    = 0;
        remain        = rand_range;    // 残りの乱数の数＝配列数に一致
    }

    /**
     * ユニークなランダムを返却.
     */
    public int Urand() {

        // After every value has been handed out, each call returns rand_min - 1 until Reset is
        // called.
        if(remain == 0) {
            // 残りの取得可能な乱数の数が0なら、範囲の数値より小さくして抜ける
            return rand_min - 1;
        }

        // System.Random.Next excludes its upper bound, so rand_max + 1 lets j reach rand_max.
        int j = rand.Next(rand_min, rand_max + 1);    // 乱数フェッチ

        // 乱数の参照位置を進めて、前回の乱数との衝突を防ぐ
        int position = last_num + 1;

        // 未取得の数値を数えるカウンタ
        int i = rand_min;

        // Walks the slots from last_num + 1, wrapping at the end and counting only unused ones,
        // and stops at the (j - rand_min)th unused slot. Since j never exceeds rand_max and i
        // grows by one per unused slot passed, wrapping continues until i reaches j. Example:
        // range 1 to 3, fresh state, j = 2. Position 1 is unused, so i goes to 2. Position 2 is
        // unused and i equals j, so value 3 is returned.
        while(i <= rand_max) {
            if(position >= rand_range) {
                position = 0;    // 配列アクセス用カウンタの範囲チェック
            }

            if(!check[position]) {    // 未取得の場合
                if(i == j) {    // 今回の乱数の取得分のとき
                    break;
                }
                ++i;
            }
            ++position;    // 配列アクセス用カウンタ
        }

        // 取得した乱数に対応する配列を「取得済み」にする

        check[position]        = true;            // 取得済みフラグを立てる
        last_num            = position;        // 前回の取得位置を記録
        --remain;                            // 残りの乱数数をデクリメント

        // Turns the slot index back into a value in rand_min..rand_max.
        return position + rand_min;
    }
}

/**
 * 便利処理系.
 */
public class Util
{

    // ヘルパーオブジェクト
    private static UtilHelper m_utilHelper;

    /**
     * UtilHelperを取得.
     */
    private static UtilHelper utilHelper
    {
        // Returns the cached helper if there is one; otherwise it searches the scene before
        // cloning the prefab, so an existing helper is reused rather than cloned again.
        get
        {
            if (m_utilHelper == null) {

                // シーン上に存在するか確認
                m_utilHelper = Object.FindObjectOfType(typeof(UtilHelper)) as UtilHelper;
                if (m_utilHelper == null) {

                    // プレハブを読み込んで、生成する
                    GameObject prefab = Resources.Load("UtilHelper") as GameObject;
                    GameObject clone = Object.Instantiate(prefab,prefab.transform.position,Quaternion.identity) as GameObject;

                    // 名前を変える
                    clone.name = "UtilHelper(auto gen)";
                    // シーンが変わっても、データが破棄されないように不破フラグを立てる
                    Object.DontDestroyOnLoad(clone);

                    // script部分を取得
                    m_utilHelper = clone.GetComponent<UtilHelper>();
                }
            }
            return m_utilHelper;
        }
    }

    // 指定時間後に、指定した処理を実行する
    public static void SetTimeout(System.Action fn, float sec) {
        utilHelper.SetTimeout(fn, sec);
    }
    /// <summary>
    /// Same as the other overload with the arguments swapped.
    /// </summary>
    public static void SetTimeout(float sec, System.Action fn) {
        utilHelper.SetTimeout(fn, sec);
    }
    // 翻訳する
    public static string Translate(string key) {
        return utilHelper.Translate(key);
    }
    // 翻訳する
    public static string Translate(string key, params object[] args) {
        return utilHelper.Translate(key, args);
    }
    // super Debug
    public static void SuperDebug(string str) {
    }
    // ログ出力(書式付き)
    public static void Log(string format, params object[] args) {
        // Fills format with args through string.Format before logging, so a brace in format that
        // is not a valid placeholder throws FormatException.
        Debug.Log(string.Format(format, args));
    }

    /**
     * 画像(ファイル)(単体）の読み込み.
     */
    public static void LoadImage(string url, System.Action<Texture2D> callback, bool isCache = false)
    {
        utilHelper.LoadImage(url,callback,isCache);
    }

    /**
     * 画像(ファイル）(複数）の読み込み.
     */
    public static void LoadImages(string[] urls, System.Action<Texture2D[]> callback, bool isCache = false)
    {
        utilHelper.LoadImages(urls,callback,isCache);
    }

    /**
     * 残り時間を文字列で返却する.
     */
    public static string getTimeStr(int remainSec) {

        // Splits the seconds into days, hours, minutes and seconds, with integer division giving
        // whole units at each step. Example: 90061 gives 1 day, 1 hour, 1 minute and 1 second.
        int _getremainDay = (int)Mathf.Floor(remainSec / 86400);
        int _getremainTimeWH = (remainSec - (_getremainDay * 86400));

        int _getremainHour = (int)Mathf.Floor(_getremainTimeWH / 3600);
        int _getremainTimeWM = (_getremainTimeWH - (_getremainHour * 3600));

        int _getremainMin = (int)Mathf.Floor(_getremainTimeWM / 60);
        int _getremainSec = (int)Mathf.Floor(_getremainTimeWM - (_getremainMin * 60));

        // Day, hour and minute parts are left out when zero, while the seconds part is always
        // shown. So 3600 becomes 1 plus the hour unit, then 0 plus the second unit, each number
        // followed by its translated unit.
        string remainDayStr         = _getremainDay     <= 0 ? string.Empty : _getremainDay.ToString() + Translate("TIME_DAY");
        string remainHourStr        = _getremainHour    <= 0 ? string.Empty : _getremainHour.ToString() + Translate("TIME_HOUR");
        string remainMinStr         = _getremainMin     <= 0 ? string.Empty : _getremainMin.ToString() + Translate("TIME_MIN");
        string remainSecStr         = _getremainSec.ToString() + Translate("TIME_SEC");

        string remainTimeText = remainDayStr + remainHourStr + remainMinStr + remainSecStr;

        return remainTimeText;
    }


    /**
     * エスケープ.
     */
    public static string Unescape( string str )
    {
        string str2 = str.Replace("u", "\\u");
        return Regex.Unescape(str2);
    }

    /**
     * BRタグを\nに変換.
     */
    public static string Br2NewLine( string str )
    {
        // Only the exact lowercase <br> is replaced, with the platform newline.
        return str.Replace("<br>",System.Environment.NewLine);
    }

    /**
     * 配下のオブジェクトのレイヤーを変更する.
     */
    public static void ChangeLayersRecursively( Transform trans, string name ) {

        // Changes only the descendants' layers, not the layer of trans itself, going depth first.
        int childCount = trans.childCount;
        for(int i=0;i<childCount;++i) {
            Transform child = trans.GetChild(i);
            child.gameObject.layer = LayerMask.NameToLayer(name);
            ChangeLayersRecursively(child,name);
        }
    }

    /**
     * リソース上のゲームオブジェクトを取得(ローカルにあれば、ローカル）.
     */
    public static GameObject GetResourceGameObject( ref GameObject obj, string path, bool isInitLocalPos = true ) {

        // Lazily creates into the caller's field: if obj already holds an object, it is returned
        // as is and path is not loaded.
        if (obj != null) {
            return obj;
        }

        obj = Object.Instantiate(Resources.Load(path)) as GameObject;

        if(isInitLocalPos) {
            // The new object has no parent here, so zeroing localPosition puts it at the world
            // origin.
            obj.transform.localPosition = Vector3.zero;
        }

        return obj;
    }
    public static GameObject GetResourceGameObject( ref GameObject obj, string path, Transform parent )
    {
        if (obj != null) {
            return obj;
        }

        obj = Object.Instantiate(Resources.Load(path)) as GameObject;
        // Parent is set before zeroing localPosition, because setting parent keeps the world
        // position; this order puts the object on the parent's origin.
        obj.transform.parent = parent;
        obj.transform.localPosition = Vector3.zero;

        return obj;
    }
    public static T GetResourceObject<T> ( ref T obj, string path ) where T : MonoBehaviour {
    
        if (obj != null) {
            return obj;
        }
        GameObject _obj = Object.Instantiate(Resources.Load(path)) as GameObject;
        // obj is set to the clone's component of type T, not to the GameObject.
        obj = _obj.GetComponent<T>();
        return obj;
    }

    /**
     * リソース上のオブジェクトの取得（ローカルにあれば、ローカル）.
     */
    public static T GetResourceObject<T>( ref T obj, string path, Transform parent ) where T : MonoBehaviour {
        if (obj != null) {
            return obj;
        }
        GameObject _obj = Object.Instantiate(Resources.Load(path)) as GameObject;
        obj = _obj.GetComponent<T>();

        obj.transform.parent = parent;
        obj.transform.localPosition = Vector3.zero;

        return obj;
    }

    /**
     * ゲームオブジェクトのリソースを削除.
     */
    public static void DestroyResourceGameObject( GameObject obj ) {
        // A null obj is ignored. The caller's reference is not cleared, since obj is not passed by
        // ref.
        if ( obj == null ) {
            return;
        }
        Object.Destroy(obj);
    }

    /**
     * オブジェクトのリソースを削除.
     */
    public static void DestroyResourceObject<T>( ref T obj ) where T : MonoBehaviour {
        
        if ( obj == null ) {
            return;
        }
                
        Object.Destroy(obj.gameObject);
        // Clears the caller's field so a later GetResourceObject call creates a fresh instance.
        obj = null;
    }
    
    /**
     * シェーダを再取得する(再帰呼び出し）.
     */
    public static void ResetShader(GameObject go)
    {
        // Reassigns each material's shader to the one Shader.Find returns for the same name, for
        // this object and, recursively, every child. The sharedMaterials are changed, so every
        // renderer using those materials is affected. Null material slots are skipped.
        if (go.renderer != null) {
            foreach(Material material in go.renderer.sharedMaterials) {
                if(material == null) continue;
                Shader shader = material.shader;
                material.shader = Shader.Find(shader.name);
            }
        }
        int childCount = go.transform.childCount;
        for(int i=0;i<childCount;++i) {
            GameObject child = go.transform.GetChild(i).gameObject;
            ResetShader(child);
        }
    }

    /**
     * ExSpriteクラスのカメラを設定(再帰呼び出し）.
     */
    public static void SetRenderCamerasRecursively(Transform trans, Camera camera)
    {
        // Covers descendants only, not trans itself. Each child's own subtree is handled before
        // the child, and a child with an exSprite skips the exSpriteBorder check.
        foreach(Transform child in trans){

            SetRenderCamerasRecursively(child,camera);

            exSprite sprite = child.GetComponent<exSprite>();
            if(sprite != null) {
                sprite.renderCamera = camera;
                continue;
            }

            exSpriteBorder border = child.GetComponent<exSpriteBorder>();
            if(border != null) {
                border.renderCamera = camera;
                continue;
            }
        }
    }

    /**
     * イベントディスパッチャのON/OFFを行う.
     */
    public static void HandleEventDispatcher(bool active,params string[] excludeEventDispatchers)
    {
        string[] list = excludeEventDispatchers;
        Tallafen.Common.UiController controller = Tallafen.Common.UiController.GetInstanceIfPossible();

        // ポップアップは常にアクティブなイベントディスパチャ
        if(controller != null && controller.PopupEventDispatcher != null)
        {
            // The popup dispatcher's name is added to the exclusions unless it is already there,
            // so it is never switched on or off here.
            var popupEventDispatcherName = controller.PopupEventDispatcher.name;
            if(System.Array.IndexOf(excludeEventDispatchers,popupEventDispatcherName) < 0)
            {
                // Copies the caller's names into a new array one longer, leaving the caller's
                // array unchanged.
                list = new string[excludeEventDispatchers.Length + 1];
                int i = 0;
                foreach(var name in excludeEventDispatchers)
                {
                    list[i] = name;
                    i++;
                }
                list[i] = popupEventDispatcherName;
            }
        }

        // isActiveを反映させる
        Tallafen.Common.EventDispatcher[] dispatchers
            = (Tallafen.Common.EventDispatcher[])Object.FindObjectsOfType(typeof(Tallafen.Common.EventDispatcher));

        for (int i=0; i<dispatchers.Length; i++) {
            // Dispatchers are matched by GameObject name, so every dispatcher sharing an excluded
            // name is left as it is, and all others get SetEnable(active).
            var index = System.Array.IndexOf(list,dispatchers[i].name);
            if(index < 0)
            {
                dispatchers[i].SetEnable(active);
            }
        }
    }

    /**
     * GameObject内のSprite系のAlphaを設定.
     */
    public static void SetAlphaColor (GameObject parentObject, float alpha)
    {
        {
            // The root's own components are handled first, and a root named Fade gets half the
            // alpha on its exSpriteBorder.
            SpriteRenderer sp = parentObject.transform.GetComponent<SpriteRenderer>();
            if(sp != null)
                sp.color = new Color(sp.color.r,sp.color.g,sp.color.b,alpha);
        }

        {

            exSpriteBorder sp = parentObject.transform.GetComponent<exSpriteBorder>();
            if(sp != null)
            {
                if(parentObject.name == "Fade"){
                    sp.color = new Color(sp.color.r,sp.color.g,sp.color.b,alpha/2f);
                }else{
                    sp.color = new Color(sp.color.r,sp.color.g,sp.color.b,alpha);
                }
            }
        }
        // GetComponentsInChildren also returns the root's components, so they are set again here
        // with the same values. Inactive children are skipped.
        SpriteRenderer[] spr = parentObject.transform.GetComponentsInChildren<SpriteRenderer>();
        for(int i = 0; i < spr.Length; i++)
        {
            spr[i].color = new Color(spr[i].color.r,spr[i].color.g,spr[i].color.b,alpha);
        }

        exSprite[] exSpr = parentObject.transform.GetComponentsInChildren<exSprite>();
        for(int i = 0; i < exSpr.Length; i++)
        {
            exSpr[i].color = new Color(exSpr[i].color.r,exSpr[i].color.g,exSpr[i].color.b,alpha);
        }

        exSpriteBorder[] exSpB = parentObject.transform.GetComponentsInChildren<exSpriteBorder>();
        for(int i = 0; i < exSpB.Length; i++)
        {
            // Any exSpriteBorder on an object named Fade gets half the alpha; for example, alpha 1
            // gives 0.5.
            if(exSpB[i].gameObject.name == "Fade"){
                exSpB[i].color = new Color(exSpB[i].color.r,exSpB[i].color.g,exSpB[i].color.b,alpha/2f);
            }else{
                exSpB[i].color = new Color(exSpB[i].color.r,exSpB[i].color.g,exSpB[i].color.b,alpha);
            }
        }
        TextMesh[] tm = parentObject.transform.GetComponentsInChildren<TextMesh>();
        for(int i = 0; i < tm.Length; i++)
        {
            tm[i].color = new Color(tm[i].color.r,tm[i].color.g,tm[i].color.b,alpha);
        }
    }

    /// <summary>
    /// Unlike the other helpers, this is an instance method, so it needs a Util object. It sets the
    /// render camera on the exSpriteBorder and exSpriteFont components of obj and its active
    /// children.
    /// </summary>
    public void SetExSpriteCamera(GameObject obj, Camera camera)
    {
        exSpriteBorder border = obj.GetComponent<exSpriteBorder>();
        if (border) border.renderCamera = camera;

        //一斉設定
        exSpriteBorder[] childBorder = obj.GetComponentsInChildren<exSpriteBorder>();

        if (childBorder != null)
        {
            for (int j = 0, jlen = childBorder.Length; j < jlen; j++) childBorder[j].renderCamera = camera;
        }

        exSpriteFont font = obj.GetComponent<exSpriteFont>();
        if (font) font.renderCamera = camera;

        //一斉設定
        exSpriteFont[] childFont = obj.GetComponentsInChildren<exSpriteFont>();

        if (childFont != null)
        {
            for (int j = 0, jlen = childFont.Length; j < jlen; j++) childFont[j].renderCamera = camera;
        }
    }

    /**
     * モデルのリセット.
     */
    public static void ResetModels()
    {
        // Calls ClearModel on each of the ten model manager types listed.
        ModelManager<MyModelManager, MyModel>.I.ClearModel();
        ModelManager<MyExtModelManager, MyExtModel>.I.ClearModel();
        ModelManager<UserCharaModelManager, UserCharaModel>.I.ClearModel();
        ModelManager<UserChatModelManager, UserChatModel>.I.ClearModel();
        ModelManager<UserDeckModelManager, UserDeckModel>.I.ClearModel();
        ModelManager<UserGolemModelManager, UserGolemModel>.I.ClearModel();
        ModelManager<UserItemModelManager, UserItemModel>.I.ClearModel();
        ModelManager<UserRodModelManager, UserRodModel>.I.ClearModel();
        ModelManager<UserSettingModelManager, UserSettingModel>.I.ClearModel();
        ModelManager<UserUnitModelManager, UserUnitModel>.I.ClearModel();
    }

    /**
     *  英数をチェック
     */
    public static bool CheckAlphanumeric(string str)
    {
        // An empty string counts as valid; otherwise every character must be an ASCII letter or
        // digit.
        if (str.Length == 0) return true;

        if (!Regex.Match(str, "^[a-zA-Z0-9]+$").Success) return false;

        return true;
    }

    /**
     * オブジェクトがNullなら、Trueを返す.
     */
    public static bool IsNull(object obj)
    {
        if(obj == null) {
            return true;
        }

        // A non-null object counts as null when its Equals reports equality with the string
        // "null", or when Equals throws MissingReferenceException.
        try {
            return obj.Equals("null");
        } catch(MissingReferenceException) {
            return true;
        }
    }

    /**
     * ファイル出力.
     */
    public static void WriteFile(System.IO.FileInfo fi, string txt,bool append)
    {
        StreamWriter sw;
        // With append set, text is added to the end of the file; otherwise CreateText starts the
        // file over. WriteLine adds a newline after txt.
        if(append){
            sw = fi.AppendText();
        }else{
            sw = fi.CreateText();
        }
        sw.WriteLine(txt);
        sw.Flush();
        sw.Close();
    }

    public static string ReplaceBR(string str)
    {
        // Replaces the two-character sequence backslash n and the uppercase <BR> with a newline,
        // and <CM> with a comma, in that order.
        string replacedText = str.Replace("\\n","\n")
                                    .Replace("<BR>","\n")
                                    .Replace("<CM>",",");
        return replacedText;
    }
}
