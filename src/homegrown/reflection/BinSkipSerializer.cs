/*
 * Turns an object graph into a compact binary form and back, using a reflection factory to look up
 * classes and properties by hashes of their names. Serialization writes the body to a memory
 * buffer and records the body offset of every object start, property start and end marker. It then
 * emits a header holding those offsets, followed by the body. Deserialization reads the header and
 * walks the same offsets in the same order through a shared index, so reader and writer must visit
 * entries identically; the offsets let the reader jump over properties the current class no longer
 * has. Objects seen twice are written once and then referenced by their index in a per-call list,
 * and this state lives in fields, so an instance handles one call at a time.
 */
using System;
using System.Collections;
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace homegrown.reflection
{
	/// <summary>
	/// Reflector must be set before any Serialize or DeSerialize call, since every class lookup
	/// goes through it.
	/// </summary>
	public class BinSkipSerializer
	{
		/// <summary>
		/// Objects written in the current call, in order; a repeat, found by Equals as
		/// ArrayList.IndexOf uses it, is written as REFERENCE plus its index here.
		/// </summary>
		private ArrayList serializedObjects = new ArrayList();
		/// <summary>
		/// Objects read, in the same order, including null placeholders for unknown classes so that
		/// stored reference indices still line up.
		/// </summary>
		private ArrayList deSerializedObjects = new ArrayList();
		/// <summary>
		/// Body offsets recorded while writing: one before each object's class hash, one before
		/// each property's hash and one before each EOC.
		/// </summary>
		private ArrayList serializedPosition = new ArrayList();
		private homegrown.text.StringList debug = new homegrown.text.StringList(true);
		/// <summary>
		/// EOC and REFERENCE share the int value 0: where a property hash is expected it ends the
		/// object, and where a class hash is expected it introduces a back-reference index.
		/// </summary>
		private const int EOC = 0;
		private const int REFERENCE = 0;
		/// <summary>
		/// State bytes follow each property hash. SKIPCHARSHORT and SKIPCHARSHORTSHORT also mean
		/// that a string, string list or list count follows as one byte or two bytes; state 0 with
		/// such types means a four-byte length.
		/// </summary>
		private const byte SKIPNULL = 1;
		private const byte SKIPDEFAULT = 2;
		private const byte SKIPUNKNOWN = 3;
		private const byte SKIPCHARSHORT = 4;
		private const byte SKIPCHARSHORTSHORT = 5;
		private const byte SKIPOBJECT = 8;
		/// <summary>
		/// Not stored in the stream, so a reader must use the same setting as the writer, or string
		/// data is decoded the wrong way.
		/// </summary>
		private bool compress;

		public bool UseCompression { get {return compress;} set {compress = value;} }

		/// <summary>
		/// Deflates the UTF-8 bytes of the string; closing the deflate stream flushes the final
		/// block before the buffer is read. Any exception gives null.
		/// </summary>
		private byte[] Compress(string strInput)
		{
			try
			{
				byte[] bytInput = System.Text.Encoding.UTF8.GetBytes(strInput);
				MemoryStream ms = new MemoryStream();
				Stream outZStream = new DeflaterOutputStream(ms);

				outZStream.Write(bytInput,0,bytInput.Length);
				outZStream.Close();
				return ms.ToArray();
			}
			catch (Exception ex)
			{
				return null;
			}
		}
		/// <summary>
		/// Inverse of Compress: inflates in 4096-byte chunks until Read returns nothing, then
		/// decodes the result as UTF-8; any exception gives null.
		/// </summary>
		private string DeCompress(byte[] bytInput)
		{
			string outStr = "";
			int totalSize = 0;
			byte[] writeData = new byte[4096];
			MemoryStream ms = new MemoryStream(bytInput);
			Stream s2 = new InflaterInputStream(ms);
			MemoryStream outMs = new MemoryStream();
			try
			{
				while (true)
				{
					int size = s2.Read(writeData, 0, writeData.Length);
					if (size <= 0) 
						break;
					totalSize += size;
					outMs.Write(writeData, 0, size);
				}
				s2.Close();
				outStr = System.Text.Encoding.UTF8.GetString(outMs.ToArray());
				return outStr;
			}
			catch (Exception ex)
			{
				return null;
			}
		}
		private void WriteString(string s, BinaryWriter w)
		{
			// not used
			w.Write(s.Length);
			w.Write(s.ToCharArray());
		}
		private string ReadString(BinaryReader r)
		{
			// not used
			int len = r.ReadInt32();
			if (len > 0)
				return new string(r.ReadChars(len));
			return "";
		}

		/// <summary>
		/// Reads one property entry into o and returns false only when it meets EOC. On entry
		/// positionArrayIndex points at this property's recorded start; after the increment it
		/// points at the next recorded offset, which is either the next property's start or the
		/// start of the first nested object written inside this one.
		/// </summary>
		private bool DeSerializeProperty(BinaryReader r, object o, Class c)
		{
			int hash = r.ReadInt32();
			
			if (hash == EOC) return false; // end of object content

			positionArrayIndex++;
			
			byte state = r.ReadByte();
			// A hash not found in c belongs to a property the writer had but this class lacks; its
			// value is passed over using the recorded offsets.
			Property p = c.Properties.GetByHashCode(hash);
			if (p == null)
			{
				if (state == SKIPOBJECT)
				{
					// reference to unknown class than can't be skipped, we must deserialize
					this.DoDeSerialize(r);
				}
				else
				{
					// a list whose first item starts right after its count must have its items read,
					// so that their positions are passed too; else jump to next property
					int co = (state == SKIPCHARSHORT) ? r.ReadByte() : ((state == SKIPCHARSHORTSHORT) ? r.ReadUInt16() : 0);
					// A string uses the same state bytes but has its data between the length and
					// the next recorded offset, so only a list whose first item is an object
					// matches here. For example, a 3-character string leaves the reader 3 bytes
					// short of the next offset, so the jump is taken.
					if (co > 0 && r.BaseStream.Position == this.deserializedPosition[positionArrayIndex] + positionOffset)
					{
						for (int i=0;i<co;i++)
							this.DoDeSerialize(r);
					}
					else
						r.BaseStream.Position = this.deserializedPosition[positionArrayIndex] + positionOffset;
				}
				return true;
			}

			// SKIPDEFAULT and SKIPUNKNOWN carry no value, so the property keeps whatever the new
			// or filled object already holds.
			if (state == SKIPNULL)
			{
				p.SetValue(o, null);
				return true;
			}
			if (state == SKIPDEFAULT || state == SKIPUNKNOWN)
			{
				return true;
			}

			if (p.IsValue)
			{
				switch (p.Type.FullName)
				{
					// Object-typed properties are stored as a plain Int32, matching the writer,
					// which parses the value's text as an integer.
					case "System.Object":		p.SetValue(o, r.ReadInt32());		break;
					case "System.Boolean":		p.SetValue(o, r.ReadBoolean());	break;
					case "System.Byte":			p.SetValue(o, r.ReadByte());		break;
					case "System.Char":			p.SetValue(o, r.ReadChar());		break;
					// The writer stores UTC ticks; the new DateTime has unspecified kind, which
					// ToLocalTime treats as UTC, giving back local time.
					case "System.DateTime":		p.SetValue(o, new DateTime(r.ReadInt64()).ToLocalTime());break;
					case "System.Decimal":		p.SetValue(o, r.ReadDecimal());	break;
					case "System.Double":		p.SetValue(o, r.ReadDouble());		break;
					case "System.Guid":			p.SetValue(o, new Guid(r.ReadBytes(16)));break;
					case "System.Int16":		p.SetValue(o, r.ReadInt16());		break;
					case "System.Int32":		p.SetValue(o, r.ReadInt32());		break;
					case "System.Int64":		p.SetValue(o, r.ReadInt64());		break;
					case "System.SByte":		p.SetValue(o, r.ReadSByte());		break;
					case "System.Single":		p.SetValue(o, r.ReadSingle());		break;
					case "System.TimeSpan":		p.SetValue(o, new System.TimeSpan(r.ReadInt64()));break;
					case "System.UInt16":		p.SetValue(o, r.ReadUInt16());		break;
					case "System.UInt32":		p.SetValue(o, r.ReadUInt32());		break;
					case "System.UInt64":		p.SetValue(o, r.ReadUInt64());		break;
					
					case "System.String":
					{
						int l = 0;
						// The state byte selects the width of the length: byte, UInt16 or Int32.
						// The length counts deflated bytes when compression is on, and characters
						// otherwise.
						if (state == SKIPCHARSHORT)
							l = r.ReadByte();
						else
						{
							if (state == SKIPCHARSHORTSHORT)
								l = r.ReadUInt16();
							else
								l = r.ReadInt32();
						}
						p.SetValue(o, (compress ? this.DeCompress(r.ReadBytes(l)) : new string(r.ReadChars(l))));
						break;
					}
					
					case "homegrown.text.StringList":
					case "homegrown.text.NamedStringList":
					{
						int l = 0;
						if (state == SKIPCHARSHORT)
							l = r.ReadByte();
						else
						{
							if (state == SKIPCHARSHORTSHORT)
								l = r.ReadUInt16();
							else
								l = r.ReadInt32();
						}
						// The list was stored as one string joined with "|". It is split again on
						// that separator, and a NamedStringList is built from the plain list.
						homegrown.text.StringList sl = new homegrown.text.StringList((compress ? this.DeCompress(r.ReadBytes(l)) : new string(r.ReadChars(l))),"|");
						if (p.Type.FullName == "homegrown.text.StringList")
							p.SetValue(o, sl);
						else
							p.SetValue(o, new homegrown.text.NamedStringList(sl));
						break;
					}
					
					default:
					{
						if (p.IsEnum)
							p.SetValue(o, Enum.Parse(p.Type, r.ReadInt32().ToString(), true));
						break;
					}
				}
			}
			else
			{
				// Nested objects come from DoDeSerialize, which may return an earlier shared
				// instance for a back-reference; a null result leaves the property unchanged.
				if (p.IsClass && !p.IsList)
				{
					object o2 = this.DoDeSerialize(r);
					if (o2 != null)
						p.SetValue(o, o2);
				}
				else if (p.IsList)
				{
					// Items go into the list the object already holds, which must not be null.
					// Null results, from a back-reference of -1 or an unknown class, are dropped,
					// so the list can come back shorter than its written count.
					System.Collections.IList l = (System.Collections.IList)p.GetValue(o);
					l.Clear();
					int co = 0;
					if (state == SKIPCHARSHORT)
						co = r.ReadByte();
					else
					{
						if (state == SKIPCHARSHORTSHORT)
							co = r.ReadUInt16();
						else
							co = r.ReadInt32();
					}
					for (int i=0;i<co;i++)
					{
						object o2 = this.DoDeSerialize(r);
						if (o2 != null)
							l.Add(o2);
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Writes the state byte, the length and the data. Lengths under 256 use a byte with
		/// SKIPCHARSHORT, those under 65536 a UInt16 with SKIPCHARSHORTSHORT, and longer ones the
		/// caller's state byte with an Int32. For example, uncompressed "abc" becomes 4, 3, then
		/// the three characters in the writer's encoding. With compression the length is that of
		/// the deflated bytes.
		/// </summary>
		private void WriteCString(string s, BinaryWriter w, byte sb)
		{
			if (compress)
			{
				byte[] cb = this.Compress(s);
				if (cb.Length < 256)
				{
					sb = SKIPCHARSHORT;
					w.Write(sb);
					sb = System.Convert.ToByte(cb.Length);
					w.Write(sb);
				}
				else
				{
					if (cb.Length < 65536)
					{
						sb = SKIPCHARSHORTSHORT;
						w.Write(sb);
						UInt16 l16 = System.Convert.ToUInt16(cb.Length);
						w.Write(l16);
					}
					else
					{
						w.Write(sb);
						w.Write(cb.Length);
					}
				}
				w.Write(cb);
				return;
			}

			if (s.Length < 256)
			{
				sb = SKIPCHARSHORT;
				w.Write(sb);
				sb = System.Convert.ToByte(s.Length);
				w.Write(sb);
			}
			else
			{
				if (s.Length < 65536)
				{
					sb = SKIPCHARSHORTSHORT;
					w.Write(sb);
					UInt16 l16 = System.Convert.ToUInt16(s.Length);
					w.Write(l16);
				}
				else
				{
					w.Write(sb);
					w.Write(s.Length);
				}
			}
			w.Write(s.ToCharArray());
		}
		/// <summary>
		/// Writes one property entry: name hash, state byte and value. The offset recorded before
		/// the hash is what the reader's unknown-property jump lands on. skips is passed on to
		/// nested objects.
		/// </summary>
		private void SerializeProperty(BinaryWriter w, object o, Property p, Hashtable skips)
		{
			// Properties that cannot be both read and written are left out, except lists, which
			// the reader refills through the existing instance.
			if (!p.CanRead || !p.CanWrite) 
				if (!p.IsList) return;
			
			this.serializedPosition.Add((uint)w.BaseStream.Position);
			
			w.Write(homegrown.util.StringUtil.Get11Hashcode(p.Name));

			byte b = 0;
				
			object val = p.GetValue(o);

			if (val == null)
			{
				// null value
				b = SKIPNULL;
				w.Write(b);
				return;
			}
			// The reader sets nothing for this state, so the target object's own value stands.
			if (val == p.DefaultValue)
			{
				// default value
				b = SKIPDEFAULT;
				w.Write(b);
				return;
			}

			if (p.IsValue)
			{
				switch (p.Type.FullName)
				{
					// Written as Int32.Parse of the value's text, so only values whose text is an
					// integer can be stored; anything else throws FormatException.
					case "System.Object":
						w.Write(b);
						w.Write(Int32.Parse(val.ToString()));
						break;
					case "System.Boolean":		w.Write(b); w.Write((bool)val); break;
					case "System.Byte":			w.Write(b); w.Write((byte)val); break;
					case "System.Char":			w.Write(b); w.Write((char)val); break;
					// Converted to UTC ticks; the reader converts back to local time.
					case "System.DateTime":		w.Write(b); DateTime dt = ((DateTime)val).ToUniversalTime();w.Write(dt.Ticks);break;
					case "System.Decimal":		w.Write(b); w.Write((decimal)val);break;
					case "System.Double":		w.Write(b); w.Write((double)val);break;
					case "System.Guid":			w.Write(b); Guid g = (Guid)val; w.Write(g.ToByteArray());break;
					case "System.Int16":		w.Write(b); w.Write((short)val);break;
					case "System.Int32":		w.Write(b); w.Write((int)val);break;
					case "System.Int64":		w.Write(b); w.Write((long)val);break;
					case "System.SByte":		w.Write(b); w.Write((sbyte)val);break;
					case "System.Single":		w.Write(b); w.Write((float)val);break;
					case "System.TimeSpan":		w.Write(b); System.TimeSpan ts=(System.TimeSpan)val; w.Write(ts.Ticks);break;
					case "System.UInt16":		w.Write(b); w.Write((UInt16)val);break;
					case "System.UInt32":		w.Write(b); w.Write((UInt32)val);break;
					case "System.UInt64":		w.Write(b); w.Write((UInt64)val);break;

					case "System.String":
					{
						this.WriteCString((string)val, w, b);
						break;
					}

					case "homegrown.text.StringList":
					case "homegrown.text.NamedStringList":
					{
						this.WriteCString(((homegrown.text.StringList)val).ToString("|"), w, b);
						break;
					}

					default:
					{
						if (p.IsEnum)
						{
							int i = Convert.ToInt32(val);
							
							w.Write(b);
							w.Write(i);
						}
						else
						{
							// Other value types store only SKIPUNKNOWN and are left unchanged on
							// reading.
							b = SKIPUNKNOWN;
							w.Write(b);
						}
						break;
					}
				}
				return;
			}

			if (p.IsClass && !p.IsList)
			{
				// Only classes the reflector knows are written, as SKIPOBJECT followed by the
				// nested object, or by a back-reference if that object was already written.
				Class c = this.reflector.GetClass(val.GetType().FullName);
				if (c != null)
				{
					b = SKIPOBJECT;
					w.Write(b);
					this.DoSerialize(val, w, c, skips);
				}
				else
				{
					b = SKIPUNKNOWN;
					w.Write(b);
				}
			}
			else if (p.IsList)
			{
				System.Collections.IList l = (System.Collections.IList)val;
				// The count uses the same width scheme as WriteCString.
				if (l.Count < 256)
				{
					b = SKIPCHARSHORT;
					w.Write(b);
					b = System.Convert.ToByte(l.Count);
					w.Write(b);
				}
				else
				{
					if (l.Count < 65536)
					{
						b = SKIPCHARSHORTSHORT;
						w.Write(b);
						UInt16 l16 = System.Convert.ToUInt16(l.Count);
						w.Write(l16);
					}
					else
					{
						w.Write(b);
						w.Write(l.Count);
					}
				}

				// Each item is a nested object or a back-reference. Null items and items of
				// unknown classes become REFERENCE followed by -1, which the reader turns into
				// null and drops.
				for (int i=0;i<l.Count;i++)
				{
					if (l[i] != null)
					{
						Class c = this.reflector.GetClass(l[i].GetType().FullName);
						if (c != null)
						{
							this.DoSerialize(l[i], w, c, skips);
							continue;
						}
					}
					w.Write(REFERENCE);
					w.Write(-1);
				}
			}
			else
			{
				b = SKIPUNKNOWN;
				w.Write(b);
			}
		}
		private void SerializeProperty(BinaryWriter w, object o, Property p)
		{
			this.SerializeProperty(w, o, p, null);
		}

		private object DoDeSerialize(BinaryReader r)
		{
			return this.DoDeSerialize(r, null);
		}
		/// <summary>
		/// Reads one object or back-reference; an index outside the objects read so far, such as
		/// -1, yields null. A known class's object (fillObject only at the top level) is registered
		/// before its properties are read, so properties that refer back to it resolve to the same
		/// instance.
		/// </summary>
		private object DoDeSerialize(BinaryReader r, object fillObject)
		{
			int classHash = r.ReadInt32();
			if (classHash == REFERENCE)
			{
				int i = r.ReadInt32();
				if ((i < 0) || (i >=this.deSerializedObjects.Count))
					return null;
				return this.deSerializedObjects[i];
			}
			Class c = this.reflector.GetClass(classHash);
			// An unknown top-level class gives null. Otherwise a null placeholder keeps reference
			// indices aligned, and the loop walks the skipped object's recorded property offsets
			// until it reaches its EOC, reading nested objects, which consume their own entries.
			if (c == null)
			{
				// unknown or non-relevant (skipped at serialization) class, must skip properties
				if (this.positionArrayIndex == 0)
					return null;

				this.deSerializedObjects.Add(null);
				while (true)
				{
					positionArrayIndex++;
					r.BaseStream.Position = this.deserializedPosition[positionArrayIndex] + positionOffset;
					int hash = r.ReadInt32();
					if (hash == EOC) 
						break;
					byte state = r.ReadByte();
					if (state == SKIPOBJECT)
						this.DoDeSerialize(r);
				}

				// Leaves the index past the EOC entry and the reader at the next recorded offset,
				// if one exists.
				positionArrayIndex++;
				if (positionArrayIndex < this.deserializedPosition.GetLength(0))
					r.BaseStream.Position = this.deserializedPosition[positionArrayIndex] + positionOffset;
				return null;
			}
			
			object o = (fillObject == null) ? c.NewObject() : fillObject;
			this.deSerializedObjects.Add(o);

			// Move from the object's start entry to its first property entry; after EOC, move past
			// the EOC entry, which is where the caller expects the index to be.
			positionArrayIndex++;
			while (this.DeSerializeProperty(r, o, c));
			positionArrayIndex++;

			return o;
		}
		
		/// <summary>
		/// Writes one object. An object already written becomes a back-reference, and a null c
		/// writes nothing. Otherwise it writes the class hash, the selected properties and EOC,
		/// recording offsets before the hash and before EOC. The name filter applies only here:
		/// nested objects go through the other overload with no skips.
		/// </summary>
		private void DoSerialize(object o, BinaryWriter w, Class c, string[] propertyNames, bool excludeProperties)
		{
			int oIndex = this.serializedObjects.IndexOf(o);
			if (oIndex >= 0)
			{
				w.Write(REFERENCE);
				w.Write(oIndex);
				return;
			}

			if (c == null) return;

			this.serializedObjects.Add(o);

			this.serializedPosition.Add((uint)w.BaseStream.Position);
			w.Write(homegrown.util.StringUtil.Get11Hashcode(c.FullName));
			homegrown.text.StringList names = null;
			if (propertyNames != null)
				if (propertyNames.Length > 0)
					names = new homegrown.text.StringList(true, propertyNames, false);
			foreach (Property p in c.Properties)
			{
				if (p.DoSerialize)
				{
					// With no names, every serializable property is written. When
					// excludeProperties is true, only those not in names; when it is false, only
					// those in names.
					if (names == null || (excludeProperties && !names.Contains(p.NameLowerCase) || (!excludeProperties && names.Contains(p.NameLowerCase))))
						this.SerializeProperty(w, o, p);
				}
			}
			this.serializedPosition.Add((uint)w.BaseStream.Position);
			w.Write(EOC);
		}
		/// <summary>
		/// Same layout as the overload above, but it filters by skips entries of the form
		/// "classname.property" or "*.property", matched against lower-cased names, and passes them
		/// down to nested objects.
		/// </summary>
		private void DoSerialize(object o, BinaryWriter w, Class c, Hashtable skips)
		{
			int oIndex = this.serializedObjects.IndexOf(o);
			if (oIndex >= 0)
			{
				w.Write(REFERENCE);
				w.Write(oIndex);
				return;
			}

			if (c == null) return;

			this.serializedObjects.Add(o);
			
			this.serializedPosition.Add((uint)w.BaseStream.Position);
			w.Write(homegrown.util.StringUtil.Get11Hashcode(c.FullName));
			if (skips == null || skips.Count == 0)
			{
				foreach (Property p in c.Properties)
				{
					if (p.DoSerialize)
						this.SerializeProperty(w, o, p);
				}
			}
			else
			{
				foreach (Property p in c.Properties)
				{
					if (p.DoSerialize)
					{
						if (!skips.Contains(c.Name.ToLower() + "." + p.NameLowerCase))
							if (!skips.Contains("*." + p.NameLowerCase))
								this.SerializeProperty(w, o, p, skips);
					}
				}
			}
			this.serializedPosition.Add((uint)w.BaseStream.Position);
			w.Write(EOC);
		}

		/// <summary>
		/// Emits the header (the offset count as Int32, then each offset as UInt32) and copies the
		/// body in 2048-byte blocks. A short block ends the copy; a body that is an exact multiple
		/// of 2048 ends with an empty read. Nothing is written when no offsets were recorded, as
		/// when the root's class is unknown.
		/// </summary>
		private void generateSerializerOutput(BinaryWriter w, MemoryStream memStream)
		{
			if (this.serializedPosition.Count <= 0) return;
			
			w.Write(this.serializedPosition.Count);
			for (int i = 0; i < this.serializedPosition.Count; i++)
				w.Write((uint)this.serializedPosition[i]);

			memStream.Position = 0;
			
			BinaryReader r = new BinaryReader(memStream);
			byte[] b = null;
			do
			{
				b = r.ReadBytes(2048);
				w.Write(b);
			}while (b.Length == 2048);
			b = null;
			r.Close();
		}

		public homegrown.reflection.Factory Reflector { get { return this.reflector; } set { this.reflector = value; } }
		
		private Factory reflector;
		/// <summary>
		/// Offsets read from the header. positionArrayIndex walks them in writing order, and
		/// positionOffset turns a body offset into a stream position.
		/// </summary>
		private uint[] deserializedPosition;
		private uint positionArrayIndex;
		private uint positionOffset;

		/// <summary>
		/// Clears the per-call lists, then writes to a buffer first, because the header must
		/// precede the body and is only known once the body is complete.
		/// </summary>
		public void Serialize(object o, BinaryWriter w, string[] propertyNames, bool excludeProperties)
		{
			if (o == null) 
				throw new System.ArgumentException("null-object cannot be serialized");

			Class c = this.reflector.GetClass(o.GetType().FullName);
			this.serializedObjects.Clear();
			this.serializedPosition.Clear();
			
			MemoryStream ms = new MemoryStream();
			BinaryWriter w1 = new BinaryWriter(ms);
			
			this.DoSerialize(o, w1, c, propertyNames, excludeProperties);

			this.generateSerializerOutput(w, ms);
		}
		public void Serialize(object o, BinaryWriter w, homegrown.text.StringList skips)
		{
			if (o == null)
				throw new System.ArgumentException("null-object cannot be serialized");
			
			// Entries become Hashtable keys; a duplicate entry makes Hashtable.Add throw
			// ArgumentException.
			Hashtable hs = null;
			if (skips != null)
			{
				if (skips.Count > 0)
				{
					hs = new Hashtable();
					for (int i=0;i<skips.Count;i++)
						hs.Add(skips[i], null);
				}
			}

			Class c = this.reflector.GetClass(o.GetType().FullName);
			this.serializedObjects.Clear();
			this.serializedPosition.Clear();
			
			MemoryStream ms = new MemoryStream();
			BinaryWriter w1 = new BinaryWriter(ms);
			
			this.DoSerialize(o, w1, c, hs);

			this.generateSerializerOutput(w, ms);
		}
		public void Serialize(object o, BinaryWriter w)
		{
			this.Serialize(o, w, null, false);
		}
		public void Serialize(object o, Stream s, string[] propertyNames, bool excludeProperties)
		{
			this.Serialize(o, new BinaryWriter(s), propertyNames, excludeProperties);
		}
		public void Serialize(object o, Stream s, homegrown.text.StringList skips)
		{
			this.Serialize(o, new BinaryWriter(s), skips);
		}
		public byte[] Serialize(object o, string[] propertyNames, bool excludeProperties)
		{
			MemoryStream ms = new MemoryStream();
			this.Serialize(o, ms, propertyNames, excludeProperties);
			return ms.ToArray();
		}
		public byte[] Serialize(object o)
		{
			return this.Serialize(o, null, false);
		}
		/// <summary>
		/// The given names are excluded; all other serializable properties of the root are written.
		/// </summary>
		public byte[] Serialize(object o, params string[] excludeProperties)
		{
			return this.Serialize(o, excludeProperties, true);
		}
		public byte[] Serialize(object o, homegrown.text.StringList skips)
		{
			MemoryStream ms = new MemoryStream();
			this.Serialize(o, ms, skips);
			return ms.ToArray();
		}

		public object DeSerialize(BinaryReader r, object fillObject)
		{
			this.deSerializedObjects.Clear();

			this.positionArrayIndex = 0;
			int i = r.ReadInt32();
			if (i <= 0) return null;
			
			this.deserializedPosition = new uint[i];
			for (int j = 0; j < i; j++)
			{
				this.deserializedPosition[j] = r.ReadUInt32();
			}
			// The header holds the count plus i offsets, so it takes (i+1)*4 bytes: with 5
			// offsets, body offset 0 is stream position 24. The reader seeks to these absolute
			// positions, so the header must start at position 0 of the stream.
			this.positionOffset = (uint)((i+1) * 4);

			return this.DoDeSerialize(r, fillObject);
		}
		public object DeSerialize(BinaryReader r)
		{
			return this.DeSerialize(r, null);
		}
		public object DeSerialize(Stream s)
		{
			return this.DeSerialize(new BinaryReader(s));
		}
		public object DeSerialize(Stream s, object fillObject)
		{
			return this.DeSerialize(new BinaryReader(s), fillObject);
		}
		public object DeSerialize(byte[] b)
		{
			MemoryStream ms = new MemoryStream(b, false);
			return this.DeSerialize(ms);
		}
		/// <summary>
		/// Returns nothing; the result is the filled fillObject.
		/// </summary>
		public void DeSerialize(byte[] b, object fillObject)
		{
			MemoryStream ms = new MemoryStream(b, false);
			this.DeSerialize(ms, fillObject);
		}

		/// <summary>
		/// Uses the framework's BinaryFormatter rather than the format above and touches none of
		/// the instance state.
		/// </summary>
		public static byte[] SystemSerialize(object o)
		{
			MemoryStream ms = new MemoryStream();
			System.Runtime.Serialization.Formatters.Binary.BinaryFormatter sf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			sf.Serialize(ms, o);
			byte[] b = ms.ToArray();
			ms.Close();
			return b;
		}
		public object SystemDeserialize(byte[] b)
		{
			MemoryStream ms = new MemoryStream(b);
			System.Runtime.Serialization.Formatters.Binary.BinaryFormatter sf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			object o = sf.Deserialize(ms);
			ms.Close();
			return o;
		}
	}
}
