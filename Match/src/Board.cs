/*
 * Adds the visual side of a match board on top of LogicBoard's grid. The constructor loads a
 * private copy of the board scene, pulls textures, sizes and animation templates out of it, and
 * builds a layered widget container whose OnRender hook runs Render. Attach hooks Update into a
 * host frame's Updating event. From then on Update advances the entrance transition, ice cubes,
 * waffle and bonus widgets, desert widgets and shake offsets, and Render paints stencil masks,
 * field, border, tiles, sand, butter, paths, obstacles, walls, waffles, items and jelly in that
 * fixed order. The grid queries (desert, sand and tornado candidates, spawner detection, fall
 * order) walk the inherited cells array column by column and share each cell's flag field as
 * scratch. One progress value, fieldTransitionProgress, drives the row-by-row slide-in and fade
 * used by almost every drawing routine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.Testing;
using Yuzu;
using Action = System.Action;

namespace Match
{
	/// <summary>
	/// Relies on cells, width, height, CellSize, walls and longboard state inherited from
	/// LogicBoard. The constructor looks up many nodes by id in BoardAnimsFrame, so renaming or
	/// removing those nodes in the scene asset breaks construction.
	/// </summary>
	public class Board : LogicBoard
	{
		/// <summary>
		/// One path serves two uses: the BoardAnimsFrame field loads the scene from it, and
		/// GetScenesForCaching reports it to whatever preloads scenes.
		/// </summary>
		private const string BoardScenePath = "Shell/Board";

		/// <summary>
		/// Set from the "CornerStoneAni" node in the constructor. FindDropCapsuleTemplate falls
		/// back to it whenever the template cache has no entry for an item's CustomDropId.
		/// </summary>
		public Widget DropCapsuleDefaultTemplate { get; private set; }

		/// <summary>
		/// Scales a cell-size radius of a circular hit, e.g. a kite hit on match-arounds.
		/// </summary>
		public const float CirclePropagationFactor = 1f;

		/// <summary>
		/// Returns 1 for every city; the argument is not read.
		/// </summary>
		public static int VersionFromCity(City city)
		{
			return 1;
		}

		// Scene for caching
		public static IEnumerable<(string, Node)> GetScenesForCaching()
		{
			// Yields exactly one pair: the board scene path together with a new empty Frame.
			yield return (BoardScenePath, new Frame());
		}

		/// <summary>
		/// Field initializers run before the constructor body, so each Board loads its own copy of
		/// the scene. The constructor then edits that copy: it strips nodes in bot tests and
		/// rebuilds the Marble frames. Every later Clone from BoardAnimsFrame sees those edits.
		/// </summary>
		public Lime.Frame BoardAnimsFrame = (Frame)Lime.Node.CreateFromAssetBundle(BoardScenePath);
		public Widget LegacyMatchAroundWidget;

		/// <summary>
		/// These three paths are reused as the first three entries of texture row 0
		/// (ItemWithShadow).
		/// </summary>
		public const string Resource1TexturePath = "Shell/Board/Items/Marble01";
		public const string Resource2TexturePath = "Shell/Board/Items/Marble04";
		public const string Resource3TexturePath = "Shell/Board/Items/Marble07";
		/// <summary>
		/// Sizes the second dimension of marbleTextures and montpensierTransforms. An item kind's
		/// index (kind minus ItemKind.Start) must stay below 11 wherever those arrays are read.
		/// </summary>
		public const int NumMarbles = 11;

		/// <summary>
		/// Indexed as [MarbleTextureType, kind - ItemKind.Start]. Rows 0 to 4 are filled in the
		/// constructor in the same order as the MarbleTextureType values.
		/// </summary>
		protected ITexture[,] marbleTextures;
		/// <summary>
		/// Has 11 slots, but only indices 3 to 10 are filled. CanMakeMysteryBoxFrom uses the null
		/// slots to refuse kinds 0 to 2.
		/// </summary>
		protected ITexture[] mysteryBagTextures;
		/// <summary>
		/// Filled lazily by GetItemTextureAndSize at index ExtraDropSize - 1, so drop sizes 1 to 8
		/// fit.
		/// </summary>
		protected ITexture[] bigCornerstoneTextures = new ITexture[8];
		protected ITexture cornerstoneTexture;
		/// <summary>
		/// Cache of custom path target textures keyed by exit image id. GetPathTargetTexture fills
		/// it on first use of each id.
		/// </summary>
		protected Dictionary<int, ITexture> pathCustomTargetTextures = new Dictionary<int, ITexture>();
		protected CornerstoneTemplatesCache dropTemplates = new CornerstoneTemplatesCache();
		/// <summary>
		/// Bonus widgets are cloned but not added to the widget tree while attached to an item, so
		/// Update advances them through these weak references. Entries whose widget has been
		/// collected are dropped in the same pass.
		/// </summary>
		protected List<WeakReference<Widget>> bonusWidgets = new List<WeakReference<Widget>>();
		protected ITexture montpensierTexture;
		/// <summary>
		/// One transform per marble kind, computed once after the Marble frames are rebuilt.
		/// DrawItem uses it to place the Montpensier overlay sprite.
		/// </summary>
		protected Matrix32[] montpensierTransforms;

		protected ITexture timeBonusTexture;

		protected ITexture fieldTexture;

		protected ITexture clipTexture;
		protected Vector2 clipTextureSize;

		protected ITexture[] highlightTextures;
		protected ITexture selectionTexture;

		protected Widget chainBreakAniTemplate;
		protected ITexture[] chainTextures; // 0 - half, 1 - solid (corresponds to CellBlocker.Chain and CellBlocker.DoubleChain)
		protected Vector2[] chainSizes; // 0 - half, 1 - solid (corresponds to CellBlocker.Chain and CellBlocker.DoubleChain)

		protected ITexture lockTexture;
		protected ITexture keyTexture;

		protected ITexture[] stickerTextures;
		protected Vector2[] stickerTextureSizes;

		protected ITexture[] trashTextures;

		protected ITexture[] butterFrameTextures;
		/// <summary>
		/// Indexed as [armour level - 1, 4-bit corner mask]. Row 0 draws armour of at least 1, row
		/// 1 armour of at least 2.
		/// </summary>
		protected ITexture[,] bubblesFrameTextures;
		/// <summary>
		/// Indexed by the 4-bit corner mask built in RenderGalantine, one bit per cell of a 2x2
		/// block.
		/// </summary>
		protected ITexture[] galantineFrameTextures;

		/// <summary>
		/// Selects the first index of galantineTextures. The declaration order (0 Empty, 1 Marble,
		/// 2 Egg) is relied on when the constructor fills that array.
		/// </summary>
		public enum GalantineTextureType
		{
			Empty,
			Marble,
			Egg,
		}

		/// <summary>
		/// Indexed as [GalantineTextureType, jelly level 0..2]. Each slot holds one or more
		/// variants; RenderGalantine picks one per cell through cellVariations.
		/// </summary>
		protected ITexture[,][] galantineTextures;

		/// <summary>
		/// Used as the row index of marbleTextures, so the declaration order must match the row
		/// order filled in the constructor.
		/// </summary>
		public enum MarbleTextureType
		{
			ItemWithShadow,
			OnlyItem,
			OnlyShadow,
			BigShadowForFlying,
			Plasticine,
		}

		/// <summary>
		/// Indexed by cell.blocked - CellBlocker.Blocker1, so obstacle levels 1 to 3 map to slots 0
		/// to 2.
		/// </summary>
		protected ITexture[] blockedTextures;

		/// <summary>
		/// Indexed by the 4-bit side mask built in RenderWaffles (1 left, 2 up, 4 right, 8 down). A
		/// bit is set when that neighbour is not a waffle border. All 16 slots are filled.
		/// </summary>
		protected ITexture[] waffleTiles;
		protected ITexture waffleCorners;
		/// <summary>
		/// Slot 0 is never filled. RenderWaffles only draws cords when the side mask is non-zero,
		/// so that slot is never read.
		/// </summary>
		protected ITexture[] waffleCords;
		/// <summary>
		/// Indexed by originallyBlocked - WaffleOrigin1 + 1. Slot 0 stays null, and RenderWaffles
		/// skips a null tier texture.
		/// </summary>
		protected ITexture[] waffleTiers;
		/// <summary>
		/// Indexed by originallyBlocked - WaffleOrigin1 (0 to 3). ForceUpdateWaffleVisuals clones
		/// from here.
		/// </summary>
		protected Widget[] waffleAnimTemplates;
		protected ITexture sandTileTexture;
		protected ITexture hiddenPartsTexture;
		protected ITexture horizontalBonusTextures;
		protected ITexture verticalBonusTextures;
		/// <summary>
		/// Sized to the whole grid with its pivot at the origin, so drawing coordinates are plain
		/// cell pixels: cell (x, y) starts at (x, y) * CellSize. SetRenderingLayer forwards layer
		/// changes to it while RenderHelper runs.
		/// </summary>
		public LayeredContainer widgets;
		/// <summary>
		/// Set by Attach and cleared by Detach. DrawFan, DrawSpriteRotated and
		/// RenderWidgetInBoardSpace read its opacity or transform, so drawing expects the board to
		/// be attached.
		/// </summary>
		protected Frame frame;
		/// <summary>
		/// Clone of the scene's "BoardScene" node. It is the root that Attach adds to the host
		/// frame, and everything else the board shows hangs from it.
		/// </summary>
		protected Widget anims;
		protected ITexture FlashBombBaseTexture;
		protected ITexture FlashBombCoreTexture;
		protected ITexture crackTexture;
		protected ITexture circleTexture;
		protected ITexture deepDesertTexture;

		protected ITexture[] frameTextures;
		protected ITexture frameCornersTexture;

		protected ITexture randomItemTexture;
		protected ITexture randomMysteryBagTexture;
		protected ITexture randomItemTexture1;
		protected ITexture randomItemTexture2;

		protected ITexture[] pathTextures;

		/// <summary>
		/// Recomputed by MarkCornerstoneTargets. It stays true only while no spawner has been
		/// marked as a cornerstone spawner.
		/// </summary>
		protected bool allowStonesSpawnEverywhere;
		public Widget overlays;

		protected Widget teleportsContainer;
		protected Widget walkersContainer;

		public List<PowerUpType> AllowedBonusesInSqueeze = new List<PowerUpType>();

		/// <summary>
		/// Holds one color per Palette child node, each stored as the node color multiplied by
		/// itself, plus a final slot holding Gray times Gray. Indexed by marble kind index in
		/// Colorize and GetMarbleColor, and by cell.LockColor when drawing locks.
		/// </summary>
		protected Lime.Color4[] palette;

		float time;

		/// <summary>
		/// Set by OnCreate. Update clears it after copying it, so each request reaches at most one
		/// EnsureDesertWidgets call.
		/// </summary>
		bool refreshDesert;

		public bool IsStartTransitionAnimation { get; set; }

		protected bool playIceCubeBreakSound;
		/// <summary>
		/// Multiplies every Update delta. For example, 2 runs transitions, ice cubes and widget
		/// animations at double speed.
		/// </summary>
		public float Speed = 1;

		/// <summary>
		/// Indexed by wall value - 1: lv1, lv2, lv3, then the plain wall. RenderWalls reads the
		/// size array with the same index.
		/// </summary>
		protected ITexture[] horizontalWallsTextures;
		protected ITexture[] verticalWallsTextures;

		protected Vector2[] horizontalWallsTextureSizes;
		protected Vector2[] verticalWallsTextureSizes;

		private Widget parent;

		protected readonly Node addScoreProto;
		/// <summary>
		/// Eight clones of the "AddScoreNew" prototype, each keeping a single score text node,
		/// built by CreateScoreProtos.
		/// </summary>
		protected readonly Node[] addScoreProtosNew;
		protected readonly Node[] addScoreComboProtos;
		protected readonly Widget scoreContainer;

		/// <summary>
		/// Border of 0.3 cell added on every side by CalcActualSize and CalcActualLeftTop.
		/// </summary>
		const float fieldBorderSizeFactor = 0.3f;

		/// <summary>
		/// Grows by delta / transitionTime once unlocked and is never capped. Between 0 and about 1
		/// the rows slide in one after another (RowTransitionProgress). Between 1 and 1.1 items and
		/// hidden objects fade in (CalcTransitionAlpha). Between 1 and 2 the anims widget fades in.
		/// A value of 2 shows everything at once.
		/// </summary>
		protected float fieldTransitionProgress = 0.0f;

		/// <summary>
		/// Seconds needed for the progress to advance by one unit.
		/// </summary>
		protected float transitionTime = 0.5f;

		/// <summary>
		/// Starts true so the transition waits. StartTransition clears it, and
		/// UpdateTransitionEffect clears it on its own unless the board is a locked PlayBoard.
		/// </summary>
		protected bool isTransitionLocked = true;

		/// <summary>
		/// Holds one widget per cell while butter is being shown by animation. RenderButter treats
		/// those cells as empty so the butter is not drawn twice. UpdateBoardSize disposes the
		/// widgets and reallocates the array.
		/// </summary>
		protected Widget[,] animatedButterShowing;

		/// <summary>
		/// Per-cell stencil reference values written by RenderStencilMask; 0 means the cell is not
		/// clipped. DrawItem and DrawBonusFromItem read them to clip items entering through
		/// spawners or teleports.
		/// </summary>
		protected byte[,] spawnerClippingStencilValues;

		public Frame Frame => frame;

		protected ITexture iceBombIcoTexture;

		/// <summary>
		/// Chooses between the "Show" animation and the already-shown "Shown" state for newly
		/// created ice cubes.
		/// </summary>
		protected bool playIceCubeAppearAnimations;

		public ITexture MatchAroundIconTexture { get; set; }
		public ITexture HiddenObjectIconTexture { get; set; }

		/// <summary>
		/// Frames registered by AddEggCollectedAnimation. RenderGalantine draws them by hand until
		/// their SwitchLayer marker fires and removes them.
		/// </summary>
		private List<Widget> eggCollectedAnims = new List<Widget>();

		protected const RenderState WidgetRenderStates = RenderState.AlphaBlend | RenderState.ColorWrite;

		protected BoardProcessor boardProcessor;

		/// <summary>
		/// Scratch render chain. Every user clears it right after drawing, so it holds nothing
		/// between draws.
		/// </summary>
		private readonly RenderChain renderChain = new RenderChain();
		private DesertRenderer desertRenderer;
		/// <summary>
		/// Rebuilt by CalculateCellFallOrder. It lists only the cells that were given a fall row.
		/// </summary>
		public Cell[] cellsFromTopToBottom;
		private bool isDebugCellsVisible;
		/// <summary>
		/// UpdateShockwave resets this to false, and GetPositionOffsetForShakeEffect sets it
		/// whenever it meets a shaking cell. RenderWaffles reads it to switch to per-quarter
		/// drawing so the tiles follow the shake.
		/// </summary>
		protected bool shakeEffectActive = false;
		/// <summary>
		/// Pixel offsets on a half-cell lattice of (2w+3) x (2h+3) entries. Cell (x, y)'s center is
		/// at (2x+2, 2y+2) and its corners at the odd indices around it. The extra padding keeps
		/// the ±1 neighbour lookups of the blur and of the jelly fan inside the array.
		/// </summary>
		protected Vector2[,] shockwaveVertexOffsets;
		/// <summary>
		/// Shared 10-vertex buffer that DrawTile in RenderGalantine refills before each triangle
		/// fan.
		/// </summary>
		protected static readonly Vertex[] galantineVertices = new Vertex[10];

		/// <summary>
		/// Ten half-cell offsets for a triangle fan: the center, then the eight surrounding lattice
		/// points going round, with (-1, 0) repeated at the end so the last triangle closes the
		/// ring.
		/// </summary>
		protected static readonly IntVector2[] fanOffsets =
		{
			new IntVector2(0, 0),
			new IntVector2(-1, 0),
			new IntVector2(-1, -1),
			new IntVector2(0, -1),
			new IntVector2(1, -1),
			new IntVector2(1, 0),
			new IntVector2(1, 1),
			new IntVector2(0, 1),
			new IntVector2(-1, 1),
			new IntVector2(-1, 0),
		};

		protected IntVector2 minValidActiveAreaCellForLongBoard;
		protected IntVector2 maxValidActiveAreaCellForLongBoard;
		public bool DoubleKiteBoosterActive;

		/// <summary>
		/// Static four-vertex scratch shared by DrawFan (three vertices per slice) and DrawGradient
		/// (four). It is static so the static DrawGradient can use it, and every board shares it.
		/// </summary>
		private static Lime.Vertex[] fanVertices = new Lime.Vertex[4];

		/// <summary>
		/// Order matters in this constructor. The scene copy must already be loaded, the Marble
		/// frames must be rebuilt before montpensierTransforms is computed from them, and widgets
		/// must exist before the desert renderer, teleports and walkers are attached to it.
		/// </summary>
		public Board(int version) : base(version)
		{
			// In bot tests, spline gears, particle emitters and audio nodes are stripped from the
			// scene copy before anything is cloned, so no later clone carries them. ToList takes a
			// snapshot because unlinking while walking Descendants would change the tree being
			// enumerated.
			if (Bot.IsBotTestActive) {
				BoardAnimsFrame.Descendants.OfType<SplineGear>().ToList().ForEach(w => w.UnlinkAndDispose());
				BoardAnimsFrame.Descendants.OfType<ParticleEmitter>().ToList().ForEach(w => w.UnlinkAndDispose());
				BoardAnimsFrame.Descendants.OfType<Audio>().ToList().ForEach(w => w.UnlinkAndDispose());
			}

			// Turns one prototype holding ScoreText1 to ScoreText8 into eight clones. Clone i
			// keeps only ScoreText{i+1}, renamed to "ScoreText" so callers reach it by a single
			// id, and disposes the other seven. For example, clone 2 keeps ScoreText3.
			Node[] CreateScoreProtos(Node proto) {
				var protos = new Node[8];

				for (int i = 0; i < protos.Length; i++)
				{
					protos[i] = proto.Clone();

					for (int j = 0; j < protos.Length; j++)
					{
						Node text1 = protos[i].FindNode("ScoreText" + (j + 1));
						if (i == j) {
							text1.Id = "ScoreText";
						} else {
							text1.UnlinkAndDispose();
						}
					}
				}
				return protos;
			}

			boardProcessor = new BoardProcessor(this);
			DropCapsuleDefaultTemplate = BoardAnimsFrame["CornerStoneAni"];

			// Five rows, one per MarbleTextureType, by NumMarbles columns, one per marble kind
			// index.
			marbleTextures = new ITexture[5, NumMarbles];
			marbleTextures[0, 0] = new SerializableTexture(Resource1TexturePath);
			marbleTextures[0, 1] = new SerializableTexture(Resource2TexturePath);
			marbleTextures[0, 2] = new SerializableTexture(Resource3TexturePath);
			marbleTextures[0, 3] = new SerializableTexture("Shell/Board/Items/Marble10");
			marbleTextures[0, 4] = new SerializableTexture("Shell/Board/Items/Marble11");
			marbleTextures[0, 5] = new SerializableTexture("Shell/Board/Items/Marble12");
			marbleTextures[0, 6] = new SerializableTexture("Shell/Board/Items/Marble13");
			marbleTextures[0, 7] = new SerializableTexture("Shell/Board/Items/Marble14");
			marbleTextures[0, 8] = new SerializableTexture("Shell/Board/Items/Marble15");
			marbleTextures[0, 9] = new SerializableTexture("Shell/Board/Items/Marble16");
			marbleTextures[0, 10] = new SerializableTexture("Shell/Board/Items/Marble17");

			marbleTextures[1, 0] = new SerializableTexture("Shell/Board/Items/Marble01_noshadow");
			marbleTextures[1, 1] = new SerializableTexture("Shell/Board/Items/Marble04_noshadow");
			marbleTextures[1, 2] = new SerializableTexture("Shell/Board/Items/Marble07_noshadow");
			marbleTextures[1, 3] = new SerializableTexture("Shell/Board/Items/Marble10_noshadow");
			marbleTextures[1, 4] = new SerializableTexture("Shell/Board/Items/Marble11_noshadow");
			marbleTextures[1, 5] = new SerializableTexture("Shell/Board/Items/Marble12_noshadow");
			marbleTextures[1, 6] = new SerializableTexture("Shell/Board/Items/Marble13_noshadow");
			marbleTextures[1, 7] = new SerializableTexture("Shell/Board/Items/Marble14_noshadow");
			marbleTextures[1, 8] = new SerializableTexture("Shell/Board/Items/Marble15_noshadow");
			marbleTextures[1, 9] = new SerializableTexture("Shell/Board/Items/Marble16_noshadow");
			marbleTextures[1, 10] = new SerializableTexture("Shell/Board/Items/Marble17_noshadow");

			marbleTextures[2, 0] = new SerializableTexture("Shell/Board/Items/Marble01_shadow");
			marbleTextures[2, 1] = new SerializableTexture("Shell/Board/Items/Marble04_shadow");
			marbleTextures[2, 2] = new SerializableTexture("Shell/Board/Items/Marble07_shadow");
			marbleTextures[2, 3] = new SerializableTexture("Shell/Board/Items/Marble10_shadow");
			marbleTextures[2, 4] = new SerializableTexture("Shell/Board/Items/Marble11_shadow");
			marbleTextures[2, 5] = new SerializableTexture("Shell/Board/Items/Marble12_shadow");
			marbleTextures[2, 6] = new SerializableTexture("Shell/Board/Items/Marble13_shadow");
			marbleTextures[2, 7] = new SerializableTexture("Shell/Board/Items/Marble14_shadow");
			marbleTextures[2, 8] = new SerializableTexture("Shell/Board/Items/Marble15_shadow");
			marbleTextures[2, 9] = new SerializableTexture("Shell/Board/Items/Marble16_shadow");
			marbleTextures[2, 10] = new SerializableTexture("Shell/Board/Items/Marble17_shadow");

			marbleTextures[3, 0] = new SerializableTexture("Shell/Board/Items/Marble01Shadow");
			marbleTextures[3, 1] = new SerializableTexture("Shell/Board/Items/Marble04Shadow");
			marbleTextures[3, 2] = new SerializableTexture("Shell/Board/Items/Marble07Shadow");
			marbleTextures[3, 3] = new SerializableTexture("Shell/Board/Items/Shadow");
			marbleTextures[3, 4] = new SerializableTexture("Shell/Board/Items/Marble11Shadow");
			marbleTextures[3, 5] = new SerializableTexture("Shell/Board/Items/Marble12Shadow");
			marbleTextures[3, 6] = new SerializableTexture("Shell/Board/Items/Marble13Shadow");
			marbleTextures[3, 7] = new SerializableTexture("Shell/Board/Items/Marble14Shadow");
			marbleTextures[3, 8] = new SerializableTexture("Shell/Board/Items/Marble15Shadow");
			marbleTextures[3, 9] = new SerializableTexture("Shell/Board/Items/Marble16Shadow");
			marbleTextures[3, 10] = new SerializableTexture("Shell/Board/Items/Marble17Shadow");

			marbleTextures[4, 0] = new SerializableTexture("Shell/Board/Items/Marble01_Plasticine");
			marbleTextures[4, 1] = new SerializableTexture("Shell/Board/Items/Marble04_Plasticine");
			marbleTextures[4, 2] = new SerializableTexture("Shell/Board/Items/Marble07_Plasticine");
			marbleTextures[4, 3] = new SerializableTexture("Shell/Board/Items/Marble10_Plasticine");
			marbleTextures[4, 4] = new SerializableTexture("Shell/Board/Items/Marble11_Plasticine");
			marbleTextures[4, 5] = new SerializableTexture("Shell/Board/Items/Marble12_Plasticine");
			marbleTextures[4, 6] = new SerializableTexture("Shell/Board/Items/Marble13_Plasticine");
			marbleTextures[4, 7] = new SerializableTexture("Shell/Board/Items/Marble14_Plasticine");
			marbleTextures[4, 8] = new SerializableTexture("Shell/Board/Items/Marble15_Plasticine");
			marbleTextures[4, 9] = new SerializableTexture("Shell/Board/Items/Marble16_Plasticine");
			marbleTextures[4, 10] = new SerializableTexture("Shell/Board/Items/Marble17_Plasticine");


			// Marble03 serves as the template for eight rebuilt Marble frames. It is unlinked
			// first, so when the loop reaches id "Marble03" it finds no old node and the clone
			// takes its place.
			var toDestroy = BoardAnimsFrame["Marble03"];
			toDestroy.Unlink();
			// create items, which we will animate
			for (int i = 0; i < 8; i++) {
				// Two-digit formatting gives ids such as "Marble05". GetMarbleAnimationWidget and
				// CalcMontpensierTransform look the frames up by the same ids.
				var id = string.Format("Marble{0:00}", i);
				var old = BoardAnimsFrame.Nodes.FirstOrDefault(n => n.Id == id);
				old?.UnlinkAndDispose();
				var m = toDestroy.Clone<Frame>();
				m.Id = id;
				// updates only default texture, update texture before use
				m.Find<Image>("Marble").Texture = marbleTextures[0, i];
				// The second assignment covers the Marble image nested inside MarbleGroup, which
				// Find on the frame alone does not reach. AnimateItem later retextures clones with
				// TexturizeMarble.
				m["MarbleGroup"].Find<Image>("Marble").Texture = marbleTextures[0, i];
				BoardAnimsFrame.AddNode(m);
			}

			mysteryBagTextures = new ITexture[11];
			mysteryBagTextures[3] = new SerializableTexture("Shell/Board/Items/MBag10");
			mysteryBagTextures[4] = new SerializableTexture("Shell/Board/Items/MBag11");
			mysteryBagTextures[5] = new SerializableTexture("Shell/Board/Items/MBag12");
			mysteryBagTextures[6] = new SerializableTexture("Shell/Board/Items/MBag13");
			mysteryBagTextures[7] = new SerializableTexture("Shell/Board/Items/MBag14");
			mysteryBagTextures[8] = new SerializableTexture("Shell/Board/Items/MBag15");
			mysteryBagTextures[9] = new SerializableTexture("Shell/Board/Items/MBag16");
			mysteryBagTextures[10] = new SerializableTexture("Shell/Board/Items/MBag17");

			cornerstoneTexture = new SerializableTexture("Shell/Board/Items/Jacks/Jacks");
			montpensierTexture = new SerializableTexture("Shell/Board/Items/Montpensier");
			timeBonusTexture = new SerializableTexture("Shell/Board/Items/timeBonus");

			highlightTextures = new ITexture[3];
			highlightTextures[0] = new SerializableTexture("Shell/Board/Items/Add");
			highlightTextures[1] = new SerializableTexture("Shell/Board/Items/VWallHighlight");
			highlightTextures[2] = new SerializableTexture("Shell/Board/Items/HWallHighlight");
			selectionTexture = new SerializableTexture("Shell/Board/Items/Ramka");
			lockTexture = new SerializableTexture("Shell/Board/Items/Lock");
			keyTexture = new SerializableTexture("Shell/Board/Items/Key");

			blockedTextures = new ITexture[3];
			blockedTextures[0] = new SerializableTexture("Shell/Board/Items/Obstacle1");
			blockedTextures[1] = new SerializableTexture("Shell/Board/Items/Obstacle2");
			blockedTextures[2] = new SerializableTexture("Shell/Board/Items/Obstacle3");

			// Chain textures and sizes come from the "BlockerOff" scene. The sizes include the
			// node scale, and RenderItems divides them by 100 and multiplies by CellSize.
			this.chainBreakAniTemplate = BoardAnimsFrame["BlockerOff"];
			var chainsHalf = (Image)this.chainBreakAniTemplate["Chains_Half"];
			var chainsSolid =  (Image)this.chainBreakAniTemplate["Chains_Solid"];
			this.chainTextures = new ITexture[] { chainsHalf.Texture, chainsSolid.Texture };
			this.chainSizes = new Vector2[] {
				chainsHalf.Size*chainsHalf.Scale,
				chainsSolid.Size*chainsSolid.Scale,
			};

			// The file numbering does not follow the side mask, so each mask slot is assigned its
			// texture explicitly.
			waffleTiles = new ITexture[16];
			waffleTiles[6] = new SerializableTexture("Shell/Board/BakingMold/001");
			waffleTiles[3] = new SerializableTexture("Shell/Board/BakingMold/002");
			waffleTiles[7] = new SerializableTexture("Shell/Board/BakingMold/003");
			waffleTiles[9] = new SerializableTexture("Shell/Board/BakingMold/004");
			waffleTiles[11] = new SerializableTexture("Shell/Board/BakingMold/005");
			waffleTiles[12] = new SerializableTexture("Shell/Board/BakingMold/006");
			waffleTiles[14] = new SerializableTexture("Shell/Board/BakingMold/007");
			waffleTiles[13] = new SerializableTexture("Shell/Board/BakingMold/008");
			waffleTiles[15] = new SerializableTexture("Shell/Board/BakingMold/009");
			waffleTiles[2] = new SerializableTexture("Shell/Board/BakingMold/013");
			waffleTiles[4] = new SerializableTexture("Shell/Board/BakingMold/015");
			waffleTiles[1] = new SerializableTexture("Shell/Board/BakingMold/017");
			waffleTiles[8] = new SerializableTexture("Shell/Board/BakingMold/019");
			waffleTiles[10] = new SerializableTexture("Shell/Board/BakingMold/020");
			waffleTiles[0] = new SerializableTexture("Shell/Board/BakingMold/021");
			waffleTiles[5] = new SerializableTexture("Shell/Board/BakingMold/022");

			waffleCorners = new SerializableTexture("Shell/Board/BakingMold/Corners");

			waffleCords = new ITexture[16];
			waffleCords[14] = new SerializableTexture("Shell/Board/BakingMold/Cord/cord_cross1");
			waffleCords[13] = new SerializableTexture("Shell/Board/BakingMold/Cord/cord_cross2");
			waffleCords[11] = new SerializableTexture("Shell/Board/BakingMold/Cord/cord_cross3");
			waffleCords[7] = new SerializableTexture("Shell/Board/BakingMold/Cord/cord_cross4");
			waffleCords[15] = new SerializableTexture("Shell/Board/BakingMold/Cord/cord_cross5");
			waffleCords[6] = new SerializableTexture("Shell/Board/BakingMold/Cord/cord001");
			waffleCords[3] = new SerializableTexture("Shell/Board/BakingMold/Cord/cord002");
			waffleCords[5] = new SerializableTexture("Shell/Board/BakingMold/Cord/cord003");
			waffleCords[9] = new SerializableTexture("Shell/Board/BakingMold/Cord/cord004");
			waffleCords[12] = new SerializableTexture("Shell/Board/BakingMold/Cord/cord006");
			waffleCords[2] = new SerializableTexture("Shell/Board/BakingMold/Cord/cord013");
			waffleCords[4] = new SerializableTexture("Shell/Board/BakingMold/Cord/cord015");
			waffleCords[1] = new SerializableTexture("Shell/Board/BakingMold/Cord/cord017");
			waffleCords[8] = new SerializableTexture("Shell/Board/BakingMold/Cord/cord019");
			waffleCords[10] = new SerializableTexture("Shell/Board/BakingMold/Cord/cord020");

			waffleTiers = new ITexture[5];
			waffleTiers[1] = new SerializableTexture("Shell/Board/BakingMold/Tier1");
			waffleTiers[2] = new SerializableTexture("Shell/Board/BakingMold/Tier2");
			waffleTiers[3] = new SerializableTexture("Shell/Board/BakingMold/Tier3");
			waffleTiers[4] = new SerializableTexture("Shell/Board/BakingMold/Tier4");

			waffleAnimTemplates = new Widget[4] {
				BoardAnimsFrame["MoldAnimated1"] as Widget,
				BoardAnimsFrame["MoldAnimated2"] as Widget,
				BoardAnimsFrame["MoldAnimated3"] as Widget,
				BoardAnimsFrame["MoldAnimated4"] as Widget,
			};

			// Runs after the Marble frames have been rebuilt, because CalcMontpensierTransform
			// reads their Montpensier images.
			montpensierTransforms = new Matrix32[NumMarbles];
			for (var i = 0; i < montpensierTransforms.Length; i++) {
				montpensierTransforms[i] = CalcMontpensierTransform(i);
			}

			hiddenPartsTexture = new SerializableTexture("Shell/Board/FieldHidden");
			horizontalBonusTextures = new SerializableTexture("Shell/Board/Bonuses/LineHoriz");
			verticalBonusTextures = new SerializableTexture("Shell/Board/Bonuses/LineVert");
			FlashBombBaseTexture = new SerializableTexture("Shell/Board/Bonuses/LightningBase");
			FlashBombCoreTexture = new SerializableTexture("Shell/Board/Bonuses/Lightning");
			crackTexture = new SerializableTexture("Shell/Board/Items/crack");
			circleTexture = new SerializableTexture("Shell/Board/circle");
			deepDesertTexture = new SerializableTexture("Shell/Board/Items/deep_desert");

			// Files "01" to "15" go to slots 0 to 14. RenderBorder picks among them by the pattern
			// of valid neighbours.
			frameTextures = new ITexture[15];
			for (var i = 0; i < 15; i++) {
				frameTextures[i] = new SerializableTexture($"Shell/Board/Frame/{i+1:00}");
			}
			frameCornersTexture = new SerializableTexture("Shell/Board/Frame/Coners");
			fieldTexture = new SerializableTexture("Shell/Board/Frame/Full");
			// The clone is sized to the full grid at CellSize. UpdateBoardSize and Update keep
			// that size in step with width and height.
			anims = BoardAnimsFrame.FindNode("BoardScene").Clone() as Widget;
			anims.Position = Vector2.Zero;
			anims.Size = new Vector2(width, height) * CellSize;
			widgets = new LayeredContainer();
			widgets.Position = Vector2.Zero;
			widgets.Pivot = Vector2.Zero;
			widgets.Size = anims.Size;
			// Board drawing happens inside the container's render pass, so it takes part in the
			// same layer ordering as the child widgets.
			widgets.OnRender = RenderHelper;
			anims.AddNode(widgets);

			overlays = anims["Overlays"];

			//desert
			var desertEffectArea = anims["DesertEffect"];
			desertEffectArea.Unlink();
			desertEffectArea.Layer = (int)BoardLayer.Desert;
			desertRenderer = new DesertRenderer(this, desertEffectArea, BoardAnimsFrame["DesertPatch"], widgets);
			desertRenderer.SetSize(Width, Height);

			//teleports
			teleportsContainer = anims["TeleportEffects"];
			teleportsContainer.Unlink();
			teleportsContainer.Layer = (int)BoardLayer.Teleport;
			widgets.AddNode(teleportsContainer);

			walkersContainer = new Widget() { Layer = (int)BoardLayer.Walkers };
			widgets.AddNode(walkersContainer);

			//palette and color parameters
			var paletteNode = BoardAnimsFrame["Palette"];
			// One extra slot for the gray fallback color at the end.
			palette = new Color4[paletteNode.Nodes.Count + 1];
			for (int i = 0; i < paletteNode.Nodes.Count; i++) {
				palette[i] = (paletteNode.Nodes[i] as Widget).Color;
				palette[i] = palette[i] * palette[i];
			}
			palette[palette.Length - 1] = Color4.Gray * Color4.Gray;

			// NoTransitionEffect defaults to true, so progress starts at 2. Rows, items and anims
			// are then fully placed and opaque on the first frame.
			if (NoTransitionEffect) {
				fieldTransitionProgress = 2;
			}

			var walls = BoardAnimsFrame["Walls"];
			horizontalWallsTextures = new ITexture[]
			{
				walls["WallH_lv1"].Texture,
				walls["WallH_lv2"].Texture,
				walls["WallH_lv3"].Texture,
				walls["WallH"].Texture
			};
			horizontalWallsTextureSizes = new Vector2[]
			{
				walls["WallH_lv1"].Size,
				walls["WallH_lv2"].Size,
				walls["WallH_lv3"].Size,
				walls["WallH"].Size,
			};

			verticalWallsTextures = new ITexture[]
			{
				walls["WallV_lv1"].Texture,
				walls["WallV_lv2"].Texture,
				walls["WallV_lv3"].Texture,
				walls["WallV"].Texture
			};
			verticalWallsTextureSizes = new Vector2[]
			{
				walls["WallV_lv1"].Size,
				walls["WallV_lv2"].Size,
				walls["WallV_lv3"].Size,
				walls["WallV"].Size,
			};

			// Recreated at the constructor's grid size, so wall data from the base class is
			// replaced.
			baffleWallsBoard = new BaffleWallsBoard(width, height);

			var stickerPositionWidget = BoardAnimsFrame["StickerPosition"];

			// Order is 0 Sticker1, 1 Sticker2Layers, 2 Sticker3Layers, 3 Sticker2, 4 Sticker3.
			// RenderObstacles and GetItemTextureAndSize index by these positions.
			stickerTextures = new ITexture[]
			{
				stickerPositionWidget["Sticker1"].Texture,
				stickerPositionWidget["Sticker2Layers"].Texture,
				stickerPositionWidget["Sticker3Layers"].Texture,
				stickerPositionWidget["Sticker2"].Texture,
				stickerPositionWidget["Sticker3"].Texture
			};

			stickerTextureSizes = new Vector2[]
			{
				stickerPositionWidget["Sticker1"].Size,
				stickerPositionWidget["Sticker2Layers"].Size,
				stickerPositionWidget["Sticker3Layers"].Size,
				stickerPositionWidget["Sticker2"].Size,
				stickerPositionWidget["Sticker3"].Size
			};

			clipTexture = stickerPositionWidget["PaperClip"].Texture;
			clipTextureSize = stickerPositionWidget["PaperClip"].Size;

			var galantine1Textures = new ITexture[] {
				new SerializableTexture("Shell/Board/Items/Galantine1"),
				new SerializableTexture("Shell/Board/Items/Galantine1_v2"),
				new SerializableTexture("Shell/Board/Items/Galantine1_v3"),
				new SerializableTexture("Shell/Board/Items/Galantine1_v4"),
				new SerializableTexture("Shell/Board/Items/Galantine1_v5"),
			};

			var galantine3Textures = new ITexture[] {
				new SerializableTexture("Shell/Board/Items/Galantine3"),
				new SerializableTexture("Shell/Board/Items/Galantine3_v2"),
				new SerializableTexture("Shell/Board/Items/Galantine3_v3"),
				new SerializableTexture("Shell/Board/Items/Galantine3_v4"),
				new SerializableTexture("Shell/Board/Items/Galantine3_v5")
			};
			// The second index is the jelly level (cell.blocked - Galantine1 or - GalantineEgg1).
			// Level 2 uses one shared array for all three types, and Empty and Marble share one
			// array at level 0.
			galantineTextures = new ITexture[3, 3][];
			galantineTextures[(int)GalantineTextureType.Empty, 0] = galantine1Textures;
			galantineTextures[(int)GalantineTextureType.Marble, 0] = galantine1Textures;
			galantineTextures[(int)GalantineTextureType.Egg, 0] = new ITexture[] { new SerializableTexture("Shell/Board/Items/Galantine1Egg") };
			galantineTextures[(int)GalantineTextureType.Empty, 1]  = new ITexture[] {
				new SerializableTexture("Shell/Board/Items/Galantine2"),
				new SerializableTexture("Shell/Board/Items/Galantine2_v2"),
				new SerializableTexture("Shell/Board/Items/Galantine2_v3"),
				new SerializableTexture("Shell/Board/Items/Galantine2_v4"),
				new SerializableTexture("Shell/Board/Items/Galantine2_v5")
			};
			galantineTextures[(int)GalantineTextureType.Marble, 1] =  new ITexture[] {
				new SerializableTexture("Shell/Board/Items/Galantine2_for_marble"),
				new SerializableTexture("Shell/Board/Items/Galantine2_v2_for_marble"),
				new SerializableTexture("Shell/Board/Items/Galantine2_v3_for_marble"),
				new SerializableTexture("Shell/Board/Items/Galantine2_v4_for_marble"),
				new SerializableTexture("Shell/Board/Items/Galantine2_v5_for_marble")
			};
			galantineTextures[(int)GalantineTextureType.Egg, 1] =  new ITexture[] { new SerializableTexture("Shell/Board/Items/Galantine2Egg") };
			galantineTextures[(int)GalantineTextureType.Empty, 2] = galantine3Textures;
			galantineTextures[(int)GalantineTextureType.Marble, 2] = galantine3Textures;
			galantineTextures[(int)GalantineTextureType.Egg, 2] = galantine3Textures;

			// Bit 0 is cell (x+1, y), bit 1 is (x, y), bit 2 is (x, y+1) and bit 3 is (x+1, y+1)
			// of the 2x2 block. The binary file names spell out the mask. Butter and bubble frames
			// use the same scheme.
			galantineFrameTextures = new ITexture[16];
			galantineFrameTextures[0b0000] = new SerializableTexture("Shell/Board/FrameJelly/0000");
			galantineFrameTextures[0b0001] = new SerializableTexture("Shell/Board/FrameJelly/0001");
			galantineFrameTextures[0b0010] = new SerializableTexture("Shell/Board/FrameJelly/0010");
			galantineFrameTextures[0b0011] = new SerializableTexture("Shell/Board/FrameJelly/0011");
			galantineFrameTextures[0b0100] = new SerializableTexture("Shell/Board/FrameJelly/0100");
			galantineFrameTextures[0b0101] = new SerializableTexture("Shell/Board/FrameJelly/0101");
			galantineFrameTextures[0b0110] = new SerializableTexture("Shell/Board/FrameJelly/0110");
			galantineFrameTextures[0b0111] = new SerializableTexture("Shell/Board/FrameJelly/0111");
			galantineFrameTextures[0b1000] = new SerializableTexture("Shell/Board/FrameJelly/1000");
			galantineFrameTextures[0b1001] = new SerializableTexture("Shell/Board/FrameJelly/1001");
			galantineFrameTextures[0b1010] = new SerializableTexture("Shell/Board/FrameJelly/1010");
			galantineFrameTextures[0b1011] = new SerializableTexture("Shell/Board/FrameJelly/1011");
			galantineFrameTextures[0b1100] = new SerializableTexture("Shell/Board/FrameJelly/1100");
			galantineFrameTextures[0b1101] = new SerializableTexture("Shell/Board/FrameJelly/1101");
			galantineFrameTextures[0b1110] = new SerializableTexture("Shell/Board/FrameJelly/1110");
			galantineFrameTextures[0b1111] = new SerializableTexture("Shell/Board/FrameJelly/1111");

			butterFrameTextures = new ITexture[16];
			butterFrameTextures[0] = new SerializableTexture("Shell/Board/FrameButter/0000");
			butterFrameTextures[1] = new SerializableTexture("Shell/Board/FrameButter/0001");
			butterFrameTextures[2] = new SerializableTexture("Shell/Board/FrameButter/0010");
			butterFrameTextures[3] = new SerializableTexture("Shell/Board/FrameButter/0011");
			butterFrameTextures[4] = new SerializableTexture("Shell/Board/FrameButter/0100");
			butterFrameTextures[5] = new SerializableTexture("Shell/Board/FrameButter/0101");
			butterFrameTextures[6] = new SerializableTexture("Shell/Board/FrameButter/0110");
			butterFrameTextures[7] = new SerializableTexture("Shell/Board/FrameButter/0111");
			butterFrameTextures[8] = new SerializableTexture("Shell/Board/FrameButter/1000");
			butterFrameTextures[9] = new SerializableTexture("Shell/Board/FrameButter/1001");
			butterFrameTextures[10] = new SerializableTexture("Shell/Board/FrameButter/1010");
			butterFrameTextures[11] = new SerializableTexture("Shell/Board/FrameButter/1011");
			butterFrameTextures[12] = new SerializableTexture("Shell/Board/FrameButter/1100");
			butterFrameTextures[13] = new SerializableTexture("Shell/Board/FrameButter/1101");
			butterFrameTextures[14] = new SerializableTexture("Shell/Board/FrameButter/1110");
			butterFrameTextures[15] = new SerializableTexture("Shell/Board/FrameButter/1111");

			bubblesFrameTextures = new ITexture[2, 16];
			for (int i = 0; i < 2; i++) {
				bubblesFrameTextures[i, 0] = new SerializableTexture($"Shell/Board/FrameBubbles0{i+1}/0000");
				bubblesFrameTextures[i, 1] = new SerializableTexture($"Shell/Board/FrameBubbles0{i+1}/0001");
				bubblesFrameTextures[i, 2] = new SerializableTexture($"Shell/Board/FrameBubbles0{i+1}/0010");
				bubblesFrameTextures[i, 3] = new SerializableTexture($"Shell/Board/FrameBubbles0{i+1}/0011");
				bubblesFrameTextures[i, 4] = new SerializableTexture($"Shell/Board/FrameBubbles0{i+1}/0100");
				bubblesFrameTextures[i, 5] = new SerializableTexture($"Shell/Board/FrameBubbles0{i+1}/0101");
				bubblesFrameTextures[i, 6] = new SerializableTexture($"Shell/Board/FrameBubbles0{i+1}/0110");
				bubblesFrameTextures[i, 7] = new SerializableTexture($"Shell/Board/FrameBubbles0{i+1}/0111");
				bubblesFrameTextures[i, 8] = new SerializableTexture($"Shell/Board/FrameBubbles0{i+1}/1000");
				bubblesFrameTextures[i, 9] = new SerializableTexture($"Shell/Board/FrameBubbles0{i+1}/1001");
				bubblesFrameTextures[i, 10] = new SerializableTexture($"Shell/Board/FrameBubbles0{i+1}/1010");
				bubblesFrameTextures[i, 11] = new SerializableTexture($"Shell/Board/FrameBubbles0{i+1}/1011");
				bubblesFrameTextures[i, 12] = new SerializableTexture($"Shell/Board/FrameBubbles0{i+1}/1100");
				bubblesFrameTextures[i, 13] = new SerializableTexture($"Shell/Board/FrameBubbles0{i+1}/1101");
				bubblesFrameTextures[i, 14] = new SerializableTexture($"Shell/Board/FrameBubbles0{i+1}/1110");
				bubblesFrameTextures[i, 15] = new SerializableTexture($"Shell/Board/FrameBubbles0{i+1}/1111");
			}

			sandTileTexture = new SerializableTexture("Shell/Board/FieldB/Tile_01");

			trashTextures = new ITexture[4];
			trashTextures[0] = new SerializableTexture("Shell/Board/Items/Trash1");
			trashTextures[1] = new SerializableTexture("Shell/Board/Items/Trash2");
			trashTextures[2] = new SerializableTexture("Shell/Board/Items/Trash3");
			trashTextures[3] = new SerializableTexture("Shell/Board/Items/Trash4");

			randomItemTexture = new SerializableTexture("Shell/Board/Items/Random");
			randomMysteryBagTexture = new SerializableTexture("Shell/Board/Items/MBagRandom");
			randomItemTexture1 = new SerializableTexture("Shell/Editor/Random1");
			randomItemTexture2 = new SerializableTexture("Shell/Editor/Random2");

			iceBombIcoTexture = new SerializableTexture("Shell/Board/Items/IceBombIco");

			// Indexed by PathState. RenderPath picks slots from the directions to the previous and
			// next path cells.
			pathTextures = new ITexture[15];
			pathTextures[(int)PathState.LeftUp] = new SerializableTexture("Shell/Board/Path/Left-Up");
			pathTextures[(int)PathState.LeftRight] = new SerializableTexture("Shell/Board/Path/Left-Right");
			pathTextures[(int)PathState.LeftDown] = new SerializableTexture("Shell/Board/Path/Left-Down");
			pathTextures[(int)PathState.UpRight] = new SerializableTexture("Shell/Board/Path/Up-Right");
			pathTextures[(int)PathState.UpDown] = new SerializableTexture("Shell/Board/Path/Up-Down");
			pathTextures[(int)PathState.RightDown] = new SerializableTexture("Shell/Board/Path/Right-Down");
			pathTextures[(int)PathState.StartLeft] = new SerializableTexture("Shell/Board/Path/Left");
			pathTextures[(int)PathState.StartUp] = new SerializableTexture("Shell/Board/Path/Up");
			pathTextures[(int)PathState.StartRight] = new SerializableTexture("Shell/Board/Path/Right");
			pathTextures[(int)PathState.StartDown] = new SerializableTexture("Shell/Board/Path/Down");
			pathTextures[(int)PathState.FinishDown] = new SerializableTexture("Shell/Board/Path/Caps/Down");
			pathTextures[(int)PathState.FinishLeft] = new SerializableTexture("Shell/Board/Path/Caps/Left");
			pathTextures[(int)PathState.FinishUp] = new SerializableTexture("Shell/Board/Path/Caps/Up");
			pathTextures[(int)PathState.FinishRight] = new SerializableTexture("Shell/Board/Path/Caps/Right");
			pathTextures[(int)PathState.Finish] = new SerializableTexture("Shell/Board/Path/Target");

			animatedButterShowing = new Widget[width, height];

			// The score prototypes get their layer here, so every clone taken later inherits
			// AddScore.
			addScoreProto = BoardAnimsFrame.FindNode("AddScore");
			addScoreProto.Layer = (int)BoardLayer.AddScore;

			var comboProto = BoardAnimsFrame.FindNode("AddScoreCombo");
			comboProto.Layer = (int)BoardLayer.AddScore;
			addScoreComboProtos = CreateScoreProtos(comboProto);

			var newProto = BoardAnimsFrame.FindNode("AddScoreNew");
			newProto.Layer = (int)BoardLayer.AddScore;
			addScoreProtosNew = CreateScoreProtos(newProto);

			scoreContainer = anims["Scores"];
		}

		/// <summary>
		/// Ids of 0 or less give the default Finish texture. A positive id loads "CustomTargets/NN"
		/// once and caches it; for example, id 7 loads ".../07".
		/// </summary>
		protected ITexture GetPathTargetTexture(int exitImageId)
		{
			if (exitImageId <= 0) {
				return pathTextures[(int)PathState.Finish];
			}

			ITexture texture;
			if (!pathCustomTargetTextures.TryGetValue(exitImageId, out texture)) {
				texture = new SerializableTexture($"Shell/Board/Path/CustomTargets/{exitImageId:00}");
				pathCustomTargetTextures.Add(exitImageId, texture);
			}

			return texture;
		}

		/// <summary>
		/// Clones a named scene node, adds it to widgets and sets its layer. The caller positions
		/// it and decides when to unlink it.
		/// </summary>
		public Widget CreateEffect(string name, BoardLayer layer)
		{
			var widget = BoardAnimsFrame.FindNode(name).Clone<Widget>();
			widgets.AddNode(widget);
			widget.Layer = (int)layer;
			return widget;
		}

		/// <summary>
		/// Removes each match-around's visuals from the board before emptying the list.
		/// </summary>
		void ClearMatchArounds()
		{
			foreach (var matchAround in MatchArounds) {
				matchAround.Remove(this, true);
			}
			MatchArounds.Clear();
		}

		/// <summary>
		/// Ice widgets are unlinked before their cells are replaced; otherwise the widget would
		/// stay visible with no cell referencing it. createEmptyCells chooses between fresh empty
		/// cells and null holes. OnCreate then rebuilds waffle and obstacle visuals and requests a
		/// desert refresh.
		/// </summary>
		public void InitClear(bool createEmptyCells)
		{
			for (var i = 0; i < width; i++) {
				for (var j = 0; j < height; j++) {
					// Remove cell widget to show the correct Ice state.
					if (cells[i, j] != null && cells[i, j].iceVisual != null) {
						cells[i, j].iceVisual.Unlink();
					}
					if (createEmptyCells) {
						// Create empty cell.
						cells[i, j] = new Cell(i, j);
					} else {
						cells[i, j] = null;
					}
				}
			}

			ClearBaffleWalls();
			ClearMatchArounds();
			HiddenObjects.Clear();
			Paths.Clear();

			OnCreate();
		}

		/// <summary>
		/// Hides the base indexer with a typed one that returns the raw array entry, so holes come
		/// back as null.
		/// </summary>
		new public Cell this[int x, int y] { get { return cells[x, y]; } }

		/// <summary>
		/// Clearing cellScales and cellRotations makes RenderObstacles regenerate the per-cell
		/// sticker jitter at the new size. Butter widgets are disposed because the reallocated
		/// array no longer references them.
		/// </summary>
		protected override void UpdateBoardSize(int newWidth, int newHeight)
		{
			base.UpdateBoardSize(newWidth, newHeight);
			anims.Size = new Vector2(width, height) * CellSize;
			desertRenderer.SetSize(width, height);
			cellScales = null;
			cellRotations = null;
			foreach (var widget in animatedButterShowing) {
				widget?.UnlinkAndDispose();
			}
			animatedButterShowing = new Widget[width, height];
		}

		/// <summary>
		/// Called after the grid is (re)built. It syncs widget-backed visuals with the new cell
		/// state and asks the next Update to rebuild the desert.
		/// </summary>
		protected override void OnCreate()
		{
			ForceUpdateWaffleVisuals();
			ForceUpdateBlockerVisuals();

			refreshDesert = true;
		}

		/// <summary>
		/// Must be called before rendering. It hooks Update into the frame's per-frame update, adds
		/// anims under the frame, and keeps the frame for later transform reads.
		/// </summary>
		public virtual void Attach(Lime.Frame frame)
		{
			this.frame = frame;
			parent = frame.ParentWidget;
			frame.Updating += Update;
			frame.AddNode(anims);
		}

		/// <summary>
		/// Unhooks Update only when a frame is attached, but always unlinks anims, so repeated
		/// calls are harmless.
		/// </summary>
		public virtual void Detach()
		{
			if (frame != null) {
				frame.Updating -= Update;
				frame = null;
			}
			anims.Unlink();
		}

		public void Dispose()
		{
			anims.Dispose();
		}

		/// <summary>
		/// Unlocks the entrance transition so UpdateTransitionEffect starts advancing the progress.
		/// </summary>
		public void StartTransition()
		{
			isTransitionLocked = false;
		}

		/// <summary>
		/// Builds the stencil rectangle for the current longboard area in board space. It spans the
		/// area's cells plus up to a quarter cell of border. Along the scroll axis the start border
		/// scales with 1 - LongboardTransitionFactor unless the area connects at its left or top.
		/// The end border is full unless the area connects at its right or bottom; then it scales
		/// with the factor when the next area does not also connect there, and is 0 when it does.
		/// The cross axis always gets the full quarter cell.
		/// </summary>
		private Lime.Rectangle GetScissorsRectInLocalMatrix()
		{
			var activeArea = LongboardActiveAreas[CurrentLongboardAreaIndex];
			var borderSize = CellSize * 0.25f;

			bool currConnect = activeArea.IsLeftConnected || activeArea.IsTopConnected;
			bool nextConnect = activeArea.IsRightConnected || activeArea.IsBottomConnected;
			bool prevNextConnect = CurrentLongboardAreaIndex < LongboardActiveAreas.Count - 1 &&
				(LongboardActiveAreas[CurrentLongboardAreaIndex + 1].IsRightConnected ||
				LongboardActiveAreas[CurrentLongboardAreaIndex + 1].IsBottomConnected);

			float remLength = currConnect ? 0 : 1 - LongboardTransitionFactor;
			float addLength = !nextConnect ? 1 : !prevNextConnect ? LongboardTransitionFactor : 0;

			var additionalLengthLeftTop = borderSize * remLength;
			var additionalLengthRightBottom = borderSize * addLength;
			// Default size of 9 by 11 cells. The scroll axis is then replaced by the area's
			// length; for example, a horizontal area from column 9 to 17 gives 9 by 11.
			var intRectSize = new Vector2(9, 11);
			if (IsVerticalLongboard) {
				additionalLengthLeftTop.X = borderSize.X;
				additionalLengthRightBottom.X = borderSize.X;
				intRectSize.Y = activeArea.Last - activeArea.First + 1;
			} else {
				additionalLengthLeftTop.Y = borderSize.Y;
				additionalLengthRightBottom.Y = borderSize.Y;
				intRectSize.X = activeArea.Last - activeArea.First + 1;
			}
			// The rectangle runs from -LongboardOffset minus the start border to that point plus
			// the cell size and both borders.
			var leftTopConstant = Vector2.Zero - LongboardOffset - additionalLengthLeftTop;
			var rightBottomConstant = leftTopConstant + intRectSize * CellSize + additionalLengthLeftTop + additionalLengthRightBottom;
			return new Lime.Rectangle(leftTopConstant, rightBottomConstant);
		}

		/// <summary>
		/// Per-frame driver hooked to the host frame. Subclass OnUpdate runs only while the frame
		/// is globally visible, but waffle, bonus, ice, match-around and shockwave updates run
		/// regardless. Desert widgets and size syncing are skipped during turbo updates.
		/// </summary>
		void Update(float delta)
		{
			delta *= Speed;
			UpdateTransitionEffect(delta);
			if (frame != null && frame.GloballyVisible) {
				OnUpdate(delta);
			}
			UpdateWaffleVisuals(delta);
			time += delta;

			// Bonus widgets live outside the tree, so they are advanced here. Returning true drops
			// weak references whose widget is gone.
			bonusWidgets.RemoveAll(widgetRef => {
				if (widgetRef.TryGetTarget(out var w)) {
					w.Update(delta);
					return false;
				}
				return true;
			});

			// The request is copied and cleared before use, so a single OnCreate produces exactly
			// one refresh pass.
			bool refreshDesert = this.refreshDesert;
			this.refreshDesert = false;

			if (!The.Application.IsTurboUpdate) {
				if (!Bot.FrameSkipMode) {
					desertRenderer.EnsureDesertWidgets(delta, refreshDesert);
				}

				anims.Size = new Vector2(width, height) * CellSize;
				desertRenderer.UpdateSize();
			}

			UpdateIceCubeState(delta);

			foreach (var matchAround in MatchArounds) {
				matchAround.UpdateVisual(this, false);
				matchAround.UpdateVisualPosition(this);
			}
			UpdateShockwave(delta);
		}

		/// <summary>
		/// Waffle widgets are never added to the tree (RenderWaffles draws them directly), so their
		/// animations must be advanced by hand here.
		/// </summary>
		private void UpdateWaffleVisuals(float delta)
		{
			for (var x = 0; x < width; x++) {
				for (var y = 0; y < height; y++) {
					var cell = cells[x, y];
					if (cell != null && cell.waffleVisual != null) {
						cell.waffleVisual.Update(delta);
					}
				}
			}
		}

		/// <summary>
		/// Keeps one ice-cube widget per cell in step with the cell's IceCube1..3 blocker, which
		/// maps to level 1..3 (0 otherwise). A rise in level, or a missing widget, first waits out
		/// iceCubeAppearDelay. On a rise the old widget is dropped and a new one starts at
		/// "Level0N". On a fall the cube plays "ToLevel0N" and sets playIceCubeBreakSound. For
		/// example, IceCube3 dropping to IceCube2 runs "ToLevel02". In frame-skip mode no cell is
		/// touched.
		/// </summary>
		public void UpdateIceCubeState(float delta)
		{
			for (var x = 0; x < width; x++) {
				for (var y = 0; y < height; y++) {
					var cell = cells[x, y];
					if (cell != null && !Bot.FrameSkipMode) {
						var state = 0;
						if (cell.blocked == CellBlocker.IceCube1) {
							state = 1;
						} else if (cell.blocked == CellBlocker.IceCube2) {
							state = 2;
						} else if (cell.blocked == CellBlocker.IceCube3) {
							state = 3;
						}

						if (state > cell.iceVisualState || cell.iceVisual == null) {
							cell.iceCubeAppearDelay -= delta;
							if (cell.iceCubeAppearDelay > 0) {
								continue;
							}
						}

						if (state > cell.iceVisualState && cell.iceVisual != null) {
							cell.iceVisual.Unlink();
							cell.iceVisual = null;
						}

						if (state > 0 && cell.iceVisual == null) {
							cell.iceVisual = CreateEffect("IceCube", BoardLayer.Ice);
							cell.iceVisual.Position = CellCenter(x, y);
							var cube = cell.iceVisual["Cube"];
							cube.RunAnimation("Level0" + state, null);
							cell.iceVisual.RunAnimation(playIceCubeAppearAnimations ? "Show" : "Shown", null);
							cell.iceVisual["CubesBreak"].Layer = (int)BoardLayer.IceCubeBreakAnimation;
							// Cells without an item may pick variation 1, while cells holding an
							// item start from 2.
							var variation = Lime.Mathf.RandomInt(cell.Item == null ? 1 : 2, 3);
							cell.iceVisual["IceCube2Group"].RunAnimation($"V{variation}");
							cell.iceVisual["IceCube3Group"].RunAnimation($"V{variation}");
						} else if (state < cell.iceVisualState && cell.iceVisual != null) {
							var cube = cell.iceVisual["Cube"];

							cube.RunAnimation("ToLevel0" + state);
							if (state == 0) {
								// The cell forgets the widget at once so new ice can appear, while
								// the widget itself unlinks only when its break animation stops.
								var t = cell.iceVisual;
								cell.iceVisual = null;

								t.AnimationStopped += t.Unlink;
							}
							playIceCubeBreakSound = true;
						}

						if (state > 0 && cell.iceVisual != null) {
							// Re-applied every frame so the cube follows the cell's shake offset.
							cell.iceVisual.Position = CellCenter(x, y) + GetPositionOffsetForShakeEffect(cell) * CellSize;
						}

						cell.iceVisualState = state;
						// Reset after each processed cell, so a delay only applies to the
						// appearance it was set for.
						cell.iceCubeAppearDelay = 0;
					}
				}
			}
		}

		protected virtual void OnUpdate(float delta) { }

		/// <summary>
		/// Pixel corner of a cell in board space. For example, cell (2, 3) with CellSize (85, 85)
		/// gives (170, 255).
		/// </summary>
		public Vector2 CellLeftTop(int x, int y)
		{
			return new Vector2(x, y) * CellSize;
		}

		public Vector2 CellLeftTop(IntVector2 pos)
		{
			return CellLeftTop(pos.X, pos.Y);
		}

		/// <summary>
		/// Pixel center of a cell. The same cell (2, 3) with CellSize 85 gives (212.5, 297.5).
		/// </summary>
		public Vector2 CellCenter(int x, int y)
		{
			return (new Vector2(x + 0.5f, y + 0.5f)) * CellSize;
		}

		public Vector2 CellCenter(IntVector2 pos)
		{
			return CellCenter(pos.X, pos.Y);
		}

		/// <summary>
		/// Returns a shake offset in cell units for a shaking cell. t rises linearly from 0 to 1 at
		/// the midpoint of ShakeEffectTime and back to 0, and the offset points along the shake
		/// force with length t / 4. For example, halfway through the shake the cell moves a quarter
		/// cell. As a side effect it sets shakeEffectActive.
		/// </summary>
		public Vector2 GetPositionOffsetForShakeEffect(Cell cell)
		{
			var position = Vector2.Zero;
			if (cell != null && cell.ShakeEffectTime > 0) {
				float t = cell.ShakeEffectTime / ShakeEffectTime;
				t = 1.0f - NumericExtensions.Abs(t - 0.5f) * 2.0f;
				position += Vector2.CosSinRough(cell.ShakeEffectForce.Atan2Rad) * t / 4;
				shakeEffectActive = true;
			}
			return position;
		}

		protected bool IsMatchProcessing(int x, int y) {
			return IsValidCell(x, y) && cells[x, y].matchProcessing;
		}

		/// <summary>
		/// Spawner tests ignore breakable walls: the wall mode is switched to unbreakable-only and
		/// restored in finally, even if the check throws. XOR with IsSpawnInversed lets a cell flip
		/// the computed answer; for example, a cell that is fed from above but marked inversed
		/// becomes a spawner.
		/// </summary>
		protected bool IsSpawner(int x, int y)
		{
			var oldWallDetectionMode = DefaultWallDetection;
			DefaultWallDetection = WallDetectionMode.OnlyUnbreakable;
			try {
				return IsSpawnerHelper(x, y) ^ cells[x, y]?.IsSpawnInversed == true;
			} finally {
				DefaultWallDetection = oldWallDetectionMode;
			}
		}

		/// <summary>
		/// A cell is a spawner when nothing can feed it. For each of the four directions it checks
		/// the neighbour that falls back into this cell with no wall between, and the two diagonal
		/// cells that could slide in. Cells that are teleport targets never spawn. The cell at (x,
		/// y) must exist.
		/// </summary>
		protected bool IsSpawnerHelper(int x, int y)
		{
			if (cells[x, y].teleportSource != InvalidCell)
				return false;
			var cell = new IntVector2(x, y);
			var fallDirection = Direction.Up;
			for (int i = 0; i < 4; i++) {
				var inverse = DirectionHelpers.Inverse(fallDirection);
				var pos = cell + DirectionHelpers.ToIntVector(fallDirection);
				if (
					IsValidCell(pos) &&
					!IsWallOnDirection(cell, fallDirection) &&
					GetCell(pos).FallDirection == inverse
				) {
					return false;
				}
				var slideRightPos = pos + DirectionHelpers.ToIntVector(DirectionHelpers.RotateCCW(fallDirection));
				if (IsValidCell(slideRightPos) && GetCell(slideRightPos).FallDirection == inverse && CanSlideRight(slideRightPos)) {
					return false;
				}
				var slideLeftPos = pos + DirectionHelpers.ToIntVector(DirectionHelpers.RotateCW(fallDirection));
				if (IsValidCell(slideLeftPos) && GetCell(slideLeftPos).FallDirection == inverse && CanSlideLeft(slideLeftPos)) {
					return false;
				}
				fallDirection = DirectionHelpers.RotateCW(fallDirection);
			}
			return true;
		}

		/// <summary>
		/// The first pass marks cornerstone targets, marks spawners that hold a cornerstone item as
		/// cornerstone spawners, and tracks the smallest row containing a valid cell.
		/// allowStonesSpawnEverywhere ends up false as soon as any spawner is marked.
		/// </summary>
		public void MarkCornerstoneTargets()
		{
			var topSpawnRow = -1;
			allowStonesSpawnEverywhere = true;
			for (int i = 0; i < width; i++) {
				for (int j = 0; j < height; j++) {
					if (!IsValidCell(i, j)) {
						continue;
					}
					// Records the smallest row index holding a valid cell; -1 means none has been
					// seen yet.
					if (topSpawnRow == -1 || j < topSpawnRow) {
						topSpawnRow = j;
					}
					cells[i, j].cornerstoneTarget = IsCornerstoneTarget(i, j);
					if (IsSpawner(i, j)) {
						cells[i, j].cornerstoneSpawner = cells[i, j].Item != null && cells[i, j].Item.kind == ItemKind.ItemCornerstoneKind;
						if (cells[i, j].cornerstoneSpawner) {
							allowStonesSpawnEverywhere = false;
						}
					} else {
						cells[i, j].cornerstoneSpawner = false;
					}
				}
			}
			// The second pass runs only when haveModifiedFallDirection is false, which
			// UpdateFallSources sets when every cell falls Down.
			if (!haveModifiedFallDirection) {
				// topmost spawner may also spawn stones if there is a path for them to reach target
				for (int i = 0; i < width; i++) {
					if (!IsValidCell(i, topSpawnRow)) {
						continue;
					}
					if (!IsSpawner(i, topSpawnRow)) {
						continue;
					}
					var item = cells[i, topSpawnRow];
					if (item.cornerstoneSpawner) {
						continue;
					}
					// A top-row spawner without a cornerstone item becomes a cornerstone spawner
					// only if HasPathDownToCornerstoneTarget finds a route.
					item.cornerstoneSpawner = HasPathDownToCornerstoneTarget(i, topSpawnRow);
					if (item.cornerstoneSpawner) {
						allowStonesSpawnEverywhere = false;
					}
				}
			}
		}

		/// <summary>
		/// Returns the smallest turnsLeft among items with a positive turnLimit, or -1 when there
		/// are none. Ice bombs count only when countIceBombs is set. For example, items with 5 and
		/// 3 turns left give 3.
		/// </summary>
		public int GetTurnsLeft(bool countIceBombs)
		{
			int result = -1;
			for (int i = 0; i < width; i++) {
				for (int j = 0; j < height; j++) {
					var c = cells[i, j];
					if (c == null || c.Item == null || c.Item.turnLimit <= 0) {
						continue;
					}
					if (!countIceBombs && c.Item.iceBomb) {
						continue;
					}
					if (result < 0 || c.Item.turnsLeft < result) {
						result = c.Item.turnsLeft;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Desert may only cover an idle, unlocked cell that holds an item and has no blocker or
		/// tornado mark.
		/// </summary>
		private bool CanSpreadDesertTo(int x, int y)
		{
			return IsValidCell(x, y) && cells[x, y].blocked == CellBlocker.None && cells[x, y].blockedByTornado == 0 &&
				cells[x, y].Item != null && cells[x, y].state == CellState.None && !cells[x, y].isLockedByLongboard;
		}

		/// <summary>
		/// Lazily yields eligible cells that have at least one orthogonal Desert neighbour with no
		/// wall on that side. Since evaluation is lazy, cells changed during enumeration affect the
		/// cells visited later.
		/// </summary>
		protected IEnumerable<Cell> DesertCandidates()
		{
			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {
					if (!CanSpreadDesertTo(x, y)) {
						continue;
					}
					if (
						IsValidCell(x - 1, y) && cells[x - 1, y].blocked == CellBlocker.Desert && !IsWallOnLeft(x, y) ||
						(IsValidCell(x + 1, y) && cells[x + 1, y].blocked == CellBlocker.Desert && !IsWallOnRight(x, y) ||
							(IsValidCell(x, y - 1) && cells[x, y - 1].blocked == CellBlocker.Desert && !IsWallAbove(x, y) ||
								IsValidCell(x, y + 1) && cells[x, y + 1].blocked == CellBlocker.Desert && !IsWallBelow(x, y)
						))
					) {
						yield return cells[x, y];
					}
				}
			}
		}

		/// <summary>
		/// Same test as DesertCandidates, but a neighbour qualifies by its flag, so only the region
		/// marked by MarkDesert can spread.
		/// </summary>
		protected IEnumerable<Cell> FlaggedDesertCandidates()
		{
			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {
					if (!CanSpreadDesertTo(x, y)) {
						continue;
					}
					if (
						IsValidCell(x - 1, y) && cells[x - 1, y].flag && !IsWallOnLeft(x, y) ||
						(IsValidCell(x + 1, y) && cells[x + 1, y].flag && !IsWallOnRight(x, y) ||
							(IsValidCell(x, y - 1) && cells[x, y - 1].flag && !IsWallAbove(x, y) ||
								IsValidCell(x, y + 1) && cells[x, y + 1].flag && !IsWallBelow(x, y)
						))
					) {
						yield return cells[x, y];
					}
				}
			}
		}

		/// <summary>
		/// Sand needs an idle, unlocked cell without a blocker, tornado mark, armour or existing
		/// sand.
		/// </summary>
		private bool CanSpreadSandTo(int x, int y)
		{
			return IsValidCell(x, y) && cells[x, y].blocked == CellBlocker.None && cells[x, y].blockedByTornado == 0 &&
				cells[x, y].state == CellState.None && cells[x, y].armour == 0 && !cells[x, y].sand && !cells[x, y].isLockedByLongboard;
		}

		protected IEnumerable<Cell> SandCandidates()
		{
			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {
					if (CanSpreadSandTo(x, y) && GetSandSpreadDirection(x, y) != Direction.Undefined) {
						yield return cells[x, y];
					}
				}
			}
		}

		/// <summary>
		/// Returns the first of Left, Right, Up, Down whose neighbour has sand and no wall between;
		/// the direction names the side the sand comes from. Undefined means no source.
		/// </summary>
		protected Direction GetSandSpreadDirection(int x, int y)
		{
			if (IsValidCell(x - 1, y) && cells[x - 1, y].sand && !IsWallOnLeft(x, y)) {
				return Direction.Left;
			}
			if (IsValidCell(x + 1, y) && cells[x + 1, y].sand && !IsWallOnRight(x, y)) {
				return Direction.Right;
			}
			if (IsValidCell(x, y - 1) && cells[x, y - 1].sand && !IsWallAbove(x, y)) {
				return Direction.Up;
			}
			if (IsValidCell(x, y + 1) && cells[x, y + 1].sand && !IsWallBelow(x, y)) {
				return Direction.Down;
			}
			return Direction.Undefined;
		}

		/// <summary>
		/// Skips cells already hit by a tornado, deep desert, locks, match-around cells and cells
		/// locked by the longboard. The rest qualify when empty, or when idle and holding an
		/// unmodified marble or trash. With clear set they must also have no blocker, armour or
		/// sand.
		/// </summary>
		protected IEnumerable<IntVector2> TornadoCandidates(bool clear)
		{
			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {
					if (!IsValidCell(x, y)) {
						continue;
					}
					var cell = cells[x, y];
					if (
						cell.blockedByTornado != 0 || cell.blocked == CellBlocker.DeepDesert || cell.blocked == CellBlocker.Lock ||
						cell.IsMatchAround || cell.isLockedByLongboard
					) {
						continue;
					}
					// Negative item kinds are excluded unless they are trash.
					if (cell.Item == null || cell.Item != null && cell.state == CellState.None &&
							((int)cell.Item.kind >= 0 || cell.Item.IsTrash) && cell.Item.modifier == ModType.None) {
						if (!clear || (
								clear && cell.blocked == CellBlocker.None && cell.armour == 0 && !cell.sand
						)) {
							yield return new IntVector2(x, y);
						}
					}
				}
			}
		}

		/// <summary>
		/// Yields positions of idle cells holding an unmodified item with a non-negative kind, in
		/// column-major order.
		/// </summary>
		public IEnumerable<IntVector2> NormalMarbles()
		{
			for (var x = 0; x < width; ++x) {
				for (var y = 0; y < height; ++y) {
					if (cells[x, y] == null) {
						continue;
					}
					Cell cell = cells[x, y];
					if (cell.Item != null && cell.state == CellState.None && (int)cell.Item.kind >= 0 && cell.Item.modifier == ModType.None) {
						yield return new IntVector2(x, y);
					}
				}
			}
		}

		public delegate bool CellChecker(Cell cell);
		public delegate bool CellPositionChecker(IntVector2 pos);

		/// <summary>
		/// Walks columns left to right and rows top to bottom, skips holes, and yields each cell
		/// the predicate accepts.
		/// </summary>
		public IEnumerable<Cell> SpecificCells(CellChecker checkFunc)
		{
			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {
					if (cells[x, y] == null) {
						continue;
					}
					var cell = cells[x, y];
					if (checkFunc.Invoke(cell)) {
						yield return cell;
					}
				}
			}
		}

		public IEnumerable<IntVector2> SpecificCellPositions(CellPositionChecker checkFunc)
		{
			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {
					if (cells[x, y] == null) {
						continue;
					}
					var pos = new IntVector2(x, y);
					if (checkFunc.Invoke(pos)) {
						yield return pos;
					}
				}
			}
		}

		public IEnumerable<IntVector2> ValidCellPositions()
		{
			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {
					if (cells[x, y] == null) {
						continue;
					}
					var pos = new IntVector2(x, y);
					yield return pos;
				}
			}
		}

		/// <summary>
		/// Picks a uniformly random tornado target by counting candidates, drawing an index from
		/// Toolbox.LogicRng, and walking the candidates again to that index. The board must not
		/// change between the two walks. Returns InvalidCell when there is no candidate.
		/// </summary>
		public IntVector2 GetPosForTornado(bool clear)
		{
			int count = 0;
			foreach (var cell in TornadoCandidates(clear)) {
				count++;
			}
			if (count > 0) {
				int target = Mathf.RandomInt(Toolbox.LogicRng, count);
				foreach (var cell in TornadoCandidates(clear)) {
					if (target == 0) {
						return cell;
					}
					target--;
				}
			}
			return InvalidCell;
		}

		/// <summary>
		/// Draws a ring of `slices` wedges from circleTexture. Each wedge covers 80% of its
		/// 360/slices sector, with the gap split so the first wedge starts half a gap after
		/// straight up. The first fullColoredSlices wedges use the frame opacity, the next uses
		/// 0.33, and each later one is 0.05 fainter, down to 0.1. For example, 5 slices with 2 left
		/// give opacities f, f, 0.33, 0.28, 0.23.
		/// </summary>
		private void DrawFan(Vector2 center, float radius, Color4 color, int slices, int fullColoredSlices)
		{
			var rotateVector = new Vector2(0f, -1f);
			var uv0 = new Vector2(0.5f, 0.5f);
			var angle = Mathf.Pi * 2.0f / slices;
			const float koeff = 0.2f;
			// For 4 slices: angle is π/2, so the gap is about 0.314 rad and each wedge about 1.257
			// rad, and the first wedge spans roughly 0.157 to 1.414 rad.
			var fanStartAngleOffset = angle * koeff;
			var fanMagnitude = angle * (1 - koeff);

			var rotated = fanStartAngleOffset / 2;
			var alpha = (float)color.A / 255f;
			var opacity = frame.Opacity;

			fanVertices[0].Pos = center;
			fanVertices[0].Color = color;
			fanVertices[0].UV1 = uv0;

			var texture = circleTexture;

			for (int i = 0; i < slices; i++) {
				const float edgeKoeff = 0.05f;
				float angle1 = rotated + fanMagnitude;
				var point1 = Vector2.RotateRad(rotateVector, rotated);
				var point2 = Vector2.RotateRad(rotateVector, angle1);
				if (fullColoredSlices == 0) {
					opacity = 0.33f;
				} else if (fullColoredSlices < 0) {
					opacity = Mathf.Max(opacity - edgeKoeff, 0.1f);
				}
				// Each slice's alpha is the original color alpha times that slice's opacity,
				// clamped to a byte.
				color.A = (byte)NumericExtensions.Clamp((int)(alpha * opacity * 255), 0, 255);
				fanVertices[1].Pos = center + point1 * radius;
				fanVertices[1].Color = color;
				// UVs map the unit direction onto the circle texture: center (0.5, 0.5) plus half
				// the direction vector.
				fanVertices[1].UV1 = uv0 + uv0 * point1;

				fanVertices[2].Pos = center + point2 * radius;
				fanVertices[2].Color = color;
				fanVertices[2].UV1 = uv0 + uv0 * point2;

				fanVertices[0].Color = color;

				RendererWrapper.Current.DrawTriangleFan(texture, fanVertices, 3);
				rotated += angle;
				fullColoredSlices--;
			}
		}

		/// <summary>
		/// Draws black text in the default font, 10 px left of and 16 px above pos.
		/// </summary>
		protected void RenderInfoString(Vector2 pos, float height, string text)
		{
			const float border = 10;
			const float yOffset = 16;
			var font = FontPool.Instance[null];
			RendererWrapper.Current.DrawTextLine(font, pos - new Vector2(border, yOffset), text, height, Color4.Black, 0);
		}

		/// <summary>
		/// The cell flag is shared scratch for MarkDesert, FlaggedDesertCandidates and
		/// CalculateCellFallOrder, so each of them starts from this reset.
		/// </summary>
		protected void ResetFlags()
		{
			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {
					if (cells[x, y] != null) {
						cells[x, y].flag = false;
					}
				}
			}
		}

		/// <summary>
		/// Flood-fills flags from one cell through orthogonally connected Desert and DeepDesert
		/// cells, ignoring walls. The start cell is flagged whatever its type. The fill sweeps the
		/// whole grid repeatedly until a sweep flags nothing new.
		/// </summary>
		protected void MarkDesert(IntVector2 from)
		{
			ResetFlags();
			if (IsValidCell(from)) {
				GetCell(from).flag = true;
				while (MarkDesertHelper()) { ; }
			}
		}

		bool MarkDesertHelper()
		{
			bool result = false;
			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {
					// A cell joins when it is an unflagged desert of either kind touching any
					// flagged orthogonal neighbour.
					if (cells[x, y] != null && !cells[x, y].flag && (cells[x, y].blocked == CellBlocker.Desert || cells[x, y].blocked == CellBlocker.DeepDesert) &&
							(
								(IsValidCell(x - 1, y) && cells[x - 1, y].flag) ||
								(IsValidCell(x + 1, y) && cells[x + 1, y].flag) ||
								(IsValidCell(x, y - 1) && cells[x, y - 1].flag) ||
								(IsValidCell(x, y + 1) && cells[x, y + 1].flag)
							)
					) {
						cells[x, y].flag = true;
						result = true;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Switches an item to a widget cloned from sourceWidgetName playing `animation`. A widget
		/// cloned from a different template is dropped first, and in frame-skip mode nothing more
		/// happens. A new clone is retextured and colorized for the item's kind and has unused
		/// sub-groups removed. A reused widget instead blends its current pose into the new
		/// animation. The widget always ends up on `layer`.
		/// </summary>
		protected virtual void AnimateItem(Item item, string sourceWidgetName, string animation,
			BoardLayer layer = BoardLayer.AnimatedItems)
		{
			if (item.widget != null && item.widget.Id != sourceWidgetName) {
				item.widget.Unlink();
				item.widget = null;
				item.FallAnimationAdjusters = null;
			}
			if (Bot.FrameSkipMode) {
				return;
			}
			if (item.widget == null) {
				item.widget = BoardAnimsFrame.FindNode(sourceWidgetName).Clone() as Widget;
				// Templates without a marker for the requested animation fall back to the
				// "MarbleDefault" scene node.
				if (item.widget.Markers.TryFind(animation) == null) {
					item.widget = BoardAnimsFrame.FindNode("MarbleDefault").Clone() as Widget;
				}
				item.widget.Position = item.position;
				widgets.AddNode(item.widget);
				if (item.IsMarble) {
					if (item.modifier == ModType.MysteryBag) {
						// Mystery bags use the bag texture at the item's kind index; plain marbles
						// use the shadowed marble texture.
						TexturizeMarble(item.widget, mysteryBagTextures[(int)item.kind - (int)ItemKind.Start]);
					} else {
						TexturizeMarble(item.widget, GetMarbleTexture(item.kind, MarbleTextureType.ItemWithShadow));
					}
					Colorize(item.widget, item.kind);
					if (item.cell != null) {
						SetChainBlockerVisibility(item.widget, item.cell.blocked == CellBlocker.Chain, item.cell.blocked == CellBlocker.DoubleChain);
					}
				} else if (item.kind == ItemKind.ItemTrash1Kind) {
					TexturizeMarble(item.widget, trashTextures[0]);
				} else if (item.kind == ItemKind.ItemTrash2Kind) {
					TexturizeMarble(item.widget, trashTextures[1]);
				} else if (item.kind == ItemKind.ItemTrash3Kind) {
					TexturizeMarble(item.widget, trashTextures[2]);
				} else if (item.kind == ItemKind.ItemTrash4Kind) {
					TexturizeMarble(item.widget, trashTextures[3]);
				} else if (item.kind == ItemKind.ItemBlockerBombKind) {
					TexturizeMarble(item.widget, null);
				}
				// The time-bonus group is removed unless the item carries a time bonus. Otherwise,
				// on boards with modified fall directions, it gets a fall adjuster; a missing node
				// is ignored there.
				var timeBonus = item.widget.TryFindNode("TimeBonus");
				if (timeBonus != null && !item.timeBonus) {
					timeBonus.Unlink();
				} else if (haveModifiedFallDirection) {
					AdjustFallAnimation(item, timeBonus);
				}
				var montpensierGroup = item.widget.TryFindNode("MontpensierGroup");
				if (montpensierGroup != null && !item.montpensier) {
					montpensierGroup.Unlink();
				}
				if (haveModifiedFallDirection) {
					AdjustFallAnimation(item,
						item.widget.Nodes.TryFind("MarbleGroup"));
					AdjustFallAnimation(item,
						item.widget.Nodes.TryFind("Marble"));
				}
			} else if (haveModifiedFallDirection) {
				// Relies on the adjuster registered for "MarbleGroup" when this widget was created
				// on a board with modified fall directions.
				item.FallAnimationAdjusters["MarbleGroup"].BlendInto(animation);
			} else if (sourceWidgetName.StartsWith("Marble")) {
				var marbleGroup = item.widget.TryFindNode("MarbleGroup");
				// Only a MarbleGroup that is a direct child is blended, since BlendInto reads
				// markers from the node's parent.
				if (marbleGroup != null && marbleGroup.Parent == item.widget) {
					BlendInto(marbleGroup, animation);
				}
			}
			item.widget.Layer = (int)layer;
			item.widget.RunAnimation(animation);
			// Match animations get a random speed from 0.85 to 1 so neighbouring matches do not
			// play in lockstep; every other animation resets to speed 1.
			if (animation.StartsWith("Match")) {
				item.widget.AnimationSpeed = Mathf.RandomFloat(0.85f, 1f);
			} else {
				item.widget.AnimationSpeed = 1f;
			}
		}

		/// <summary>
		/// Overwrites the Position and Scale keyframes at the start frame of the target animation
		/// with the node's current (or given) values, then resets the animator caches. The
		/// animation therefore starts from where the node is instead of jumping. It returns
		/// silently when the parent has no such marker or either animator has no key at exactly
		/// that frame.
		/// </summary>
		public static void BlendInto(Node node, string animation, Vector2? position = null, Vector2? scale = null)
		{
			var marker = node.Parent.Markers.TryFind(animation);
			if (marker == null) {
				return;
			}
			var posAnimator = (node.Animators["Position"] as Lime.Animator<Vector2>);
			var scaleAnimator = (node.Animators["Scale"] as Lime.Animator<Vector2>);
			var posKeyframe = posAnimator.Keys.FirstOrDefault(k => k.Frame == marker.Frame);
			var scaleKeyframe = scaleAnimator.Keys.FirstOrDefault(k => k.Frame == marker.Frame);
			if (posKeyframe == null || scaleKeyframe == null) {
				return;
			}
			posKeyframe.Value = position ?? node.AsWidget.Position;
			scaleKeyframe.Value = scale ?? node.AsWidget.Scale;
			posAnimator.ResetCache();
			scaleAnimator.ResetCache();
		}

		/// <summary>
		/// Ignores null and non-widget nodes. The created adjuster is not kept here.
		/// </summary>
		protected static void AdjustFallAnimation(Item item, Node node)
		{
			var widget = node?.AsWidget;
			if (widget == null) {
				return;
			}
			new FallAnimationAdjuster(item, node);
		}

		/// <summary>
		/// Tints the four glow widgets around a flash bonus toward the color of the marble in the
		/// adjacent cell on each side, or white when there is none. The color moves in float RGB
		/// space at 10 units per second.
		/// </summary>
		private class FlashBonusGlowEffect
		{
			private Item item;
			private Part[] parts;
			private Board board;

			public FlashBonusGlowEffect(Item item, Widget root, Board board)
			{
				this.item = item;
				this.board = board;
				parts = new Part[4];
				parts[0].Direction = IntVector2.Left;
				parts[0].Widget = root["GlowLeft"];
				parts[1].Direction = IntVector2.Up;
				parts[1].Widget = root["GlowTop"];
				parts[2].Direction = IntVector2.Right;
				parts[2].Widget = root["GlowRight"];
				parts[3].Direction = IntVector2.Down;
				parts[3].Widget = root["GlowBottom"];
				UpdateColors(0, true);
			}

			public void Update(float delta)
			{
				UpdateColors(delta, false);
			}

			/// <summary>
			/// With immediate set, colors jump to their targets. Otherwise each part moves along a
			/// straight line at delta * 10 and snaps once within one step. For example, at delta
			/// 0.02 white reaches pure red (distance √2) in about 8 frames. The widget's own alpha
			/// is preserved.
			/// </summary>
			private void UpdateColors(float delta, bool immediate)
			{
				if (item.cell == null) {
					return;
				}

				IntVector2 pos = item.cell.Position;
				for (int i = 0; i < parts.Length; i++) {
					Vector3 target = Vector3.One;
					IntVector2 adjacent = pos + parts[i].Direction;
					if (board.IsValidCell(adjacent)) {
						Cell cell = board.GetCell(adjacent);
						if (cell.Item != null && cell.Item.IsMarble) {
							target = (Vector3)board.GetMarbleColor(cell.Item.kind).ToVector4();
						}
					}
					if (immediate) {
						parts[i].Color = target;
					} else {
						float speed = delta * 10;
						Vector3 direction = target - parts[i].Color;
						if (speed.Sqr() > direction.SqrLength) {
							parts[i].Color = target;
						} else {
							parts[i].Color += direction.Normalized * speed;
						}
					}

					byte alpha = parts[i].Widget.Color.A;
					Color4 color = Color4.FromFloats(parts[i].Color.X, parts[i].Color.Y, parts[i].Color.Z, 1);
					color.A = alpha;
					parts[i].Widget.Color = color;
				}
			}

			/// <summary>
			/// Stored in an array of structs, so parts[i].Color assignments update the array
			/// element in place.
			/// </summary>
			struct Part
			{
				public Widget Widget;
				public Vector3 Color;
				public IntVector2 Direction;
			}
		}

		/// <summary>
		/// Unlinks at once and clears the fall adjusters as well, since they belong to the
		/// discarded widget.
		/// </summary>
		protected void UnAnimateItem(Item item)
		{
			if (item?.widget != null) {
				item.widget.Unlink();
				item.widget = null;
				item.FallAnimationAdjusters = null;
			}
		}

		/// <summary>
		/// Running animations are allowed to finish before the widget unlinks itself, but the item
		/// forgets it at once so a new widget can be created.
		/// </summary>
		protected void UnAnimateItemSoft(Item item)
		{
			if (item.widget != null) {
				if (item.widget.IsStopped) {
					item.widget.Unlink();
				} else {
					var w = item.widget;
					w.AnimationStopped += () => w.Unlink();
				}
				item.widget = null;
				item.FallAnimationAdjusters = null;
			}
		}

		/// <summary>
		/// Bounding box of valid cells. It returns false when there are none, in which case mins
		/// stays at int.MaxValue and maxs at int.MinValue.
		/// </summary>
		public bool CalcBoardMaxMins(out IntVector2 mins, out IntVector2 maxs)
		{
			mins = new IntVector2(int.MaxValue);
			maxs = new IntVector2(int.MinValue);
			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {
					if (IsValidCell(x, y)) {
						mins.X = Math.Min(mins.X, x);
						mins.Y = Math.Min(mins.Y, y);
						maxs.X = Math.Max(maxs.X, x);
						maxs.Y = Math.Max(maxs.Y, y);
					}
				}
			}
			return maxs.X >= mins.X && maxs.Y >= mins.Y;
		}

		/// <summary>
		/// On longboards (except in the editor) the scan is limited to the given active area's rows
		/// or columns and results are relative to the area's first index. For example, in a
		/// horizontal area from column 9, column 10 reports x = 1. Here any non-null cell counts.
		/// </summary>
		public bool CalcBoardMaxMinsForLongboard(out IntVector2 mins, out IntVector2 maxs, int longBoardArea)
		{
			mins = new IntVector2(int.MaxValue, int.MaxValue);
			maxs = new IntVector2(int.MinValue, int.MinValue);
			int left = 0;
			int right = width - 1;
			int top = 0;
			int bottom = height - 1;
			if (IsLongboard && !(this is EditorBoard)) {
				var activeArea = LongboardActiveAreas[longBoardArea];
				if (activeArea.Direction == LongboardDirection.Vertical) {
					top = activeArea.First;
					bottom = activeArea.Last;
				} else {
					left = activeArea.First;
					right = activeArea.Last;
				}
			}
			for (int x = left; x <= right; x++) {
				for (int y = top; y <= bottom; y++) {
					if (cells[x, y] != null) {
						mins.X = Math.Min(mins.X, x - left);
						mins.Y = Math.Min(mins.Y, y - top);
						maxs.X = Math.Max(maxs.X, x - left);
						maxs.Y = Math.Max(maxs.Y, y - top);
					}
				}
			}
			return maxs.X >= mins.X && maxs.Y >= mins.Y;
		}

		/// <summary>
		/// Pixel offset that moves the occupied area's center onto the center of a reference 9 by
		/// 11 board of 85 px cells, (382.5, 467.5). Smaller cells also lift the area by rows * (1 -
		/// scale) * 85 / 2. For example, with CellSize 85, mins (0,0) and maxs (6,8), the area
		/// center is (297.5, 382.5) and the offset (85, 85). Returns zero for an empty area.
		/// </summary>
		public Vector2 CalcOffset(int longBoardArea = 0)
		{
			if (CalcBoardMaxMinsForLongboard(out IntVector2 mins, out IntVector2 maxs, longBoardArea)) {
				const float referenceCellSize = 85f;
				var boardCenter = new Vector2(9, 11) * referenceCellSize / 2f;
				var areaCenter = (Vector2)(mins + maxs + IntVector2.One) * CellSize / 2f;
				float cellScale = CellSize.Y / referenceCellSize;
				areaCenter.Y -= (maxs.Y - mins.Y + 1) * (1f - cellScale) * referenceCellSize * 0.5f;
				return boardCenter - areaCenter;
			}
			return Vector2.Zero;
		}

		/// <summary>
		/// Recursively gives every node whose id starts with "Colorize" the palette color of
		/// `kind`, keeping each node's alpha; frac below 1 blends toward it. Kinds outside the
		/// palette skip the whole subtree, because the range check sits above the recursion.
		/// </summary>
		public void Colorize(Node n, ItemKind kind, float frac = 1f)
		{
			int kindIndex = (int)kind - (int)ItemKind.Start;
			if (kindIndex >= 0 && kindIndex < palette.Length) {
				if (n.Id.StartsWith("Colorize")) {
					var widget = n.AsWidget;
					if (widget != null) {
						var color = palette[kindIndex];
						color.A = widget.Color.A;
						if (frac < 1f) {
							widget.Color = Color4.Lerp(frac, widget.Color, color);
						} else {
							widget.Color = color;
						}
					}
				}
				foreach (var child in n.Nodes) {
					Colorize(child, kind, frac);
				}
			}
		}

		/// <summary>
		/// Palette color for a kind index, or white for kinds outside the palette.
		/// </summary>
		public Color4 GetMarbleColor(ItemKind kind)
		{
			int kindIndex = (int)kind - (int)ItemKind.Start;
			if (kindIndex >= 0 && kindIndex < palette.Length) {
				return palette[kindIndex];
			}
			return Color4.White;
		}

		/// <summary>
		/// Recursively retextures every descendant Image with the given id; n itself is not tested.
		/// The image is resized to the texture's image size while its center stays in place. A null
		/// texture hides the image instead.
		/// </summary>
		public static void TexturizeMarble(Node n, ITexture tex, string texturizeId = "Marble")
		{
			foreach (var obj in n.Nodes) {
				if (obj.Id == texturizeId) {
					var i = obj as Image;
					if (i != null) {
						i.Texture = tex;
						if (i.Texture != null) {
							var leftTop = i.Position + (Vector2.Half - i.Pivot) * i.Size;
							i.Size = tex.ImageSize;
							// Recomputes the pivot so the old center stays put. For example,
							// Position (0,0), Pivot (0,0), Size 100 has its center at 50; at the
							// new size 50 the pivot becomes -0.5, which puts the center back at
							// 50.
							i.Pivot = Vector2.Half - (leftTop - i.Position) / i.Size;
						} else {
							i.Visible = false;
						}
					}
				}
				TexturizeMarble(obj, tex, texturizeId);
			}
		}

		/// <summary>
		/// Recursively sets the visibility of "ChainBlocker" and "ChainBlockerLv2" widgets anywhere
		/// below n.
		/// </summary>
		public static void SetChainBlockerVisibility(Node n, bool singleChain, bool doubleChain)
		{
			foreach (var obj in n.Nodes) {
				var w = obj as Widget;
				if (w == null) {
					continue;
				}
				if (w.Id == "ChainBlocker") {
					w.Visible = singleChain;
				}
				if (w.Id == "ChainBlockerLv2") {
					w.Visible = doubleChain;
				}
				SetChainBlockerVisibility(w, singleChain, doubleChain);
			}
		}

		/// <summary>
		/// Gives each cornerstone without a CustomDropId an id from the city and template id.
		/// Templates with several nodes also add an animation id, cycling by the cornerstone's
		/// position in the list. For example, with 3 nodes and 5 cornerstones they get nodes 0, 1,
		/// 2, 0, 1. Templates with no nodes assign nothing.
		/// </summary>
		public void ReplaceCornerstoneTexture(City city, string id)
		{
			var template = dropTemplates.GetCornerstoneTemplateScene(city, id);
			var cornerstones = EnumerateItems().Where(i => i.kind == ItemKind.ItemCornerstoneKind).ToList();
			for (var i = 0; i < cornerstones.Count; i++) {
				var cornerstone = cornerstones[i];
				if (cornerstone.kind != ItemKind.ItemCornerstoneKind || cornerstone.CustomDropId != null) {
					continue;
				}
				if (template.Nodes.Count == 1) {
					cornerstone.CustomDropId = Item.EncodeCustomDropId(city, id);
				} else if (template.Nodes.Count > 1) {
					// i counts every listed cornerstone, including ones skipped because they
					// already have an id, so the cycle does not restart after skips.
					var animationId = template.Nodes[i % template.Nodes.Count].Id;
					cornerstone.CustomDropId = Item.EncodeCustomDropId(city, id, animationId);
				}
			}
		}

		/// <summary>
		/// The first cornerstone for the goal whose id decodes yields a new texture from the city
		/// prefix and cornerstone id. Otherwise the default cornerstone texture is returned.
		/// </summary>
		public ITexture GetCornerstoneTexture(int goalId)
		{
			foreach (var item in EnumerateItems()) {
				if (item.kind != ItemKind.ItemCornerstoneKind || item.CustomDropId == null || item.GoalId != goalId) {
					continue;
				}
				if (
					Item.DecodeCustomDropId(item.CustomDropId, out var city, out var cornerstone, out var _)
				) {
					return new SerializableTexture(city.GetCornerstonePrefix() + cornerstone);
				}
			}
			return cornerstoneTexture;
		}

		/// <summary>
		/// Returns null for kinds below ItemKind.Start. Callers must keep the kind index below
		/// NumMarbles and pass a valid texture type.
		/// </summary>
		public ITexture GetMarbleTexture(ItemKind kind, MarbleTextureType type)
		{
			if ((int)kind >= (int)ItemKind.Start)
				return marbleTextures[(int)type, (int)kind - (int)ItemKind.Start];
			return null;
		}

		/// <summary>
		/// Snaps ice widgets back to exact cell centers, dropping any shake offset, then lets the
		/// desert renderer and match-arounds reposition too.
		/// </summary>
		public void UpdateCellGraphicsPositions()
		{
			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {
					var cell = cells[x, y];
					if (cell != null && cell.iceVisual != null) {
						cell.iceVisual.Position = CellCenter(x, y);
					}
				}
			}
			desertRenderer.UpdateCellPositions();
			foreach (var matchAround in MatchArounds) {
				matchAround.UpdateVisualPosition(this);
			}
		}

		public void SwapItems(Cell c1, Cell c2)
		{
			Item c1Item = c1.Item;
			c1.Item = c2.Item;
			c2.Item = c1Item;
		}

		public void SwapItems(IntVector2 c1, IntVector2 c2) {
			SwapItems(GetCell(c1), GetCell(c2));
		}

		public int CalcNumberOfItems()
		{
			var iteratedItemCount = 0;
			for (var x = 0; x < width; ++x) {
				for (var y = 0; y < height; ++y) {
					if (cells[x, y] != null && cells[x, y].Item != null) {
						++iteratedItemCount;
					}
				}
			}
			return iteratedItemCount;
		}

		public BaffleWallsBoard BaffleWalls => baffleWallsBoard;

		/// <summary>
		/// Marble kinds up to ItemMarbleRed map to "MarbleNN" by index (index 3 gives "Marble03"),
		/// trash of any level uses "Marble03", and everything else uses "MarbleDefault".
		/// </summary>
		protected static string GetMarbleAnimationWidget(ItemKind kind)
		{
			if (kind >= ItemKind.Start && kind <= ItemKind.ItemMarbleRed) {
				return string.Format("Marble{0:00}", (int)kind - (int)ItemKind.Start);
			} else if (Item.GetTrashLevel(kind) > 0) {
				return "Marble03";
			}
			return "MarbleDefault";
		}

		/// <summary>
		/// Returns the first match-around containing the cell, or null.
		/// </summary>
		public MatchAround GetMatchAround(int x, int y)
		{
			foreach (var matchAround in MatchArounds) {
				if (matchAround.Contains(x, y)) {
					return matchAround;
				}
			}
			return null;
		}

		/// <summary>
		/// Pixel size of the occupied area plus 0.3 cell on every side; for example, 7 by 9 cells
		/// give (7.6, 9.6) * CellSize. Longboards take the largest width and height over all active
		/// areas. The full grid is the fallback.
		/// </summary>
		public Vector2 CalcActualSize()
		{
			if (IsLongboard) {
				Vector2 maxDimSizeToRet = Vector2.Zero;
				for (int longBoardZone = 0; longBoardZone < LongboardActiveAreas.Count; longBoardZone++) {
					if (CalcBoardMaxMinsForLongboard(out IntVector2 minsZero, out IntVector2 maxsZero, longBoardZone)) {
						var zoneSize = (Vector2)(maxsZero - minsZero + IntVector2.One) + Vector2.One * fieldBorderSizeFactor * 2;
						maxDimSizeToRet = new Vector2(NumericExtensions.Max(maxDimSizeToRet.X, zoneSize.X), NumericExtensions.Max(maxDimSizeToRet.Y, zoneSize.Y));
					}
				}
				if (maxDimSizeToRet.SqrLength > 0) {
					return maxDimSizeToRet * CellSize;
				}
			} else if (CalcBoardMaxMins(out IntVector2 mins, out IntVector2 maxs)) {
				return ((Vector2)(maxs - mins + IntVector2.One) + Vector2.One * fieldBorderSizeFactor * 2) * CellSize;
			}
			return new Vector2(width, height) * CellSize;
		}

		/// <summary>
		/// Pixel corner of the occupied area, 0.3 cell up and left of the first valid cell.
		/// </summary>
		public Vector2 CalcActualLeftTop()
		{
			if (CalcBoardMaxMins(out IntVector2 mins, out _)) {
				return ((Vector2)mins - Vector2.One * fieldBorderSizeFactor) * CellSize;
			}
			return Vector2.Zero;
		}

		/// <summary>
		/// Advances to the next active area unless already on the last. It restarts the transition
		/// factor at 0, locks every cell outside the new area's rows (vertical) or columns
		/// (horizontal), and hides teleport visuals of locked cells.
		/// </summary>
		public virtual void StartNextLongboardArea()
		{
			if (CurrentLongboardAreaIndex < LongboardActiveAreas.Count - 1) {
				CurrentLongboardAreaIndex++;
				LongboardTransitionFactor = 0;
				var activeArea = LongboardActiveAreas[CurrentLongboardAreaIndex];
				for (var x = 0; x < width; ++x) {
					for (var y = 0; y < height; ++y) {
						if (cells[x, y] != null) {
							// Despite the name, isLocked is true for cells inside the new area,
							// which therefore end up unlocked.
							bool isLocked = (activeArea.Direction == LongboardDirection.Vertical && y >= activeArea.First && y <= activeArea.Last) ||
											(activeArea.Direction == LongboardDirection.Horizontal && x >= activeArea.First && x <= activeArea.Last);
							cells[x, y].isLockedByLongboard = !isLocked;
							if (cells[x, y].teleportVisual != null) {
								cells[x, y].teleportVisual.Visible = !cells[x, y].isLockedByLongboard;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// True only for kinds that have a mystery bag texture, which here are kind indices 3 to
		/// 10.
		/// </summary>
		protected bool CanMakeMysteryBoxFrom(ItemKind kind)
		{
			int kindIndex = (int)kind - (int)ItemKind.Start;
			return kindIndex >= 0 && kindIndex < mysteryBagTextures.Length && mysteryBagTextures[kindIndex] != null;
		}

		/// <summary>
		/// Registers a collected-egg frame for manual drawing in RenderGalantine and turns on
		/// scissor clipping for it. Requires a Frame with a "SwitchLayer" marker.
		/// </summary>
		protected void AddEggCollectedAnimation(Widget anim)
		{
			if (anim != null) {
				eggCollectedAnims.Add(anim);
				var switchMarker = anim.Markers["SwitchLayer"];
				// Delegate.Combine keeps any action already on the marker. When the marker fires,
				// the frame leaves the manual draw list and stops clipping.
				switchMarker.CustomAction = (Action)Delegate.Combine(switchMarker.CustomAction, new Action(() => {
					eggCollectedAnims.Remove(anim);
					(anim as Frame).ClipChildren = ClipMethod.None;
				}));
				(anim as Frame).ClipChildren = ClipMethod.ScissorTest;
			}
		}

		/// <summary>
		/// Maps the unit square onto the Montpensier image's rectangle in its Marble frame's space:
		/// scale by the image size, then convert into the frame's space. Identity when the frame or
		/// image is missing.
		/// </summary>
		private Matrix32 CalcMontpensierTransform(int kind)
		{
			var marble = BoardAnimsFrame.TryFind<Widget>($"Marble{kind:00}");
			if (marble != null) {
				var mon = marble.TryFind<Image>("Montpensier");
				if (mon != null) {
					return Matrix32.Scaling(mon.Size) * mon.CalcTransitionToSpaceOf(marble);
				}
			}
			return Matrix32.Identity;
		}

		/// <summary>
		/// Rectangle of cells the render passes loop over. Several passes widen it by one cell to
		/// draw borders and corners.
		/// </summary>
		public virtual IntRectangle GetDrawingArea()
		{
			return new IntRectangle(0, 0, width, height);
		}

		/// <summary>
		/// Lazy breadth-first search from startPos along the prime directions, yielding the start
		/// and then every reachable cell that passes checkFunc. A cell that fails is still marked
		/// visited, so each cell is tested at most once. Yields nothing when the start is invalid
		/// or fails.
		/// </summary>
		protected IEnumerable<IntVector2> ConnectedCellsPositions(IntVector2 startPos, CellPositionChecker checkFunc)
		{
			if (IsValidCell(startPos) && checkFunc.Invoke(startPos)) {
				yield return startPos;
				var flags = new bool[width, height];
				var frontier = new HashSet<IntVector2>();
				frontier.Add(startPos);
				flags[startPos.X, startPos.Y] = true;
				while (frontier.Count > 0) {
					var newFrontier = new HashSet<IntVector2>();
					foreach (var pos in frontier) {
						foreach (var dir in Toolbox.PrimeDirections) {
							var adjPos = pos + dir;
							if (IsValidCell(adjPos) && !flags[adjPos.X, adjPos.Y]) {
								if (checkFunc.Invoke(adjPos)) {
									yield return adjPos;
									newFrontier.Add(adjPos);
								}
								flags[adjPos.X, adjPos.Y] = true;
							}
						}
					}
					frontier = newFrontier;
				}
			}
		}

		/// <summary>
		/// Rebuilds which neighbours feed each cell. Every cell registers itself on the cell it
		/// falls into (unless an unbreakable wall blocks it) and as a slide source on its two
		/// 45-degree neighbours. For example, a cell at (2,3) falling Down adds Up to the
		/// FallSources of (2,4). Any cell not falling Down sets haveModifiedFallDirection. The fall
		/// order is then recomputed with only unbreakable walls counted.
		/// </summary>
		public void UpdateFallSources()
		{
			bool needToOrderCells = false;
			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {
					var c = cells[x, y];
					if (c != null) {
						c.FallSources = Directions.None;
						c.LeftSlideSources = Diagonals.None;
						c.RightSlideSources = Diagonals.None;
					}
				}
			}
			for (var x = 0; x < width; x++) {
				for (var y = 0; y < height; y++) {
					if (cells[x, y] != null) {
						var dir = cells[x, y].FallDirection;
						if (dir != Direction.Down) {
							needToOrderCells = true;
						}
						var pos = new IntVector2(x, y);
						var down = pos + dir.ToIntVector();
						if (IsValidCell(down) && !IsWallOnDirection(pos, dir, WallDetectionMode.OnlyUnbreakable)) {
							GetCell(down).FallSources |= DirectionHelpers.GetFlag(dir.Inverse());
						}
						var slideLeftSource = pos + DirectionHelpers.Rotate45CW(dir).ToIntVector();
						if (IsValidCell(slideLeftSource)) {
							GetCell(slideLeftSource).LeftSlideSources |= DirectionHelpers.GetFlag(DirectionHelpers.Rotate45CW(dir).Inverse());
						}
						var slideRightSource = pos + DirectionHelpers.Rotate45CCW(dir).ToIntVector();
						if (IsValidCell(slideRightSource)) {
							GetCell(slideRightSource).RightSlideSources |= DirectionHelpers.GetFlag(DirectionHelpers.Rotate45CCW(dir).Inverse());
						}
					}
				}
			}
			haveModifiedFallDirection = needToOrderCells;

			var oldWallDetectionMode = DefaultWallDetection;
			DefaultWallDetection = WallDetectionMode.OnlyUnbreakable;
			try {
				CalculateCellFallOrder();
			} finally {
				DefaultWallDetection = oldWallDetectionMode;
			}
		}

		/// <summary>
		/// Peels cells in passes. Each pass collects unflagged cells for which CanFallEx is false
		/// under the current slide permissions, gives them FallRow = level, and pushes them onto
		/// the front of the ordered list. When a pass finds none but falling cells remain, left
		/// sliding is disabled, then right sliding, and only then is a gravity loop reported.
		/// </summary>
		private void CalculateCellFallOrder()
		{
			ResetFlags();
			var orderedCells = 0;
			var orderedList = default(Cell);
			bool allowSlideLeft = true;
			bool allowSlideRight = true;
			bool fallLoopFound = false;
			int level = 0;

			while (true) {
				bool genuineCells = false;
				var unorderedList = default(Cell);
				for (int x = 0; x < width; x++) {
					for (int y = 0; y < height; y++) {
						var cell = cells[x, y];
						if (cell == null || cell.flag) {
							continue;
						}

						if (!CanFallEx(new IntVector2(x, y), allowSlideLeft, allowSlideRight)) {
							cell.AddToList(ref unorderedList);
						} else {
							genuineCells = true;
						}
					}
				}

				// A successful pass restores both slide permissions, so the restrictions only
				// break one stalemate.
				if (unorderedList != null) {
					allowSlideLeft = true;
					allowSlideRight = true;
					while (unorderedList != null) {
						var cell = unorderedList;
						cell.flag = true;
						cell.FallRow = level;
						cell.RemoveFromList(ref unorderedList);
						// add to front of the ordered list
						cell.AddToList(ref orderedList);
						orderedCells++;
					}
					level++;
				} else {
					// No stuck cells and no falling cells left means every cell has been ordered.
					if (!genuineCells)
						break;
					if (allowSlideLeft) {
						allowSlideLeft = false;
					} else if (allowSlideRight) {
						allowSlideRight = false;
					} else {
						fallLoopFound = true;
						break;
					}
				}
			}

			if (fallLoopFound) {
				Console.WriteLine("===================================");
				Console.WriteLine("Level design ERROR! Gravity loops are not allowed!");
				Console.WriteLine("===================================");
			}
			// iterating from bottom to top, 'reverting' FallRow to original form
			int cell_number = 0;
			// Only ordered cells get a slot, so after a reported loop the unresolved cells are
			// missing from the array.
			cellsFromTopToBottom = new Cell[orderedCells];
			while (orderedList != null) {
				var cell = orderedList;
				// Flips rows so that, with level ending at 3, a cell peeled in pass 0 gets FallRow
				// 3 and one peeled in pass 2 gets 1. The list head is the last peeled cell, which
				// lands first in the array.
				cell.FallRow = level - cell.FallRow;
				cellsFromTopToBottom[cell_number++] = orderedList;
				cell.RemoveFromList(ref orderedList);
			}
		}

		protected void UpdateCellPositions()
		{
			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {
					if (cells[x, y] != null) {
						cells[x, y].Position = new IntVector2(x, y);
					}
				}
			}
		}

		/// <summary>
		/// Gives both ends of each teleport pair the same one-bit flag, counting pairs column by
		/// column. For example, the third pair gets 1 &lt;&lt; 2 = 4. After 32 pairs the bit index
		/// wraps, so pair 33 shares bit 0 with pair 1.
		/// </summary>
		protected void UpdateTeleportFlags()
		{
			int teleportIndex = 0;
			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {
					var cell = cells[x, y];
					if (cell != null && cell.teleportTarget != InvalidCell) {
						cell.TeleportFlag = 1 << teleportIndex;
						GetCell(cell.teleportTarget).TeleportFlag = 1 << teleportIndex;
						teleportIndex++;
						if (teleportIndex == 32) {
							teleportIndex = 0;
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds an "x; y" label from the DebugCell template over every non-null cell on layer 30.
		/// RemoveDebugCells finds the labels again by that id.
		/// </summary>
		private void ShowDebugCells()
		{
			var dbgTemplate = BoardAnimsFrame["DebugCell"];
			for (int y = 0; y < cells.GetLength(1); y++) {
				for (int x = 0; x < cells.GetLength(0); x++) {
					if (cells[x, y] != null) {
						var w = dbgTemplate.Clone() as SimpleText;
						w.Position = CellCenter(x, y);
						w.Text = x + "; " + y;
						w.Layer = 30;
						overlays.AddNode(w);
					}
				}
			}
			isDebugCellsVisible = true;
		}

		private void RemoveDebugCells()
		{
			foreach (var n in overlays.Nodes.ToList()) {
				if (n.Id == "DebugCell") {
					n.UnlinkAndDispose();
				}
			}
			isDebugCellsVisible = false;
		}

		public void SwitchDebugCells()
		{
			if (isDebugCellsVisible) RemoveDebugCells();
			else ShowDebugCells();
		}

		/// <summary>
		/// A cornerstone with ExtraDropSize n also occupies n cells behind it, opposite its fall
		/// direction, and those cells' items are cleared. For example, a drop at (4,6) falling Down
		/// with n = 2 clears (4,5) and (4,4).
		/// </summary>
		protected void CleanupBigDropCells(Cell cell)
		{
			if (
				cell != null && cell.Item != null && cell.Item.kind == ItemKind.ItemCornerstoneKind &&
				cell.Item.ExtraDropSize > 0
			) {
				for (int i = 1; i <= cell.Item.ExtraDropSize; i++) {
					var pos = cell.Coordinate + DirectionHelpers.ToIntVector(cell.FallDirection.Inverse()) * i;
					if (IsValidCell(pos)) {
						GetCell(pos).Item = null;
					}
				}
			}
		}

		public bool HaveLongDrops()
		{
			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {
					var cell = cells[x, y];
					if (cell == null || cell.Item == null || cell.Item.kind != ItemKind.ItemCornerstoneKind ||
						cell.Item.ExtraDropSize <= 0) {
						continue;
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Creates and places the walker's graphic, takes TrackColor from an optional "PathColor"
		/// node, and sets up the optional "ChargeState" node.
		/// </summary>
		public override void SetWalkerGraphic(Walker walker, string id)
		{
			var gfx = CreateWalkerGfx(id);
			walker.Graphic = gfx;
			walkersContainer.AddNode(gfx);
			UpdateWalkerGraphicPosition(walker);

			var pathColorMarker = gfx.TryFind<Widget>("PathColor");
			if (pathColorMarker != null) {
				walker.TrackColor = pathColorMarker.Color;
			}
			// The graphic checks itself each update and unlinks once the walker has a different
			// graphic, has left its path's walker list, or its path is no longer in Paths.
			gfx.Updating += delta => {
				if (gfx.Parent == walkersContainer && (walker.Graphic != gfx || walker.Parent == null ||
					walker.Parent.Walkers == null || !walker.Parent.Walkers.Contains(walker) || !Paths.Contains(walker.Parent))
				) {
					gfx.Unlink();
				}
			};

			walker.ChargeGfx = gfx.TryFind<Widget>("ChargeState");
			if (walker.ChargeGfx != null) {
				walker.ChargeGfxRunAnimation("Def");
			}
		}

		protected virtual Widget CreateWalkerGfx(string id)
		{
			return BoardAnimsFrame["Walkers"][id].Clone<Widget>();
		}

		/// <summary>
		/// Interpolates between the current and previous cell centers by MoveFrac clamped to 0..1.
		/// MoveFrac 1 sits on the previous cell and 0 on the current; for example, 0.25 places the
		/// graphic a quarter of the way back.
		/// </summary>
		protected void UpdateWalkerGraphicPosition(Walker walker)
		{
			var position = CellCenter(walker.GetCell(0));
			if (walker.IsMoving) {
				var oldPosition = CellCenter(walker.GetCell(-1));
				position = Vector2.Lerp(walker.MoveFrac.Clamp(0, 1), position, oldPosition);
			}

			walker.Graphic.Position = position;
		}

		/// <summary>
		/// Tries a scene node id first. Otherwise the argument is loaded as an asset path and the
		/// result gets a centered pivot.
		/// </summary>
		public Widget CreateMatchAroundGfx(string widgetIdOrPath)
		{
			var nodeById = BoardAnimsFrame.TryFindNode(widgetIdOrPath);
			if (nodeById != null) {
				return nodeById.Clone<Widget>();
			}
			var nodeByPath = (Widget)Node.CreateFromAssetBundle(widgetIdOrPath);
			nodeByPath.Pivot = Vector2.Half;
			return nodeByPath;
		}
		
		/// <summary>
		/// Returns the custom target texture of the first path for the goal that has a non-zero
		/// exit image id, or null.
		/// </summary>
		public ITexture GetWalkersGoalIconTexture(int goalId)
		{
			foreach (var path in Paths) {
				if (path.GoalId == goalId) {
					var pathRenderOptions = GetPathRenderOptions(path);
					if (pathRenderOptions.ExitImageId != 0) {
						return GetPathTargetTexture(pathRenderOptions.ExitImageId);
					}
				}
			}
			return null;
		}
		
		public bool TransitionFinished => fieldTransitionProgress >= 1;

		/// <summary>
		/// Captured from widgets.GlobalColor at the start of each render and multiplied into nearly
		/// everything drawn.
		/// </summary>
		public Color4 globalColor;
		/// <summary>
		/// Obstacles are drawn 15% larger than a cell and centered, overhanging 7.5% on each side.
		/// </summary>
		protected const float ObstacleScale = 1.15f;
		protected const float SandTileOverlap = 0.1125f;

		BoardLayer currentRenderingLayer;

		/// <summary>
		/// Returns the previous layer so callers can restore it, as the deep-desert and
		/// spawning-bonus drawing do. Asking for the current layer skips the SetLayer call.
		/// </summary>
		public BoardLayer SetRenderingLayer(BoardLayer layer)
		{
			if (currentRenderingLayer != layer) {
				widgets.SetLayer((int)layer);
				var prev = currentRenderingLayer;
				currentRenderingLayer = layer;

				return prev;
			} else {
				return currentRenderingLayer;
			}
		}

		/// <summary>
		/// Resets the tracked layer before and after rendering, so the first SetRenderingLayer of
		/// each frame always reaches the container.
		/// </summary>
		private void RenderHelper()
		{
			currentRenderingLayer = BoardLayer.Undefined;
			globalColor = widgets.GlobalColor;

			Render();

			currentRenderingLayer = BoardLayer.Undefined;
		}

		/// <summary>
		/// Passes that share a layer draw in this call order; for example, RenderBorder draws over
		/// RenderField on the Field layer.
		/// </summary>
		protected virtual void Render()
		{
			RenderStencilMask();
			RenderField();
			RenderBorder();
			RenderHiddenObjects();
			RenderTiles();
			RenderSand();
			RenderButter();
			RenderPaths();
			RenderObstacles();
			RenderWalls();
			RenderWaffles();
			RenderItems();
			RenderGalantine();
			PostRenderItems();
		}

		/// <summary>
		/// Writes stencil values with color writes off. A longboard gets value 1 over its active
		/// area. Then, unless a longboard start transition is running, each spawner or teleport
		/// cell gets its own value by drawing its rectangle, and that value is saved per cell for
		/// clipped item drawing later.
		/// </summary>
		private void RenderStencilMask()
		{
			// No masking in editor
			if (this is EditorBoard) {
				return;
			}

			SetRenderingLayer(BoardLayer.SetupStencil);
			RendererWrapper.Current.Clear(ClearOptions.Stencil);
			RendererWrapper.Current.PushState(RenderState.Stencil);
			RendererWrapper.Current.ColorWriteEnabled = ColorWriteMask.None;

			// Values start at 1, and each marked cell takes the next one. A cell rectangle
			// overwrites the area's 1 with a non-zero value, so the cell still passes the
			// NotEqual-zero area test.
			byte stencilReferenceValue = 1;
			
			var isLongBoard = IsLongboard;
			// During a longboard start transition, per-cell clipping is skipped entirely, leaving
			// every cell at 0.
			var isStartTransitionInProgress = isLongBoard && (!TransitionFinished || IsStartTransitionAnimation);
			if (isLongBoard) {
				var rect = GetScissorsRectInLocalMatrix();
				// set target board area
				BeginStencilMask(stencilReferenceValue++);
				RendererWrapper.Current.DrawRect(rect.A, rect.Size + rect.A, Color4.White);
			}

			// Reallocated only when the grid size changes.
			if (spawnerClippingStencilValues == null || spawnerClippingStencilValues.GetLength(0) != width || spawnerClippingStencilValues.GetLength(1) != height) {
				spawnerClippingStencilValues = new byte[width, height];
			}

			// set stencil values for marble clipping
			var rectangle = GetDrawingArea();
			for (var x = rectangle.Left; x < rectangle.Right; ++x) {
				for (var y = rectangle.Top; y < rectangle.Bottom; ++y) {
					byte clippingStencilValue = 0; // 0 = no clipping
					var cell = cells[x, y];
					if (!isStartTransitionInProgress && cell != null
						&& (cell.spawner || cell.teleportTarget != InvalidCell || cell.teleportSource != InvalidCell)
					) {
						// Reset rendering stencil to per marble clipping instead of per board full size clipping
						if (stencilReferenceValue < 255) {
							// Values stop at 254; cells beyond that keep 0 and are drawn
							// unclipped.
							BeginStencilMask(clippingStencilValue = stencilReferenceValue++);
							RendererWrapper.Current.DrawRect(CellLeftTop(x, y), CellLeftTop(x + 1, y + 1), Color4.White);
						}
					}
					spawnerClippingStencilValues[x, y] = clippingStencilValue;
				}
			}

			RendererWrapper.Current.PopState();

			if (isLongBoard) {
				ApplyStencilMask(0, CompareFunc.NotEqual);
				SetRenderingLayer(isStartTransitionInProgress ? BoardLayer.ShowBoardText : BoardLayer.OverField);
			}
			// After the mask is built the stencil state returns to default. DrawItem and
			// DrawBonusFromItem set their own Equal tests for clipped items.
			RendererWrapper.Current.StencilState = StencilState.Default;
		}

		/// <summary>
		/// Every pixel drawn while this is active writes referenceValue into the stencil buffer.
		/// </summary>
		private static void BeginStencilMask(byte referenceValue)
		{
			var stencilState = StencilState.Default;
			stencilState.Enable = true;
			stencilState.Comparison = CompareFunc.Always;
			stencilState.ReferenceValue = referenceValue;
			stencilState.Pass = StencilOp.Replace;
			RendererWrapper.Current.StencilState = stencilState;
		}

		/// <summary>
		/// Sets up a stencil test only; nothing is written.
		/// </summary>
		private static void ApplyStencilMask(byte referenceValue, CompareFunc cmp)
		{
			var stencilState = StencilState.Default;
			stencilState.Enable = true;
			stencilState.Comparison = cmp;
			stencilState.ReferenceValue = referenceValue;
			RendererWrapper.Current.StencilState = stencilState;
		}

		/// <summary>
		/// Draws the field texture under each non-null cell at its transitioned position and row
		/// alpha.
		/// </summary>
		private void RenderField()
		{
			SetRenderingLayer(BoardLayer.Field);
			Vector2 cellSize = CellSize;
			var rectangle = GetDrawingArea();
			for (int x = rectangle.Left; x < rectangle.Right; x++) {
				for (int y = rectangle.Top; y < rectangle.Bottom; y++) {
					var cell = cells[x, y];
					var pos = TransitedPosition(x, y);
					if (cell != null) {
						var color = ModulateAlpha(globalColor, TransitedAlpha(x, y));
						RendererWrapper.Current.DrawSprite(
							fieldTexture, color,
							pos * cellSize, cellSize,
							Vector2.Zero, Vector2.One
						);
					}
				}
			}
		}

		/// <summary>
		/// A horizontal wall of cell (x, y) is centered on the edge between rows y and y+1, and a
		/// vertical wall on the edge between columns x and x+1. The wall value v selects slot v -
		/// 1.
		/// </summary>
		private void RenderWalls()
		{
			SetRenderingLayer(BoardLayer.Walls);
			var rect = GetDrawingArea();
			for (int x = rect.Left; x < rect.Right; x++) {
				for (int y = rect.Top; y < rect.Bottom; y++) {
					Color4 color = ModulateAlpha(globalColor, TransitedAlpha(x, y));
					Vector2 size = CellSize;
					Vector2 uv0 = Vector2.Zero;
					Vector2 uv1 = Vector2.One;
					if (baffleWallsBoard.horizontalWalls[x, y] != 0) {
						var position = TransitedPosition(x, y + 1) * size;
						var wallSize = horizontalWallsTextureSizes[(int)baffleWallsBoard.horizontalWalls[x, y] - 1];
						// For example, with CellSize 85 and a 90 by 20 wall at cell (1,2), the
						// edge is at (85, 255) and the sprite starts at (82.5, 245).
						var position1 = position + new Vector2((size.X - wallSize.X) / 2, -wallSize.Y / 2);
						var tex = horizontalWallsTextures[(int)baffleWallsBoard.horizontalWalls[x, y] - 1];
						RendererWrapper.Current.DrawSprite(tex, color, position1, wallSize, uv0, uv1);
					}
					if (baffleWallsBoard.verticalWalls[x, y] != 0) {
						var position = TransitedPosition(x + 1, y) * size;
						var wallSize = verticalWallsTextureSizes[(int)baffleWallsBoard.verticalWalls[x, y] - 1];
						var position1 = position + new Vector2(-wallSize.X / 2, (size.Y - wallSize.Y) / 2);
						var tex = verticalWallsTextures[(int)baffleWallsBoard.verticalWalls[x, y] - 1];
						RendererWrapper.Current.DrawSprite(tex, color, position1, wallSize, uv0, uv1);
					}
				}
			}
		}

		/// <summary>
		/// Scales alpha by alpha / 255 in integer math: alpha * 257 approximates alpha / 255 in
		/// 16-bit fixed point. For example, A 255 with alpha 128 gives (255 * 32896 + 255) &gt;&gt;
		/// 16 = 128, and 255 with 255 stays 255.
		/// </summary>
		private Color4 ModulateAlpha(Color4 color, byte alpha)
		{
			int intA = (alpha << 8) + alpha;
			color.A = (byte)((((color.A * intA) + 255) >> 16));
			return color;
		}

		/// <summary>
		/// Draws the frame around holes. The drawing area is grown by one cell on every side, and
		/// each position without a valid cell gets a frame tile chosen by which orthogonal
		/// neighbours are valid. A corner piece is added where a diagonal neighbour is valid but
		/// both orthogonals next to it are not.
		/// </summary>
		private void RenderBorder()
		{
			void DrawBorderCorner(Vector2 vCorner, Vector2 position, Color4 globalColor)
			{
				Vector2 cellSize = CellSize;
				// Draws one quarter of a cell. vCorner picks both the quadrant of the cell and the
				// quadrant of the corners texture; for example, (0,0) is the top-left quarter with
				// UVs 0 to 0.5.
				RendererWrapper.Current.DrawSprite(frameCornersTexture, globalColor, (position + vCorner * 0.5f) * cellSize, cellSize * 0.5f,
					vCorner * 0.5f, Vector2.Half + vCorner * 0.5f);
			}

			void DrawCellQuad(ITexture tex, int x, int y, Color4 globalColor)
			{
				Vector2 cellSize = CellSize;
				var position = TransitedPosition(x, y);
				RendererWrapper.Current.DrawSprite(tex, globalColor, position * cellSize, cellSize,
					Vector2.Zero, Vector2.One);
			}

			// IsCellWithinBoard guards the extra ring outside the grid before the cells array is
			// read.
			bool IsValid(int x, int y) => IsCellWithinBoard(x, y) && cells[x, y] != null;

			SetRenderingLayer(BoardLayer.Field);
			var rectangle = GetDrawingArea();
			rectangle.A -= IntVector2.One;
			rectangle.B += IntVector2.One;

			for (int x = rectangle.Left; x < rectangle.Right; x++) {
				for (int y = rectangle.Top; y < rectangle.Bottom; y++) {
					if (IsValid(x, y)) {
						continue;
					}
					var color = ModulateAlpha(globalColor, TransitedAlpha(x, y));
					// Each combination of valid orthogonal neighbours has a fixed frame slot. For
					// example, a hole with valid cells only to the left and above uses slot 2, and
					// a hole with no valid orthogonal neighbour gets no frame tile.
					var hasLeft = IsValid(x - 1, y);
					var hasRight = IsValid(x + 1, y);
					var hasTop = IsValid(x, y - 1);
					var hasBottom = IsValid(x, y + 1);
					var hasTopLeft = IsValid(x - 1, y - 1);
					var hasTopRight = IsValid(x + 1, y - 1);
					var hasBottomLeft = IsValid(x - 1, y + 1);
					var hasBottomRight = IsValid(x + 1, y + 1);
					// draw walls according to neighbouring cells
					if (hasLeft && hasTop && hasRight && hasBottom) {
						DrawCellQuad(frameTextures[14], x, y, color);
					}
					else if (!hasLeft && hasTop && hasRight && hasBottom) {
						DrawCellQuad(frameTextures[13], x, y, color);
					}
					else if (hasLeft && !hasTop && hasRight && hasBottom) {
						DrawCellQuad(frameTextures[12], x, y, color);
					}
					else if (hasLeft && hasTop && !hasRight && hasBottom) {
						DrawCellQuad(frameTextures[10], x, y, color);
					}
					else if (hasLeft && hasTop && hasRight && !hasBottom) {
						DrawCellQuad(frameTextures[6], x, y, color);
					}
					else if (hasLeft && hasTop && !hasRight && !hasBottom) {
						DrawCellQuad(frameTextures[2], x, y, color);
					}
					else if (!hasLeft && hasTop && hasRight && !hasBottom) {
						DrawCellQuad(frameTextures[5], x, y, color);
					}
					else if (!hasLeft && !hasTop && hasRight && hasBottom) {
						DrawCellQuad(frameTextures[11], x, y, color);
					}
					else if (hasLeft && !hasTop && !hasRight && hasBottom) {
						DrawCellQuad(frameTextures[8], x, y, color);
					}
					else if (hasLeft && !hasTop && hasRight && !hasBottom) {
						DrawCellQuad(frameTextures[4], x, y, color);
					}
					else if (!hasLeft && hasTop && !hasRight && hasBottom) {
						DrawCellQuad(frameTextures[9], x, y, color);
					}
					else if (hasLeft && !hasTop && !hasRight && !hasBottom) {
						DrawCellQuad(frameTextures[0], x, y, color);
					}
					else if (!hasLeft && hasTop && !hasRight && !hasBottom) {
						DrawCellQuad(frameTextures[1], x, y, color);
					}
					else if (!hasLeft && !hasTop && hasRight && !hasBottom) {
						DrawCellQuad(frameTextures[3], x, y, color);
					} else if (!hasLeft && !hasTop && !hasRight && hasBottom) {
						DrawCellQuad(frameTextures[7], x, y, color);
					}

					// walls have been drawn, now draw borders around wall corners
					var position = TransitedPosition(x, y);
					// Corners only fill gaps where the frame tiles on both adjacent sides are
					// missing but the diagonal cell exists.
					if (!hasLeft && !hasTop && hasTopLeft) {
						DrawBorderCorner(Lime.Vector2.Zero, position, color);
					}
					if (!hasRight && !hasTop && hasTopRight) {
						DrawBorderCorner(Lime.Vector2.Right, position, color);
					}
					if (!hasLeft && !hasBottom && hasBottomLeft)
					{
						DrawBorderCorner(Lime.Vector2.Down, position, color);
					}
					if (!hasRight && !hasBottom && hasBottomRight) {
						DrawBorderCorner(Lime.Vector2.One, position, color);
					}
				}
			}
		}

		/// <summary>
		/// Builds a matrix that scales and rotates a sprite about its pivot point (pivot * size)
		/// and places that point at position. Rotation is in degrees, and 0.017453292 is π / 180.
		/// Zero rotation takes a shortcut without trigonometry.
		/// </summary>
		Matrix32 CalcSpriteRotationTransform(Vector2 position, Vector2 size, Vector2 pivot, Vector2 scale, float rotation)
		{
			var matrix = new Matrix32();
			var cosSin = Vector2.CosSinRough(0.017453292f * rotation);
			var pivotOffset = new Vector2() {
				X = size.X * pivot.X,
				Y = size.Y * pivot.Y
			};
			if (rotation == 0.0f) {
				matrix.U.X = scale.X;
				matrix.U.Y = 0.0f;
				matrix.V.X = 0.0f;
				matrix.V.Y = scale.Y;
				matrix.T.X = position.X - pivotOffset.X * scale.X;
				matrix.T.Y = position.Y - pivotOffset.Y * scale.Y;
				return matrix;
			}
			var axisU = new Vector2();
			var axisV = new Vector2();
			axisU.X = cosSin.X * scale.X;
			axisU.Y = cosSin.Y * scale.X;
			axisV.X = -cosSin.Y * scale.Y;
			axisV.Y = cosSin.X * scale.Y;
			matrix.U = axisU;
			matrix.V = axisV;
			matrix.T.X = -pivotOffset.X * axisU.X - pivotOffset.Y * axisV.X + position.X;
			matrix.T.Y = -pivotOffset.X * axisU.Y - pivotOffset.Y * axisV.Y + position.Y;
			return matrix;
		}

		/// <summary>
		/// Rotates about the sprite's center: the center is passed as the position with pivot Half,
		/// the sprite is drawn at the origin, and the world transform is pushed and popped around
		/// it.
		/// </summary>
		void DrawSpriteRotated(ITexture texture, Color4 color, Vector2 position, Vector2 size,
			Vector2 uv0, Vector2 uv1,
			float scale, float rotation)
		{
			var sizeCenter = Vector2.Half;
			RendererWrapper.Current.PushState(RenderState.World);
			// Transform1 is replaced, not multiplied, so the frame's LocalToWorldTransform is
			// multiplied in here.
			RendererWrapper.Current.Transform1 = CalcSpriteRotationTransform(position + size * sizeCenter, size, sizeCenter, Vector2.One * scale, rotation) *
				frame.LocalToWorldTransform;
			RendererWrapper.Current.DrawSprite(texture, color, Vector2.Zero, size, uv0, uv1);
			RendererWrapper.Current.PopState();
		}

		/// <summary>
		/// Per-cell sticker jitter: rotation in -0.5..0.5 degrees and scale in 0.97..1. Generated
		/// lazily on first draw and cleared by UpdateBoardSize.
		/// </summary>
		float[,] cellRotations, cellScales;

		/// <summary>
		/// Hidden objects fade in with the board-wide CalcTransitionAlpha rather than per-row
		/// alpha.
		/// </summary>
		private void RenderHiddenObjects()
		{
			SetRenderingLayer(BoardLayer.HiddenObjects);

			foreach (var hiddenObject in HiddenObjects) {
				var color = ModulateAlpha(globalColor, (byte)(255 * CalcTransitionAlpha()));
				hiddenObject.Render(this, color, CellSize);
			}
		}

		/// <summary>
		/// Draws tornado cracks, obstacles, stickers with paper clips, and deep desert for each
		/// cell, walking each column from the bottom row up.
		/// </summary>
		private void RenderObstacles()
		{
			SetRenderingLayer(BoardLayer.Obstacles);
			var size = CellSize;
			if (cellRotations == null) {
				cellRotations = new float[width, height];
				for (int x = 0; x < width; x++) {
					for (int y = 0; y < height; y++) {
						cellRotations[x, y] = Mathf.RandomFloat(-0.5f, 0.5f);
					}
				}
			}
			if (cellScales == null) {
				cellScales = new float[width, height];
				for (int x = 0; x < width; x++) {
					for (int y = 0; y < height; y++) {
						cellScales[x, y] = Mathf.RandomFloat(0.97f, 1.0f);
					}
				}
			}
			var rectangle = GetDrawingArea();
			for (var x = rectangle.Left; x < rectangle.Right; ++x) {
				// Rows are visited bottom to top, so within a column the upper cell's oversized
				// obstacle or sticker is drawn later and overlaps the one below.
				for (var y = rectangle.Bottom - 1; y >= rectangle.Top; --y) {
					var cell = cells[x, y];
					if (cell != null) {
						var globalPos = TransitedPosition(x, y);
						var color = ModulateAlpha(globalColor, TransitedAlpha(x, y));
						globalPos += GetPositionOffsetForShakeEffect(cell);
						bool drawRedObstacle = false;
						// Multiply blending darkens the field under the crack texture.
						if (cell.blockedByTornado > 0 && color.A > 0) {
							RendererWrapper.Current.PushState(RenderState.AlphaBlend);
							RendererWrapper.Current.Blending = Blending.Multiply;
							RendererWrapper.Current.DrawSprite(crackTexture, color, globalPos * size, size,
								Vector2.Zero, Vector2.One);
							RendererWrapper.Current.PopState();
						}
						// Obstacles with a widget visual are left to that widget and not drawn as
						// textures.
						if (cell.IsObstacle && !cell.SkipObstacleRendering && cell.ObstacleVisual == null) {
							var tex = blockedTextures[(int)cell.blocked - (int)CellBlocker.Blocker1];
							RendererWrapper.Current.DrawSprite(tex, drawRedObstacle ? Color4.Red : color,
								globalPos * size + (1 - ObstacleScale) / 2 * CellSize,
								size * ObstacleScale, Vector2.Zero, Vector2.One);
						}
						if (cell.IsSticker) {
							int stickerTextureIndex;
							if (cell.stickerRegenerating) {
								// Regenerating stickers use a different texture index from settled
								// ones; Sticker1 always uses slot 0.
								stickerTextureIndex = cell.blocked == CellBlocker.Sticker1 ? 0 : (int)cell.blocked - (int)CellBlocker.Sticker2 - 1;
							} else {
								stickerTextureIndex = (int)cell.blocked - (int)CellBlocker.Sticker2;
							}
							var stickerTextureSize = stickerTextureSizes[stickerTextureIndex];
							DrawSpriteRotated(stickerTextures[stickerTextureIndex], drawRedObstacle ? Color4.Red : color, globalPos * size - (stickerTextureSize - size) * 0.5f,
								stickerTextureSize, Vector2.Zero, Vector2.One, cellScales[x, y], cellRotations[x, y]);
							DrawSpriteRotated(clipTexture, drawRedObstacle ? Color4.Red : color, globalPos * size - (clipTextureSize - size) * 0.5f,
								clipTextureSize, Vector2.Zero, Vector2.One, cellScales[x, y], cellRotations[x, y]);
						}
						if (cell.blocked == CellBlocker.DeepDesert) {
							// Deep desert is drawn on the Desert layer at 1.2 cells, shifted 0.1
							// cell up-left so it stays centered, and the previous layer is
							// restored afterwards.
							var degLayer = SetRenderingLayer(BoardLayer.Desert);
							RendererWrapper.Current.DrawSprite(deepDesertTexture, color, (globalPos - new Vector2(0.1f, 0.1f)) * size, size * 1.2f,
								Vector2.Zero, Vector2.One);
							SetRenderingLayer(degLayer);
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws butter edges on the corners between cells. Each 2x2 block of cells gets a 4-bit
		/// mask, and the tile is drawn half a cell down-right so it straddles the block's shared
		/// corner. The area starts one cell up and left so the outer corners are covered.
		/// </summary>
		private void RenderButter()
		{
			int butterValue(int x, int y)
			{
				return IsCellWithinBoard(x, y) && cells[x, y] != null && cells[x, y].hasButter && animatedButterShowing[x, y] == null
					? 1 : 0;
			}

			SetRenderingLayer(BoardLayer.Butter);

			var size = CellSize;
			var rectangle = GetDrawingArea();
			rectangle.A -= IntVector2.One;
			for (int x = rectangle.Left; x < rectangle.Right; x++) {
				for (int y = rectangle.Top; y < rectangle.Bottom; y++) {
					// For example, a lone buttered cell (3,3) produces four tiles: mask 8 from
					// block (2,2), 4 from (3,2), 1 from (2,3) and 2 from (3,3).
					var v = butterValue(x + 1, y) + (butterValue(x, y) << 1) + (butterValue(x, y + 1) << 2) + (butterValue(x + 1, y + 1) << 3);
					if (v > 0) {
						var pos = TransitedPosition(x, y);
						var color = ModulateAlpha(globalColor, TransitedAlpha(x, y));
						RendererWrapper.Current.DrawSprite(butterFrameTextures[v], color, pos * size + size * 0.5f, size,
							Vector2.Zero, Vector2.One);
					}
				}
			}
		}

		/// <summary>
		/// Same corner-mask scheme as RenderButter, using cells whose armour is at least
		/// armourLevel.
		/// </summary>
		private void RenderBubbles(Color4 globalColor, int armourLevel)
		{
			int ArmourValue(int x, int y, int value)
			{
				return IsCellWithinBoard(x, y) && cells[x, y] != null && cells[x, y].armour >= value ? 1 : 0;
			}

			int ArmourTextureIndex(int x, int y, int value)
			{
				return ArmourValue(x + 1, y, value) + (ArmourValue(x, y, value) << 1) +
					(ArmourValue(x, y + 1, value) << 2) + (ArmourValue(x + 1, y + 1, value) << 3);
			}

			var size = CellSize;
			var rectangle = GetDrawingArea();
			rectangle.A -= IntVector2.One;
			for (int x = rectangle.Left; x < rectangle.Right; x++) {
				for (int y = rectangle.Top; y < rectangle.Bottom; y++) {
					var v = ArmourTextureIndex(x, y, armourLevel);
					// On level 1, blocks where all four cells have armour 2 or more (mask 15) are
					// skipped, because the level-2 pass covers them.
					if (
						v > 0 && (
							armourLevel != 1 || ArmourTextureIndex(x, y, 2) != 15
						)
					) {
						var pos = TransitedPosition(x, y);
						var color = ModulateAlpha(globalColor, TransitedAlpha(x, y));
						RendererWrapper.Current.DrawSprite(bubblesFrameTextures[armourLevel - 1, v], color, pos * size + size * 0.5f, size,
							Vector2.Zero, Vector2.One);
					}
				}
			}
		}

		private void RenderSand()
		{
			SetRenderingLayer(BoardLayer.Sand);
			var cellSize = CellSize;
			// Sand tiles are enlarged by 11.25% of a cell on every side and shifted down by half
			// that, so neighbouring tiles overlap. For example, with CellSize 80 a tile is 98 px
			// and starts at (pos*80 - 9, pos*80 - 4.5).
			var overlaySize = cellSize * SandTileOverlap;
			var rectangle = GetDrawingArea();
			for (var x = rectangle.Left; x < rectangle.Right; ++x) {
				for (var y = rectangle.Top; y < rectangle.Bottom; ++y) {
					var cell = cells[x, y];
					if (cell != null && cell.sand && !cell.skipSandRendering) {
						var globalPos = TransitedPosition(x, y);
						var tex = sandTileTexture;
						var color = ModulateAlpha(globalColor, TransitedAlpha(x, y));
						RendererWrapper.Current.DrawSprite(tex, color, globalPos * cellSize - overlaySize + new Vector2(0, overlaySize.Y * 0.5f), cellSize +
							overlaySize * 2, Vector2.Zero, Vector2.One);
					}
				}
			}
		}

		/// <summary>
		/// Returns the path position before which tiles are hidden: the path length with no
		/// walkers, otherwise the smallest CurrentOffset + 0.5, minus MoveFrac when it is positive,
		/// over all walkers. For example, offset 3 with MoveFrac 0.4 gives 3.1.
		/// </summary>
		protected virtual float CalcPathClipping(WalkerPath path)
		{
			float result = path.Cells.Count;
			if (!path.Walkers.IsNullOrEmpty()) {
				foreach (var walker in path.Walkers) {
					var skip = walker.CurrentOffset + 0.5f;
					if (walker.MoveFrac > 0) {
						skip -= walker.MoveFrac;
					}
					result = NumericExtensions.Min(result, skip);
				}
			}
			return result;
		}

		private void RenderPaths()
		{
			if (Paths.Count > 0) {
				SetRenderingLayer(BoardLayer.Path);
				foreach (var walkerPath in Paths) {
					if (!walkerPath.Cells.IsNullOrEmpty()) {
						RenderPath(walkerPath.Cells, CalcPathClipping(walkerPath), GetPathRenderOptions(walkerPath));
					}
				}
			}
		}

		/// <summary>
		/// Draws one tile per path cell inside the drawing area, chosen from the directions to its
		/// previous and next cells. With clip = clipping - i, a tile is drawn whole when clip is 0
		/// or less, partly with an end cap when clip is between 0 and 1, and not at all when clip
		/// is 1 or more. For example, clipping 3.1 hides cells 0 to 2, trims cell 3 and shows the
		/// rest. The last cell always gets the target texture.
		/// </summary>
		protected void RenderPath(List<IntVector2> cells, float clipping, PathRenderOptions renderOptions)
		{
			ITexture GetEndTexture(Direction dir)
			{
				switch (dir) {
				case Direction.Left: return pathTextures[(int)PathState.StartLeft];
				case Direction.Up: return pathTextures[(int)PathState.StartUp];
				case Direction.Right: return pathTextures[(int)PathState.StartRight];
				case Direction.Down: return pathTextures[(int)PathState.StartDown];
				}
				return null;
			}

			ITexture GetCapTexture(Direction dir)
			{
				switch (dir) {
				case Direction.Down: return pathTextures[(int)PathState.FinishDown];
				case Direction.Left: return pathTextures[(int)PathState.FinishLeft];
				case Direction.Up: return pathTextures[(int)PathState.FinishUp];
				case Direction.Right: return pathTextures[(int)PathState.FinishRight];
				}
				return null;
			}

			ITexture GetTexture(Direction dir1, Direction dir2)
			{
				if (dir1 == Direction.Undefined)
					return GetEndTexture(dir2);
				if (dir2 == Direction.Undefined)
					return GetEndTexture(dir1);
				// After the swap dir1 is the smaller enum value. The switch lists only Left-Up,
				// Left-Right, Left-Down, Up-Right, Up-Down and Right-Down, so any other pair
				// returns null and the tile is skipped.
				if (dir1 > dir2)
					(dir1, dir2) = (dir2, dir1);
				switch (dir1) {
				case Direction.Left:
					switch (dir2) {
					case Direction.Up: return pathTextures[(int)PathState.LeftUp];
					case Direction.Right: return pathTextures[(int)PathState.LeftRight];
					case Direction.Down: return pathTextures[(int)PathState.LeftDown];
					}
					break;
				case Direction.Up:
					switch (dir2) {
					case Direction.Right: return pathTextures[(int)PathState.UpRight];
					case Direction.Down: return pathTextures[(int)PathState.UpDown];
					}
					break;
				case Direction.Right:
					switch (dir2) {
					case Direction.Down: return pathTextures[(int)PathState.RightDown];
					}
					break;
				}
				return null;
			}

			var cellSize = CellSize;
			var rectangle = GetDrawingArea();
			for (var i = 0; i < cells.Count; ++i) {
				if (!rectangle.Contains(cells[i])) {
					continue;
				}
				var st1 = Direction.Undefined;
				var st2 = Direction.Undefined;
				if (i > 0) {
					// st1 points to the previous cell and st2 to the next; each is Undefined at
					// the corresponding end of the path.
					st1 = DirectionHelpers.ToDirection(cells[i - 1] - cells[i]);
				}
				if (i < cells.Count - 1) {
					st2 = DirectionHelpers.ToDirection(cells[i + 1] - cells[i]);
				}
				var tex = GetTexture(st1, st2);
				var p = cells[i];
				var pos = TransitedPosition(p.X, p.Y);
				var color = ModulateAlpha(globalColor, TransitedAlpha(p.X, p.Y));
				if (tex != null) {
					float clip = clipping - i;

					if (clip <= 0)
					{
						RendererWrapper.Current.DrawSprite(tex, color * renderOptions.Color, pos * cellSize, cellSize, Vector2.Zero, Vector2.One);
					}
					else if (clip < 1)
					{
						// clipDirX is the leg toward the previous cell and clipDirY the leg toward
						// the next. At a path end the missing leg is taken as the opposite of the
						// other.
						var clipDirX = st1 == Direction.Undefined ? st2.Inverse() : st1;
						var clipDirY = st2 == Direction.Undefined ? st1.Inverse() : st2;

						// hw is a fixed pixel width converted to UV units of this texture and
						// halved.
						float hw = 26 / tex.ImageSize.Width / 2;
						var tmp = new Rectangle(new Vector2(float.MaxValue), new Vector2(float.MinValue));

						//normal part

						var offsetHalfTileVertical = new Vector2(0, 20 / tex.ImageSize.Width);
						{
							var off = Vector2.Half + (clipDirX.IsHorizontal() ? offsetHalfTileVertical : Vector2.Zero);

							var perp1v = Toolbox.Abs(DirectionHelpers.ToVector(clipDirX.RotateCW())) * hw;
							var perp1r = new Rectangle(perp1v * -1, perp1v).OffsetBy(off);

							// The UV rectangle is grown to cover the leg toward the previous cell
							// from the center out to max(clip, 0.5) - 0.5. While clip is at most
							// 0.5, it also covers the remaining part of the leg toward the next
							// cell.
							tmp = Rectangle.Bounds(tmp, perp1r.OffsetBy(DirectionHelpers.ToVector(clipDirX) * 0.5f));
							tmp = Rectangle.Bounds(tmp, perp1r.OffsetBy(DirectionHelpers.ToVector(clipDirX) * (Math.Max(clip, 0.5f) - 0.5f)));
						}

						if (clip <= 0.5f)
						{
							var perp2v = Toolbox.Abs(DirectionHelpers.ToVector(clipDirY.RotateCW())) * hw;
							var perp2r = new Rectangle(perp2v * -1, perp2v).OffsetBy(Vector2.Half + (clipDirY.IsHorizontal() ? offsetHalfTileVertical : Vector2.Zero));

							tmp = Rectangle.Bounds(tmp, perp2r);
							tmp = Rectangle.Bounds(tmp, perp2r.OffsetBy(DirectionHelpers.ToVector(clipDirY) * (0.5f - clip)));
						}

						RendererWrapper.Current.DrawSprite(tex, color * renderOptions.Color, (pos + tmp.A) * cellSize, tmp.Size * cellSize, tmp.A, tmp.B);

						//end part

						if (clip <= 0.5f)
						{
							// The cap sits where the trimmed tile ends. For clip up to 0.5 it
							// moves along the next-cell leg by 0.5 - clip cells, with minimum
							// offsets applied for a turning tile and for a Down leg after a
							// horizontal one.
							var firstTileDirectionWithOffset = clipDirY.IsHorizontal() && !clipDirX.IsHorizontal();
							var direction = clipDirY == Direction.Down && clipDirX.IsHorizontal();

							var topRightCap = (pos + Vector2.Half + (clipDirY.IsHorizontal() ? offsetHalfTileVertical : Vector2.Zero)) * cellSize;

							var capTexture = GetCapTexture(clipDirY);

							// Cap size keeps the cap's pixel proportion to the path tile texture,
							// scaled to one cell.
							var capSize = (Vector2)capTexture.ImageSize / (Vector2)tex.ImageSize * cellSize;
							var rect = new Rectangle(topRightCap - capSize / 2, topRightCap + capSize / 2);

							float toOffset = 0.5f - clip;
							if (firstTileDirectionWithOffset) {
								toOffset = Math.Max(toOffset, 0.165f);
							}
							if (direction) {
								toOffset = Math.Max(toOffset, DefaultShakeEffectTime);
							}
							rect = rect.OffsetBy(DirectionHelpers.ToVector(clipDirY) * toOffset * cellSize);
							rect = rect.OffsetBy(DirectionHelpers.ToVector(clipDirY) * capSize * 0.5f);

							RendererWrapper.Current.DrawSprite(capTexture, color * renderOptions.Color, rect.A,
								rect.Size, Vector2.Zero, Vector2.One);
						}
						else
						{
							var p1 = (pos + Vector2.Half + (clipDirX.IsHorizontal() ? offsetHalfTileVertical : Vector2.Zero)) * cellSize;

							// Past the halfway point the cap faces back toward the previous cell
							// and moves with the remaining part of that leg.
							var capTexture = GetCapTexture(clipDirX.Inverse());

							var capSize = (Vector2)capTexture.ImageSize / (Vector2)tex.ImageSize * cellSize;
							var rect = new Rectangle(p1 - capSize / 2, p1 + capSize / 2);

							var offset = Math.Max(clip, 0.5f) - 0.5f;
							rect = rect.OffsetBy(DirectionHelpers.ToVector(clipDirX) * offset * cellSize);
							rect = rect.OffsetBy(DirectionHelpers.ToVector(clipDirX) * capSize * -0.5f);

							RendererWrapper.Current.DrawSprite(capTexture, color * renderOptions.Color, rect.A,
								rect.Size, Vector2.Zero, Vector2.One);
						}
					}
				}
				// The target texture is drawn on the final cell whatever the clipping.
				if (st2 == Direction.Undefined) {
					var targetTex = GetPathTargetTexture(renderOptions.ExitImageId);
					RendererWrapper.Current.DrawSprite(targetTex, color,
						pos * cellSize, cellSize, Vector2.Zero, Vector2.One);
				}
			}
		}

		/// <summary>
		/// Random(12345) fills per-cell numbers with a fixed seed, so jelly variants stay the same
		/// across runs. They are rebuilt only when the grid size changes.
		/// </summary>
		protected void InitCellVariations()
		{
			if (cellVariations == null || cellVariations.GetLength(0) != width || cellVariations.GetLength(1) != height) {
				var rnd = new Random(12345);
				cellVariations = new int[width, height];
				for (int x = 0; x < width; x++) {
					for (int y = 0; y < height; y++) {
						cellVariations[x, y] = rnd.Next();
					}
				}
			}
		}

		int[,] cellVariations;

		/// <summary>
		/// First draws collected-egg animations on the FlyingItems layer. Then it draws a jelly
		/// tile per cell as a ten-vertex fan on the half-cell lattice, with a variant chosen per
		/// cell. Finally it draws frame tiles on the corners of 2x2 blocks using the 4-bit jelly
		/// mask.
		/// </summary>
		private void RenderGalantine()
		{
			int galantineValue(int x, int y)
			{
				if (IsCellWithinBoard(x, y) && cells[x, y] != null)
				{
					if (cells[x, y].IsGalantine || cells[x, y].IsGalantineEgg)
						return 1;
				}
				return 0;
			}

			void DrawTile(ITexture texture, IntVector2 center, Color4 color, float scale)
			{
				for (int i = 0; i < galantineVertices.Length; i++)
				{
					// Lattice index (2x+2, 2y+2) maps to ((2x+1)/2) cells, which is the cell
					// center. Scale 1.3 pushes the eight outer vertices out to 0.65 cell.
					// Shockwave offsets are looked up at the unscaled lattice points.
					var vertexPos = (((Vector2)(center - IntVector2.One)) + (Vector2)fanOffsets[i] * scale) * 0.5f * CellSize;
					// add shockwave if available
					if (shockwaveVertexOffsets != null)
					{
						var realIntPos = center + fanOffsets[i];
						vertexPos += shockwaveVertexOffsets[realIntPos.X, realIntPos.Y];
					}

					galantineVertices[i].Pos = vertexPos;
					galantineVertices[i].UV1 = Vector2.Half + (Vector2)fanOffsets[i] * Vector2.Half;
					galantineVertices[i].UV2 = galantineVertices[i].UV1;
					galantineVertices[i].Color = color;
				}
				RendererWrapper.Current.DrawTriangleFan(texture, galantineVertices, galantineVertices.Length);
			}

			if (eggCollectedAnims.Count > 0)
			{
				SetRenderingLayer(BoardLayer.FlyingItems);
				var wrapper = RendererWrapper.Current;
				wrapper.PushState(WidgetRenderStates);
				foreach (var anim in eggCollectedAnims)
				{
					var node = (Node)anim;
					var frame = node as Frame;
					// Scissor clipping is switched off only while the render chain is built, then
					// restored for the frame's own update.
					frame.ClipChildren = ClipMethod.None;
					node.RenderChainBuilder?.AddToRenderChain(renderChain);
					frame.ClipChildren = ClipMethod.ScissorTest;
				}
				wrapper.DrawRenderChain(renderChain);
				wrapper.PopState();
				renderChain.Clear();
			}

			SetRenderingLayer(BoardLayer.Galantine);
			var rectangle = GetDrawingArea();
			for (var x = rectangle.Left; x < rectangle.Right; ++x)
			{
				for (var y = rectangle.Top; y < rectangle.Bottom; ++y)
				{
					var cell = cells[x, y];
					var color = ModulateAlpha(globalColor, TransitedAlpha(x, y));
					if (cell != null)
					{
						ITexture[] textures = null;
						if (cell.IsGalantineEgg)
						{
							// Egg and jelly levels index the second dimension from their first
							// enum value, so Galantine1 and GalantineEgg1 both map to 0.
							textures = galantineTextures[(int)GalantineTextureType.Egg, cell.blocked - CellBlocker.GalantineEgg1];
						}
						else if (cell.IsGalantine)
						{
							if (cell.Item != null)
								textures = galantineTextures[(int)GalantineTextureType.Marble, cell.blocked - CellBlocker.Galantine1];
							else
								textures = galantineTextures[(int)GalantineTextureType.Empty, cell.blocked - CellBlocker.Galantine1];
						}
						if (textures != null && textures.Length > 0)
						{
							ITexture tex;
							// Arrays with several variants pick one by cellVariations modulo the
							// variant count; a single-texture array skips the initialization.
							if (textures.Length > 1)
							{
								InitCellVariations();
								tex = textures[cellVariations[x, y] % textures.Length];
							}
							else tex = textures[0];
							DrawTile(tex, new IntVector2(x * 2 + 2, y * 2 + 2), color, 1.3f);
						}
					}
				}
			}

			rectangle = GetDrawingArea();
			// The corner pass starts one cell up and left so blocks straddling the top and left
			// edges are included.
			rectangle.A -= IntVector2.One;
			for (var x = rectangle.Left; x < rectangle.Right; ++x)
			{
				for (var y = rectangle.Top; y < rectangle.Bottom; ++y)
				{
					var v = galantineValue(x + 1, y) + (galantineValue(x, y) << 1) + (galantineValue(x, y + 1) << 2) + (galantineValue(x + 1, y + 1) << 3);
					if (v > 0)
					{
						var color = ModulateAlpha(globalColor, TransitedAlpha(x, y));
						// Lattice index (2x+3, 2y+3) is the corner shared by cells x and x+1,
						// which is pixel (x+1) * CellSize.
						DrawTile(galantineFrameTextures[v], new IntVector2(x * 2 + 3, y * 2 + 3), color, 1f);
					}
				}
			}
		}

		/// <summary>
		/// Shared by every board and read only in the constructor. With the default true, new
		/// boards skip the entrance animation.
		/// </summary>
		public static bool NoTransitionEffect = true;

		/// <summary>
		/// 0 until progress 1, rising to 1 at 1.1; for example, 1.05 gives 0.5.
		/// </summary>
		private float CalcTransitionAlpha()
		{
			return ((fieldTransitionProgress - 1) / 0.1f).Clamp(0, 1);
		}

		protected virtual Color4 GetTilesColor()
		{
			return ModulateAlpha(globalColor, (byte)(255 * CalcTransitionAlpha()));
		}

		/// <summary>
		/// Armour level 1 and level 2 bubbles are drawn on separate layers so level 2 lies above
		/// level 1.
		/// </summary>
		private void RenderTiles()
		{
			var color = GetTilesColor();
			SetRenderingLayer(BoardLayer.ArmourLevel1);
			RenderBubbles(color, 1);
			SetRenderingLayer(BoardLayer.ArmourLevel2);
			RenderBubbles(color, 2);
		}

		/// <summary>
		/// Items are drawn only after the field transition reaches 1, walking rows top to bottom so
		/// lower rows overlap upper ones. The layer is reset to Items for each cell and raised for
		/// flying, dying, swapping, zoomed or jelly items. Chains and locks are drawn over the item
		/// on the same layer.
		/// </summary>
		private void RenderItems()
		{
			if (fieldTransitionProgress >= 1) {
				var color = ModulateAlpha(globalColor, (byte)(255 * CalcTransitionAlpha()));
				var cellSize = CellSize;
				PrepareBonuses(color);
				var rectangle = GetDrawingArea();
				for (var y = rectangle.Top; y < rectangle.Bottom; ++y) {
					for (var x = rectangle.Left; x < rectangle.Right; ++x) {
						SetRenderingLayer(BoardLayer.Items);
						var cell = cells[x, y];
						if (cell?.Item != null) {
							switch (cell.state) {
							case CellState.FlyingTo:
							case CellState.DyingSpiral:
							case CellState.DyingSpecial:
								SetRenderingLayer(BoardLayer.FlyingItems);
								break;
							default:
								// Only the swap target of a swapping pair is raised, so it passes
								// over the item it trades places with.
								if (cell.swapTarget && (cell.state == CellState.SwappingForward || cell.state == CellState.SwappingBackward) ||
									cell.Item.zoomInFactor > 1.0f) {
									SetRenderingLayer(BoardLayer.SwappingItem);
								} else if (cell.IsGalantine) {
									SetRenderingLayer(BoardLayer.GalantineItems);
								}
								break;
							}
							DrawItem(cell.Item);
						}
						if (cell != null && cell.IsChained && cell.chainBreakAni == null) {
							var index = cell.blocked == CellBlocker.DoubleChain ? 1 : 0;
							var pos = new Vector2(x + 0.5f, y + 0.5f) * cellSize;
							// Chain sizes from the scene are divided by 100 and multiplied by
							// CellSize, so a chain 100 units wide in the scene spans exactly one
							// cell.
							Vector2 chSize = chainSizes[index] / 100.0f * cellSize;
							RendererWrapper.Current.DrawSprite(chainTextures[index], color, pos - chSize * 0.5f,
								chSize, Vector2.Zero, Vector2.One);
						}
						if (cell != null && cell.blocked == CellBlocker.Lock) {
							var pos = new Vector2(x + 0.5f, y + 0.5f) * cellSize;
							float key_size = Mathf.Max(CellSize.X, CellSize.Y);
							var texSize = new Vector2(key_size, key_size);
							var lockColor = color;
							// Lock colors outside the palette leave the lock untinted.
							if (cell.LockColor >= 0 && cell.LockColor < palette.Length) {
								lockColor *= palette[cell.LockColor];
							}
							RendererWrapper.Current.DrawSprite(lockTexture, lockColor, pos - texSize * 0.5f, texSize,
								Vector2.Zero, Vector2.One);
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs before items are drawn. Live bonus items get their widget created or refreshed,
		/// while dying ones start "Hide" and release the widget. A dying flash bomb that remembers
		/// a marble kind is colorized with it. Each remaining widget then follows the item's
		/// position and the given color.
		/// </summary>
		private void PrepareBonuses(Color4 globalColor)
		{
			for (int y = 0; y < cells.GetLength(1); y++) {
				for (int x = 0; x < cells.GetLength(0); x++) {
					var cell = cells[x, y];
					if (cell?.Item == null) {
						continue;
					}
					if (!(cell.state == CellState.Dying || cell.state == CellState.DyingSpiral || cell.state == CellState.DyingSpecial)) {
						if (cell.Item.IsBonusOrFlash) {
							EnsureBonusWidget(cell);
						}
					} else if (cell.Item.bonusWidget != null) {
						var widget = RemoveBonusWidget(cell.Item, "Hide");
						// The widget returned by RemoveBonusWidget can be null when "Hide" could
						// not start, and Colorize is still called on it.
						if (cell.Item.kind == ItemKind.ItemFlashBombKind &&
							cell.Item.dyingFlashBonus &&
							Item.GetIsMarble(cell.Item.dyingFlashBonusKind)
						) {
							Colorize(widget, cell.Item.dyingFlashBonusKind);
						}
					}

					var bonus = cell.Item.bonusWidget;
					if (bonus != null) {
						bonus.Position = cell.Item.position;
						bonus.Color = globalColor;

						// WORKAROUND: The animation has to be reset if the LineBonus gets updated after it's stopped.
						var isFalling = cell.state == CellState.Falling || cell.state == CellState.Landed;
						if (isFalling && bonus.CurrentAnimation != "Fall") {
							bonus.TryRunAnimation("Fall");
						} else if (!isFalling && bonus.CurrentAnimation == "Fall") {
							bonus.RunAnimation("Drop");
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws a widget that is not necessarily in the tree by building its render chain and
		/// applying a translation by offset. The frame's world transform is added unless the
		/// current layer is the enum's default value. The chain is cleared afterwards.
		/// </summary>
		private void RenderWidgetInBoardSpace(Widget widget, Vector2 offset)
		{
			var transform1 = currentRenderingLayer != default(BoardLayer)
				? frame.LocalToWorldTransform : Matrix32.Identity;

			widget.RenderChainBuilder?.AddToRenderChain(renderChain);
			RendererWrapper.Current.PushState(WidgetRenderStates);
			RendererWrapper.Current.Transform2 = Matrix32.Translation(offset) * transform1;
			RendererWrapper.Current.DrawRenderChain(renderChain);
			RendererWrapper.Current.PopState();
			renderChain.Clear();
		}

		/// <summary>
		/// Throws for any kind other than the five bonus kinds, so callers must check
		/// IsBonusOrFlash first.
		/// </summary>
		protected static string GetBonusWidgetId(ItemKind kind)
		{
			switch (kind) {
			case ItemKind.HorizontalBomb: return "LineHoriz";
			case ItemKind.VerticalBomb: return "LineVert";
			case ItemKind.AreaBomb: return "BonusBomb";
			case ItemKind.Kite: return "BonusKiteNew";
			case ItemKind.ItemFlashBombKind: return "BonusLightning";
			default: throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Creates a bonus widget when none exists or when the item's kind no longer matches its
		/// id. It does nothing while dontShowBonusWidgetTimeout is positive.
		/// </summary>
		private void EnsureBonusWidget(Cell cell)
		{
			var item = cell.Item;
			if (item.bonusWidget == null || item.bonusWidget.Id != GetBonusWidgetId(item.kind)) {
				if (item.dontShowBonusWidgetTimeout > 0) {
					return;
				}
				item.bonusWidget = BoardAnimsFrame[GetBonusWidgetId(item.kind)].Clone<Widget>();
				var w = item.bonusWidget;
				// Registered so Update keeps animating the widget while it lives outside the tree.
				bonusWidgets.Add(new WeakReference<Widget>(w));
				if (Bot.FrameSkipMode) {
					return;
				}
				// Jelly and ice cells prefer a "Stand" pose when the widget has one; otherwise the
				// widget plays "Show".
				if (!(cell.IsGalantine || cell.IsIce) || !w.TryRunAnimation("Stand")) {
					w.RunAnimation("Show");
				}

				if (item.kind == ItemKind.ItemFlashBombKind) {
					var effectUpdater = new FlashBonusGlowEffect(item, w, this);
					w.Updating += effectUpdater.Update;
				}

				// A small update applies the first animation frame before the widget is drawn, so
				// it never renders in its raw template pose.
				w.Update(0.01f);
			} else {
				var isGalantine = cell.IsGalantine;
				// A widget still standing after its cell stops being jelly moves on to "Loop", or
				// "Show" if there is no loop.
				if (!isGalantine && item.bonusWidget.CurrentAnimation == "Stand" && !item.bonusWidget.TryRunAnimation("Loop")) {
					item.bonusWidget.RunAnimation("Show");
				}
			}
		}

		/// <summary>
		/// Detaches the item's bonus widget when no animation is asked for, when the animation is
		/// already running, in frame-skip mode, or when it can be started. Otherwise the item keeps
		/// the widget and null is returned. With an animation outside frame-skip mode, the widget
		/// joins the tree on the BonusFalling layer and cleans itself up.
		/// </summary>
		protected Widget RemoveBonusWidget(Item item, string ani = null, Action onStartFalling = null)
		{
			var widget = item.bonusWidget;
			if (widget != null && (ani == null || (widget.CurrentAnimation == ani && widget.IsRunning) ||
					Bot.FrameSkipMode || widget.TryRunAnimation(ani)
			)) {
				item.bonusWidget = null;
				// Also drops dead weak references while removing this widget's entry.
				bonusWidgets.RemoveAll(widgetRef => !widgetRef.TryGetTarget(out var w) || w == widget);
				if (ani != null && !Bot.FrameSkipMode) {
					widgets.AddNode(widget);
					widget.Layer = (int)BoardLayer.BonusFalling;
					// Line bonuses fly off with simulated physics. Other bonuses dispose
					// themselves when their animation stops.
					if (widget.Id == "LineHoriz" || widget.Id == "LineVert") {
						SetupLineBonusFallPhysics(widget, onStartFalling);
					} else {
						widget.AnimationStopped += widget.UnlinkAndDispose;
					}
				}
				return widget;
			}
			return null;
		}

		protected void SetupLineBonusFallPhysics(Widget widget, Action onStartFalling = null)
		{
			// Launch velocity is 900 to 1100 px/s upward (negative y) and up to 280 px/s sideways.
			// The spin direction follows the sign of the sideways speed.
			var velocity = new Vector2(Mathf.RandomFloat(-280f, 280f), Mathf.RandomFloat(-1100f, -900f));

			float rotationSpeed;
			if (velocity.X < 0) {
				rotationSpeed = Mathf.RandomFloat(-270f, -70f);
			} else {
				rotationSpeed = Mathf.RandomFloat(70f, 270f);
			}

			var lineGroup = widget["LineGroup"];
			var rotationWidgets = new Widget[] { lineGroup["Line"], lineGroup["Shadow"] };

			bool started = false;
			// Motion waits for the "HideFall" marker, which also calls onStartFalling when one is
			// given.
			lineGroup.Markers["HideFall"].CustomAction = () => {
				started = true;
				onStartFalling.SafeInvoke();
			};

			float totalTime = 0f;
			// Simple Euler integration with gravity 5700 px/s² applied before the position update.
			widget.Updating += dt => {
				if (started == false) {
					return;
				}
				var dt1 = Mathf.Min(dt, 0.06f); // Avoid fly-away during frame hiccups.
				const float g = 5700f;
				velocity += new Vector2(0, g * dt1);
				widget.Position += velocity * dt1;
				foreach (var w in rotationWidgets) {
					w.Rotation += rotationSpeed * dt1;
				}

				// Lifetime counts the real dt from the moment falling starts, so the widget
				// unlinks one second later. For example, a 0.1 s frame moves it by 0.06 s of
				// motion but ages it 0.1 s.
				totalTime += dt;
				if (totalTime > 1f) {
					widget.Unlink();
				}
			};
		}

		/// <summary>
		/// Draws overlays after items on OverAnimatedItems: turn counters for widget-animated items
		/// and keys. It fades in like CalcTransitionAlpha and walks all cells, not just the drawing
		/// area.
		/// </summary>
		private void PostRenderItems()
		{
			SetRenderingLayer(BoardLayer.OverAnimatedItems);
			if (fieldTransitionProgress >= 1) {
				const float fiftyPercentAlphaDelta = 0.1f;
				float alpha = (fieldTransitionProgress - 1) / fiftyPercentAlphaDelta;
				alpha = Mathf.Clamp(alpha, 0, 1);
				var color = ModulateAlpha(globalColor, (byte)(255 * alpha));
				for (int x = 0; x < width; x++) {
					for (int y = 0; y < height; y++) {
						var cell = cells[x, y];
						if (cell != null && cell.Item != null) {
							PostDrawItem(cell, color);
						}
					}
				}
			}
		}

		/// <summary>
		/// Chooses the texture and draw size for an item. Cornerstones come first, then trash,
		/// stickers, the random placeholders, mystery bags, and finally marbles by texture type. A
		/// size left at zero falls back to the texture's image size, or 93 by 93 without a texture.
		/// </summary>
		public void GetItemTextureAndSize(
			Item item, out ITexture tex, out Vector2 imageSize, MarbleTextureType type)
		{
			tex = null;
			imageSize = Vector2.Zero;
			if (item.kind == ItemKind.ItemCornerstoneKind) {
				if (item.ExtraDropSize > 0) {
					// Big drop textures are loaded on first use per size and then reused.
					if (bigCornerstoneTextures[item.ExtraDropSize - 1] == null) {
						bigCornerstoneTextures[item.ExtraDropSize - 1] = new SerializableTexture("Shell/Board/Items/BigDrop" + item.ExtraDropSize);
					}
					tex = bigCornerstoneTextures[item.ExtraDropSize - 1];
					var rotatedImageSizeOffset = item.cell != null &&
						(item.cell.FallDirection == Direction.Left || item.cell.FallDirection == Direction.Right) ?
						Vector2.Right : Vector2.Down;
					// A big drop stretches along its fall axis to 1 + 2n cells; for example,
					// ExtraDropSize 2 falling Down is 1 by 5 cells.
					imageSize = (Vector2.One + (item.ExtraDropSize * 2) * rotatedImageSizeOffset) * CellSize;
				} else {
					tex = cornerstoneTexture;
				}
			} else if (item.IsTrash) {
				// Trash levels 1 to 4 map to slots 0 to 3.
				tex = trashTextures[item.TrashLevel - 1];
			} else if (item.IsSticker) {
				if (item.kind == ItemKind.ItemSticker1Kind) {
					tex = stickerTextures[0]; // Sticker1
					imageSize = stickerTextureSizes[0];
				}
				if (item.kind == ItemKind.ItemSticker2Kind) {
					tex = stickerTextures[3]; // Sticker2
					imageSize = stickerTextureSizes[3];
				}
				if (item.kind == ItemKind.ItemSticker3Kind) {
					tex = stickerTextures[4]; // Sticker3
					imageSize = stickerTextureSizes[4];
				}
			} else if (item.kind == ItemKind.ItemRandom) {
				tex = item.modifier == ModType.MysteryBag ? randomMysteryBagTexture : randomItemTexture;
				imageSize = CellSize;
			} else if (item.kind == ItemKind.ItemRandom1) {
				tex = randomItemTexture1;
				imageSize = CellSize;
			} else if (item.kind == ItemKind.ItemRandom2) {
				tex = randomItemTexture2;
				imageSize = CellSize;
			} else if (item.modifier == ModType.MysteryBag && (int)item.kind >= (int)ItemKind.Start) {
				tex = mysteryBagTextures[(int)item.kind - (int)ItemKind.Start];
			} else {
				tex = GetMarbleTexture(item.kind, type);
			}
			if (imageSize == Vector2.Zero) {
				imageSize = tex != null
					? tex.ImageSize
					: new Vector2(93, 93);
			}
		}

		/// <summary>
		/// Returns true only when the capsule was just created. Later calls leave the existing
		/// capsule untouched.
		/// </summary>
		private bool InitDropCapsule(Item item)
		{
			if (item.DropCapsule == null) { // First run.
				item.DropCapsule = FindDropCapsuleTemplate(item).Clone<Widget>();
				item.DropCapsule.RunAnimation("Idle");
				item.DropCapsule.Update(0); // Initial rough update for proper scene de-serialization on the next step.
				return true;
			}
			return false;
		}

		private Widget FindDropCapsuleTemplate(Item item)
		{
			var result = dropTemplates.FindCornerstoneTemplate(item.CustomDropId);
			return result ?? DropCapsuleDefaultTemplate;
		}

		/// <summary>
		/// Draws one item without a widget, or only its bonus when the item is animated by a
		/// widget. Scale and offset are built up from dying shrink, swap bulge, walker swap, two
		/// bob effects and two highlight pulses, then multiplied by zoomInFactor. Cornerstones
		/// render their capsule widget with stencil clipping; other items draw a clipped sprite
		/// plus optional highlight and Montpensier overlay, then a time-bonus sprite and a turn
		/// counter.
		/// </summary>
		public virtual void DrawItem(Item item)
		{
			if (Bot.FrameSkipMode) {
				return;
			}
			var iceBomb = item.cell;
			var isGalantine = iceBomb != null && iceBomb.blocked == CellBlocker.Galantine3 && item.IsBonusOrFlash;
			// Widget-animated items draw themselves in the tree, so only the bonus is drawn here,
			// except in Galantine3 cells.
			if (item.widget != null) {
				if (!isGalantine) {
					DrawBonusFromItem(item, 1, Vector2.Zero, 0);
				}
				return;
			}

			Vector2 off = new Vector2(0, 0);
			float scale = 1.0f;
			float highlight = 0;
			var cell = item.cell;
			// Dying marbles and cornerstones are not drawn here. Other non-bonus items shrink to
			// nothing in a quarter of the timer's unit (scale 1 - 4 * timer).
			if (cell != null && cell.state == CellState.Dying) {
				if ((int)item.kind >= (int)ItemKind.Start || item.kind == ItemKind.ItemCornerstoneKind) {
					return;
				} else if (!item.IsBonusOrFlash) {
					var t = cell.timer * 4;
					scale = NumericExtensions.Clamp(1 - t, 0, 1);
				}
			} else {
				if (cell != null && (cell.state == CellState.SwappingForward || cell.state == CellState.SwappingBackward)) {
					if (item.bonusWidget == null
						|| item.kind != ItemKind.AreaBomb
						|| !item.bonusWidget.CurrentAnimation.StartsWith("Shift_")
					) {
						// The swap target bulges to 1.5 at the middle of the swap: at timer =
						// SwapTime / 2 the squared term is 0. The other item keeps scale 1.
						scale = 1f + (1f - ((cell.timer / SwapTime) * 2 - 1).Sqr()) * (cell.swapTarget ? 0.5f : 0);
					}
				} else if (cell != null && cell.state == CellState.SwappingWithWalker) {
					// Swapping with a walker shrinks the item by DefaultShakeEffectTime at the
					// midpoint of a 0.3 s swap.
					scale = 1f - (1f - ((cell.timer / 0.3f) * 2 - 1).Sqr()) * DefaultShakeEffectTime;
				}
			}
			if (item.bobEffectTimer > 0) {
				// Triangle pulse like the shake offset: up to 3% larger and 4 px along
				// bobEffectAngle in degrees.
				float t = item.bobEffectTimer / (float)BobEffectTime;
				t = 1.0f - NumericExtensions.Abs(t - 0.5f) * 2.0f;
				scale += t * 0.03f;
				off = off + Vector2.CosSinRough(item.bobEffectAngle * Mathf.Pi / 180.0f) * (t * 4.0f);
			}
			if (item.bobEffectTimer2 > 0)
			{
				float t = item.bobEffectTimer2 / BobEffectTime2;
				// The second half of this bob uses a square root, which keeps the offset larger
				// for longer as it returns.
				var invert = t > 0.5f;
				t = 1.0f - NumericExtensions.Abs(t - 0.5f) * 2.0f;
				if (invert) {
					t = Mathf.Pow(t, 0.5f);
				}
				off = off + DirectionHelpers.ToVector(item.bobEffect2Direction) * (t * 3.0f);
			}

			if (item.matchHighlightTimer > 0)
			{
				const int times = 3;
				var pi = Mathf.Pi * 2;
				// Three full cosine pulses while the timer runs through 2: k is 0 at whole pulse
				// counts and 1 halfway between. The result adds up to 20% scale and 0.5 additive
				// highlight.
				var k = item.matchHighlightTimer / 2 * times;
				k = Mathf.Cos(k * pi) * -0.5f + 0.5f;
				scale += 0.2f * k;
				highlight = 0.5f * k;
			}
			// Two pulses over ComboHighlightTime that also nudge the item 10% of a cell along
			// comboHighlightDirection.
			if (item.comboHighlightTimer > 0 && item.comboHighlightTimer < ComboHighlightTime) {
				const int times = 2;
				var pi = Mathf.Pi * 2;
				var k =  item.comboHighlightTimer / ComboHighlightTime * times;
				k = Mathf.Cos(k * pi) * -0.5f + 0.5f;
				scale += 0.1f * k;
				highlight = 0.3f * k;
				off += CellSize * (Vector2)item.comboHighlightDirection * 0.1f * k;
			}

			scale *= item.zoomInFactor;
			var pos = item.position + off;
			// Ice bombs are drawn at 90% of the computed scale to leave room for the turn counter
			// ring.
			bool IceBombModifier = item.turnLimit > 0 && item.iceBomb;
			var red = Color4.White;
			ITexture tex;
			Vector2 imageSize;
			MarbleTextureType textureType = MarbleTextureType.ItemWithShadow;
			if (cell != null) {
				if (cell.state == CellState.DyingSpecial || cell.state == CellState.DyingSpiral) {
					textureType = MarbleTextureType.OnlyItem;
				}
			}
			GetItemTextureAndSize(item, out tex, out imageSize, textureType);

			red *= globalColor;
			if (!isGalantine) {
				DrawBonusFromItem(item, scale, off, highlight);
			}

			// The time-bonus sprite below uses the unreduced scale.
			var additionalSizeForIceBomb = scale;
			if (IceBombModifier)
				additionalSizeForIceBomb = scale * 0.9f;

			if (item.kind == ItemKind.ItemCornerstoneKind) {
				InitDropCapsule(item);
				item.DropCapsule.Position = pos;
				item.DropCapsule.Scale = Vector2.One * additionalSizeForIceBomb;
				item.DropCapsule.Color = red;

				// A clipped cornerstone is rendered only through its cell's stencil value. When a
				// teleport pair offset exists, a second copy is drawn through the source cell's
				// value. A clipped cornerstone whose cell has value 0 is not drawn at all.
				if (item.clipping != 0 && spawnerClippingStencilValues != null) {
					var colors = spawnerClippingStencilValues[item.cell.Coordinate.X, item.cell.Coordinate.Y];
					if (colors > 0) {
						RendererWrapper.Current.PushState(RenderState.ScissorTest);
						ApplyStencilMask(colors, CompareFunc.Equal);
						RenderWidgetInBoardSpace(item.DropCapsule, Vector2.Zero);
						// Non-cloned another cornerstones target clipping
						if (item.clippingPairOffset != Vector2.Zero && item.cell.teleportSource != InvalidCell) {
							colors = spawnerClippingStencilValues[item.cell.teleportSource.X, item.cell.teleportSource.Y];
							if (colors > 0) {
								ApplyStencilMask(colors, CompareFunc.Equal);
								RenderWidgetInBoardSpace(item.DropCapsule, item.clippingPairOffset);
							}
						}
						RendererWrapper.Current.PopState();
					}
				} else {
					RenderWidgetInBoardSpace(item.DropCapsule, Vector2.Zero);
				}
			} else if (tex != null) {
				// Sprite size and position follow the reduced ice-bomb scale, centered on the item
				// position.
				var imageSize2 = imageSize * additionalSizeForIceBomb;
				var position1 = pos - imageSize2 * 0.5f;
				DrawSpriteClipped(item, tex, red, position1, imageSize2);
				if (highlight > 0) {
					RendererWrapper.Current.PushState(RenderState.AlphaBlend);
					RendererWrapper.Current.Blending = Blending.Additive;
					DrawSpriteClipped(item, tex, red * Color4.FromFloats(1, 1, 1, highlight), position1, imageSize2);
					RendererWrapper.Current.PopState();
				}
				// The Montpensier overlay also shows while fading out, going fully transparent
				// over 0.2 s.
				if (item.montpensier || item.montpensierFadeOutTimer > 0) {
					var color = red;
					if (item.montpensierFadeOutTimer > 0) {
						color = color.Transparentify(1f - item.montpensierFadeOutTimer / 0.2f);
					}
					RendererWrapper.Current.PushState(RenderState.World);
					// Unit square to Montpensier rectangle, then item scale, then translation to
					// the sprite's corner; the sprite is drawn as a 1 by 1 quad.
					RendererWrapper.Current.MultiplyTransform1(montpensierTransforms[(int)item.kind - (int)ItemKind.Start] * Matrix32.Scaling(additionalSizeForIceBomb, additionalSizeForIceBomb) * Matrix32.Translation(position1));
					RendererWrapper.Current.DrawSprite(montpensierTexture, color, Vector2.Zero, Vector2.One, Vector2.Zero, Vector2.One);
					RendererWrapper.Current.PopState();
				}
			}

			if (item.timeBonus) {
				RendererWrapper.Current.DrawSprite(
					timeBonusTexture, red, pos - imageSize * scale * 0.5f,
					imageSize * scale, Vector2.Zero, Vector2.One);
			}

			// Turn counters use the unreduced scale, so the ring surrounds the smaller ice-bomb
			// sprite.
			if (item.turnLimit > 0)
				DrawTurnsOverlay(item, globalColor, pos, scale, item.iceBomb);
		}

		/// <summary>
		/// Spawning bonuses draw on the SpawningBonus layer and restore the previous one. Clipped
		/// bonuses draw through their cell's stencil value, plus a second copy at the pair offset
		/// through the teleport source's value. Clipped bonuses on an unmarked cell, and all
		/// others, draw plainly.
		/// </summary>
		private void DrawBonusFromItem(Item item, float scale, Vector2 offset, float highlight)
		{
			if (item.bonusWidget != null) {
				if (item.spawningBonus) {
					var prev = SetRenderingLayer(BoardLayer.SpawningBonus);
					DrawBonus(item.bonusWidget, scale, offset, highlight);
					SetRenderingLayer(prev);
				}
				else if (item.clipping != 0 && spawnerClippingStencilValues != null) {
					var colors = spawnerClippingStencilValues[item.cell.Coordinate.X, item.cell.Coordinate.Y];
					if (colors > 0) {
						RendererWrapper.Current.PushState(RenderState.ScissorTest);
						ApplyStencilMask(colors, CompareFunc.Equal);
						DrawBonus(item.bonusWidget, scale, offset, highlight);
						// Non-cloned another cornerstones target clipping
						if (item.clippingPairOffset != Vector2.Zero && item.cell.teleportSource != InvalidCell) {
							colors = spawnerClippingStencilValues[item.cell.teleportSource.X, item.cell.teleportSource.Y];
							if (colors > 0) {
								ApplyStencilMask(colors, CompareFunc.Equal);
								DrawBonus(item.bonusWidget, scale, offset + item.clippingPairOffset, highlight);
							}
						}
						RendererWrapper.Current.PopState();
					} else {
						DrawBonus(item.bonusWidget, scale, offset, highlight);
					}
				} else {
					DrawBonus(item.bonusWidget, scale, offset, highlight);
				}
			}
		}

		protected void DrawBonus(Widget bonusWidget, float scale, Vector2 offset, float highlight)
		{
			var oldScale = bonusWidget.Scale;
			var oldColor = bonusWidget.Color;
			// Tint and scale are applied only for this draw and restored at the end, because the
			// widget keeps animating between frames.
			bonusWidget.Color = oldColor * globalColor;
			bonusWidget.Scale *= new Vector2(scale);
			RenderWidgetInBoardSpace(bonusWidget, offset);
			if (highlight > 0) {
				var oldBlending = bonusWidget.Blending;
				bonusWidget.Blending = Blending.Additive;
				bonusWidget.Color = bonusWidget.Color * Color4.FromFloats(1, 1, 1, highlight);
				RenderWidgetInBoardSpace(bonusWidget, offset);
				bonusWidget.Blending = oldBlending;
			}
			bonusWidget.Color = oldColor;
			bonusWidget.Scale = oldScale;
		}

		/// <summary>
		/// Radius is 0.9 of the average cell side times scale; for example, 76.5 px at CellSize 85.
		/// One fan slice is drawn per turn of the limit, and turnsLeft of them are fully colored.
		/// </summary>
		private void DrawTurnsOverlay(Item item, Color4 color, Vector2 position, float scale, bool snowflakeIcon)
		{
			DrawFan(position, (CellSize.X + CellSize.Y) * 0.5f * 0.9f * scale, color, item.turnLimit, item.turnsLeft);
			if (snowflakeIcon == true) {
				var snowflakeSize2D = (Vector2)iceBombIcoTexture.ImageSize * 1.4f;
				RendererWrapper.Current.DrawSprite(iceBombIcoTexture, color, position - snowflakeSize2D * scale * 0.5f,
					snowflakeSize2D * scale, Vector2.Zero, Vector2.One);
			}
		}

		/// <summary>
		/// Adds the MarbleGroup's offset from its parent's center to the item position, so overlays
		/// follow the animated marble. The item must have a widget.
		/// </summary>
		Vector2 GetItemPositionFromAnimation(Cell cell)
		{
			var basePos = cell.Item.position;
			var marbleGroup = cell.Item.widget.TryFindNode("MarbleGroup");
			if (marbleGroup != null) {
				basePos += ((Widget)marbleGroup).Position - ((Widget)marbleGroup.Parent).Size * 0.5f;
			}
			return basePos;
		}

		private void DrawItemAfterWidget(Cell cell, Color4 globalColor)
		{
			// Turn counters follow the animated position and are skipped once the cell is dying.
			if (cell.state != CellState.Dying && cell.Item.turnLimit > 0) {
				// get original position, before scale animation
				var itemPosition = GetItemPositionFromAnimation(cell);
				DrawTurnsOverlay(cell.Item, globalColor, itemPosition, 1, cell.Item.iceBomb);
			}

		}

		private void PostDrawItem(Cell cell, Color4 globalColor)
		{
			if (cell.Item.widget != null) {
				DrawItemAfterWidget(cell, globalColor);
			}

			if (cell.Item.HaveKey) {
				// Keys follow the animated marble when a widget exists and are sized to 0.8 of the
				// average cell side.
				Vector2 itemPosition = cell.Item.widget != null ? GetItemPositionFromAnimation(cell) : cell.Item.position;
				var size = new Vector2((CellSize.X + CellSize.Y) / 2 * 0.8f);
				DrawSpriteClipped(cell.Item, keyTexture, globalColor, itemPosition - size / 2, size);
			}
		}

		/// <summary>
		/// Draws a sprite rotated about its center. With clipping, it cuts clip (capped at 1) from
		/// the clipDirection side. When a pair offset exists it also draws, unrotated, the piece at
		/// leftTop + offset with 1 - clip cut from clippingPairDirection. For example, clip 0.3
		/// hides 30% at the source and 70% at the pair.
		/// </summary>
		static void DrawSpriteClipped(Item item, ITexture tex, Color4 color, Vector2 leftTop, Vector2 imageSize)
		{
			var clip = item.clipping;
			var rot = item.rotation;
			Vector2 ltt;
			if (rot != 0) {
				RendererWrapper.Current.PushState(RenderState.World);
				RendererWrapper.Current.MultiplyTransform1(Matrix32.TransformationRough(Vector2.Zero, Vector2.One,
					rot * Mathf.Pi / 180, leftTop + imageSize / 2));
				ltt = -imageSize / 2;
			} else {
				ltt = leftTop;
			}
			if (clip > 0) {
				var offs2 = item.clippingPairOffset;
				clip = Mathf.Min(clip, 1);
				DrawClippedHelper(tex, color, ltt, imageSize, clip, item.clipDirection);
				if (rot != 0) {
					RendererWrapper.Current.PopState();
				}
				if (offs2 != Vector2.Zero) {
					ltt = leftTop + offs2;
					DrawClippedHelper(tex, color, ltt, imageSize, 1 - clip, item.clippingPairDirection);
				}
			} else {
				RendererWrapper.Current.DrawSprite(tex, color, ltt, imageSize, Vector2.Zero, Vector2.One);
				if (rot != 0) {
					RendererWrapper.Current.PopState();
				}
			}
		}

		/// <summary>
		/// Draws the part left after cutting clip from the clipDir side, plus a gradient strip of
		/// width gr that fades from the cut edge into the hidden side. gr equals clip below 0.1,
		/// rises from 0.1 to 0.15 between 0.1 and 0.85 (for example, 0.475 gives 0.125), and is 1 -
		/// clip above 0.85. Above 0.85 the color is also passed through Transparentify.
		/// </summary>
		private static void DrawClippedHelper(ITexture tex, Color4 color, Vector2 leftTop, Vector2 imageSize,
			float clip, Direction clipDir)
		{
			var r = new Rectangle();
			r.A.X = clipDir == Direction.Left ? clip : 0;
			r.A.Y = clipDir == Direction.Up ? clip : 0;
			r.B.X = clipDir == Direction.Right ? clip : 0;
			r.B.Y = clipDir == Direction.Down ? clip : 0;
			// r2 is the visible UV rectangle; a Down cut of 0.3, for example, keeps 0 to 0.7
			// vertically.
			var r2 = new Rectangle(r.A, Vector2.One - r.B);
			float gr = 0;
			if (clip > 0.85f) {
				color = color.Transparentify(((clip - 0.85f) * (1.0f / 0.15f)));
				gr = 1 - clip;
			} else if (clip < 0.1f) {
				gr = clip;
			} else {
				gr = Mathf.Lerp((clip - 0.1f) / 0.75f, 0.1f, 0.15f);
			}
			if (gr > 0) {
				var transp = color;
				transp.A = 0;
				var r3 = r2;
				// Non-cardinal directions get no gradient strip.
				switch (clipDir)
				{
				case Direction.Left:
					r3.Right = r3.Left; r3.Left -= gr;
					break;
				case Direction.Up:
					r3.Bottom = r3.Top; r3.Top -= gr;
					break;
				case Direction.Right:
					r3.Left = r3.Right; r3.Right += gr;
					break;
				case Direction.Down:
					r3.Top = r3.Bottom; r3.Bottom += gr;
					break;
				default:
					gr = 0;
					break;
				}
				if (gr > 0) {
					DrawGradient(tex, new Rectangle(leftTop + r3.A * imageSize, leftTop + r3.B * imageSize), r3, clipDir, color, transp);
				}
			}
			RendererWrapper.Current.DrawSprite(tex, color, leftTop + r2.A * imageSize, (r2.B - r2.A) * imageSize, r2.A, r2.B);
		}

		/// <summary>
		/// Draws a quad with color1 on the edge touching the visible part and color2 on the far
		/// edge of the strip. Throws for non-cardinal directions, which DrawClippedHelper never
		/// passes.
		/// </summary>
		private static void DrawGradient(ITexture tex, Rectangle rc, Rectangle uv, Direction dir, Color4 color1, Color4 color2)
		{
			fanVertices[0].Pos = new Vector2(rc.Left, rc.Top);
			fanVertices[1].Pos = new Vector2(rc.Right, rc.Top);
			fanVertices[2].Pos = new Vector2(rc.Right, rc.Bottom);
			fanVertices[3].Pos = new Vector2(rc.Left, rc.Bottom);
			fanVertices[0].UV1 = new Vector2(uv.Left, uv.Top);
			fanVertices[1].UV1 = new Vector2(uv.Right, uv.Top);
			fanVertices[2].UV1 = new Vector2(uv.Right, uv.Bottom);
			fanVertices[3].UV1 = new Vector2(uv.Left, uv.Bottom);
			fanVertices[0].UV2 = fanVertices[0].UV1;
			fanVertices[1].UV2 = fanVertices[1].UV1;
			fanVertices[2].UV2 = fanVertices[2].UV1;
			fanVertices[3].UV2 = fanVertices[3].UV1;
			switch (dir) {
			case Direction.Left:
				fanVertices[0].Color = color2;
				fanVertices[1].Color = color1;
				fanVertices[2].Color = color1;
				fanVertices[3].Color = color2;
				break;
			case Direction.Up:
				fanVertices[0].Color = color2;
				fanVertices[1].Color = color2;
				fanVertices[2].Color = color1;
				fanVertices[3].Color = color1;
				break;
			case Direction.Right:
				fanVertices[0].Color = color1;
				fanVertices[1].Color = color2;
				fanVertices[2].Color = color2;
				fanVertices[3].Color = color1;
				break;
			case Direction.Down:
				fanVertices[0].Color = color1;
				fanVertices[1].Color = color1;
				fanVertices[2].Color = color2;
				fanVertices[3].Color = color2;
				break;
			default:
				throw new ArgumentException();
			}
			RendererWrapper.Current.DrawTriangleFan(tex, fanVertices, 4);
		}

		/// <summary>
		/// Rows slide in from alternating sides: even rows start one cell right, odd rows one cell
		/// left, by 1 - row progress. For example, an even row at progress 0.25 is at x + 0.75.
		/// </summary>
		private Vector2 TransitedPosition(int x, int y)
		{
			float rowTransitionProgress = RowTransitionProgress(y);

			return new Vector2(x + (1.0f - rowTransitionProgress) * (y % 2 == 0 ? 1 : -1), y);
		}

		byte TransitedAlpha(int x, int y)
		{
			float rowTransitionProgress = RowTransitionProgress(y);
			return (byte)(255 * rowTransitionProgress);
		}

		/// <summary>
		/// Each row gets a window 1/(height+2) wide, with the bottom row first. For example, with
		/// height 9 the bottom row (y = 8) completes at progress 2/11 and the top row at 10/11, so
		/// the field is in place before items appear at 1.
		/// </summary>
		float RowTransitionProgress(int y)
		{
			float delta = 1.0f / (height + 2);
			return ((fieldTransitionProgress - delta * (height - y)) / delta).Clamp(0.0f, 1.0f);
		}

		private void UpdateTransitionEffect(float delta)
		{
			if (isTransitionLocked) {
				// Only a locked PlayBoard keeps the transition waiting; every other board unlocks
				// itself on the first update.
				if (!(this is PlayBoard) || !((PlayBoard)this).Locked)
					isTransitionLocked = false;
			}

			if (!isTransitionLocked) {
				fieldTransitionProgress += delta / transitionTime;
			}

			float t = fieldTransitionProgress - 1;
			t = Mathf.Clamp(t, 0, 1);

			// The anims widget fades in while progress goes from 1 to 2, which takes one
			// transitionTime.
			byte alpha = (byte)(255 * t);
			anims.Color = new Color4(255, 255, 255, alpha);
		}

		/// <summary>
		/// 3x3 blur with weights 1/4 at the center, 1/8 at the edges and 1/16 at the corners,
		/// summing to 1. Indices must be at least one step inside the array, which RenderWaffles
		/// keeps.
		/// </summary>
		private Vector2 GetBlurredShockwaveOffset(int x, int y)
		{
			return
				shockwaveVertexOffsets[x, y] * 0.25f +
				shockwaveVertexOffsets[x - 1, y] * 0.125f +
				shockwaveVertexOffsets[x + 1, y] * 0.125f +
				shockwaveVertexOffsets[x, y - 1] * 0.125f +
				shockwaveVertexOffsets[x, y + 1] * 0.125f +
				shockwaveVertexOffsets[x - 1, y - 1] * 0.0625f +
				shockwaveVertexOffsets[x - 1, y + 1] * 0.0625f +
				shockwaveVertexOffsets[x + 1, y - 1] * 0.0625f +
				shockwaveVertexOffsets[x + 1, y + 1] * 0.0625f;
		}

		/// <summary>
		/// Wave that sweeps up through a group of removed waffle cells. It starts 3π/2 below the
		/// lowest row and moves toward the top at 10 units per second. Cells push away from the
		/// group's center in a cosine bump and fade out behind the wave front.
		/// </summary>
		public class WaffleRemovalEffect
		{
			const float Amplitude = 0.35f;
			const float MinHeight = 0.25f;
			const float CoefficientCos = 1.5f;
			const float PhaseOffset = 3f * (float)Mathf.Pi / 2;
			const float TailOffset = 3 * (float)Mathf.Pi / 4;
			const float SpeedOfWavePropagation = 10;

			Lime.Vector2 center;
			float start;
			float finish;
			float current;

			public WaffleRemovalEffect(System.Collections.Generic.List<Cell> cells)
			{
				float sum0 = 0;
				int size = 0, min1 = Int32.MaxValue, max1 = Int32.MinValue;
				foreach (var cell in cells) {
					sum0 += cell.X;
					min1 = Math.Min(min1, cell.Y);
					max1 = Math.Max(max1, cell.Y);
					++size;
				}

				// Center x is the average cell column plus 0.5; the rows only set the start and
				// finish of the wave.
				sum0 = sum0 / size + 0.5f;
				finish = min1 - (float)Mathf.Pi / 2 - (float)Mathf.Pi;
				start = max1 + (float)Mathf.Pi / 2 + (float)Mathf.Pi;

				center = new Vector2(sum0, (start + finish) / 2 + 0.5f);
				current = start;
			}

			public bool Update(float delta)
			{
				current -= SpeedOfWavePropagation * delta;
				// Once the front passes finish + 3π/4, Update clamps it there and returns false to
				// signal the end.
				var tmp = finish + PhaseOffset - TailOffset;
				if (current < tmp) {
					current = tmp;
					return false;
				}
				return true;
			}

			public Color4 GetColor(Vector2 pos)
			{
				// Behind the front, alpha falls linearly to 0 over half of 3π/2, about 2.36 rows.
				// For example, 1.18 rows behind gives alpha 0.5.
				float height = (float)Mathf.Pi / 2 + (float)Mathf.Pi;
				float alpha = 1;
				if (pos.Y - current > 0) {
					alpha = Mathf.Max(1 - (pos.Y - current) / height * 2, 0);
				}
				return new Color4(255, 255, 255, (byte)(alpha * 255));
			}

			public Vector2 GetOffset(Vector2 pos)
			{
				var height = GetHeight(pos);
				return (pos - center) * height;
			}

			float GetHeight(Vector2 pos)
			{
				float height = 0;
				// Rows more than 3π/2 ahead of the front are not displaced.
				if (current - PhaseOffset > pos.Y) {
					return height;
				}
				// Cosine bump of amplitude 0.35 with a period of 3π rows. Behind the front the
				// height never drops below 0.25, and it is never negative.
				height = Amplitude * Mathf.Cos((current - pos.Y) / CoefficientCos);
				if (pos.Y - current > 0) {
					height = Mathf.Max(height, MinHeight);
				}
				return Mathf.Max(height, 0);
			}
		}

		/// <summary>
		/// Rebuilds the shockwave lattice from the cells' shake offsets. Cell centers are filled
		/// first, then corners as the average of the four surrounding centers, then edge midpoints
		/// from their two neighbours. Centers outside the grid are never written and stay zero, so
		/// displacement fades toward the board edge. It does nothing in frame-skip mode.
		/// </summary>
		protected void UpdateShockwave(float delta)
		{
			if (Bot.FrameSkipMode) {
				return;
			}
			shakeEffectActive = false;

			var offsetDim = new IntVector2(width * 2 + 3, height * 2 + 3);

			// Reallocated only when the grid size changes.
			if (shockwaveVertexOffsets == null || shockwaveVertexOffsets.GetLength(0) != offsetDim.X || shockwaveVertexOffsets.GetLength(1) != offsetDim.Y) {
				shockwaveVertexOffsets = new Lime.Vector2[offsetDim.X, offsetDim.Y];
			}

			// step 1: add known offsets at indices where x and y are even
			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {
					// Holes contribute zero, since the shake offset of a null cell is zero.
					// Calling the shake helper here also resets shakeEffectActive for this frame.
					shockwaveVertexOffsets[x * 2 + 2, y * 2 + 2] = GetPositionOffsetForShakeEffect(cells[x, y]) * CellSize;
				}
			}

			// step 2: get offsets at indices where x and y are odd (corners of cells)
			for (int x = 0; x <= width; x++) {
				for (int y = 0; y <= height; y++) {
					var dstIndex = new IntVector2(x * 2 + 1, y * 2 + 1);
					shockwaveVertexOffsets[dstIndex.X, dstIndex.Y] =
						(shockwaveVertexOffsets[dstIndex.X - 1, dstIndex.Y - 1] + shockwaveVertexOffsets[dstIndex.X + 1, dstIndex.Y - 1] + shockwaveVertexOffsets[dstIndex.X - 1, dstIndex.Y + 1] + shockwaveVertexOffsets[dstIndex.X + 1, dstIndex.Y + 1]) / 4f ;
				}
			}

			// step 3: get offsets at indices with even x and odd y (middles of horizontal cell edges)
			for (int x = 0; x < width; x++) {
				for (int y = 0; y <= height; y++) {
					var dstIndex = new IntVector2(x * 2 + 2, y * 2 + 1);
					shockwaveVertexOffsets[dstIndex.X, dstIndex.Y] =
						(shockwaveVertexOffsets[dstIndex.X - 1, dstIndex.Y] + shockwaveVertexOffsets[dstIndex.X + 1, dstIndex.Y]) / 2f;
				}
			}

			// step 4: get offsets at indices with odd x and even y (middles of vertical cell edges)
			for (int x = 0; x <= width; x++) {
				for (int y = 0; y < height; y++) {
					var dstIndex = new IntVector2(x * 2 + 1, y * 2 + 2);
					shockwaveVertexOffsets[dstIndex.X, dstIndex.Y] =
						(shockwaveVertexOffsets[dstIndex.X, dstIndex.Y - 1] + shockwaveVertexOffsets[dstIndex.X, dstIndex.Y + 1]) / 2f;
				}
			}
		}

		/// <summary>
		/// Draws each waffle cell's tile by its side mask, then cords when any side continues, then
		/// either its animated widget or a static tier texture. Cells under a removal effect go to
		/// a higher layer.
		/// </summary>
		private void RenderWaffles()
		{
			var rect = GetDrawingArea();
			for (var x = rect.Left; x < rect.Right; x++) {
				for (var y = rect.Top; y < rect.Bottom; y++) {
					var cell = cells[x, y];
					var color = ModulateAlpha(globalColor, TransitedAlpha(x, y));
					if (cell != null && cell.IsWaffle) {
						var removalEffect = cell.waffle?.RemovalEffect;

						if (removalEffect != null) {
							SetRenderingLayer(BoardLayer.OverBoardWaffles);
						} else {
							SetRenderingLayer(BoardLayer.Waffles);
						}

						var flags = 0;
						if (!IsWaffleBorder(cell, GetCellSafe(x - 1, y))) { flags |= 1; }
						if (!IsWaffleBorder(cell, GetCellSafe(x, y - 1))) { flags |= 2; }
						if (!IsWaffleBorder(cell, GetCellSafe(x + 1, y))) { flags |= 4; }
						if (!IsWaffleBorder(cell, GetCellSafe(x, y + 1))) { flags |= 8; }
						var tileTexture = waffleTiles[flags];

						// An inner corner is set when both adjacent sides continue but the
						// diagonal cell is a border. Its quarter then uses the corners texture.
						CornerFlags[0] = (flags & 3) == 3 && IsWaffleBorder(cell, GetCellSafe(x - 1, y - 1));
						CornerFlags[1] = (flags & 6) == 6 && IsWaffleBorder(cell, GetCellSafe(x + 1, y - 1));
						CornerFlags[2] = (flags & 9) == 9 && IsWaffleBorder(cell, GetCellSafe(x - 1, y + 1));
						CornerFlags[3] = (flags & 12) == 12 && IsWaffleBorder(cell, GetCellSafe(x + 1, y + 1));

						var c = new IntVector2(x, y);
						var pos = TransitedPosition(x, y);
						// Draws one quarter of the cell as a free quad, so shockwave and removal
						// offsets can move each corner separately and the removal effect can fade
						// each corner on its own.
						void RenderQuarter(ITexture tex, IntVector2 offset)
						{
							var uvOffset = (Vector2)offset * 0.5f;
							var c2 = CellSize * 0.5f;
							var o = (pos + uvOffset) * CellSize;
							var lt = o;
							var rt = o + Vector2.Right * c2;
							var rb = o + c2;
							var lb = o + Vector2.Down * c2;

							if (shockwaveVertexOffsets != null) {
								// Quarter corners map to odd and even lattice indices, 2c + 1 +
								// offset, matching the shockwave lattice.
								var intOffset = c * 2 + IntVector2.One + offset;
								lt += GetBlurredShockwaveOffset(intOffset.X, intOffset.Y);
								rt += GetBlurredShockwaveOffset(intOffset.X + 1, intOffset.Y);
								rb += GetBlurredShockwaveOffset(intOffset.X + 1, intOffset.Y + 1);
								lb += GetBlurredShockwaveOffset(intOffset.X, intOffset.Y + 1);
							}

							Color4 color1 = color;
							Color4 color2 = color;
							Color4 color3 = color;
							Color4 color4 = color;

							if (removalEffect != null) {
								var uvp = (Vector2)c + uvOffset;
								lt += removalEffect.GetOffset(uvp) * CellSize;
								rt += removalEffect.GetOffset(uvp + Vector2.Right * 0.5f) * CellSize;
								rb += removalEffect.GetOffset(uvp + Vector2.Half) * CellSize;
								lb += removalEffect.GetOffset(uvp + Vector2.Down * 0.5f) * CellSize;

								color1 *= removalEffect.GetColor(uvp);
								color2 *= removalEffect.GetColor(uvp + Vector2.Right * 0.5f);
								color3 *= removalEffect.GetColor(uvp + Vector2.Half);
								color4 *= removalEffect.GetColor(uvp + Vector2.Down * 0.5f);
							}
							
							Toolbox.DrawQuad(tex, lt, rt, rb, lb, uvOffset, uvOffset + Vector2.Right * 0.5f, uvOffset + Vector2.Half, uvOffset + Vector2.Down * 0.5f,
								color1,
								color2,
								color3,
								color4
							);

						}

						void RenderTile(ITexture tex, bool withCorners)
						{
							// Quarters are needed only while shaking, during removal, or when an
							// inner corner must be drawn; otherwise one sprite covers the cell.
							if (this.shakeEffectActive || removalEffect != null || withCorners && (CornerFlags[0] || CornerFlags[1] || CornerFlags[2] || CornerFlags[3])) {
								RenderQuarter(withCorners && CornerFlags[0] ? waffleCorners : tex, IntVector2.Zero);
								RenderQuarter(withCorners && CornerFlags[1] ? waffleCorners : tex, IntVector2.Right);
								RenderQuarter(withCorners && CornerFlags[2] ? waffleCorners : tex, IntVector2.Down);
								RenderQuarter(withCorners && CornerFlags[3] ? waffleCorners : tex, IntVector2.One);
							}
							else
							{
								RendererWrapper.Current.DrawSprite(tex, color, pos * CellSize, CellSize, Vector2.Zero, Vector2.One);
							}
						}

						RenderTile(tileTexture, true);

						if (flags != 0) {
							RenderTile(waffleCords[flags], false);
						}

						// The widget is drawn outside the tree at the cell-center shockwave
						// offset. During removal, or without a widget, the static tier of the
						// original level is drawn instead.
						if (cell.waffleVisual != null && removalEffect == null) {
							Vector2 waveOffset = Vector2.Zero;
							if (shockwaveVertexOffsets != null) {
								var vertexDim = (c + IntVector2.One) * 2;
								waveOffset = shockwaveVertexOffsets[vertexDim.X, vertexDim.Y];
							}
							RenderWidgetInBoardSpace(cell.waffleVisual, waveOffset);
						} else {
							tileTexture = waffleTiers[(int)cell.originallyBlocked - (int)CellBlocker.WaffleOrigin1 + 1];
							if (tileTexture != null) {
								RenderTile(tileTexture, false);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Static scratch shared by every board; it is filled and read per cell within one
		/// RenderWaffles call.
		/// </summary>
		readonly static bool[] CornerFlags = new bool[4];

		/// <summary>
		/// Gives each non-empty waffle cell a widget cloned from its original level's template,
		/// playing "GrowN" with N the current level. For example, blocked = WaffleOrigin1 + 2 plays
		/// "Grow3". Existing widgets switch animation instead. Each widget is scaled to fill one
		/// cell. Cells that are no longer waffles lose their reference.
		/// </summary>
		protected void ForceUpdateWaffleVisuals()
		{
			for (var x = 0; x < width; x++) {
				for (var y = 0; y < height; y++) {
					var cell = cells[x, y];
					if (cell == null)
						continue;
					if (cell.IsWaffle && cell.blocked != CellBlocker.WaffleEmpty) {
						var tag = "Grow" + ((int)cell.blocked - (int)CellBlocker.WaffleOrigin1 + 1);
						if (cell.waffleVisual == null) {
							// The widget is not added to the tree; RenderWaffles draws it and
							// UpdateWaffleVisuals advances it.
							cell.waffleVisual = waffleAnimTemplates[(int)cell.originallyBlocked - (int)CellBlocker.WaffleOrigin1].Clone<Widget>();
							cell.waffleVisual.RunAnimation(tag);
						} else {
							cell.waffleVisual.SwitchAnimation(tag);
						}
						cell.waffleVisual.Position = CellCenter(x, y);
						cell.waffleVisual.Scale = CellSize / cell.waffleVisual.Size;
					} else {
						if (cell.waffleVisual != null) {
							cell.waffleVisual = null;
						}
					}
				}
			}
		}

		public ITexture ObstacleGoalIconTexture { get; protected set; }

		/// <summary>
		/// Only when IsKB holds for the city and value given here is the "Obstacle_Grass" template
		/// used. Its IconGoal texture becomes the obstacle goal icon, and each obstacle cell gets a
		/// widget playing the animation named by its level ("1" for Blocker1). Other cells unlink
		/// any obstacle widget they hold.
		/// </summary>
		protected void ForceUpdateBlockerVisuals()
		{
			Node obstacleTemplate = null;
			if (this.IsKB(City.AndysBackyard, 4)) {
				obstacleTemplate = this.BoardAnimsFrame.TryFindNode("Obstacle_Grass");
			}
			if (obstacleTemplate != null) {
				ObstacleGoalIconTexture = ((Image)obstacleTemplate.TryFind<Image>("IconGoal"))?.Texture;
			}

			for (int x = 0; x < width; x++) {
				// Each column is processed from the bottom row up, so lower cells' widgets are
				// added first.
				for (int y = height - 1; y >= 0; --y) {
					var cell = cells[x, y];

					if (cell != null) {
						if (cell.IsObstacle && obstacleTemplate != null) {
							cell.ObstacleVisual = obstacleTemplate.Clone<Widget>();
							cell.ObstacleVisual.Layer = (int)BoardLayer.Obstacles;
							cell.ObstacleVisual.Position = CellCenter(x, y);
							cell.ObstacleVisual.Scale = CellSize / cell.ObstacleVisual.Size;
							widgets.AddNode(cell.ObstacleVisual);
							cell.ObstacleVisual.RunAnimation((((int)cell.blocked - (int)CellBlocker.Blocker1) + 1).ToString());
						} else {
							if (cell.ObstacleVisual != null) {
								cell.ObstacleVisual.Unlink();
							}
						}
					}
				}
			}
		}
	}
}
