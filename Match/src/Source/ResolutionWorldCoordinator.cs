using Lime;

namespace Match.Source
{
	/// <summary>
	/// Keeps the world's proportions those of the window: the world is sized so that the design
	/// size, turned to the window's orientation, fits in it whole, and WorldScale is the number of
	/// window units (ClientSize) a world unit takes.
	/// </summary>
	public class ResolutionWorldCoordinator
	{
		public static readonly ResolutionWorldCoordinator Instance = new ResolutionWorldCoordinator();

		private Size designSize;
		private bool initialized;

		public float WorldScale { get; private set; } = 1;

		public void Init(Size designSize)
		{
			this.designSize = designSize;
			if (!initialized) {
				initialized = true;
				The.Window.Resized += rotated => Update();
			}
			Update();
		}

		private void Update()
		{
			var client = The.Window.ClientSize;
			if (client.X <= 0 || client.Y <= 0 || designSize.Width <= 0 || designSize.Height <= 0) {
				return;
			}
			float designLong = Mathf.Max(designSize.Width, designSize.Height);
			float designShort = Mathf.Min(designSize.Width, designSize.Height);
			var design = client.Y > client.X ? new Vector2(designShort, designLong) : new Vector2(designLong, designShort);
			WorldScale = Mathf.Min(client.X / design.X, client.Y / design.Y);
			The.World.Size = client / WorldScale;
		}
	}
}
