/*
 * Renders, caches and supplies level preview textures for the editor. Each ThumbnailUpdater serves
 * one level identifier. Reading its Texture first looks for a PNG on disk named after the level's
 * hash. If the file is missing, the updater shows a loading texture and joins a queue. A shared
 * per-frame task starts one queued render each frame. Renders run in limited numbers, snapshot the
 * board, save the PNG and push the texture to every bound widget.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lime;
using Exception = System.Exception;

namespace Match.ScreensAndDialogs.Editor
{
	static class ThumbnailsCache
	{
		class ThumbnailUpdater
		{
			/// <summary>
			/// Missing means no lookup has happened yet. Requested means a render is queued or
			/// running. Obtained means texture holds the result.
			/// </summary>
			enum TextureStatus { Missing, Requested, Obtained }

			readonly LevelIdentifier identifier;
			readonly ICollection<Widget> widgetsToUpdate = new HashSet<Widget>();
			/// <summary>
			/// Every render task shares this tag so that renders can be counted across all
			/// updaters.
			/// </summary>
			static object createThumbnailTaskTag = new object();

			TextureStatus status;
			ITexture texture;
			/// <summary>
			/// Set by the disk lookup or by a finished render; used to erase the old file before
			/// rendering again.
			/// </summary>
			int? hash;

			/// <summary>
			/// Reading while Missing does the disk lookup or queues a render. Setting stores the
			/// texture and pushes it to every bound widget.
			/// </summary>
			ITexture Texture
			{
				get
				{
					switch (status) {
						case TextureStatus.Missing: return GetMissingTexture();
						case TextureStatus.Requested: return LoadingTexture;
						case TextureStatus.Obtained: return texture;
						default: throw new InvalidOperationException();
					};
				}
				set
				{
					this.texture = value;
					status = TextureStatus.Obtained;
					foreach (var widget in widgetsToUpdate) {
						widget.Texture = texture;
					}
				}
			}
			static readonly Size previewImageSize = new Size(100, 100);

			static readonly Vector2 borderOffset = new Vector2(60.0f);

			/// <summary>
			/// The grid is 85 units per cell over 9 by 11 cells, giving 765 by 935. Adding the
			/// 60-unit border makes the snapshot frame 825 by 995.
			/// </summary>
			static readonly Vector2 defaultBoardSize = 85.0f * new Vector2(9, 11);

			/// <summary>
			/// Created together with the per-frame task on the first enqueue, so that task is
			/// started only once.
			/// </summary>
			static Queue<ThumbnailUpdater> updateQueue;

			public ThumbnailUpdater(LevelIdentifier levelID) => this.identifier = levelID;

			ITexture GetMissingTexture()
			{
				var first = CityConfig.FindLevels(identifier).First();
				hash = CityConfig.LoadTierPack(first)[0].Hash;
				ITexture t;
				if (TryGetThumbnailFromFile(GetThumbnailPath(hash.Value), out t)) {
					Texture = t;
					return t;
				} else {
					EnqueueUpdate(this);
					status = TextureStatus.Requested;
					return LoadingTexture;
				}
			}

			/// <summary>
			/// The widget is registered before Texture is read, so a render that finishes later
			/// still reaches it.
			/// </summary>
			public void Bind(Widget widget)
			{
				widgetsToUpdate.Add(widget);
				widget.Texture = Texture;
			}

			public void Unbind(Widget widget) => widgetsToUpdate.Remove(widget);

			static ITexture LoadingTexture
			{
				get { return loadingTexture ?? (loadingTexture = new SerializableTexture("Shell/Common/Loading")); }
			}
			static ITexture loadingTexture;

			/// <summary>
			/// Deletes any stale file first. The updater itself is the task tag, so calling this
			/// again while its render is pending adds nothing.
			/// </summary>
			public void Update()
			{
				if (hash != null) {
					EraseThumbnail(hash.Value);
				}
				var levelIdentity = CityConfig.FindLevels(identifier).FirstOrDefault();
				if (levelIdentity != null && !The.World.Tasks.AnyTagged(this)) {
					The.World.Tasks.Add(CreateThumbnailTask(levelIdentity), this);
				}
			}

			/// <summary>
			/// Waits until fewer than four tagged render tasks exist before adding another one.
			/// </summary>
			IEnumerator<object> CreateThumbnailTask(TierIdentity levelIdentity)
			{
				yield return Task.WaitWhile(() => The.World.Tasks.Count(t => t.Tag == createThumbnailTaskTag) >= 4);
				The.World.Tasks.Add(
					CreateThumbnail(levelIdentity, (texture, h) => {
						Texture = texture;
						hash = h;
					}),
					createThumbnailTaskTag);
			}

			static void EnqueueUpdate(ThumbnailUpdater updater)
			{
				if (updateQueue == null) {
					updateQueue = new Queue<ThumbnailUpdater>();
					The.World.Tasks.Add(UpdateTask);
				}
				updateQueue.Enqueue(updater);
			}

			/// <summary>
			/// Runs forever and starts at most one queued update per frame.
			/// </summary>
			static IEnumerator<object> UpdateTask()
			{
				while (true) {
					if (updateQueue.Count > 0) {
						updateQueue.Dequeue().Update();
					}
					yield return null;
				}
			}

			static IEnumerator<object> CreateThumbnail(LevelIdentity levelIdentity, System.Action<ITexture, int> action = null)
			{
				if (levelIdentity == null) {
					action?.Invoke(LoadingTexture, 0);
				}
				var levelInfo = CityConfig.LoadTierPack(levelIdentity)[0];
				var hash = levelInfo.Hash;
				var levelBoard = GetBoardWithoutTransitions(levelInfo, Board.VersionFromCity(levelIdentity.City));
				// Negative city values fall back to a fixed common city for the legacy widget
				// setup.
				var match3City = levelIdentity.City < 0 ? City.AndysRoom : levelIdentity.City;
				CityExtensions.SetupLegacyMatchAroundWidget(match3City, levelBoard, levelInfo, levelIdentity);

				// stop WaitingMatches
				foreach (var cell in levelBoard.EnumerateCells())
				{
					// Puts each item exactly at its cell center so the snapshot shows the pieces
					// at rest.
					if (cell.Item != null)
					{
						cell.Item.position = levelBoard.CellCenter(cell.X, cell.Y);
						if (cell.Item.widget != null)
						{
							cell.Item.widget.Position = cell.Item.position;
						}
					}
				}

				var bitmapFrame = new Frame {
					Size = defaultBoardSize + borderOffset,
				};
				bitmapFrame.AddToNode(The.World);

				// Offset by half the border, which is 30 units.
				var boardFrame = new Frame {
					Position = borderOffset / 2.0f,
					Size = levelBoard.CalcActualSize(),
				};
				boardFrame.AddToNode(bitmapFrame);
				// The board is moved into the snapshot frame. Afterwards it goes back to this
				// frame if it had one.
				var previousBoardFrame = levelBoard.Frame;
				levelBoard.Detach();
				levelBoard.Attach(boardFrame);
				boardFrame.Update(0.0f);

				Image snapshotImage = null;
				yield return bitmapFrame.GetSnapshot(previewImageSize.Width, previewImageSize.Height, The.World, image => snapshotImage = image);
				var texture = new Texture2D();
				bool rendering = true;
				int localHash = hash;
				// The save and load run in a callback, and rendering signals when they are done. A
				// failed save only means the level is rendered again later.
				snapshotImage.GetBitmap(The.World, bitmap => {
					try {
						bitmap.SaveTo(GetThumbnailPath(localHash), CompressionFormat.Png);
					} catch (IOException) {
						// it's ok if we can't save the thumbnail, we'll just render it again if needed
					}
					texture.LoadImage(bitmap);
					bitmap.Dispose();
					rendering = false;
				});

				yield return Task.WaitWhile(() => rendering);
				levelBoard.Detach();
				if (previousBoardFrame != null) {
					levelBoard.Attach(previousBoardFrame);
				}
				boardFrame.UnlinkAndDispose();
				bitmapFrame.UnlinkAndDispose();
				action?.Invoke(texture, hash);
			}

			static Board GetBoardWithoutTransitions(LevelInfo levelInfo, int boardVersion)
			{
				// The static flag is switched on only while the board is built, then its old value
				// is restored.
				var oldNoTransitionEffect = Board.NoTransitionEffect;
				Board.NoTransitionEffect = true;
				Board board = levelInfo.GetBoard<EditorBoard>(boardVersion, legacyMatchAroundValue: true);
				((EditorBoard)board).CurrentLongboardAreaIndex = 0;
				Board.NoTransitionEffect = oldNoTransitionEffect;
				return board;
			}

			/// <summary>
			/// Returns false if the file is absent or fails to load. Load errors are logged, and
			/// the stream is closed in every case.
			/// </summary>
			static bool TryGetThumbnailFromFile(string filePath, out ITexture texture)
			{
				if (File.Exists(filePath)) {
					Stream stream = null;
					try {
						stream = File.OpenRead(filePath);
						Texture2D t = new Texture2D();
						t.LoadImage(stream);
						texture = t;
						return true;
					} catch (Exception e) {
						Logger.Write(e.ToString());
					} finally {
						stream?.Dispose();
					}
				}
				texture = null;
				return false;
			}

			static void EraseThumbnail(int hash)
			{
				try {
					File.Delete(GetThumbnailPath(hash));
				} catch (IOException) {
					// it's ok if we can't delete the file, we'll just render it again if needed
				} catch (Exception e) {
					Logger.Write(e.ToString());
					throw;
				}
			}

			/// <summary>
			/// The hash is written as unsigned and padded to ten digits, so 42 gives 0000000042.png
			/// and -1 gives 4294967295.png.
			/// </summary>
			static string GetThumbnailPath(int hash) => Path.Combine(CfgManager.ThumbnailsDir, $"{(uint)hash:0000000000}.png");
		}
	}
}
