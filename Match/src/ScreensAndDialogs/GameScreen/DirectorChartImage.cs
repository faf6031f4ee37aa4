using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Lime;

namespace Match.ScreensAndDialogs.GameScreen
{
	/// <summary>
	/// The developer chart of the director: the helper intensity it chose, turn by turn. The points
	/// are written into the screen's "DirectorChart" text when the scene has one.
	/// </summary>
	public class DirectorChartImage
	{
		readonly Widget root;
		readonly List<KeyValuePair<int, float>> points = new List<KeyValuePair<int, float>>();
		int turn;

		public DirectorChartImage(Widget root)
		{
			this.root = root;
		}

		public IReadOnlyList<KeyValuePair<int, float>> Points => points;

		public void RegisterTurn(int turn)
		{
			this.turn = turn;
		}

		public void RegisterHelper(float intensity)
		{
			points.Add(new KeyValuePair<int, float>(turn, intensity));
			var chart = root.TryFind<Widget>("DirectorChart");
			if (chart != null) {
				var sb = new StringBuilder();
				foreach (var p in points) {
					sb.Append(p.Key).Append(':').Append(p.Value.ToString("0.00", CultureInfo.InvariantCulture)).Append(' ');
				}
				chart.Text = sb.ToString();
			}
		}
	}
}
