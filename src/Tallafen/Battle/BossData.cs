/*
 * Boss settings filled from JSON by SetJsonData, one key per field, where each key matches its
 * field name except for charaImageId.
 */
namespace Tallafen.Battle
{
	/// <summary>
	/// ボスデータ (userBattleCurrent の bossData. LevelEditor.Boss と同じ項目).
	/// </summary>
	[System.Serializable]
	public class BossData
	{
		public int eId;
		public int charaImageId;
		public float cutinY;
		public string readyText = string.Empty;
		public string appearText = string.Empty;
		public string defeatedText = string.Empty;
		public string dominateText = string.Empty;
		public string skillText = string.Empty;
		public string sokogekiText = string.Empty;
		public string kisyuText = string.Empty;
		public float bustUpOffsetY;

		public void SetJsonData(JSONInStream s)
		{
			// Each Content call writes its out field and returns the stream, so the chain reads
			// all eleven keys in one statement; charaImageId is read from the key cIId.
			s.Content("eId", out eId)
			 .Content("cIId", out charaImageId)
			 .Content("cutinY", out cutinY)
			 .Content("readyText", out readyText)
			 .Content("appearText", out appearText)
			 .Content("defeatedText", out defeatedText)
			 .Content("dominateText", out dominateText)
			 .Content("skillText", out skillText)
			 .Content("sokogekiText", out sokogekiText)
			 .Content("kisyuText", out kisyuText)
			 .Content("bustUpOffsetY", out bustUpOffsetY);
		}
	}
}
