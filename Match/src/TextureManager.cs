/*
 * Creates textures from paths passed through an overridable ConvertPath, and rewrites the
 * serialization path of SerializableTexture instances. The Default manager keeps paths unchanged
 * and leaves processed textures untouched.
 */
using Lime;

namespace Match
{
	public abstract class TextureManager
	{
		public static readonly TextureManager Default = new DefaultTextureManager();

		public abstract string ConvertPath(string path);

		public ITexture CreateTexture(string path)
		{
            return new SerializableTexture(ConvertPath(path));
		}

		public virtual void ProcessTexture(ITexture texture)
		{
			var serializableTexture = texture as SerializableTexture;
			if (serializableTexture != null) {
				// Other texture types pass through unchanged.
				serializableTexture.SerializationPath = ConvertPath(serializableTexture.SerializationPath);
			}
		}
	}

	public class DefaultTextureManager : TextureManager
	{
		public override void ProcessTexture(ITexture texture) { }

		public override string ConvertPath(string path)
		{
			return path;
		}
	}
}
