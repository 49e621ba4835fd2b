/*
 * Provides files of fixed-size numbers addressed by element index, together with in-memory string
 * streams. BinaryFile stores integers of up to 8 bytes each, low byte first and optionally signed,
 * while FloatFile stores 8-byte doubles in the machine's native layout. Both pass every read and
 * write through one element-sized buffer, set ok instead of throwing, and count positions and
 * lengths in elements rather than bytes. StringStreamWriter prints into a fixed-size byte array
 * and decodes it as UTF-8, and StringStreamReader exposes a string both as a StreamReader and as
 * Lisp input.
 */
using System;
using System.IO;
using System.Text;

namespace PrimeLisp
{
	// FloatFile and BinaryFile are class to manage IO files with
	// a fixed number of elements at each file selction

	public abstract class NumberStream : SysClass
	{
		public abstract void Close();
	}

	public class BinaryFile : NumberStream
	{
		private byte[] buffer;
		private FileStream f;
		public bool ok;
		/// <summary>
		/// Largest positive value for signed elements narrower than 8 bytes; 0 turns the sign
		/// correction off, for unsigned elements or for 8-byte ones where the long already wraps.
		/// </summary>
		private long posit_limit;

		public static new void Initialise()
		{
			SysMethods d = new SysMethods();
			d["close"] = new StandardMethod(LispStreams.BinaryFile1Close);
			d["read-item"] = new StandardMethod(LispStreams.BinaryFile1Read_Item);
			d["write-item"] = new StandardMethod(LispStreams.BinaryFile1Write_Item);
			d["set-file-position"] = new StandardMethod(LispStreams.BinaryFile1Set_File_Position);
			d["file-position"] = new StandardMethod(LispStreams.BinaryFile1File_Position);
			method_dict[typeof(BinaryFile)] = d;
		}

		public BinaryFile(string filename, int block_size, FileMode mode, bool signed)
		{
			buffer = new byte[block_size];
			if (signed && block_size < 8)
			{
				// For example, 2-byte signed elements give (1 << 15) - 1 = 32767.
				posit_limit = (1L << (8 * block_size - 1)) - 1;
			}
			else
			{
				posit_limit = 0;
			}
			try
			{
				f = new FileStream(filename, mode);
				ok = true;
			}
			catch
			{
				ok = false;
			}
		}

		/// <summary>
		/// Stores the low buffer.Length bytes of v, least significant first, and drops the higher
		/// bytes; for example, 0x1234 with 2-byte elements becomes [0x34, 0x12].
		/// </summary>
		public void LongToBuffer(long v)
		{
			for (int i = 0; i < buffer.Length; i++)
			{
				buffer[i] = (byte)(v & 0xFF);
				v >>= 8;
			}
		}

		/// <summary>
		/// Rebuilds the value from the most significant byte down, then sign-extends it. With
		/// 2-byte signed elements, [0xFF, 0xFF] gives 65535, which exceeds 32767 and becomes 65535
		/// - 65536 = -1.
		/// </summary>
		public long BufferToLong()
		{
			long v = 0;
			for (int i = buffer.Length - 1; i >= 0; i--)
			{
				v = (v << 8) + buffer[i];
			}
			if (posit_limit != 0 && v > posit_limit)
			{
				v -= 2*(posit_limit + 1);
			}
			return v;
		}

		public void Write(long v)
		{
			try
			{
				LongToBuffer(v);
				f.Write(buffer, 0, buffer.Length);
				ok = true;
			}
			catch
			{
				ok = false;
			}
		}

		public long SetFilePosition(long pos)
		{
			try
			{
				// The byte offset is pos times the element size. A negative offset makes Seek
				// throw, and the catch then clamps to the start; any other failure moves to the
				// end and returns the element count.
				f.Seek(pos * buffer.Length, SeekOrigin.Begin);
				return pos;
			}
			catch
			{
				if (pos < 0)
				{
					f.Seek(0, SeekOrigin.Begin);
					return 0;
				}
				else
				{
					f.Seek(f.Length, SeekOrigin.Begin);
					return f.Length / buffer.Length;
				}
			}
		}

		public long FilePosition()
		{
			return f.Position / buffer.Length;
		}

		public object Read()
		{
			try
			{
				// A short read, including a partial trailing element, returns null as end of file
				// and leaves ok unchanged.
				if (f.Read(buffer, 0, buffer.Length) == buffer.Length)
				{
					ok = true;
					return BufferToLong();
				}
				else
				{
					// return null if end of file
					return null;
				}
			}
			catch
			{
				ok = false;
				return null;
			}
		}

		// The number of elements in the file
		public long Length
		{
			get { return f.Length / buffer.Length; }
		}

		public override void Close()
		{
			f.Close();
		}

		/// <summary>
		/// elem_class is the element width in bits, negative for signed, so -16 opens signed 2-byte
		/// elements. new_file truncates or creates the file; otherwise an existing file is opened
		/// or a new one made, and a failure to open returns null.
		/// </summary>
		public static BinaryFile CreateIOFile(string filename, int elem_class, bool new_file)
		{
			try
			{
				bool signed = false;
				if (elem_class < 0)
				{
					signed = true;
					elem_class = -elem_class;
				}

				FileMode mode = FileMode.OpenOrCreate;
				if (new_file)
				{
					mode = FileMode.Create;
				}
				BinaryFile NF = new BinaryFile(filename, elem_class / 8, mode, signed);
				if (!NF.ok)
				{
					return null;
				}
				return NF;
			}
			catch
			{
				return null;
			}
		}
	}

	public class FloatFile : NumberStream
	{
		byte[] buffer = new byte[8];
		private FileStream f;

		public bool ok;

		public static new void Initialise()
		{
			SysMethods d = new SysMethods();
			d["close"] = new StandardMethod(LispStreams.FloatFile1Close);
			d["read-item"] = new StandardMethod(LispStreams.FloatFile1Read_Item);
			d["write-item"] = new StandardMethod(LispStreams.FloatFile1Write_Item);
			d["set-file-position"] = new StandardMethod(LispStreams.FloatFile1Set_File_Position);
			d["file-position"] = new StandardMethod(LispStreams.FloatFile1File_Position);
			method_dict[typeof(FloatFile)] = d;
		}

		public FloatFile(string filename, FileMode mode)
		{
			try
			{
				f = new FileStream(filename, mode);
				ok = true;
			}
			catch
			{
				ok = false;
			}
		}

		public long SetFilePosition(long pos)
		{
			try
			{
				f.Seek(pos * buffer.Length, SeekOrigin.Begin);
				return pos;
			}
			catch
			{
				if (pos < 0)
				{
					f.Seek(0, SeekOrigin.Begin);
					return 0;
				}
				else
				{
					f.Seek(f.Length, SeekOrigin.Begin);
					return f.Length / buffer.Length;
				}
			}
		}

		public long FilePosition()
		{
			// Shifting right by 3 divides by the 8-byte element size.
			return f.Position >> 3;
		}

		/// <summary>
		/// Copies the double's raw bytes in the machine's byte order, so a file reads back
		/// correctly only on a machine with the same order.
		/// </summary>
		public unsafe void DoubleToBuffer(double v)
		{
			fixed (byte* buf = buffer)
			{
				double* dbuf = (double*)buf;
				*dbuf = v;
			}
		}

		public unsafe double BufferToDouble()
		{
			double f = 0.0;
			fixed (byte* buf = buffer)
			{
				double* dbuf = (double*)buf;
				f = *dbuf;
			}
			return f;
		}

		public void Write(double v)
		{
			try
			{
				DoubleToBuffer(v);
				f.Write(buffer, 0, 8);
				ok = true;
			}
			catch
			{
				ok = false;
			}
		}

		/// <summary>
		/// This and Read(long) seek to element pos, which is pos &lt;&lt; 3 bytes, before the
		/// transfer.
		/// </summary>
		public void Write(long pos, double v)
		{
			try
			{
				DoubleToBuffer(v);
				f.Seek(pos << 3, SeekOrigin.Begin);
				f.Write(buffer, 0, 8);
				ok = true;
			}
			catch
			{
				ok = false;
			}
		}

		public object Read()
		{
			try
			{
				if (f.Read(buffer, 0, 8) == 8)
				{
					ok = true;
					return BufferToDouble();
				}
				else
				{
					// return null if end of file
					return null;
				}
			}
			catch
			{
				ok = false;
				return null;
			}
		}

		/// <summary>
		/// On an exception this returns 0.0 and clears ok, so only ok tells a stored zero from a
		/// failure.
		/// </summary>
		public double Read(long pos)
		{
			try
			{
				f.Seek(pos << 3, SeekOrigin.Begin);
				f.Read(buffer, 0, 8);
				ok = true;
				return BufferToDouble();
			}
			catch
			{
				ok = false;
				return 0.0;
			}
		}


		// The number of elements in the file
		public long Length
		{
			get { return f.Length >> 3; }
		}

		public static FloatFile CreateIOFile(string filename, bool new_file)
		{
			try
			{
				FileMode mode = FileMode.OpenOrCreate;
				if (new_file)
				{
					mode = FileMode.Create;
				}
				FloatFile NF = new FloatFile(filename, mode);
				if (!NF.ok)
				{
					return null;
				}
				return NF;
			}
			catch
			{
				return null;
			}
		}

		public override void Close()
		{
			f.Close();
		}
	}

	#region StringStreamWriter
	// A StringWrite class that implements all useful princ functions

	public class StringStreamWriter
	{
		byte[] buffer;
		MemoryStream ms;
		public StreamWriter writer;
		LispPrint print;

		/// <summary>
		/// The MemoryStream wraps the fixed buffer and cannot grow, so output beyond buffer_size
		/// bytes fails once the writer flushes.
		/// </summary>
		public StringStreamWriter(int buffer_size)
		{
			buffer = new byte[buffer_size];
			ms = new MemoryStream(buffer, true);
			writer = new StreamWriter(ms);
			print = new LispPrint(writer);
		}

		public void WriteLine(string format, params object[] obj)
		{
			writer.WriteLine(format, obj);
		}

		public void Prin1(object obj)
		{
			print.ConsolePrintNoReturn(obj);
		}

		public void Print(object obj)
		{
			print.ConsolePrint(obj);
		}

		/// <summary>
		/// Flushes pending characters, then decodes only the bytes written so far, whose count is
		/// the stream's Position.
		/// </summary>
		public String Text
		{
			get
			{
				writer.Flush();
				long charsEnc = ms.Position;
				return Encoding.UTF8.GetString(buffer, 0, (int)charsEnc);
			}
		}

		public void Close()
		{
			writer.Close();
		}
	}
	#endregion
	#region StringStreamReader
	public class StringStreamReader
	{
		public StreamReader reader;
		ProcessInput input;

		public StringStreamReader(SystemSymbols symbols,string s)
		{
			// The string is encoded to UTF-8 for the StreamReader to decode, and input parses Lisp
			// objects from that same reader, so Read, ReadLine and Eof share one position.
			byte[] bytes = Encoding.UTF8.GetBytes(s.ToCharArray());
			MemoryStream ms = new MemoryStream(bytes);
			reader = new StreamReader(ms);
			input = new ProcessInput(symbols, reader);
		}

		public object Read()
		{
			return input.Read();
		}

		public string ReadLine()
		{
			return reader.ReadLine();
		}

		/// <summary>
		/// End of string is reached when the reader has no further character to peek.
		/// </summary>
		public bool Eof()
		{
			return (reader.Peek() == -1);
		}
	}
	#endregion
}
