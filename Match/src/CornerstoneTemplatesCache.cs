/*
 * Turns custom drop ids into template widgets and lists the drop ids a city offers. Each id is
 * decoded into a city, an animation and an optional node name, and the animation is loaded as a
 * scene from the current asset bundle under the city's cornerstone prefix. Scenes are cached per
 * asset path and widgets per drop id. Null results are cached as well, so a bad id or a missing
 * file is logged once and then returns null from the cache.
 */
using System.Collections.Generic;
using System.IO;
using Match;
using Lime;

namespace Match
{
	public class CornerstoneTemplatesCache
	{
		/// <summary>
		/// Keyed by the raw drop id string; a null value records a lookup that already failed.
		/// </summary>
		protected Dictionary<string, Widget> templates = new Dictionary<string, Widget>();
		/// <summary>
		/// Keyed by the full asset path, prefix plus animation id; null marks a scene whose file
		/// was not found.
		/// </summary>
		protected Dictionary<string, Frame> scenesCache = new Dictionary<string, Frame>();

		public Widget FindCornerstoneTemplate(string customDropId)
		{
			if (customDropId == null) {
				return null;
			}

			if (templates.TryGetValue(customDropId, out var cached)) {
				return cached;
			}

			var result = FindCornerstoneTemplateHelper(customDropId);
			// Add throws on an existing key, but the TryGetValue miss above means this key is not
			// present yet.
			templates.Add(customDropId, result);
			return result;
		}

		private Widget FindCornerstoneTemplateHelper(string customDropId)
		{
			City city;
			string animation, node;

			if (!Item.DecodeCustomDropId(customDropId, out city, out animation, out node)) {
				Logger.Write("ERROR: Invalid CustomDropId: \"{0}\"", customDropId);
				return null;
			}

			var scene = GetCornerstoneTemplateScene(city, animation);
			if (scene == null) {
				return null;
			}

			// When no node name was encoded, or the named node is not in the scene, the scene's
			// first node is returned instead.
			if (node != null) {
				var result = scene.Nodes.TryFind(node)?.AsWidget;
				if (result != null) {
					return result;
				}
			}

			return (Widget)scene.Nodes[0];
		}

		public Frame GetCornerstoneTemplateScene(City city, string id)
		{
			string path = CityExtensions.GetCornerstonePrefix(city) + id;
			Frame scene;

			if (scenesCache.TryGetValue(path, out scene)) {
				return scene;
			}

			// Only FileNotFoundException is caught; any other load error propagates and nothing is
			// cached for that path.
			try {
				scene = (Frame)Node.CreateFromAssetBundle(path);
			}
			catch (FileNotFoundException) {
				Logger.Write("ERROR: cannot load drop animation \"{0}\"", path);
				scene = null;
			}

			scenesCache.Add(path, scene);
			return scene;
		}

		public IEnumerable<string> FindDropIdsForCity(City city)
		{
			string prefix = CityExtensions.GetCornerstonePrefix(city);

			foreach (string atlas in AssetBundle.Current.EnumerateFiles(prefix)) {
				// An entry counts only as a .tan file with an .atlasPart file of the same base
				// name beside it, e.g. prefix/foo.tan needs prefix/foo.atlasPart.
				if (!atlas.EndsWith(".tan") || !AssetBundle.Current.FileExists(Path.ChangeExtension(atlas, "atlasPart"))) {
					continue;
				}

				var id = Path.GetFileNameWithoutExtension(atlas);
				var scene = GetCornerstoneTemplateScene(city, id);

				// A one-node scene gives an id without a node name, a scene with several nodes
				// gives one id per node, and an empty scene gives none.
				if (scene.Nodes.Count == 1) {
					yield return Item.EncodeCustomDropId(city, id);
				}
				else if (scene.Nodes.Count > 1) {
					foreach (var node in scene.Nodes) {
						yield return Item.EncodeCustomDropId(city, id, node.Id);
					}
				}
			}
		}
	}
}
