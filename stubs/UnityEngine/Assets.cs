// Stand-in for Unity's UnityEngine.Resources, TextAsset, Texture, Texture2D and PlayerPrefs (the
// engine is not on this machine). Resources come from the Resources folder beside the program;
// PlayerPrefs live in a file under persistentDataPath; there is no renderer, so a texture is a blank
// placeholder of its size.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public class Texture : Object
	{
		public int width { get; internal set; }
		internal int height;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// Does nothing, unlike Unity, which copies screen pixels into the texture; Apply below
		/// does nothing either.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
		}

		public void Apply()
		{
		}

		/// <summary>A valid PNG of the texture's size, all transparent black.</summary>
		public byte[] EncodeToPNG()
		{
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			BigEndian(header, 0, (uint)width);
			BigEndian(header, 4, (uint)height);
			header[8] = 8;
			header[9] = 6;
			Chunk(png, "IHDR", header);
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
			{
				byte[] row = new byte[1 + width * 4];
				for (int y = 0; y < height; y++)
					z.Write(row, 0, row.Length);
			}
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		internal void LoadPNG(byte[] data)
		{
			if (data.Length < 24)
				return;
			width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
			height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
		}

		static void Chunk(Stream png, string type, byte[] data)
		{
			byte[] length = new byte[4];
			BigEndian(length, 0, (uint)data.Length);
			png.Write(length, 0, 4);
			byte[] body = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++)
				body[i] = (byte)type[i];
			Array.Copy(data, 0, body, 4, data.Length);
			png.Write(body, 0, body.Length);
			byte[] crc = new byte[4];
			BigEndian(crc, 0, Crc(body));
			png.Write(crc, 0, 4);
		}

		static uint Crc(byte[] bytes)
		{
			uint c = 0xFFFFFFFF;
			foreach (byte b in bytes)
			{
				c ^= b;
				for (int k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
			}
			return c ^ 0xFFFFFFFF;
		}

		static void BigEndian(byte[] buffer, int offset, uint value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}
	}

	public static class Resources
	{
		static string Root { get { return Path.Combine(Application.dataPath, "Resources"); } }

		/// <summary>
		/// Unlike Unity, which loads any asset type, this gives a TextAsset holding the text of the
		/// first file named path plus any extension, or null.
		/// </summary>
		public static Object Load(string path)
		{
			string folder = Path.GetDirectoryName(Path.Combine(Root, path));
			if (!Directory.Exists(folder))
				return null;
			foreach (string file in Directory.GetFiles(folder, Path.GetFileName(path) + ".*"))
			{
				TextAsset asset = new TextAsset();
				asset.name = Path.GetFileNameWithoutExtension(file);
				asset.text = File.ReadAllText(file);
				return asset;
			}
			return null;
		}

		public static Object[] LoadAll(string path)
		{
			List<Object> assets = new List<Object>();
			string folder = Path.Combine(Root, path);
			if (Directory.Exists(folder))
				foreach (string file in Directory.GetFiles(folder))
					assets.Add(Load(Path.Combine(path, Path.GetFileNameWithoutExtension(file))));
			return assets.ToArray();
		}

		/// <summary>
		/// Does nothing here; Unity frees assets nothing refers to.
		/// </summary>
		public static void UnloadUnusedAssets()
		{
		}
	}

	/// <summary>Stand-in for Unity's PlayerPrefs: one "key\tvalue" line a key in a file under persistentDataPath.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, string> Values
		{
			get
			{
				string path = FilePath;
				// Reloads from the file whenever persistentDataPath changes, dropping values not
				// yet saved, which Unity does not do.
				if (values == null || loadedFrom != path)
				{
					values = new Dictionary<string, string>();
					loadedFrom = path;
					if (File.Exists(path))
						foreach (string line in File.ReadAllLines(path))
						{
							int tab = line.IndexOf('\t');
							if (tab > 0)
								values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
						}
				}
				return values;
			}
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void SetString(string key, string value) { Values[key] = value; }
		public static void SetInt(string key, int value) { Values[key] = value.ToString(); }

		public static string GetString(string key)
		{
			string value;
			return Values.TryGetValue(key, out value) ? value : "";
		}

		public static int GetInt(string key)
		{
			int value;
			return int.TryParse(GetString(key), out value) ? value : 0;
		}

		/// <summary>
		/// Only this call writes the file; Unity also saves on quit.
		/// </summary>
		public static void Save()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> pair in Values)
				lines.Add(Uri.EscapeDataString(pair.Key) + "\t" + Uri.EscapeDataString(pair.Value));
			File.WriteAllLines(FilePath, lines.ToArray());
		}
	}
}
