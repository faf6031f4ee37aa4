// Stand-in for the Lime engine: markers, animations, animators and keyframes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Lime
{
	public static class AnimationUtils
	{
		public const int FramesPerSecond = 30;
		public const double SecondsPerFrame = 1.0 / FramesPerSecond;

		public static double FramesToSeconds(double frame) => frame * SecondsPerFrame;
		public static int SecondsToFrames(double seconds) => (int)Math.Floor(seconds * FramesPerSecond + 1e-6);
	}

	public enum MarkerAction
	{
		Play,
		Stop,
		Jump,
		Destroy,
	}

	public class Marker
	{
		public string Id { get; set; }
		public int Frame { get; set; }
		public MarkerAction Action { get; set; }
		public string JumpTo { get; set; }
		public Action CustomAction { get; set; }
		public MarkerList Owner { get; internal set; }

		public double Time => AnimationUtils.FramesToSeconds(Frame);

		public Marker()
		{
		}

		public Marker(string id, int frame, MarkerAction action = MarkerAction.Play, string jumpTo = null)
		{
			Id = id;
			Frame = frame;
			Action = action;
			JumpTo = jumpTo;
		}

		public Marker Clone()
		{
			var clone = (Marker)MemberwiseClone();
			clone.Owner = null;
			return clone;
		}

		public override string ToString() => $"{Id} ({Frame}, {Action})";
	}

	public class MarkerList : List<Marker>
	{
		internal Animation Animation;

		public MarkerList()
		{
		}

		internal MarkerList(Animation animation)
		{
			Animation = animation;
		}

		public new void Add(Marker marker)
		{
			marker.Owner = this;
			base.Add(marker);
		}

		public Marker TryFind(string id) => base.Find(m => m.Id == id);

		public bool TryFind(string id, out Marker marker)
		{
			marker = TryFind(id);
			return marker != null;
		}

		/// <summary>
		/// In a blank scene a marker that no scene supplied is added (a Play marker at frame 0).
		/// </summary>
		public Marker Find(string id)
		{
			var m = TryFind(id);
			if (m != null) {
				return m;
			}
			if (Animation?.Owner != null && Animation.Owner.IsBlankScene) {
				return Animation.AddBlankMarker(id, false);
			}
			throw new Exception("Unknown marker '{0}'", id);
		}

		public Marker this[string id] => Find(id);

		public Marker GetByFrame(int frame) => base.Find(m => m.Frame == frame);

		public MarkerList Clone()
		{
			var clone = new MarkerList();
			foreach (var m in this) {
				clone.Add(m.Clone());
			}
			return clone;
		}
	}

	public class Animation
	{
		private double time;
		private double? pendingFrom;

		public string Id { get; set; }
		public string ContentsPath { get; set; }
		public Node Owner { get; internal set; }
		public MarkerList Markers { get; private set; }
		public bool IsRunning { get; set; }
		public bool IsLegacy { get; set; }
		public string RunningMarkerId { get; set; }
		public Action Stopped;
		private AnimationEngine animationEngine;

		public AnimationEngine AnimationEngine
		{
			get => animationEngine ?? DefaultAnimationEngine.Instance;
			set => animationEngine = value;
		}

		public Animation()
		{
			Markers = new MarkerList(this);
		}

		public double Time
		{
			get => time;
			set {
				time = value;
				ApplyAnimators();
			}
		}

		public int Frame
		{
			get => AnimationUtils.SecondsToFrames(time);
			set => Time = AnimationUtils.FramesToSeconds(value);
		}

		public Marker MarkerAhead => Markers.Where(m => m.Time > time).OrderBy(m => m.Frame).FirstOrDefault();

		public IEnumerable<IAnimator> EffectiveAnimators =>
			Owner == null ? Enumerable.Empty<IAnimator>() : Owner.Descendants.Prepend(Owner).SelectMany(n => n.Animators).Where(a => a.AnimationId == Id);

		public IEnumerable<IAnimator> EffectiveTriggerableAnimators => EffectiveAnimators.Where(a => a.IsTriggerable);

		public static string FixAntPath(string path) => path?.Replace('\\', '/');

		/// <summary>
		/// A marker that no scene supplied sits at frame 0, before the Stop marker that ends the blank
		/// animation one frame later (or after its animators' keys).
		/// </summary>
		internal Marker AddBlankMarker(string id, bool first)
		{
			var end = Markers.LastOrDefault(m => m.Id == null && m.Action == MarkerAction.Stop);
			if (end == null) {
				var frame = Math.Max(1, EffectiveAnimators.Select(a => a.Duration).DefaultIfEmpty(0).Max());
				end = new Marker(null, frame, MarkerAction.Stop);
				Markers.Add(end);
			}
			var m = new Marker(id, 0);
			m.Owner = Markers;
			Markers.Insert(first ? 0 : Markers.IndexOf(end), m);
			return m;
		}

		private bool OwnerIsBlank => Owner != null && Owner.IsBlankScene;

		public bool TryRun(string markerId = null, double animationTimeCorrection = 0)
		{
			return AnimationEngine.TryRunAnimation(this, markerId, animationTimeCorrection);
		}

		internal bool RunFrom(string markerId, double animationTimeCorrection)
		{
			double start = 0;
			if (markerId != null) {
				var marker = Markers.TryFind(markerId);
				if (marker == null) {
					if (!OwnerIsBlank) {
						return false;
					}
					marker = AddBlankMarker(markerId, true);
				}
				start = marker.Time;
			}
			RunningMarkerId = markerId;
			time = start + animationTimeCorrection;
			pendingFrom = time;
			IsRunning = true;
			ApplyAnimators();
			return true;
		}

		public void Run(string markerId = null)
		{
			if (!TryRun(markerId)) {
				throw new Exception("Unknown marker '{0}' in animation '{1}'", markerId, Id);
			}
		}

		private double Duration
		{
			get {
				var d = Markers.Count > 0 ? Markers.Max(m => m.Time) : 0;
				foreach (var a in EffectiveAnimators) {
					d = Math.Max(d, AnimationUtils.FramesToSeconds(a.Duration));
				}
				return d;
			}
		}

		public void Advance(float delta)
		{
			AnimationEngine.AdvanceAnimation(this, delta);
		}

		/// <summary>
		/// Advancing only sets animated properties and acts on markers. No trigger key fires,
		/// because neither ExecuteTriggersInRange nor InvokeTrigger is called. In Lime, advancing
		/// an animation also runs the triggers of the keys it passes.
		/// </summary>
		internal void AdvanceInternal(float delta)
		{
			if (!IsRunning) {
				return;
			}
			if (OwnerIsBlank && !EffectiveAnimators.Any(a => a.Keys.Count > 0)) {
				PassBlankMarkers();
				return;
			}
			var from = pendingFrom ?? time;
			var inclusive = pendingFrom.HasValue;
			pendingFrom = null;
			var to = from + delta;
			var fromFrame = AnimationUtils.SecondsToFrames(from);
			var toFrame = AnimationUtils.SecondsToFrames(to);
			for (var jumps = 0; jumps < 8; jumps++) {
				var passed = Markers
					.Where(m => (inclusive ? m.Frame >= fromFrame : m.Frame > fromFrame) && m.Frame <= toFrame)
					.OrderBy(m => m.Frame).ToList();
				var jumped = false;
				foreach (var m in passed) {
					m.CustomAction?.Invoke();
					if (m.Action == MarkerAction.Stop) {
						Time = m.Time;
						Stop();
						return;
					}
					if (m.Action == MarkerAction.Destroy) {
						Time = m.Time;
						Stop();
						Owner?.UnlinkAndDispose();
						return;
					}
					if (m.Action == MarkerAction.Jump) {
						var target = Markers.TryFind(m.JumpTo);
						if (target != null) {
							var rest = to - m.Time;
							from = target.Time;
							to = from + rest;
							fromFrame = target.Frame;
							toFrame = AnimationUtils.SecondsToFrames(to);
							inclusive = true;
							jumped = true;
							break;
						}
					}
				}
				if (!jumped) {
					break;
				}
			}
			time = to;
			ApplyAnimators();
			if (time >= Duration && MarkerAhead == null) {
				Stop();
			}
		}

		private void PassBlankMarkers()
		{
			var start = RunningMarkerId == null ? 0 : Markers.FindIndex(m => m.Id == RunningMarkerId);
			if (start < 0) {
				start = 0;
			}
			pendingFrom = null;
			for (var i = start; i < Markers.Count; i++) {
				var m = Markers[i];
				m.CustomAction?.Invoke();
				if (m.Action == MarkerAction.Stop || m.Action == MarkerAction.Destroy) {
					Stop();
					if (m.Action == MarkerAction.Destroy) {
						Owner?.UnlinkAndDispose();
					}
					return;
				}
			}
			Stop();
		}

		private void Stop()
		{
			IsRunning = false;
			Stopped?.Invoke();
		}

		internal void ApplyAnimators()
		{
			if (Owner == null) {
				return;
			}
			foreach (var a in EffectiveAnimators) {
				if (a.Enabled) {
					a.Apply(time);
				}
			}
		}

		public Animation Clone()
		{
			var clone = (Animation)MemberwiseClone();
			clone.Owner = null;
			clone.Stopped = null;
			clone.Markers = Markers.Clone();
			clone.Markers.Animation = clone;
			return clone;
		}

		/// <summary>
		/// The animators of an external animation file; the Loading and Loaded handlers let a cache
		/// supply or keep them.
		/// </summary>
		public class AnimationData
		{
			public delegate bool LoadingDelegate(string path, ref AnimationData instance);
			public delegate void LoadedDelegate(string path, AnimationData instance);

			public static ThreadLocal<LoadingDelegate> Loading;
			public static ThreadLocal<LoadedDelegate> Loaded;

			public List<IAnimator> Animators = new List<IAnimator>();
		}
	}

	/// <summary>
	/// The same as <see cref="Animation.AnimationData"/> under its short name.
	/// </summary>
	public class AnimationData : Animation.AnimationData
	{
	}

	public class AnimationCollection : List<Animation>
	{
		private readonly Node owner;

		public AnimationCollection(Node owner)
		{
			this.owner = owner;
		}

		public new void Add(Animation animation)
		{
			animation.Owner = owner;
			base.Add(animation);
		}

		public new void Insert(int index, Animation animation)
		{
			animation.Owner = owner;
			base.Insert(index, animation);
		}

		public Animation Find(string id) => base.Find(a => a.Id == id);

		public bool TryFind(string id, out Animation animation)
		{
			animation = Find(id);
			return animation != null;
		}

		public bool TryRun(string animationId, string markerId = null, double animationTimeCorrection = 0)
		{
			var a = Find(animationId);
			return a != null && a.TryRun(markerId, animationTimeCorrection);
		}

		public void Run(string animationId, string markerId = null)
		{
			if (!TryRun(animationId, markerId)) {
				throw new Exception("Unknown animation '{0}' or marker '{1}'", animationId, markerId);
			}
		}
	}

	public class AnimationEngine
	{
		public virtual bool TryRunAnimation(Animation animation, string markerId, double animationTimeCorrection = 0)
		{
			return animation.RunFrom(markerId, animationTimeCorrection);
		}

		public virtual void AdvanceAnimation(Animation animation, float delta)
		{
			animation.AdvanceInternal(delta);
		}

		/// <summary>
		/// Both times and the trigger flag are ignored. Animators are applied at the animation's
		/// own Time and no trigger runs. In Lime this call applies animators at the given time and
		/// executes the triggers between the two times.
		/// </summary>
		public virtual void ApplyAnimatorsAndExecuteTriggers(Animation animation, double previousTime, double currentTime, bool executeTriggersAtCurrentTime)
		{
			animation.ApplyAnimators();
		}

		/// <summary>
		/// Always true here, and BuildEffectiveAnimators does nothing. The effective animators are
		/// gathered again on each use by walking the owner and all its descendants (see
		/// EffectiveAnimators), rather than being built and cached as in Lime.
		/// </summary>
		public virtual bool AreEffectiveAnimatorsValid(Animation animation) => true;

		public virtual void BuildEffectiveAnimators(Animation animation)
		{
		}
	}

	public class DefaultAnimationEngine : AnimationEngine
	{
		public static DefaultAnimationEngine Instance = new DefaultAnimationEngine();
	}

	/// <summary>
	/// Plays each animation a minute ahead per update, so animations reach their stop markers at once.
	/// </summary>
	public class FastForwardAnimationEngine : DefaultAnimationEngine
	{
		public override void AdvanceAnimation(Animation animation, float delta)
		{
			base.AdvanceAnimation(animation, Math.Max(delta, 60f));
		}
	}

	public class AnimationBlender : NodeComponent
	{
	}

	public enum KeyFunction
	{
		Linear,
		Steep,
		Spline,
		ClosedSpline,
	}

	public interface IKeyframe
	{
		int Frame { get; set; }
		KeyFunction Function { get; set; }
		object Value { get; set; }
	}

	public class Keyframe<T> : IKeyframe
	{
		public int Frame { get; set; }
		public KeyFunction Function { get; set; }
		public T Value;

		object IKeyframe.Value { get => Value; set => Value = (T)value; }

		public Keyframe()
		{
		}

		public Keyframe(int frame, T value, KeyFunction function = KeyFunction.Linear)
		{
			Frame = frame;
			Value = value;
			Function = function;
		}

		public Keyframe<T> Clone() => (Keyframe<T>)MemberwiseClone();
	}

	public interface IKeyframeList : IEnumerable<IKeyframe>
	{
		int Count { get; }
		IKeyframe this[int index] { get; }
		void Clear();
		void Add(IKeyframe key);
		bool Remove(IKeyframe key);
	}

	internal class KeyframeListView<T> : IKeyframeList
	{
		private readonly TypedKeyframeList<T> keys;

		public KeyframeListView(TypedKeyframeList<T> keys)
		{
			this.keys = keys;
		}

		public int Count => keys.Count;
		public IKeyframe this[int index] => keys[index];
		public void Clear() => keys.Clear();
		public void Add(IKeyframe key) => keys.Add((Keyframe<T>)key);
		public bool Remove(IKeyframe key) => key is Keyframe<T> k && keys.Remove(k);
		public IEnumerator<IKeyframe> GetEnumerator() => keys.Cast<IKeyframe>().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class TypedKeyframeList<T> : List<Keyframe<T>>
	{
		public void Add(int frame, T value, KeyFunction function = KeyFunction.Linear)
		{
			Add(new Keyframe<T>(frame, value, function));
		}
	}

	public interface IAnimator : IDisposable
	{
		IAnimationHost Owner { get; set; }
		IAnimator Next { get; set; }
		bool IsZombie { get; }
		bool IsTriggerable { get; set; }
		IAnimable Animable { get; }
		string TargetPropertyPath { get; set; }
		int TargetPropertyPathComparisonCode { get; }
		string AnimationId { get; set; }
		int Duration { get; }
		bool Enabled { get; set; }
		IKeyframeList ReadonlyKeys { get; }
		IKeyframeList Keys { get; }
		object UserData { get; set; }
		Type ValueType { get; }
		void InvokeTrigger(int frame, double animationTimeCorrection = 0);
		void Apply(double time);
		void ExecuteTriggersInRange(double minTime, double maxTime, bool executeTriggerAtMaxTime);
		object CalcValue(double time);
		void ExecuteTrigger(int frame, double animationTimeCorrection);
		void Unbind();
		void ResetCache();
		IAnimator Clone();
	}

	public class Animator<T> : IAnimator
	{
		private PropertyInfo property;
		private object propertyTarget;

		public IAnimationHost Owner { get; set; }
		public IAnimator Next { get; set; }
		public bool IsZombie { get; private set; }
		public bool IsTriggerable { get; set; }
		public IAnimable Animable => Owner as IAnimable;
		public string TargetPropertyPath { get; set; }
		public int TargetPropertyPathComparisonCode => Toolbox.StringUniqueCodeGenerator.Generate(TargetPropertyPath ?? string.Empty);
		public string AnimationId { get; set; }
		public bool Enabled { get; set; } = true;
		public object UserData { get; set; }
		public TypedKeyframeList<T> Keys { get; private set; } = new TypedKeyframeList<T>();
		public TypedKeyframeList<T> ReadonlyKeys => Keys;
		IKeyframeList IAnimator.Keys => new KeyframeListView<T>(Keys);
		IKeyframeList IAnimator.ReadonlyKeys => new KeyframeListView<T>(Keys);
		public Type ValueType => typeof(T);
		public int Duration => Keys.Count == 0 ? 0 : Keys[Keys.Count - 1].Frame;

		public void Clear() => Keys.Clear();

		public void ResetCache()
		{
			property = null;
			propertyTarget = null;
		}

		public void Unbind()
		{
			IsZombie = true;
		}

		public void InvokeTrigger(int frame, double animationTimeCorrection = 0)
		{
			var key = Keys.LastOrDefault(k => k.Frame <= frame);
			if (key != null && Owner is Node node) {
				node.OnTrigger(TargetPropertyPath, key.Value, animationTimeCorrection);
			}
		}

		public void ExecuteTrigger(int frame, double animationTimeCorrection) => InvokeTrigger(frame, animationTimeCorrection);

		public void ExecuteTriggersInRange(double minTime, double maxTime, bool executeTriggerAtMaxTime)
		{
			foreach (var k in Keys) {
				var t = AnimationUtils.FramesToSeconds(k.Frame);
				if (t >= minTime && (t < maxTime || executeTriggerAtMaxTime && t <= maxTime)) {
					InvokeTrigger(k.Frame);
				}
			}
		}

		object IAnimator.CalcValue(double time) => CalcValue(time);

		public T CalcValue(double time)
		{
			if (Keys.Count == 0) {
				return default;
			}
			var frame = time * AnimationUtils.FramesPerSecond;
			if (frame <= Keys[0].Frame) {
				return Keys[0].Value;
			}
			var last = Keys[Keys.Count - 1];
			if (frame >= last.Frame) {
				return last.Value;
			}
			var i = Keys.FindLastIndex(k => k.Frame <= frame);
			var a = Keys[i];
			var b = Keys[i + 1];
			if (a.Function == KeyFunction.Steep || b.Frame == a.Frame) {
				return a.Value;
			}
			var t = (float)((frame - a.Frame) / (b.Frame - a.Frame));
			return Interpolate(t, a.Value, b.Value);
		}

		/// <summary>
		/// Spline and ClosedSpline keys are blended linearly here, like Linear ones, while Lime
		/// draws a spline through the neighbouring keys. Types not listed, such as bool and string,
		/// hold the earlier key's value until the next key.
		/// </summary>
		protected virtual T Interpolate(float t, T a, T b)
		{
			object r;
			switch (a) {
				case float fa: r = Mathf.Lerp(t, fa, (float)(object)b); break;
				case double da: r = Mathf.Lerp(t, da, (double)(object)b); break;
				case int ia: r = (int)Math.Round(Mathf.Lerp(t, ia, (int)(object)b)); break;
				case Vector2 va: r = Vector2.Lerp(t, va, (Vector2)(object)b); break;
				case Vector3 v3: r = Vector3.Lerp(t, v3, (Vector3)(object)b); break;
				case Color4 ca: r = Color4.Lerp(t, ca, (Color4)(object)b); break;
				case Quaternion qa: r = Quaternion.Slerp(qa, (Quaternion)(object)b, t); break;
				default: return a;
			}
			return (T)r;
		}

		public void Apply(double time)
		{
			if (IsZombie || !Enabled || Keys.Count == 0 || TargetPropertyPath == null) {
				return;
			}
			if (property == null) {
				object target = Owner;
				var path = TargetPropertyPath.Split('/', '.');
				for (var i = 0; i < path.Length - 1 && target != null; i++) {
					target = target.GetType().GetProperty(path[i])?.GetValue(target);
				}
				if (target == null) {
					return;
				}
				property = target.GetType().GetProperty(path[path.Length - 1], BindingFlags.Public | BindingFlags.Instance);
				propertyTarget = target;
				if (property == null || !property.CanWrite || !property.PropertyType.IsAssignableFrom(typeof(T))) {
					property = null;
					return;
				}
			}
			property.SetValue(propertyTarget, CalcValue(time));
		}

		public IAnimator Clone()
		{
			var clone = (Animator<T>)MemberwiseClone();
			clone.Owner = null;
			clone.Next = null;
			clone.property = null;
			clone.propertyTarget = null;
			clone.Keys = new TypedKeyframeList<T>();
			foreach (var k in Keys) {
				clone.Keys.Add(k.Clone());
			}
			return clone;
		}

		public void Dispose()
		{
		}
	}

	public class Animator : Animator<object>
	{
	}

	public class NumericAnimator : Animator<float>
	{
	}

	public class Vector2Animator : Animator<Vector2>
	{
	}

	public class Vector3Animator : Animator<Vector3>
	{
	}

	public class Color4Animator : Animator<Color4>
	{
	}

	public class IntAnimator : Animator<int>
	{
	}

	public class BooleanAnimator : Animator<bool>
	{
	}

	public class StringAnimator : Animator<string>
	{
	}

	public class QuaternionAnimator : Animator<Quaternion>
	{
	}

	public class AnimatorCollection : IEnumerable<IAnimator>
	{
		private readonly Node owner;
		private readonly List<IAnimator> list = new List<IAnimator>();

		public AnimatorCollection(Node owner)
		{
			this.owner = owner;
		}

		public int Count => list.Count;

		public void Add(IAnimator animator)
		{
			animator.Owner = owner;
			list.Add(animator);
		}

		public void AddRange(IEnumerable<IAnimator> animators)
		{
			foreach (var a in animators.ToList()) {
				Add(a);
			}
		}

		public bool Remove(IAnimator animator) => list.Remove(animator);

		public bool Remove(string propertyPath, string animationId = null)
		{
			return TryFind(propertyPath, out var a, animationId) && list.Remove(a);
		}

		public void Clear() => list.Clear();

		public bool TryFind(string propertyPath, out IAnimator animator, string animationId = null)
		{
			animator = list.FirstOrDefault(a => a.TargetPropertyPath == propertyPath && a.AnimationId == animationId);
			return animator != null;
		}

		public bool TryFind<T>(string propertyPath, out Animator<T> animator, string animationId = null)
		{
			animator = list.OfType<Animator<T>>().FirstOrDefault(a => a.TargetPropertyPath == propertyPath && a.AnimationId == animationId);
			return animator != null;
		}

		/// <summary>
		/// In a blank scene a property with no track answers as a scene track with no change would: it
		/// holds the node's current value over the one frame a blank animation lasts.
		/// </summary>
		public IAnimator this[string propertyPath, string animationId = null]
		{
			get {
				if (TryFind(propertyPath, out var a, animationId)) {
					return a;
				}
				var property = owner.IsBlankScene ? owner.GetType().GetProperty(propertyPath, BindingFlags.Public | BindingFlags.Instance) : null;
				if (property == null || !property.CanWrite) {
					throw new Exception("Unknown animator '{0}'", propertyPath);
				}
				var animator = (IAnimator)Activator.CreateInstance(typeof(Animator<>).MakeGenericType(property.PropertyType));
				animator.TargetPropertyPath = propertyPath;
				animator.AnimationId = animationId;
				var value = property.GetValue(owner);
				animator.Keys.Add(NewKey(property.PropertyType, 0, value));
				animator.Keys.Add(NewKey(property.PropertyType, 1, value));
				Add(animator);
				return animator;
			}
		}

		private static IKeyframe NewKey(Type type, int frame, object value)
		{
			var key = (IKeyframe)Activator.CreateInstance(typeof(Keyframe<>).MakeGenericType(type));
			key.Frame = frame;
			key.Value = value;
			return key;
		}

		public IEnumerator<IAnimator> GetEnumerator() => ((IEnumerable<IAnimator>)list.ToArray()).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
