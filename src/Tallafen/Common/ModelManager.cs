/*
 * Generic per-subclass singleton that caches one JSON payload and serves it raw or parsed into K.
 * Static fields belong to each closed generic type, so every subclass has its own instance, cache
 * and loading state. GetInstance creates the subclass and runs Init, where the subclass picks its
 * ModelType; the Json setter uses that type to push My, MyExt or UserSetting data onward. GetModel
 * serves the cache unless it is empty or forceLoad is set, LoadModel waits frame by frame for one
 * fetch, and ClearModel resets both.
 */
using UnityEngine;
using System.Collections;
using System;


namespace Tallafen.Common {
    public abstract partial class ModelManager<T,K> : UnityEngine.Object where T : ModelManager<T,K> where K : ModelBase, new() {

        /// <summary>
        /// Each subclass Init picks one member; the Json setter only reacts to My, MyExt and
        /// UserSetting.
        /// </summary>
        public enum ModelType {
        [LabeledArrayEnum("my","user/my")]
            My = 0,
        [LabeledArrayEnum("myExt","user/myext")]
            MyExt = 1,
        [LabeledArrayEnum("userDecks","deck/list")]
            UserDeck = 2,
        [LabeledArrayEnum("userCharas","chara/usercharas")]
            UserChara = 3,
        [LabeledArrayEnum("userUnit","unit/status")]
            UserUnit = 4,
        [LabeledArrayEnum("userRod","rod/status")]
            UserRod = 5,
        [LabeledArrayEnum("userItems","item/list")]
            UserItem = 6,
        [LabeledArrayEnum("golemList","user-golem/list")]
            UserGolem = 7,
        [LabeledArrayEnum("setting","usersetting/my")]
            UserSetting = 8,
        [LabeledArrayEnum("userChats", "chat/status" )]
            UserChat = 9,
        [LabeledArrayEnum("infos", "info/list" )]
            Info = 10,
        }
        /// <summary>
        /// Stays at My (0) until a subclass Init assigns it.
        /// </summary>
        protected ModelType m_CurrentModelType;
        
        /// <summary>
        /// Moves through NotLoad, Loading and Loaded inside LoadModel; only ClearModel sets it back
        /// to NotLoad.
        /// </summary>
        private enum LoadingState {
            NotLoad,
            Loading,
            Loaded,
        }

        static private T m_instance = null;
        static protected JSONObject m_Json;
        public UiController m_UiController;
        static private LoadingState loadingState = LoadingState.NotLoad;

        protected ModelManager () {}

        public static T GetInstance () {
            // Casting to object compares references only, which bypasses UnityEngine.Object's
            // overloaded ==; that operator would treat this non-scene instance as null.
            if ((object)m_instance == null) {
                m_instance = (T)Activator.CreateInstance(typeof(T));
                // Init runs once, right after creation and before any caller receives the
                // instance.
                m_instance.Init();
            }
            return m_instance;
        }

        public static T I {
            get { return GetInstance(); }
        }
        
        public JSONObject Json {
            // The cache is replaced first; when there is no UiController, the rest is skipped,
            // including the UserSetting call to App.
            set {
                m_Json = value;
                if(m_UiController == null) {
                    return;
                }
                switch(m_CurrentModelType) {
                    case ModelType.My:
                        m_UiController.UpdateHeaderData(m_Json);
                        break;
                    
                    case ModelType.MyExt:
                        m_UiController.UpdateHeaderExtData(m_Json);
                        break;
                    
                    case ModelType.UserSetting:
                        App.UpdateSettingData(m_Json);
                        break;
                
                    default:
                        break;
                }
            }
            get {
                return m_Json;
            }
        }

        public void SetUiController( UiController uiController ) {
            this.m_UiController = uiController;                   
        }

        protected virtual void Init () {
            // A null result turns off the Json setter's pushes until SetUiController supplies a
            // controller.
            this.m_UiController = FindObjectOfType<UiController>();
        }


        /// <summary>
        /// Gets the model.
        /// callbackでModel対象のClassObject化
        /// nullでサーバーからのデータない場合を取得する
        /// forceLoadでサーバーからの取得
        /// </summary>
        /// <param name="callback">Callback.</param>
        /// <param name="nullCallback">Null callback.</param>
        /// <param name="forceLoad">If set to <c>true</c> force load.</param>
        public void GetModel (System.Action<JSONObject> callback = null, System.Action nullCallback = null, bool forceLoad = false) {
            // A cached payload without forceLoad answers synchronously; otherwise both callbacks
            // go to GetFromServer.
            if (Json != null && !forceLoad) {
                if(callback != null) {
                    callback(Json);
                }
            } else {
                GetFromServer(callback, nullCallback);
            }

        }
		
        public void GetModel (System.Action<K> callback, System.Action nullCallback = null, bool forceLoad = false) {
            if (Json != null && !forceLoad) {
                // A fresh K is built on every call; the as-cast yields null if an override returns
                // something other than a K.
                K model = new K().SetByJSONData(Json) as K;
                if(callback != null) {
                    callback(model);
                }
            } else {
                // The json argument is ignored; the model is parsed from the Json property as it
                // stands when this callback runs.
                GetFromServer(json => {                    
                        K model = new K().SetByJSONData(Json) as K;
                        if(callback != null) {
                            callback(model);
                        }

                }, nullCallback);
            }
        }

        public IEnumerator LoadModel () {
            if (loadingState == LoadingState.Loaded) {
                yield break;
            }
            while (loadingState != LoadingState.Loaded) {
                // Only the first coroutine to see NotLoad starts a request; concurrent ones see
                // Loading and wait.
                if (loadingState == LoadingState.NotLoad) {
                    loadingState = LoadingState.Loading;
                    // Both callbacks mark Loaded, so a null result still ends the wait.
                    GetFromServer(
                        (JSONObject data) => {
                            loadingState = LoadingState.Loaded;
                        },
                        ()  => {
                            loadingState = LoadingState.Loaded;
                        }
                    );
                }
                yield return null;
            }
        }

        public void ClearModel() {
            // Assigning the field directly skips the Json setter's UI push; the next GetModel or
            // LoadModel fetches again.
            m_Json      = null;
            loadingState = LoadingState.NotLoad;
        }
	    
    }
}
