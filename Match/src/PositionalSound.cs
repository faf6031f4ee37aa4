using System.Collections.Generic;
using System.Linq;
using Lime;

namespace Match
{
	/// <summary>
	/// A looping map ambience heard near its markers: the children of the map's sound marker
	/// node whose id is the sound's name. Its volume falls from full at a marker to silence at
	/// the marker's radius (half its larger side, or DefaultRadius for a marker with no size).
	/// </summary>
	public class PositionalSound
	{
		private const float DefaultRadius = 512f;

		private readonly List<KeyValuePair<Vector2, float>> markers;
		private readonly Sound sound;

		public PositionalSound(Node markersRoot, string soundId, City city)
		{
			markers = markersRoot.Nodes
				.Where(n => n.Id == soundId)
				.OfType<Widget>()
				.Select(w => new KeyValuePair<Vector2, float>(w.Position, GetRadius(w)))
				.ToList();
			sound = The.SoundManager.PlayAmbientLoop(city.FolderName() + "/" + soundId, 0f);
		}

		public void UpdatePosition(Vector2 listener)
		{
			float volume = 0f;
			foreach (var marker in markers) {
				float distance = (marker.Key - listener).Length;
				volume = Mathf.Max(volume, 1f - distance / marker.Value);
			}
			sound.Volume = Mathf.Clamp(volume, 0f, 1f);
		}

		public void Stop()
		{
			sound.Stop(0.5f);
		}

		private static float GetRadius(Widget marker)
		{
			float radius = Mathf.Max(marker.Size.X, marker.Size.Y) / 2;
			return radius > 0 ? radius : DefaultRadius;
		}
	}
}
