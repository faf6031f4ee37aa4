// Stand-in for the Lime engine: shaders, shader programs and shader parameters (kept, never compiled).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lime
{
	public abstract class Shader
	{
		public string Source { get; }

		protected Shader(string source)
		{
			Source = source;
		}
	}

	public class VertexShader : Shader
	{
		public VertexShader(string source) : base(source)
		{
		}
	}

	public class FragmentShader : Shader
	{
		public FragmentShader(string source) : base(source)
		{
		}
	}

	public class ShaderProgram
	{
		public class AttribLocation
		{
			public string Name;
			public int Index;
		}

		public class Sampler
		{
			public string Name;
			public int Stage;
		}

		public IReadOnlyList<Shader> Shaders { get; }
		public IReadOnlyList<AttribLocation> AttribLocations { get; }
		public IReadOnlyList<Sampler> Samplers { get; }

		public ShaderProgram(IEnumerable<Shader> shaders, IEnumerable<AttribLocation> attribLocations, IEnumerable<Sampler> samplers)
		{
			Shaders = shaders.ToList();
			AttribLocations = attribLocations.ToList();
			Samplers = samplers.ToList();
		}
	}

	public static class ShaderPrograms
	{
		public static class Attributes
		{
			public const int Pos1 = 0;
			public const int Color1 = 1;
			public const int UV1 = 2;
			public const int UV2 = 3;
			public const int UV3 = 4;
			public const int UV4 = 5;
			public const int BlendIndices = 6;
			public const int BlendWeights = 7;
			public const int Color2 = 9;
			public const int Normal = 10;

			public static IEnumerable<ShaderProgram.AttribLocation> GetLocations()
			{
				yield return new ShaderProgram.AttribLocation { Name = "inPos", Index = Pos1 };
				yield return new ShaderProgram.AttribLocation { Name = "inColor", Index = Color1 };
				yield return new ShaderProgram.AttribLocation { Name = "inColor2", Index = Color2 };
				yield return new ShaderProgram.AttribLocation { Name = "inTexCoords1", Index = UV1 };
				yield return new ShaderProgram.AttribLocation { Name = "inTexCoords2", Index = UV2 };
				yield return new ShaderProgram.AttribLocation { Name = "inTexCoords3", Index = UV3 };
				yield return new ShaderProgram.AttribLocation { Name = "inTexCoords4", Index = UV4 };
			}
		}

		public static IEnumerable<ShaderProgram.Sampler> GetSamplers()
		{
			yield return new ShaderProgram.Sampler { Name = "tex1", Stage = 0 };
			yield return new ShaderProgram.Sampler { Name = "tex2", Stage = 1 };
			yield return new ShaderProgram.Sampler { Name = "tex3", Stage = 2 };
			yield return new ShaderProgram.Sampler { Name = "tex4", Stage = 3 };
		}
	}

	public abstract class ShaderParamKey
	{
		public string Name { get; }

		protected ShaderParamKey(string name)
		{
			Name = name;
		}
	}

	public class ShaderParamKey<T> : ShaderParamKey
	{
		internal ShaderParamKey(string name) : base(name)
		{
		}
	}

	public class ShaderParams
	{
		private readonly Dictionary<string, ShaderParamKey> keys = new Dictionary<string, ShaderParamKey>();
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public ShaderParamKey<T> GetParamKey<T>(string name)
		{
			if (keys.TryGetValue(name, out var key) && key is ShaderParamKey<T> typed) {
				return typed;
			}
			typed = new ShaderParamKey<T>(name);
			keys[name] = typed;
			return typed;
		}

		public void Set<T>(ShaderParamKey<T> key, T value)
		{
			values[key.Name] = value;
		}

		public void Set<T>(ShaderParamKey<T> key, T[] values, int count)
		{
			var copy = new T[Math.Min(count, values?.Length ?? 0)];
			if (copy.Length > 0) {
				Array.Copy(values, copy, copy.Length);
			}
			this.values[key.Name] = copy;
		}
	}

	public static class PlatformRenderer
	{
		private static readonly ITexture[] textures = new ITexture[8];

		public static event Action ContextLost;

		public static BlendState BlendState { get; private set; }
		public static ShaderProgram ShaderProgram { get; private set; }
		public static ShaderParams[] ShaderParams { get; private set; }
		public static ClearOptions LastClearOptions { get; private set; }
		public static Color4 LastClearColor { get; private set; }

		public static void SetBlendState(BlendState state)
		{
			BlendState = state;
		}

		public static void SetShaderProgram(ShaderProgram program)
		{
			ShaderProgram = program;
		}

		public static void SetShaderParams(ShaderParams[] shaderParams)
		{
			ShaderParams = shaderParams;
		}

		/// <summary>
		/// In this stub the texture is only recorded in its slot, whereas Lime's renderer also
		/// binds it for drawing.
		/// </summary>
		public static void SetTexture(int slot, ITexture texture)
		{
			textures[slot] = texture;
		}

		public static void SetTextureLegacy(int slot, ITexture texture)
		{
			textures[slot] = texture;
		}

		/// <summary>
		/// In this stub the options and color are only recorded, whereas Lime clears the current
		/// render target with them.
		/// </summary>
		public static void Clear(ClearOptions options, Color4 color)
		{
			LastClearOptions = options;
			LastClearColor = color;
		}
	}
}
