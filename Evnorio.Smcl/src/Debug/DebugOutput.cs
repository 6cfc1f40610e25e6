using System;
using System.IO;
using System.Text;

namespace Evnorio.Smcl.Debug
{
	/// <summary>
	/// Dumps intermediate data (forms, schemas, documents) into files of the folder
	/// <see cref="FilePath"/> while <see cref="Enabled"/> is set.
	/// </summary>
	public static class DebugOutput
	{
		public static bool Enabled;
		static string _FilePath = "DebugOutput";

		/// <summary>The folder the dump files are written into.</summary>
		public static string FilePath
		{
			get { return _FilePath; }
			set { _FilePath = value; }
		}

		/// <summary>Creates (or truncates) the dump file <paramref name="name"/>.</summary>
		public static FileStream GetDumpFile(string name)
		{
			Directory.CreateDirectory(_FilePath);
			return new FileStream(Path.Combine(_FilePath, name), FileMode.Create, FileAccess.Write);
		}

		public static void Dump(string content, string name)
		{
			using (Stream s = GetDumpFile(name))
			{
				byte[] data = Encoding.UTF8.GetBytes(content);
				s.Write(data, 0, data.Length);
			}
		}

		/// <summary>
		/// Copies the stream into the dump file when enabled.
		/// </summary>
		/// <returns>The same stream, rewound to its start.</returns>
		public static Stream Dump(Stream content, string name)
		{
			content.Position = 0;
			if (Enabled)
			{
				using (Stream s = GetDumpFile(name))
					content.CopyTo(s);
				content.Position = 0;
			}
			return content;
		}
	}
}
