/*
 * Writes labelled values as indented XML under a root "data" element, one element per value, with
 * a type attribute naming its C# type and the value as text. Sections become nested elements
 * marked type="$section", started by Open and ended by Close, so calls must nest like the elements
 * they produce. The constructor starts the document and root element. Dispose ends that root and
 * closes the XmlWriter, so every section should be closed before disposing.
 */
using System;
using System.Globalization;
using System.IO;

using System.Xml;
using UnityEngine;

namespace VALTERO.Tools.Serialization.XMLData
{
	public class XMLDataWriter : DataWriter, IDisposable
	{
		public XMLDataWriter( Stream stream )
		{
			// Entitize writes line breaks inside values as character references, so they survive
			// XML line-end normalization when the file is read back.
			XmlWriterSettings settings = new XmlWriterSettings
			{
				NewLineOnAttributes = true,
				NewLineHandling = NewLineHandling.Entitize,
				Indent = true,
			};

			writer = XmlWriter.Create(stream, settings);

			// Write out the document
			writer.WriteStartDocument();
			writer.WriteStartElement("data");
		}

		/// <summary>
		/// Dispose calls this; it ends the root element opened by the constructor, then flushes and
		/// closes the XmlWriter.
		/// </summary>
		public void CloseXmlStream()
		{
			writer.WriteEndElement();
			writer.WriteEndDocument();

			writer.Flush();
			writer.Close();
		}

		public void Open(string node)
		{
			writer.WriteStartElement(node);
			writer.WriteAttributeString("type", "$section");
		}

		public void Close()
		{
			writer.WriteEndElement();
		}

		/// <summary>
		/// The label becomes the element name, so it must be a legal XML name; the type string sits
		/// in an attribute beside the text.
		/// </summary>
		void WriteData(string label, string type, string value)
		{
			writer.WriteStartElement(label);
			writer.WriteAttributeString("type", type);
			writer.WriteString(value);
			writer.WriteEndElement();
		}

		public void Write(string label, byte value)
		{
			// Invariant culture keeps integer text the same on every machine locale.
			WriteData(label, "byte", value.ToString(CultureInfo.InvariantCulture));
		}

		public void Write(string label, sbyte value)
		{
			WriteData(label, "sbyte", value.ToString(CultureInfo.InvariantCulture));
		}

		public void Write(string label, float value)
		{
			WriteData(label, "float", SafeFloat.ToString(value));
		}

		public void Write(string label, bool value)
		{
			// bool.ToString yields "True" or "False".
			WriteData(label, "bool", value.ToString());
		}

		public void Write(string label, string value)
		{
			WriteData(label, "string", value);
		}

		public void Write(string label, char value)
		{
			// A char is stored as its two BitConverter bytes in Base64, so byte order follows the
			// machine: on little-endian, 'A' gives bytes 41 00 and the text "QQA=".
			WriteData(label, "char", Convert.ToBase64String(BitConverter.GetBytes(value)));
		}

		public void Write(string label, int value)
		{
			WriteData(label, "int", value.ToString(CultureInfo.InvariantCulture));
		}

		public void Write(string label, uint value)
		{
			WriteData(label, "uint", value.ToString(CultureInfo.InvariantCulture));
		}

		public void Write(string label, short value)
		{
			WriteData(label, "short", value.ToString(CultureInfo.InvariantCulture));
		}

		public void Write(string label, ushort value)
		{
			WriteData(label, "ushort", value.ToString(CultureInfo.InvariantCulture));
		}

		public void Write(string label, long value)
		{
			WriteData(label, "long", value.ToString(CultureInfo.InvariantCulture));
		}

		public void Write(string label, ulong value)
		{
			WriteData(label, "ulong", value.ToString(CultureInfo.InvariantCulture));
		}

		public void Write(string label, double value)
		{
			WriteData(label, "double", SafeDouble.ToString(value));
		}

		public void Write(string label, decimal value)
		{
			WriteData(label, "decimal", value.ToString(CultureInfo.InvariantCulture));
		}

		public void Write(string label, Vector2 value)
		{
			// Components are joined with " | " in x, y, z, w order; Color uses r, g, b, a.
			WriteData(label, "Vector2", string.Format(CultureInfo.InvariantCulture, "{0} | {1}", SafeFloat.ToString(value.x), SafeFloat.ToString(value.y)));
		}

		public void Write(string label, Vector3 value)
		{
			WriteData(label, "Vector3", string.Format(CultureInfo.InvariantCulture, "{0} | {1} | {2}", SafeFloat.ToString(value.x), SafeFloat.ToString(value.y), SafeFloat.ToString(value.z)));
		}

		public void Write(string label, Quaternion value)
		{
			WriteData(label, "Quaternion", string.Format(CultureInfo.InvariantCulture, "{0} | {1} | {2} | {3}", SafeFloat.ToString(value.x), SafeFloat.ToString(value.y), SafeFloat.ToString(value.z), SafeFloat.ToString(value.w)));
		}

		public void Write(string label, Color value)
		{
			WriteData(label, "Color", string.Format(CultureInfo.InvariantCulture, "{0} | {1} | {2} | {3}", SafeFloat.ToString(value.r), SafeFloat.ToString(value.g), SafeFloat.ToString(value.b), SafeFloat.ToString(value.a)));
		}

		public void Write(string label, System.Guid value)
		{
			WriteData(label, "Guid", value.ToString());
		}

		#region IDisposable

		/// <summary>
		/// A second call throws instead of closing the stream twice.
		/// </summary>
		public void Dispose()
		{
			if(mDisposed)
				throw new ObjectDisposedException("Writer is already disposed");
			
			CloseXmlStream();
            mDisposed = true;
		}

		#endregion

		XmlWriter writer;

		bool mDisposed;
	}
}
