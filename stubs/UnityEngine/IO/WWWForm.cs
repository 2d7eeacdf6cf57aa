// Engine stand-in (UnityEngine): WWWForm, a url-encoded form body, or multipart/form-data once binary data is added.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<string> m_names = new List<string>();
		readonly List<byte[]> m_values = new List<byte[]>();
		readonly List<string> m_fileNames = new List<string>();
		readonly List<string> m_types = new List<string>();
		readonly string m_boundary = "form-" + Guid.NewGuid().ToString("N");
		bool m_multipart;

		public void AddField(string fieldName, string value) => AddField(fieldName, value, Encoding.UTF8);
		public void AddField(string fieldName, string value, Encoding e) => Add(fieldName, e.GetBytes(value ?? ""), null, "text/plain; charset=\"" + e.WebName + "\"");
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			m_multipart = true;
			Add(fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream");
		}

		void Add(string name, byte[] value, string fileName, string type)
		{
			m_names.Add(name); m_values.Add(value); m_fileNames.Add(fileName); m_types.Add(type);
		}

		public Dictionary<string, string> headers => new Dictionary<string, string> {
			{ "Content-Type", m_multipart ? "multipart/form-data; boundary=\"" + m_boundary + "\"" : "application/x-www-form-urlencoded" }
		};

		public byte[] data
		{
			get
			{
				var ms = new MemoryStream();
				void Put(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
				for (int i = 0; i < m_names.Count; i++)
				{
					if (m_multipart)
					{
						Put("--" + m_boundary + "\r\nContent-Type: " + m_types[i] + "\r\nContent-Disposition: form-data; name=\"" + m_names[i] + "\"");
						if (m_fileNames[i] != null) Put("; filename=\"" + m_fileNames[i] + "\"");
						Put("\r\n\r\n");
						ms.Write(m_values[i], 0, m_values[i].Length);
						Put("\r\n");
					}
					else
					{
						if (i > 0) Put("&");
						Put(WWW.EscapeURL(m_names[i]) + "=" + WWW.EscapeURL(m_values[i], Encoding.UTF8));
					}
				}
				if (m_multipart) Put("--" + m_boundary + "--\r\n");
				return ms.ToArray();
			}
		}
	}
}
