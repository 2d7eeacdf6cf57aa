/*
 * Holds one farm item (soil, fertilizer or water) that is built from a JSON record and then read
 * through properties, of which only Price can be written. SetData must run before any property is
 * read, because the constructor leaves every field at its default. SetData reads the item's
 * definition first. The nested "uhi" object then decides ownership: when it is JSON null, the item
 * counts as unowned, keeps full condition and gets user id -1. Condition turns current and max HP
 * into a step from 0 to 6, and the two texture-name properties build sprite names from the type
 * and the id.
 */
using UnityEngine;

namespace Tallafen.Farm
{
    public class FarmItem
    {
        /// <summary>
        /// SetData casts the JSON "type" number straight to this enum, so these values must match
        /// the numbers in the data. A number with no member still casts, and ToString then prints
        /// it as digits in the texture names.
        /// </summary>
        public enum ItemType
        {
            SOIL = 1,
            FERTILIZER = 2,
            WATER = 3
        }
        private int m_ItemId;  //アイテムのID
        private int m_UserItemId; //アイテムのID
        private ItemType m_HomeItemType;  //アイテムの種類(肥料か土壌)
        private int m_CurrentCondition;   //アイテムの現在のHP
        private int m_MaxCondition;   //アイテムの最大HP
        private int m_Price;  //通常購入価格
        private int m_RefreshPrice;   //次回購入時の購入価格
        private bool m_IsInUse;   //このアイテムを使っているかどうか
        private string m_ItemName;    //アイテムの名称
        private string m_Desc;    //アイテムの効果説明
        private string m_ShortDesc; //アイテムの短い効果説明
        private int m_AtlasId;    //アイテムが登録されているアトラスの番号
        private bool m_IsPurchased;   //購入済みかどうか
        private int m_EffectType; //ゴーレムとの相性の種類
        private Vector2 m_EffectPos = Vector2.zero; //ゴーレムに被せるエフェクトの位置

        public FarmItem() { }

        //アイテムのIDを取得
        public int ItemId
        {
            get { return m_ItemId; }
        }
        //アイテムのIDを取得
        public int UserItemId
        {
            get { return m_UserItemId; }
        }

        //アイテムのスプライトの名前を取得
        public string TextureName
        {
            // Enum member name, an underscore, then the id; for example FERTILIZER with id 12
            // gives "FERTILIZER_12".
            get { return m_HomeItemType.ToString() + "_" + this.m_ItemId.ToString(); }
        }

        //土壌制作時アイコンのスプライトの名前を取得
        public string SoilOptionTextureName
        {
            // Same pattern with "_O_" between type and id; for example SOIL with id 3 gives
            // "SOIL_O_3".
            get { return m_HomeItemType.ToString() + "_O_" + this.m_ItemId.ToString(); }
        }


        //アイテムの種類を取得
        public ItemType HomeItemType
        {
            get { return m_HomeItemType; }
        }

        //アイテムの状態を取得
        public int Condition
        {
            get
            {
                // Each test is strictly greater than a fraction of max. With max 100: current 85
                // gives 6, exactly 80 gives 5, 15 gives 2, exactly 10 gives 1 because it is not
                // above 10 but is above 0, and 0 or less gives 0. With max 0, any positive current
                // gives 6.
                if (this.m_CurrentCondition > this.m_MaxCondition * 0.8) return 6;
                else if (this.m_CurrentCondition > this.m_MaxCondition * 0.6) return 5;
                else if (this.m_CurrentCondition > this.m_MaxCondition * 0.4) return 4;
                else if (this.m_CurrentCondition > this.m_MaxCondition * 0.2) return 3;
                else if (this.m_CurrentCondition > this.m_MaxCondition * 0.1) return 2;
                else if (this.m_CurrentCondition > 0) return 1;
                return 0;
            }
        }

        //アイテムの価格を取得
        public int Price
        {
            get { return m_Price; }
            set { m_Price = value; }
        }

        //アイテムの価格を取得
        public int RefreshPrice
        {
            get { return m_RefreshPrice; }
        }

        //このアイテムを使っているかどうか
        public bool IsInUse
        {
            get { return m_IsInUse; }
        }

        //アイテム名を取得
        public string ItemName
        {
            get { return m_ItemName; }
        }

        //アイテムの解説を取得
        public string Desc
        {
            get { return m_Desc; }
        }

        public string ShortDesc
        {
            get { return m_ShortDesc; }
        }

        // AtlasIdを取得
        public int AtlasId
        {
            get { return m_AtlasId; }
        }

        //購入済みかどうか
        public bool IsPurchased
        {
            get { return m_IsPurchased; }
        }

        //アイテムの効果の種類
        public int EffectType
        {
            get { return m_EffectType; }
        }

        public Vector2 EffectPos
        {
            get { return m_EffectPos; }
        }

        //セーブデータからアイテムを設定(所持していないアイテムのデータが送られてきたら他人の畑なのでDataなし扱いに)
        public void SetData(JSONObject data)
        {
            //JSON文字列から必要なパラメータを取りだし
            this.m_ItemId = (int)data.GetField("id").n;
            // No range check on the cast, so an unexpected type number produces an ItemType with
            // no named member.
            this.m_HomeItemType = (ItemType)((int)data.GetField("type").n);
            this.m_MaxCondition = (int)data.GetField("mH").n;
            this.m_Price = (int)data.GetField("p").n;
            this.m_RefreshPrice = (int)data.GetField("cP").n;
            this.m_ItemName = data.GetField("nm").str;
            this.m_Desc = data.GetField("desc").str;
            this.m_ShortDesc = data.GetField("desc2").str;
            this.m_AtlasId = (int)data.GetField("atlas").n;

            // -1 marks "no effect type" when the field is absent.
            if (data.HasField("effType")) m_EffectType = (int)data.GetField("effType").n;
            else m_EffectType = -1;

            // Coordinates are truncated to int before becoming the Vector2. The else branch resets
            // to zero, so a reused instance does not keep an earlier position.
            if (data.HasField("effPos"))
            {
                JSONObject pos = data.GetField("effPos");
                int posX = (int)pos.GetField("x").n;
                int posY = (int)pos.GetField("y").n;
                this.m_EffectPos = new Vector2(posX, posY);
            }
            else m_EffectPos = Vector2.zero;

            // The code expects "uhi" to be present. The JSON null type is what marks an item the
            // user does not hold.
            JSONObject useData = data.GetField("uhi");
            if (useData.type == JSONObject.Type.NULL)
            {
                this.m_IsPurchased = false;
                this.m_IsInUse = false;
                // An unowned item reports full HP, so Condition gives 6 for it whenever max HP is
                // positive.
                this.m_CurrentCondition = m_MaxCondition;
                this.m_UserItemId = -1;
            }
            else
            {
                // Any non-null "uhi" means purchased, and its own "id" becomes the user item id,
                // separate from the item definition id.
                this.m_IsPurchased = true;
                this.m_IsInUse = useData.GetField("sF").b;
                this.m_CurrentCondition = (int)useData.GetField("hp").n;
                this.m_UserItemId = (int)useData.GetField("id").n;
            }
        }
    }
}
