/*
 * Keeps one static system settings record and, if a caller passes one, a game record of any class
 * type. Each is stored through SerializeHelper under a key that contains a version number. Save
 * stamps the current game-data key into the system record before writing it, and Load<T> returns
 * the game record only when that stamp still matches the current key.
 */
using System;
using UnityEngine;

public static class SaveData
{
    // versionup
    private const int SYSTEM_SAVEDATA_VERSION = 10;

    /// システムセーブデータヘッダ
    private static SystemSaveField m_SystemSave = new SystemSaveField();

    /// システムセーブデータゲッタ/セッタ
    public static SystemSaveField SystemSaveData
    {
        set { m_SystemSave = value; }
        get { return m_SystemSave; }
    }

    /// ゲーム用セーブデータキー作成
    public static string CreateCustomSaveDataKey()
    {
        // With SAVE_VERSION 3 this gives "SaveData_3", and the same string serves as both storage
        // key and version stamp.
        return "SaveData_" + Property.SAVE_VERSION.ToString();
    }

    /// システム用セーブデータキー作成
    public static string CreateSystemSaveDataKey()
    {
        // Gives "SystemSaveData_10". Raising the constant changes the key, so a record saved under
        // the old key is not found and Load keeps the defaults.
        return "SystemSaveData_" + SYSTEM_SAVEDATA_VERSION.ToString();
    }

    /// 外からのセーブ(引数なし)
    public static void Save()
    {
        // The current game key is stamped even though no game record is written here, so a later
        // Load<T> passes its version check and reads that key.
        SaveData.SystemSaveData.CustomSaveDataVersion = CreateCustomSaveDataKey();
        // システムのセーブ
        SerializeHelper.Serialize(CreateSystemSaveDataKey(), m_SystemSave);
        // プレイヤープリファレンスでセーブ
        PlayerPrefs.Save();
    }

    /// 外からのセーブ(引数あり)
    public static void Save<T>(T customSaveData) where T : class
    {
        // The stamp is set before the system write so the stored record names the key the game
        // record is written under next.
        SaveData.SystemSaveData.CustomSaveDataVersion = CreateCustomSaveDataKey();
        // システムのセーブ
        SerializeHelper.Serialize(CreateSystemSaveDataKey(), m_SystemSave);

        // カスタムセーブデータのセーブ
        SerializeHelper.Serialize(CreateCustomSaveDataKey(), customSaveData);

        // プレイヤープリファレンスでセーブ
        PlayerPrefs.Save();
    }

    /// 外からのロード(引数なし)
    public static void Load()
    {
        // セーブデータ取得
        SystemSaveField systemSaveData
            = SerializeHelper.Deserialize<SystemSaveField>(CreateSystemSaveDataKey());

        // セーブデータを変数に入れる
        if (systemSaveData != null)
        {
            // A null result keeps the record already in memory, which for a fresh start holds the
            // field defaults.
            m_SystemSave = systemSaveData;
        }
    }

    /// 外からのロード(引数あり)
    public static T Load<T>() where T : class
    {
        // システムセーブデータロード
        SystemSaveField systemSaveData
            = SerializeHelper.Deserialize<SystemSaveField>(CreateSystemSaveDataKey());

        // セーブデータを変数に入れる
        if (systemSaveData != null)
        {
            // The stamp compared below comes from this loaded record, or from the in-memory one
            // when nothing was stored.
            m_SystemSave = systemSaveData;
        }

        string customSaveDataKeyDestinationVersion = CreateCustomSaveDataKey();
        // For example, data saved under SAVE_VERSION 2 carries the stamp "SaveData_2". After a
        // change to 3 the current key is "SaveData_3", so the check fails, null is returned and
        // the old record is not read.
        if (SaveData.SystemSaveData.CustomSaveDataVersion
     != customSaveDataKeyDestinationVersion)
        {
            return null;
        }

        return SerializeHelper.Deserialize<T>(customSaveDataKeyDestinationVersion);
    }

    /// 各トラックの記録
    public enum TRACK_RECORD
    {
        /// <summary>
        /// NONE (-1) is the default for a new record, MASTER is 0, FIRST through TENTH run 1 to 10,
        /// and MAX_NUM is 11.
        /// </summary>
        NONE = -1,
        MASTER = 0,
        FIRST,
        SECOND,
        THIRD,
        FOURTH,
        FIFTH,
        SIXTH,
        SEVENTH,
        EIGHTH,
        NINTH,
        TENTH,
        MAX_NUM
    };

    /// システムセーブデータ用のデータ集合
    [System.Serializable]
    public class SystemSaveField
    {
        // カスタムセーブデータのバージョンキー
        private string m_CustomSaveDataVersion;
        /// <summary>
        /// Holds a full key such as "SaveData_3" rather than a bare number, and Load&lt;T&gt;
        /// compares it by string equality.
        /// </summary>
        public string CustomSaveDataVersion
        {
            set { m_CustomSaveDataVersion = value; }
            get { return m_CustomSaveDataVersion; }
        }

        // BGMの設定
        private bool m_BGMEnabled = true;

        public bool BGEnabled
        {
            set { m_BGMEnabled = value; }
            get { return m_BGMEnabled; }
        }

        // SEの設定
        private bool m_SEEnabled = true;

        public bool SEEnabled
        {
            set { m_SEEnabled = value; }
            get { return m_SEEnabled; }
        }

        // ユーザー名
        private string m_UserName = null;

        public string UserName
        {
            set { m_UserName = value; }
            get { return m_UserName; }
        }

        // ランキングポイント
        private int m_CurrentRankingPoint = 0;

        public int CurrentRankingPoint
        {
            set { m_CurrentRankingPoint = value; }
            get { return m_CurrentRankingPoint; }
        }

        // トラック記録
        private TRACK_RECORD m_TrackRecord = TRACK_RECORD.NONE;

        public TRACK_RECORD TrackRecord
        {
            set { m_TrackRecord = value; }
            get { return m_TrackRecord; }
        }

        // 登録済ユーザーである
        private bool m_RegisterFlag = false;

        public bool RegisterFlag
        {
            set { m_RegisterFlag = value; }
            get { return m_RegisterFlag; }
        }

        private DateTime m_OldPlayDate;

        public DateTime OldPlayDate
        {
            set { m_OldPlayDate = value; }
            get { return m_OldPlayDate; }
        }
    }
}
