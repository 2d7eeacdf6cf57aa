/*
 * Describes one row of a popup: which item it shows, how it is displayed, and an amount, a text, a
 * birth year-month, or a before/after value pair with an optional title. The constructor used
 * decides which of these fields carry data, and the rest keep their defaults. Every constructor
 * except the pair constructor sets the before/after values to -1. The fields have no setters, so a
 * row does not change after construction.
 */
namespace Tallafen.Common
{
	public class PopupItem
	{
		public enum ItemType
		{
			None,
			Money,
			Gold,
			Experience,
			StrengthGolemAngel,
			StrengthGolemDevil,
			StrengthGolemDragon,
			StrengthGolemFencer,
			StrengthGolemMagician,
			StrengthGolemStick,
			CharaExp,
			BirthDay,
			Golem,
			Text,
			Mole,
			MoleFree,
		}

		public enum DisplayType
		{
			Consumption,
			Reward,
			InputValue,
			Possess,
			InputTitle,
		}

		public enum InputSizeType
		{
			Normal,
			Large,
		}

		public const int LARGE_SIZE = 300;
		public const float LARGE_TYPE_POS_Y = 230f;

		private ItemType m_ItemType;
		private DisplayType m_DisplayType;
		private InputSizeType m_InputSizeType;
		private int m_Amount;
		private string m_Text;
		private int m_BeforeValue;
		private int m_AfterValue;
		private string m_yyyyMM;
		private string m_InputTitle;
		private bool m_PosSet;

		public PopupItem( ItemType itemType, DisplayType displayType, int amount, InputSizeType inputSize = InputSizeType.Normal, bool posSet = true )
		{
			m_ItemType = itemType;
			m_DisplayType = displayType;
			m_Amount = amount;
			m_InputSizeType = inputSize;
			// -1 marks that no before/after pair was given, because this constructor takes only an
			// amount.
			m_BeforeValue = m_AfterValue = -1;
			m_PosSet = posSet;
		}

		public PopupItem( ItemType itemType, DisplayType displayType, string text, InputSizeType inputSize = InputSizeType.Normal, bool posSet = true)
		{
			m_ItemType = itemType;
			m_DisplayType = displayType;
			m_Text = text;
			m_InputSizeType = inputSize;
			m_BeforeValue = m_AfterValue = -1;
			m_PosSet = posSet;
		}

		/** 誕生日表示用 */
		public PopupItem( string yyyyMM )
		{
			// Fixes the type to BirthDay and the display to InputValue. The input size stays
			// Normal, the enum default, and posSet is forced to true.
			m_ItemType = ItemType.BirthDay;
			m_DisplayType = DisplayType.InputValue;
			m_yyyyMM = yyyyMM;
			m_BeforeValue = m_AfterValue = -1;
			m_PosSet = true;
		}

		public PopupItem( ItemType itemType, DisplayType displayType, int beforeValue, int afterValue, InputSizeType inputSize = InputSizeType.Normal, string inputTitle = "", bool posSet = true )
		{
			m_ItemType = itemType;
			m_DisplayType = displayType;
			m_BeforeValue = beforeValue;
			m_AfterValue = afterValue;
			m_InputSizeType = inputSize;
			// Amount and text keep their defaults here, 0 and null.
			m_InputTitle = inputTitle;
			m_PosSet = posSet;
		}

		public ItemType GetItemType()
		{
			return m_ItemType;
		}

		public DisplayType GetDisplayType()
		{
			return m_DisplayType;
		}

		public InputSizeType GetInputSizeType()
		{
			return m_InputSizeType;
		}

		public int GetAmount()
		{
			return m_Amount;
		}

		public string GetText()
		{
			return m_Text;
		}

		public int GetBeforeValue()
		{
			return m_BeforeValue;
		}

		public int GetAfterValue()
		{
			return m_AfterValue;
		}

		public string GetTitle()
		{
			return m_InputTitle;
		}

		public bool IsPosSet()
		{
			return m_PosSet;
		}
	}
}
