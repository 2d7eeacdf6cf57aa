/*
 * Holds unit sprites set in the inspector, grouped by unit type, and serves them through one
 * shared instance. GetInstance finds or builds that instance and runs Init, which keys the lists
 * by type codes 1 to 5 and 800. GetSprite then picks a sprite by type and rarity, and
 * GetLargeSprite picks a large icon by type.
 */
using UnityEngine;
using System.Collections.Generic;

namespace  Tallafen.Common{

    public class UnitType : MonoBehaviour {

        private static UnitType m_Instance;

        [SerializeField]
        private List<Sprite> m_soldier;
        [SerializeField]
        private List<Sprite> m_magician;
        [SerializeField]
        private List<Sprite> m_angel;
        [SerializeField]
        private List<Sprite> m_deamon;
        [SerializeField]
        private List<Sprite> m_dragon;
        [SerializeField]
        private List<Sprite> m_specialSkill;
        private List<Sprite> m_unitSprite;
        [SerializeField]
        private List<Sprite> m_largeIcons;

        /// <summary>
        /// Filled only by Init, so GetSprite needs an instance obtained through GetInstance.
        /// </summary>
        private Dictionary<int, List<Sprite>> m_unitDic;

        /// <summary>
        /// Uses the cached instance, else one found in the scene, else one built from the
        /// "UnitType" resource. Init is run on a found or built instance, so m_unitDic is filled
        /// before GetSprite uses it.
        /// </summary>
        public static UnitType GetInstance()
        {
            if ( m_Instance != null ) {
                return m_Instance;
            }
            // instance取得
            m_Instance = FindObjectOfType( typeof( UnitType ) ) as UnitType;
            if (m_Instance != null) {
                m_Instance.Init();
                return m_Instance;
            }
            // prefab
            GameObject m_prefab = ( Resources.Load( "UnitType" ) as GameObject );
            // 生成
            GameObject go = ( Instantiate( m_prefab, Vector3.zero, Quaternion.identity ) as GameObject );
            m_Instance = go.GetComponent<UnitType>( );
            m_Instance.Init();
            return m_Instance;
        }

        /// <summary>
        /// Destroys the shared instance's GameObject if one is cached; m_Instance itself is not
        /// reset here.
        /// </summary>
        public static void Destroy()
        {
            if ( m_Instance == null ) {
                return ;
            }
            GameObject.Destroy( m_Instance.gameObject );
        }

        // Awake
        void Awake()
        {
        }

        private void Init()
        {
            m_unitDic = new Dictionary<int, List<Sprite> >();
            m_unitDic[1] = m_soldier;
            m_unitDic[2] = m_magician;
            m_unitDic[3] = m_angel;
            m_unitDic[4] = m_deamon;
            m_unitDic[5] = m_dragon;
            m_unitDic[800] = m_specialSkill;
        }

        public Sprite GetSprite(int type, int rarity)
        {
            // Rarity is stepped in tens: rarity 10 gives index 0 and rarity 30 gives index 2. A
            // type code with no key throws KeyNotFoundException.
            int index = rarity / 10 - 1;
            return m_unitDic[type][index];
        }

        // Use this for initialization
        void Start () {
        
        }
    
        // Update is called once per frame
        void Update () {
        
        }

        public Sprite GetLargeSprite(int type)
        {
            // Types are 1-based: type 1 maps to the first icon, and a type above the list length
            // gives null.
            if (type > m_largeIcons.Count) return null;

            return m_largeIcons[ ( type - 1 ) ];
        }
    }
}
