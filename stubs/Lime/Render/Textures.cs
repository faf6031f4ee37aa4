// Stand-in for the Lime engine: textures. Pixels are not uploaded anywhere; a texture keeps its size and the pixels it was given.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Lime
{
	public interface ITexture
	{
		Size ImageSize { get; }
		ITexture AtlasTexture { get; }
		void TransformUVCoordinatesToAtlasSpace(ref Vector2 uv);
		void SetAsRenderTarget();
		void RestoreRenderTarget();
	}

	public enum CompressionFormat
	{
		Png,
		Jpeg,
	}

	public class Bitmap : IDisposable
	{
		public int Width { get; }
		public int Height { get; }
		public Color4[] Pixels { get; }

		public Bitmap(Color4[] pixels, int width, int height)
		{
			Pixels = pixels;
			Width = width;
			Height = height;
		}

		// Writes an RGBA PNG (JPEG is not encoded: a PNG is written for it too).
		public void SaveTo(string path, CompressionFormat format = CompressionFormat.Png)
		{
			var raw = new MemoryStream();
			for (var y = 0; y < Height; y++) {
				raw.WriteByte(0);
				for (var x = 0; x < Width; x++) {
					var p = Pixels[y * Width + x];
					raw.WriteByte(p.R);
					raw.WriteByte(p.G);
					raw.WriteByte(p.B);
					raw.WriteByte(p.A);
				}
			}
			var packed = new MemoryStream();
			using (var z = new ZLibStream(packed, CompressionLevel.Fastest, true)) {
				raw.Position = 0;
				raw.CopyTo(z);
			}
			var header = new byte[13];
			WriteBigEndian(header, 0, Width);
			WriteBigEndian(header, 4, Height);
			header[8] = 8;
			header[9] = 6;
			using (var stream = File.Create(path)) {
				stream.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
				WriteChunk(stream, "IHDR", header);
				WriteChunk(stream, "IDAT", packed.ToArray());
				WriteChunk(stream, "IEND", new byte[0]);
			}
		}

		private static void WriteBigEndian(byte[] buffer, int offset, int value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		private static void WriteChunk(Stream stream, string type, byte[] data)
		{
			var buffer = new byte[12 + data.Length];
			WriteBigEndian(buffer, 0, data.Length);
			for (var i = 0; i < 4; i++) {
				buffer[4 + i] = (byte)type[i];
			}
			Array.Copy(data, 0, buffer, 8, data.Length);
			uint crc = 0xffffffff;
			for (var i = 4; i < 8 + data.Length; i++) {
				crc ^= buffer[i];
				for (var k = 0; k < 8; k++) {
					crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
				}
			}
			WriteBigEndian(buffer, 8 + data.Length, (int)~crc);
			stream.Write(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// This is empty in this stub, whereas Lime's Bitmap releases the platform image it wraps.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public abstract class CommonTexture : IDisposable
	{
		private static long totalMemoryUsed;

		public static long TotalMemoryUsed => totalMemoryUsed;
		public static int TotalMemoryUsedMb => (int)(totalMemoryUsed / (1024 * 1024));

		private long memoryUsed;

		public bool IsDisposed { get; private set; }

		protected void SetMemoryUsed(long bytes)
		{
			totalMemoryUsed += bytes - memoryUsed;
			memoryUsed = bytes;
		}

		public virtual void Dispose()
		{
			if (!IsDisposed) {
				SetMemoryUsed(0);
				IsDisposed = true;
			}
		}
	}

	public class Texture2D : CommonTexture, ITexture
	{
		private static readonly Stack<ITexture> renderTargets = new Stack<ITexture>();

		public static bool IsStubTextureTransparent { get; set; }

		public Size ImageSize { get; protected set; }
		public ITexture AtlasTexture => this;
		public TextureParams TextureParams { get; set; } = TextureParams.Default;
		public Color4[] Pixels { get; private set; }

		public void LoadImage(Color4[] pixels, int width, int height)
		{
			var copy = new Color4[width * height];
			Array.Copy(pixels, copy, Math.Min(copy.Length, pixels.Length));
			Pixels = copy;
			ImageSize = new Size(width, height);
			SetMemoryUsed(4L * width * height);
		}

		public void LoadImage(Bitmap bitmap)
		{
			LoadImage(bitmap.Pixels, bitmap.Width, bitmap.Height);
		}

		public void LoadImage(byte[] data)
		{
			using (var stream = new MemoryStream(data)) {
				LoadImage(stream);
			}
		}

		/// <summary>
		/// In this stub only the size is read, and the pixels are left at default values, whereas
		/// Lime decodes the image's pixels.
		/// </summary>
		public void LoadImage(Stream stream)
		{
			var size = ImageHeader.Read(stream);
			LoadImage(new Color4[size.Width * size.Height], size.Width, size.Height);
		}

		public void TransformUVCoordinatesToAtlasSpace(ref Vector2 uv)
		{
		}

		public void SetAsRenderTarget()
		{
			renderTargets.Push(this);
		}

		public void RestoreRenderTarget()
		{
			if (renderTargets.Count > 0) {
				renderTargets.Pop();
			}
		}

		public override string ToString() => $"Texture2D {ImageSize}";
	}

	public class Texture : Texture2D
	{
	}

	public class RenderTexture : Texture2D
	{
		public Format Format { get; }

		public RenderTexture(int width, int height, Format format = Format.RGBA8888)
		{
			Format = format;
			ImageSize = new Size(width, height);
			SetMemoryUsed(4L * width * height);
		}
	}

	public class SerializableTexture : ITexture
	{
		public const string StubTexturePath = "#StubTexture";
		private static readonly Size StubTextureSize = new Size(128, 128);

		private string path;
		private Size? imageSize;
		private bool isStub;

		public SerializableTexture()
		{
			path = StubTexturePath;
		}

		public SerializableTexture(string path)
		{
			this.path = path;
		}

		public SerializableTexture(string format, params object[] args)
		{
			path = string.Format(format, args);
		}

		public string SerializationPath
		{
			get => path;
			set {
				path = value;
				imageSize = null;
			}
		}

		private void EnsureHeader()
		{
			if (imageSize == null) {
				var size = ImageHeader.TryReadFromBundle(path);
				isStub = size == null;
				imageSize = size ?? StubTextureSize;
			}
		}

		public Size ImageSize
		{
			get {
				EnsureHeader();
				return imageSize.Value;
			}
		}

		public bool IsStubTexture
		{
			get {
				EnsureHeader();
				return isStub;
			}
		}

		public ITexture AtlasTexture => this;

		public void TransformUVCoordinatesToAtlasSpace(ref Vector2 uv)
		{
		}

		public void SetAsRenderTarget()
		{
		}

		public void RestoreRenderTarget()
		{
		}

		public override string ToString() => path;

		public override bool Equals(object obj) => obj is SerializableTexture t && t.path == path;

		public override int GetHashCode() => path?.GetHashCode() ?? 0;
	}

	public class TexturePool
	{
		public static readonly TexturePool Instance = new TexturePool();

		public static event Action<string> TextureMissing;

		public void DiscardAllTextures()
		{
		}

		public void DiscardTexturesUnderPressure()
		{
		}
	}

	internal static class ImageHeader
	{
		private static readonly string[] extensions = { ".png", ".jpg", ".pvr", ".ktx", "" };

		public static Size? TryReadFromBundle(string path)
		{
			if (string.IsNullOrEmpty(path) || path == SerializableTexture.StubTexturePath) {
				return null;
			}
			if (!AssetBundle.Initialized) {
				return null;
			}
			var bundle = AssetBundle.Current;
			foreach (var ext in extensions) {
				var file = path + ext;
				if (bundle.FileExists(file)) {
					using (var stream = bundle.OpenFile(file)) {
						return Read(stream);
					}
				}
			}
			return null;
		}

		// Reads the size from a PNG header; any other data gives a 1x1 image.
		public static Size Read(Stream stream)
		{
			var header = new byte[24];
			var read = 0;
			while (read < header.Length) {
				var n = stream.Read(header, read, header.Length - read);
				if (n <= 0) {
					break;
				}
				read += n;
			}
			if (read == header.Length && header[0] == 0x89 && header[1] == (byte)'P' && header[2] == (byte)'N' && header[3] == (byte)'G') {
				var w = header[16] << 24 | header[17] << 16 | header[18] << 8 | header[19];
				var h = header[20] << 24 | header[21] << 16 | header[22] << 8 | header[23];
				return new Size(w, h);
			}
			return new Size(1, 1);
		}
	}
}
