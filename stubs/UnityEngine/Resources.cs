// Stand-in for the Unity engine (UnityEngine): Resources.Load serving the files of Assets/Resources by Unity's
// rules (path without extension, matched whatever the case), and the assets it gives: TextAsset (.xml,
// .txt), Texture2D (.png, size read from the file) and AudioClip (.wav, .mp3, name and length). A GameObject
// load gives the prefab the host built for that path (EngineHost.AddPrefab), else null.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		static Dictionary<string, List<string>> index;
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

		static readonly string[] TextExtensions = { ".xml", ".txt" };
		static readonly string[] TextureExtensions = { ".png" };
		static readonly string[] AudioExtensions = { ".wav", ".mp3" };

		// Resources path without extension, lower case -> files with that path.
		static List<string> Files(string path)
		{
			if (index == null)
			{
				string root = EngineHost.ResourcesPath;
				index = new Dictionary<string, List<string>>();
				foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
				{
					string rel = Path.GetRelativePath(root, file).Replace('\\', '/');
					string key = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length).ToLowerInvariant();
					List<string> list;
					if (!index.TryGetValue(key, out list)) index[key] = list = new List<string>();
					list.Add(file);
				}
			}
			List<string> found;
			index.TryGetValue(Key(path), out found);
			return found;
		}

		internal static string Key(string path) { return path.Replace('\\', '/').Trim('/').ToLowerInvariant(); }

		static Type AssetTypeOf(string file)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant();
			if (Array.IndexOf(TextExtensions, ext) >= 0) return typeof(TextAsset);
			if (Array.IndexOf(TextureExtensions, ext) >= 0) return typeof(Texture2D);
			if (Array.IndexOf(AudioExtensions, ext) >= 0) return typeof(AudioClip);
			return null;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			GameObject prefab;
			if (systemTypeInstance.IsAssignableFrom(typeof(GameObject)) && prefabs.TryGetValue(Key(path), out prefab)) return prefab;
			List<string> files = Files(path);
			if (files == null) return null;
			foreach (string file in files)
			{
				Type t = AssetTypeOf(file);
				if (t == null || !systemTypeInstance.IsAssignableFrom(t)) continue;
				Object asset;
				if (loaded.TryGetValue(file, out asset)) return asset;
				string name = Path.GetFileNameWithoutExtension(file);
				byte[] data = File.ReadAllBytes(file);
				if (t == typeof(TextAsset)) asset = new TextAsset(data);
				else if (t == typeof(Texture2D)) asset = Texture2D.FromFile(data);
				else asset = AudioClip.FromFile(data, Path.GetExtension(file).ToLowerInvariant());
				asset.name = name;
				loaded[file] = asset;
				return asset;
			}
			return null;
		}

		// The next Load reads the file again.
		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (KeyValuePair<string, Object> p in new List<KeyValuePair<string, Object>>(loaded))
				if (ReferenceEquals(p.Value, assetToUnload)) loaded.Remove(p.Key);
		}

		/// <summary>
		/// Does nothing and returns void in this stub, unlike Unity, where it returns an
		/// AsyncOperation and frees the assets nothing references any more.
		/// </summary>
		public static void UnloadUnusedAssets() { }
	}

	public class TextAsset : Object
	{
		readonly byte[] bytes_;

		internal TextAsset(byte[] data) { bytes_ = data; }

		public string text
		{
			get
			{
				int bom = bytes_.Length >= 3 && bytes_[0] == 0xEF && bytes_[1] == 0xBB && bytes_[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(bytes_, bom, bytes_.Length - bom);
			}
		}
	}

	public enum TextureWrapMode { Repeat, Clamp }

	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		internal int width_, height_;
		public virtual int width { get { return width_; } }
		public virtual int height { get { return height_; } }
		public TextureWrapMode wrapMode { get; set; }
	}

	// Holds its size only: pixels read or encoded are blank.
	public class Texture2D : Texture
	{
		/// <summary>
		/// The format and mipmap arguments are ignored in this stub, unlike Unity, where they set
		/// the texture's pixel format and whether it gets a mipmap chain.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			width_ = width;
			height_ = height;
		}

		internal static Texture2D FromFile(byte[] d)
		{
			// The PNG header's width and height.
			return new Texture2D(BigEndian(d, 16, 4), BigEndian(d, 20, 4), TextureFormat.RGBA32, false);
		}

		static int BigEndian(byte[] d, int at, int count)
		{
			int v = 0;
			for (int i = 0; i < count; i++) v = (v << 8) | d[at + i];
			return v;
		}

		/// <summary>
		/// Leaves the texture unchanged in this stub, unlike Unity, which copies the given
		/// rectangle of the screen into the texture's pixels at destX, destY.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }

		// A blank (black) RGB image of the texture's size.
		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
			{
				byte[] row = new byte[1 + width_ * 3];
				for (int y = 0; y < height_; y++) z.Write(row, 0, row.Length);
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			PutBigEndian(header, 0, width_);
			PutBigEndian(header, 4, height_);
			header[8] = 8;
			header[9] = 2;
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", raw.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void PutBigEndian(byte[] d, int at, int v)
		{
			d[at] = (byte)(v >> 24); d[at + 1] = (byte)(v >> 16); d[at + 2] = (byte)(v >> 8); d[at + 3] = (byte)v;
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] b = new byte[12 + data.Length];
			PutBigEndian(b, 0, data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, b, 4);
			Array.Copy(data, 0, b, 8, data.Length);
			uint crc = 0xFFFFFFFFu;
			for (int i = 4; i < 8 + data.Length; i++)
			{
				crc ^= b[i];
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			PutBigEndian(b, 8 + data.Length, (int)~crc);
			s.Write(b, 0, b.Length);
		}
	}

	// Holds its name and length in seconds.
	public class AudioClip : Object
	{
		public float length { get; private set; }

		internal static AudioClip FromFile(byte[] d, string extension)
		{
			AudioClip clip = new AudioClip();
			clip.length = extension == ".wav" ? WavLength(d) : Mp3Length(d);
			return clip;
		}

		static int LittleEndian(byte[] d, int at, int count)
		{
			int v = 0;
			for (int i = count - 1; i >= 0; i--) v = (v << 8) | d[at + i];
			return v;
		}

		static float WavLength(byte[] d)
		{
			int byteRate = 0;
			for (int i = 12; i + 8 <= d.Length;)
			{
				string id = Encoding.ASCII.GetString(d, i, 4);
				int size = LittleEndian(d, i + 4, 4);
				if (id == "fmt ") byteRate = LittleEndian(d, i + 16, 4);
				else if (id == "data") return byteRate > 0 ? (float)size / byteRate : 0;
				i += 8 + size + (size & 1);
			}
			return 0;
		}

		// Constant bit rate: the first frame header's bit rate over the file size.
		static float Mp3Length(byte[] d)
		{
			int i = 0;
			if (d.Length > 10 && d[0] == 'I' && d[1] == 'D' && d[2] == '3')
				i = 10 + ((d[6] & 0x7F) << 21 | (d[7] & 0x7F) << 14 | (d[8] & 0x7F) << 7 | (d[9] & 0x7F));
			int[] rates = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 0 };
			for (; i + 4 <= d.Length; i++)
				if (d[i] == 0xFF && (d[i + 1] & 0xE0) == 0xE0)
				{
					int kbps = rates[d[i + 2] >> 4];
					return kbps > 0 ? (d.Length - i) * 8f / (kbps * 1000f) : 0;
				}
			return 0;
		}
	}
}
