/*
 * Spawns a full-screen celebration effect on layer 19 and waits in a task until its animation
 * reaches the marker. It then hands off a task that disposes the effect once every particle
 * emitter is empty.
 */
using System.Collections.Generic;
using System.Linq;
using Lime;

namespace Match.ScreensAndDialogs.SceneElements
{
	public class FullScreenCelebrationFX
	{
		private readonly Frame fx;

		public FullScreenCelebrationFX()
		{
			fx = (Frame)Node.CreateFromAssetBundle("Shell/FXs/FullScreenCelebration");
			The.World.AddNode(fx);
			fx.ExpandToContainerWithAnchors();
			fx.RunAnimation("Start");
			fx.Layer = 19;
		}

		public IEnumerator<object> AnimationTask()
		{
			// First throws if the animation has no such marker.
			var marker = fx.Markers.First(m => m.Id == "YieldThere");

			while (fx.AnimationFrame < marker.Frame)
			{
				yield return null;
			}

			fx.Tasks.Add(DestroyTask);
		}

		private IEnumerator<object> DestroyTask()
		{
			var emitters = fx.DescendantsOf<ParticleEmitter>().ToList();

			while (emitters.Any(e => e.particles.Any()))
			{
				yield return null;
			}

			fx.UnlinkAndDispose();
		}
	}
}
