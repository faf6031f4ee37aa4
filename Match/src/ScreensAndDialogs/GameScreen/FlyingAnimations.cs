using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Lime;
using Match.Analytics.Types;

namespace Match.ScreensAndDialogs.GameScreen
{
	public enum AnimationCurve
	{
		Linear,
		EaseInOut,
	}

	/// <summary>
	/// An animation set up in code for the flying widgets of the game screen: how long it lasts,
	/// how it eases, the values its widget properties end on, and what runs when it is done.
	/// </summary>
	public class AnimationSetup
	{
		readonly List<(Widget Widget, PropertyInfo Property, Vector2 To)> keys = new List<(Widget, PropertyInfo, Vector2)>();

		public AnimationCurve Curve { get; set; }
		public float Duration { get; set; } = 1f;
		public event Action Completed;

		public AnimationKey NewKeyFrame(Vector2 value) => new AnimationKey(this, value);

		internal void Bind(Widget widget, string property, Vector2 value)
		{
			keys.Add((widget, widget.GetType().GetProperty(property), value));
		}

		internal IEnumerator<object> PlayTask(float speed)
		{
			var from = keys.Select(k => (Vector2)k.Property.GetValue(k.Widget)).ToList();
			var time = speed > 0 ? Duration / speed : Duration;
			for (var elapsed = 0f; elapsed < time; elapsed += Task.Current.Delta) {
				Apply(from, elapsed / time);
				yield return null;
			}
			Apply(from, 1f);
			Completed?.Invoke();
		}

		void Apply(List<Vector2> from, float progress)
		{
			if (Curve == AnimationCurve.EaseInOut) {
				progress = (1f - (float)Math.Cos(progress * Math.PI)) / 2f;
			}
			for (int i = 0; i < keys.Count; i++) {
				keys[i].Property.SetValue(keys[i].Widget, Vector2.Lerp(progress, from[i], keys[i].To));
			}
		}
	}

	public class AnimationKey
	{
		public readonly AnimationSetup Setup;
		public readonly Vector2 Value;

		public AnimationKey(AnimationSetup setup, Vector2 value)
		{
			Setup = setup;
			Value = value;
		}
	}

	/// <summary>
	/// The spirit a marble shows when matched is shown once per marble.
	/// </summary>
	public class MarbleAnimationComponent : NodeComponent
	{
		public bool HasShownSpirit { get; set; }
	}

	public class LevelPlayScenario
	{
		public int MulticombosCount { get; set; }
	}

	/// <summary>
	/// A flyer that reached the widget it was bound to: it leaves its container and the target is
	/// free for the next flyers.
	/// </summary>
	public abstract class FlewIn : IEnumerable<object>
	{
		readonly Widget target;
		readonly Widget flyer;

		protected FlewIn(Widget target, Widget flyer)
		{
			this.target = target;
			this.flyer = flyer;
		}

		public IEnumerator<object> GetEnumerator()
		{
			yield return null;
			flyer.UnlinkAndDispose();
			Landed();
			target.BoundFlyingMarbles = false;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

		protected virtual void Landed()
		{
		}
	}

	public class SoupMarblesFlewIn : FlewIn
	{
		readonly Widget drop;

		public SoupMarblesFlewIn(Widget target, Widget drop, Widget flyer, Widget container) : base(target, flyer)
		{
			this.drop = drop;
		}

		protected override void Landed()
		{
			drop?.UnlinkAndDispose();
		}
	}

	public class CornerStonesFlewIn : FlewIn
	{
		public CornerStonesFlewIn(Widget target, Item cornerstone, Widget flyer, Widget container) : base(target, flyer)
		{
		}
	}

	public class WalkersFlewIn : FlewIn
	{
		public WalkersFlewIn(Widget target, Walker walker, Widget flyer, Widget container) : base(target, flyer)
		{
		}
	}

	public partial class GameScreen
	{
		static void SetProperty(Widget widget, string property, AnimationKey key)
		{
			key.Setup.Bind(widget, property, key.Value);
		}
	}

	/// <summary>
	/// What the game screen's flying animations need from widgets, board items and cells: the
	/// items' widgets play for them, and the state of a flight is kept beside its object.
	/// </summary>
	public static class FlyingAnimationExtensions
	{
		class TargetState
		{
			public bool BoundFlyingMarbles;
			public double CollectedThisTurn;
			public int Wiggles;
		}

		class ItemState
		{
			public bool FlyInside;
			public Action FlyListener;
			public Matrix32 Transform = Matrix32.Identity;
		}

		static readonly ConditionalWeakTable<Widget, TargetState> targets = new ConditionalWeakTable<Widget, TargetState>();
		static readonly ConditionalWeakTable<Item, ItemState> items = new ConditionalWeakTable<Item, ItemState>();
		static readonly ConditionalWeakTable<LevelPlaySummary, LevelPlayScenario> scenarios = new ConditionalWeakTable<LevelPlaySummary, LevelPlayScenario>();

		extension(Widget target)
		{
			public bool BoundFlyingMarbles
			{
				get => targets.GetOrCreateValue(target).BoundFlyingMarbles;
				set => targets.GetOrCreateValue(target).BoundFlyingMarbles = value;
			}

			public double CollectedThisTurn
			{
				get => targets.GetOrCreateValue(target).CollectedThisTurn;
				set => targets.GetOrCreateValue(target).CollectedThisTurn = value;
			}
		}

		extension(Item item)
		{
			public bool FlyInside
			{
				get => items.GetOrCreateValue(item).FlyInside;
				set => items.GetOrCreateValue(item).FlyInside = value;
			}

			public Action FlyListener
			{
				get => items.GetOrCreateValue(item).FlyListener;
				set => items.GetOrCreateValue(item).FlyListener = value;
			}

			public ref Matrix32 TransformLocalToWorld => ref items.GetOrCreateValue(item).Transform;
		}

		extension(LevelPlaySummary summary)
		{
			public LevelPlayScenario LevelPlayScenario => scenarios.GetOrCreateValue(summary);
		}

		/// <summary>
		/// A widget for the container made by the factory; it is added to the container.
		/// </summary>
		public static Widget PullFromCache(this Widget container, Type type, Func<Widget> create)
		{
			var widget = create();
			container.AddNode(widget);
			return widget;
		}

		public static void AnimateToState(this Widget target, string state)
		{
			target.TryRunAnimation(state);
		}

		public static void BeginWiggle(this Widget target)
		{
			if (targets.GetOrCreateValue(target).Wiggles++ == 0) {
				target.TryRunAnimation("Wiggle");
			}
		}

		public static void EndWiggle(this Widget target)
		{
			var state = targets.GetOrCreateValue(target);
			if (state.Wiggles > 0 && --state.Wiggles == 0) {
				target.TryRunAnimation("Idle");
			}
		}

		public static AnimationSetup RunAnimation(this Widget widget, string markerId, Action<AnimationSetup> setUp, float speed = 1f)
		{
			var setup = new AnimationSetup();
			setUp?.Invoke(setup);
			return widget.RunAnimation(markerId, setup, speed);
		}

		public static AnimationSetup RunAnimation(this Widget widget, string markerId, AnimationSetup setup, float speed = 1f)
		{
			widget.TryRunAnimation(markerId);
			widget.AnimationSpeed = speed;
			widget.Tasks.Add(setup.PlayTask(speed));
			return setup;
		}

		public static AnimationSetup PlayAnimation(this Widget widget, string markerId, Action<AnimationSetup> setUp)
		{
			return widget.RunAnimation(markerId, setUp);
		}

		/// <summary>
		/// A new blank widget in this layer.
		/// </summary>
		public static Widget Add(this Widget layer)
		{
			var widget = new Widget();
			layer.AddNode(widget);
			return widget;
		}

		public static void LoadAnimation(this Widget widget, string animationId)
		{
			if (!widget.Animations.Exists(a => a.Id == animationId)) {
				widget.Animations.Add(new Animation { Id = animationId });
			}
		}

		public static void Remove(this Widget widget)
		{
			widget.UnlinkAndDispose();
		}

		public static void RunAnimation(this Item item, string markerId)
		{
			item.widget?.TryRunAnimation(markerId);
		}

		public static AnimationSetup RunAnimation(this Item item, string markerId, Action<AnimationSetup> setUp)
		{
			var setup = new AnimationSetup();
			setUp?.Invoke(setup);
			return item.RunAnimation(markerId, setup);
		}

		public static AnimationSetup RunAnimation(this Item item, string markerId, AnimationSetup setup)
		{
			if (item.widget != null) {
				item.widget.RunAnimation(markerId, setup);
			}
			return setup;
		}

		public static void SwitchToState(this Item item, string state)
		{
			item.RunAnimation(state);
		}

		public static void NormalizeAnimationAndScale(this Item item)
		{
			item.zoomInFactor = 1;
			if (item.widget != null) {
				item.widget.AnimationSpeed = 1;
				item.widget.Scale = Vector2.One;
			}
		}

		/// <summary>
		/// The item can be collected once its widget has nothing left to play.
		/// </summary>
		public static bool ReadyForCollecting(this Item item)
		{
			return item.widget == null || item.widget.IsStopped;
		}

		public static void Explode(this Item item, Func<Cell, bool> filter, bool lockFalling)
		{
			item.cell?.Explode(filter, lockFalling);
		}

		/// <summary>
		/// Breaks the cell at once when the filter lets it; lockFalling also keeps the items above
		/// from falling into it for a second.
		/// </summary>
		public static void Explode(this Cell cell, Func<Cell, bool> filter, bool lockFalling)
		{
			if (!filter(cell)) {
				return;
			}
			cell.AutoBreak(0.01f, new DamageReason("Explode"), BreakType.Default);
			if (lockFalling) {
				cell.LockFromFalling(1f);
			}
		}

		/// <summary>
		/// Runs the actions on the items in order: the first item gets the first action, the
		/// second the second, and the rest the last one (so a single action reaches all of them).
		/// </summary>
		public static void ForEach<T>(this IEnumerable<T> source, params Action<T>[] actions)
		{
			int i = 0;
			foreach (var item in source) {
				actions[Math.Min(i++, actions.Length - 1)](item);
			}
		}
	}
}
