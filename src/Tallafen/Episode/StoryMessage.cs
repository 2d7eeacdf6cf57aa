/*
 * Turns a story message written as XML into rich text that can be revealed a character at a time.
 * BuildMessage parses rawMessage into a tree of StoryMessagePart nodes, expanding charaname,
 * username and br into text and color tags from charaNames and username, so those must be set
 * before it runs. GetLength counts visible characters, and GetMessage walks the tree with a
 * StoryMessageCursor to cut out a range of them while keeping the surrounding tags balanced.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

namespace Tallafen.Episode
{
	public class StoryMessage
	{
		/// <summary>
		/// TEXT parts contribute characters to the length and the output; TAG parts only wrap their
		/// children in markup.
		/// </summary>
		public static int PART_TYPE_TEXT = 0;
		public static int PART_TYPE_TAG = 1;

		private string m_rawMessage;
		private StoryMessagePart m_messagePart;
		private string m_username;
		private Dictionary<string, string> m_charaNames = new Dictionary<string, string>();
		/// <summary>
		/// Default size, overwritten by the value attribute of any size element met while building.
		/// </summary>
		private int m_size = 26;


		public StoryMessage(string rawMessage) 
		{
			this.rawMessage = rawMessage;
		}

		public string rawMessage
		{
			get
			{
				return m_rawMessage;
			}
			set
			{
				m_rawMessage = value;
			}
		}

		public string username
		{
			get
			{
				return m_username;
			}
			set
			{
				m_username = value;
			}
		}

		public int size
		{
			get
			{
				return m_size;
			}
			set
			{
				m_size = value;
			}
		}

		public Dictionary<string, string> charaNames
		{
			get
			{
				return m_charaNames;
			}
			set
			{
				m_charaNames = value;
			}
		}

		public void BuildMessage() 
		{
			m_messagePart = BuildMessagePart(rawMessage);
		}

		/// <summary>
		/// The raw message must be a single well-formed XML element or LoadXml throws; with the
		/// resolver cleared, external resources are not resolved.
		/// </summary>
		private StoryMessagePart BuildMessagePart(string message) 
		{
			var xmlDocument = new XmlDocument();
			xmlDocument.XmlResolver = null;
			xmlDocument.LoadXml(message);
			XmlNode xmlNode = xmlDocument.DocumentElement;

			return BuildMessagePartByXmlNode(xmlNode);

		}

		/// <summary>
		/// Builds one part per node, recursing into children. Other elements become tags opened as
		/// &lt;name=value&gt;, e.g. &lt;color value="red"&gt; opens as &lt;color=red&gt; and closes
		/// with &lt;/color&gt;. Other #-named nodes, such as whitespace, become text, and comments
		/// become empty text.
		/// </summary>
		private StoryMessagePart BuildMessagePartByXmlNode(XmlNode xmlNode) {
			var messagePart = new StoryMessagePart();
			var childrenMessageParts = new List<StoryMessagePart>();

			if(xmlNode.Name.Equals("#text")) 
			{
				messagePart.type = PART_TYPE_TEXT;
				messagePart.body = xmlNode.Value;
			}
			else if(xmlNode.Name.Equals("charaname"))
			{
				var charaId = GetAttributeValue(xmlNode, "charaId");
				SetCharaNamePartValues(messagePart, charaId);
			}
			else if(xmlNode.Name.Equals("username")) 
			{
				SetUserNamePartValues(messagePart);
			}
			else if(xmlNode.Name.Equals("br")) 
			{
				SetBreakLinePartValues(messagePart);
			}
			else if(xmlNode.Name.Equals("size"))
			{
				// The value attribute must be an integer; when it is missing, int.Parse throws.
				var size = int.Parse(GetAttributeValue(xmlNode, "value"));
				m_size = size;
				messagePart.type = PART_TYPE_TAG;
				messagePart.body = "<size=40>";
				messagePart.name = xmlNode.Name;

			}
			else if(!xmlNode.Name.StartsWith("#")) 
			{
				messagePart.type = PART_TYPE_TAG;
				messagePart.body = ToOpenTag(xmlNode);
				messagePart.name = xmlNode.Name;
			}
			else
			{
				messagePart.type = PART_TYPE_TEXT;
				messagePart.body = xmlNode.NodeType == XmlNodeType.Comment ? string.Empty : (xmlNode.Value ?? string.Empty);
			}

			// These three parts already get their children from the helpers, so any XML content
			// inside them is dropped.
			if(xmlNode.Name.Equals("username") || xmlNode.Name.Equals("charaname") || xmlNode.Name.Equals("br")) 
			{
				// messagePart.childrenがnullになってしまうため
			} 
			else
			{
				XmlNodeList childNodes = xmlNode.ChildNodes;
				foreach(XmlNode child in childNodes)
				{
					StoryMessagePart children = BuildMessagePartByXmlNode(child);
					children.parent = messagePart;
					childrenMessageParts.Add(children);
				}
				messagePart.children = childrenMessageParts;
			}
			return messagePart;
		}

		/// <summary>
		/// Wraps the mapped name in full-width brackets inside a light-blue color tag, e.g. charaId
		/// 3 mapped to Hero renders &lt;color=#33bbffff&gt;【Hero】&lt;/color&gt;; an unknown id
		/// still emits the tags around empty text.
		/// </summary>
		private void SetCharaNamePartValues(StoryMessagePart messagePart, string charaId)
		{
			messagePart.type = PART_TYPE_TAG;
			messagePart.body = "<color=#33bbffff>";
			messagePart.name = "color";

			var children1 = new List<StoryMessagePart>();
			var children2 = new StoryMessagePart();
			children2.parent = messagePart;
			children2.type = PART_TYPE_TEXT;
			string _name = null;
			if(charaNames.ContainsKey(charaId)) _name = charaNames[charaId];
			if(_name != null)
			{
				children2.body = "【" + _name + "】";
			} 
			else 
			{
				children2.body = string.Empty;
			}
			children2.children = new List<StoryMessagePart>();
			children1.Add(children2);
			
			messagePart.children = children1;
		}

		/// <summary>
		/// Same shape as the character name, using username; a null username leaves the text empty.
		/// </summary>
		private void SetUserNamePartValues(StoryMessagePart messagePart)
		{
			messagePart.type = PART_TYPE_TAG;
			messagePart.body = "<color=#33bbffff>";
			messagePart.name = "color";
			
			
			var children1 = new List<StoryMessagePart>();
			var children2 = new StoryMessagePart();
			children2.parent = messagePart;
			children2.type = PART_TYPE_TEXT;
			if(username != null)
			{
				children2.body = "【" + username + "】";
			} 
			else 
			{
				children2.body = string.Empty;
			}
			children2.children = new List<StoryMessagePart>();
			children1.Add(children2);
			
			messagePart.children = children1;
		}

		/// <summary>
		/// A br counts as text, so it adds the length of Environment.NewLine to GetLength: 2 for
		/// "\r\n", 1 for "\n".
		/// </summary>
		private void SetBreakLinePartValues(StoryMessagePart messagePart)
		{
			messagePart.type = PART_TYPE_TEXT;
			messagePart.body = System.Environment.NewLine;

			var children1 = new List<StoryMessagePart>();
			messagePart.children = children1;
		}

		/// <summary>
		/// Returns the first attribute with exactly this name, or null when there is none.
		/// </summary>
		private string GetAttributeValue(XmlNode xmlNode, string name)
		{
			if(xmlNode.Attributes as XmlAttributeCollection != null)
			{
				foreach(XmlAttribute attribute in xmlNode.Attributes as XmlAttributeCollection)
				{
					if(attribute.Name.Equals(name))
					{
						return attribute.Value;
					}
				}
			}
			return null;
		}

		private string ToOpenTag(XmlNode xmlNode) {
			var openTag = "<" ;
			openTag += xmlNode.Name;
			var value = GetAttributeValue(xmlNode, "value");
			if(value != null)
			{
				openTag += "=" + value;
			}
			openTag += ">";
			return openTag;
		}

		/// <summary>
		/// Indices count visible characters only, as GetLength does, and need BuildMessage to have
		/// run; an empty or reversed range returns empty text.
		/// </summary>
		public string GetMessage(int startIndex, int endIndex) 
		{
			if(startIndex >= endIndex) 
			{
				return string.Empty;
			}
			StoryMessageCursor cursor = GetBodyMessage(startIndex, endIndex);
			return cursor.body;
		}

		private StoryMessageCursor GetBodyMessage(int startIndex, int endIndex) 
		{
			StoryMessageCursor cursor = new StoryMessageCursor();
			GetBodyMessage(cursor, startIndex, endIndex, this.m_messagePart);
			return cursor;
		}

		/// <summary>
		/// Advances cursor.index once per visible character in document order. At startIndex the
		/// body is replaced by all enclosing open tags, outermost first. After the character at
		/// endIndex-1 their close tags are appended, innermost first. Tags entered and left
		/// strictly inside the range are written in place. E.g.
		/// &lt;m&gt;ab&lt;b&gt;cd&lt;/b&gt;&lt;/m&gt; with range 1..3 yields
		/// &lt;m&gt;b&lt;b&gt;c&lt;/b&gt;&lt;/m&gt;.
		/// </summary>
		private void GetBodyMessage(StoryMessageCursor cursor, int startIndex, int endIndex, StoryMessagePart messagePart) 
		{
			if(messagePart.type == PART_TYPE_TEXT)
			{
				char[] chars = messagePart.ToText().ToCharArray();
				foreach(char c in chars)
				{
					int index = cursor.index;
					string body = cursor.body;
					
					if(index == startIndex) 
					{
						body = GetOpenTag(messagePart);
					}
					
					if(startIndex <= index && index < endIndex) 
					{
						body += c;
					}
					
					index += 1;
					if(index == endIndex) 
					{
						body += GetCloseTag(messagePart);
					}
					cursor.index = index;
					cursor.body = body;
				}
			}
			
			foreach(StoryMessagePart children in messagePart.children)
			{
				if(children.type == PART_TYPE_TAG && startIndex < cursor.index && cursor.index < endIndex) 
				{
					string body = cursor.body;
					body += children.ToOpenTag();
					cursor.body = body;
				}
				
				GetBodyMessage(cursor, startIndex, endIndex, children);
				
				if(children.type == PART_TYPE_TAG && startIndex < cursor.index && cursor.index < endIndex) 
				{
					string body = cursor.body;
					body += children.ToCloseTag();
					cursor.body = body;
				}
			}
		}

		/// <summary>
		/// The ancestor list runs from the nearest parent upward, so reversing it puts the
		/// outermost tag first.
		/// </summary>
		public string GetOpenTag(StoryMessagePart messagePart) 
		{
			string str = string.Empty;
			var messageParts = GetTagStoryMessageParts(messagePart);
			messageParts.Reverse();
			foreach(StoryMessagePart part in messageParts)
			{
				str += part.ToOpenTag();
			}
			return str;
		}

		public string GetCloseTag(StoryMessagePart messagePart) 
		{
			string str = string.Empty;
			var messageParts = GetTagStoryMessageParts(messagePart);
			foreach(StoryMessagePart part in messageParts)
			{
				str += part.ToCloseTag();
			}
			return str;
		}

		/// <summary>
		/// Collects tag-type ancestors from the nearest parent up to the root; the part must have a
		/// parent, because parent.type is read before any null check.
		/// </summary>
		public List<StoryMessagePart> GetTagStoryMessageParts(StoryMessagePart messagePart) 
		{
			List<StoryMessagePart> messageParts = new List<StoryMessagePart>();
			StoryMessagePart parent = messagePart.parent;
			
			do {
				if(parent.type == PART_TYPE_TAG) {
					messageParts.Add(parent);
				}
				parent = parent.parent;
			} while(parent != null);
			return messageParts;
		}

		public int GetLength() 
		{
			return GetLength(this.m_messagePart);
		}

		/// <summary>
		/// Counts only text parts, e.g. &lt;m&gt;ab&lt;br/&gt;c&lt;/m&gt; gives 3 plus the
		/// newline's length.
		/// </summary>
		private int GetLength(StoryMessagePart messagePart) 
		{
			int length = 0;
			if(messagePart.type == PART_TYPE_TEXT) 
			{
				length += messagePart.ToText().Length;
			}
			
			foreach(StoryMessagePart children in messagePart.children)
			{
				length += GetLength(children);
			}
			return length;
		}
	}



	/// <summary>
	/// Walk state shared across the recursion: index is the number of visible characters passed,
	/// and body is the text built so far.
	/// </summary>
	public class StoryMessageCursor
	{
		private int m_index;
		private string m_body;


		public StoryMessageCursor() 
		{
		}

		public int index
		{
			get
			{
				return m_index;
			}
			set
			{
				m_index = value;
			}
		}

		public string body
		{
			get
			{
				return m_body;
			}
			set
			{
				m_body = value;
			}
		}
	}

	/// <summary>
	/// Node of the parsed message; ToText, ToOpenTag and ToCloseTag return null unless the type
	/// matches.
	/// </summary>
	public class StoryMessagePart
	{
		private StoryMessagePart m_parent;
		private string m_body;
		private string m_name;
		private int m_type;
		private List<StoryMessagePart> m_children;


		public StoryMessagePart() 
		{
		}

		public int type
		{
			get
			{
				return m_type;
			}
			set
			{
				m_type = value;
			}
		}

		public string body
		{
			get
			{
				return m_body;
			}
			set
			{
				m_body = value;
			}
		}

		public string name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}

		public StoryMessagePart parent
		{
			get
			{
				return m_parent;
			}
			set
			{
				m_parent = value;
			}
		}

		public List<StoryMessagePart> children
		{
			get
			{
				return m_children;
			}
			set
			{
				m_children = value;
			}
		}

		public string ToText() 
		{
			if(type == StoryMessage.PART_TYPE_TEXT) 
			{
				return body;
			}
			return null;
		}

		public string ToOpenTag() 
		{
			if(type == StoryMessage.PART_TYPE_TAG) 
			{
				return body;
			}
			return null;
		}

		public string ToCloseTag() 
		{
			if(type == StoryMessage.PART_TYPE_TAG) 
			{
				return "</" + name + ">";
			}
			return null;
		}
	}
}
