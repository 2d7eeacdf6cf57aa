/*
 * Serializable data containers. Fifteen classes, P01 to P15, each hold an identical list of
 * GolemSettingParamater entries that pair a level with a model name and a texture name.
 * GolemTypeList and TypeParamList each hold a list of their own nested record type. Every list is
 * a serialized non-public field exposed through a get-only list property that returns the live
 * list, so callers can change its contents but cannot replace it. All of these classes derive from
 * DataClassBase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marked Serializable so Unity can store these entries inside the serialized list fields below.
/// </summary>
[Serializable]
public class GolemSettingParamater
{
	public int lv;
	public string modelName;
	public string textureName;
}

/// <summary>
/// P01 to P15 differ only in class name; each list starts empty unless serialized data fills it.
/// </summary>
public class P01 : DataClassBase
{
	[SerializeField]
	protected List<GolemSettingParamater> m_list = new List<GolemSettingParamater>();
	/// <summary>
	/// Returns the same instance held in m_list, so changes made through it stay in this object.
	/// </summary>
	public List<GolemSettingParamater> list { get { return m_list; } }
}

public class P02 : DataClassBase
{
	[SerializeField]
	protected List<GolemSettingParamater> m_list = new List<GolemSettingParamater>();
	public List<GolemSettingParamater> list { get { return m_list; } }
}

public class P03 : DataClassBase
{
	[SerializeField]
	protected List<GolemSettingParamater> m_list = new List<GolemSettingParamater>();
	public List<GolemSettingParamater> list { get { return m_list; } }
}


public class P04 : DataClassBase
{
	[SerializeField]
	protected List<GolemSettingParamater> m_list = new List<GolemSettingParamater>();
	public List<GolemSettingParamater> list { get { return m_list; } }
}


public class P05 : DataClassBase
{
	[SerializeField]
	protected List<GolemSettingParamater> m_list = new List<GolemSettingParamater>();
	public List<GolemSettingParamater> list { get { return m_list; } }
}


public class P06 : DataClassBase
{
	[SerializeField]
	protected List<GolemSettingParamater> m_list = new List<GolemSettingParamater>();
	public List<GolemSettingParamater> list { get { return m_list; } }
}


public class P07 : DataClassBase
{
	[SerializeField]
	protected List<GolemSettingParamater> m_list = new List<GolemSettingParamater>();
	public List<GolemSettingParamater> list { get { return m_list; } }
}


public class P08 : DataClassBase
{
	[SerializeField]
	protected List<GolemSettingParamater> m_list = new List<GolemSettingParamater>();
	public List<GolemSettingParamater> list { get { return m_list; } }
}

public class P09 : DataClassBase
{
	[SerializeField]
	protected List<GolemSettingParamater> m_list = new List<GolemSettingParamater>();
	public List<GolemSettingParamater> list { get { return m_list; } }
}


public class P10 : DataClassBase
{
	[SerializeField]
	protected List<GolemSettingParamater> m_list = new List<GolemSettingParamater>();
	public List<GolemSettingParamater> list { get { return m_list; } }
}


public class P11 : DataClassBase
{
	[SerializeField]
	protected List<GolemSettingParamater> m_list = new List<GolemSettingParamater>();
	public List<GolemSettingParamater> list { get { return m_list; } }
}


public class P12 : DataClassBase
{
	[SerializeField]
	protected List<GolemSettingParamater> m_list = new List<GolemSettingParamater>();
	public List<GolemSettingParamater> list { get { return m_list; } }
}

public class P13 : DataClassBase
{
	[SerializeField]
	protected List<GolemSettingParamater> m_list = new List<GolemSettingParamater>();
	public List<GolemSettingParamater> list { get { return m_list; } }
}


public class P14 : DataClassBase
{
	[SerializeField]
	protected List<GolemSettingParamater> m_list = new List<GolemSettingParamater>();
	public List<GolemSettingParamater> list { get { return m_list; } }
}


public class P15 : DataClassBase
{
	[SerializeField]
	protected List<GolemSettingParamater> m_list = new List<GolemSettingParamater>();
	public List<GolemSettingParamater> list { get { return m_list; } }
}

/// <summary>
/// Each entry pairs a boneId and a typeId with a count, num.
/// </summary>
public class GolemTypeList : DataClassBase
{
	[Serializable]
	public class Paramater
	{
		public int boneId;
		public int typeId;
		public int num;
	}

	[SerializeField]
	private List<Paramater> m_list = new List<Paramater>();
	public List<Paramater> list { get { return m_list; } }

}

/// <summary>
/// Each entry relates one type id pair to a rate for each side; the ids are stored as floats, so
/// any lookup by id compares float values.
/// </summary>
public class TypeParamList : DataClassBase
{
	[Serializable]
	public class Paramater
	{
		public float myTypeId;
		public float enemyTypeId;
		public float myRate;
		public float enemyRate;
	}

	[SerializeField]
	private List<Paramater> m_list = new List<Paramater>();
	public List<Paramater> list { get { return m_list; } }
}
