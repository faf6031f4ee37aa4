/*
 * Holds the mutable state of one board piece: its cell and kind, bomb, bonus and auto-destroy
 * settings, effect timers, widgets and drop data. Kind properties forward to static helpers and
 * ItemKindExtensions, which classify ItemKind values by enum range or explicit lists. Custom drop
 * ids are strings built and parsed as a slash-separated city folder, id and optional sub-kind.
 */
using Lime;
using System;
using System.Collections.Generic;

namespace Match
{
	public static class ItemKindExtensions
	{
		/// <summary>
		/// Bonus kinds are the two line bombs, the area bomb and the kite; IsLineBonus tests just
		/// the line pair.
		/// </summary>
		public static bool IsBonus(this ItemKind kind) =>
			kind == ItemKind.HorizontalBomb ||
			kind == ItemKind.VerticalBomb ||
			kind == ItemKind.AreaBomb ||
			kind == ItemKind.Kite;
		public static bool IsLineBonus(this ItemKind kind) => kind == ItemKind.HorizontalBomb || kind == ItemKind.VerticalBomb;
	}

	public class Item
	{
		public Cell cell;
		public Vector2 position;
		public ItemKind kind;
		public ItemKind blockerBombBasisItemKind;
		public ItemKind defaultGeneratedKind;
		public int blockerBombProgress = 0;
		public int blockerBombCollectedItems = 0;
		public bool blockerBombBlast = false;
		public ModType modifier;
		public object bonusSpawnedByFlash;
		public bool autoDestroyBonus = false;
		public float autoDestroyTimer { get; private set; }
		public DamageReason autoDestroyReason { get; private set; }
		public bool unmatchableItem = false;
		public float clipping = 0;
		public Direction clippingPairDirection;
		public Vector2 clippingPairOffset = Vector2.Zero;
		public bool predefined = false;
		public bool timeBonus = false;
		public bool montpensier = false;
		public float montpensierFadeOutTimer = 0;
		public int turnLimit;
		public int turnsLeft;
		public bool iceBomb = false;

		public Widget widget;
		public Widget bonusWidget;

		public bool IsAreaBombScoreCounted { get; set; }

		public bool spawningBonus = false;
		public float dontShowBonusWidgetTimeout = 0;

		public bool IsTrash => GetTrashLevel(kind) > 0;

		public int TrashLevel => GetTrashLevel(kind);

		public bool IsSticker => GetStickerLevel(kind) > 0;

		public bool IsMarble => GetIsMarble(kind);

		/// <summary>
		/// Relies on enum order: every kind declared from ItemResource1BlueKind through
		/// ItemResource4YellowKind counts.
		/// </summary>
		public bool IsResourceMarble => kind >= ItemKind.ItemResource1BlueKind && kind <= ItemKind.ItemResource4YellowKind;

		public bool IsNotResourceMarble => IsMarble && !IsResourceMarble;

		public bool IsBonus => kind.IsBonus();
		public bool IsLineBonus => kind.IsLineBonus();

		public bool IsBonusOrFlash => kind.IsBonus() || kind == ItemKind.ItemFlashBombKind;

		public float bobEffectTimer;
		public float bobEffectAngle;

		public float bobEffectTimer2;
		public Direction bobEffect2Direction;

		public float rotation;
		public float rotationSpeed;

		public float waveTimer;
		public float squatTime;
		public float matchHighlightTimer;
		public float comboHighlightTimer;
		public IntVector2 comboHighlightDirection;

		public bool dyingFlashBonus = false;
		public float zoomInFactor = 1;
		/// <summary>
		/// Same as kind. Used to show transformation until match end
		/// </summary>
		public ItemKind dyingFlashBonusKind = ItemKind.None;

		public Vector2 velocity;
		public float cornerstoneVisualTimer;

		public List<IntVector2> teleports = null;
		public bool bigAreaBomb = false;
		public float fallingSpeed = 0f;
		public Direction clipDirection = Direction.Up;
		public bool justLanded = false;

		/// <summary>
		/// Наш собственный суперсекретный таймер для удобного использования не в тике (!!!)
		/// </summary>
		public float LifeTimer = 0;
		public bool HaveKey = false;
		public float DontMatchTimer = 0;
		public bool lockedSwappingBonus = false;
		public int fallAnimationSkipFrames = 0;
		public float bombImplosionEffectTimer;
		public Vector2 bombImplosionEffectForce;

		public int ExtraDropSize;
		public Widget DropCapsule;

		public string CustomDropId;

		public int GoalId;

		/// <summary>
		/// Created lazily and filled by FallAnimationAdjuster, one entry per animated node id.
		/// </summary>
		public Dictionary<String, FallAnimationAdjuster> FallAnimationAdjusters { get; set; }

		// Arrays of cells that items passed in unpacked order: first tick cells, second tick cells, etc. 
		// Even items on which was matchmatcher triggered 
		public List<Cell>[] slideHistory;

		// находится ли предмет сейчас в обработке до захвата/уничтожения
		public bool IsCollected { get; internal set; }

		/// <summary>
		/// The only code that sets autoDestroyTimer and autoDestroyReason, so both change together.
		/// </summary>
		public void SetAutoDestroyTimer(float value, DamageReason damageReason)
		{
			autoDestroyTimer = value;
			autoDestroyReason = damageReason;
		}

		/// <summary>
		/// Clears teleports on this item before the shallow copy, so neither keeps the list; other
		/// references such as widgets, slideHistory and FallAnimationAdjusters stay shared.
		/// </summary>
		public Item Clone(Cell cell = null)
		{
			teleports = null;
			return (Item)this.MemberwiseClone();
		}

		/// <summary>
		/// Lower bound inclusive, upper exclusive, so ItemCollectableKind and every kind declared
		/// after it are not marbles.
		/// </summary>
		public static bool GetIsMarble(ItemKind kind) => kind >= ItemKind.Item1Kind && kind < ItemKind.ItemCollectableKind;

		/// <summary>
		/// Trash kinds map to levels 1 to 4 and every other kind to 0, which IsTrash and TrashLevel
		/// build on.
		/// </summary>
		public static int GetTrashLevel(ItemKind kind)
		{
			switch (kind) {
				case ItemKind.ItemTrash1Kind: return 1;
				case ItemKind.ItemTrash2Kind: return 2;
				case ItemKind.ItemTrash3Kind: return 3;
				case ItemKind.ItemTrash4Kind: return 4;
				default: return 0;
			}
		}

		/// <summary>
		/// Sticker kinds map to 1 to 3, all others to 0.
		/// </summary>
		public static int GetStickerLevel(ItemKind kind)
		{
			switch (kind) {
				case ItemKind.ItemSticker1Kind: return 1;
				case ItemKind.ItemSticker2Kind: return 2;
				case ItemKind.ItemSticker3Kind: return 3;
				default: return 0;
			}
		}

		/// <summary>
		/// Гарантированно не падает. Если не получилось - city Tutorial, id null, subKind null
		/// </summary>
		public static bool DecodeCustomDropId(string value, out City city, out string id, out string subKind)
		{
			// Defaults are set before any check so early returns leave the outputs at these
			// values.
			city = City.Tutorial;
			id = null;
			subKind = null;
			if (value.IsNullOrWhiteSpace()) {
				return false;
			}
			// Empty segments are dropped, so "a//b" and "a/b/" both give two parts; only two or
			// three parts pass, the id second and an optional sub-kind third.
			var items = value.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			if (items.Length < 2 || items.Length > 3) {
				return false;
			}
			id = items[1];
			if (items.Length > 2) {
				subKind = items[2];
			}
			// The first part must equal some city's FolderName; if none matches the result is
			// false with city still Tutorial, while id and subKind keep the parsed values.
			foreach (var c in CityTools.EnumerateCities()) {
				var cityFolder = c.FolderName();
				if (cityFolder == items[0]) {
					city = c;
					return true;
				}
			}
			return false;
		}

		public static string EncodeCustomDropId(City city, string id, string subKind = null)
		{
			// Gives "folder/id" or "folder/id/subKind", the shape DecodeCustomDropId splits; an
			// empty subKind leaves a trailing slash that decoding drops, yielding a null sub-kind.
			var result = city.FolderName() + "/" + id;
			if (subKind != null) {
				result += "/" + subKind;
			}
			return result;
		}

		public override string ToString() =>
			"Kind: " + kind.ToString();
	}
}
