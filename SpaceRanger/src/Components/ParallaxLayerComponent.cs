/*
 * Turns the force from an AccelerometerComponent on the context root into offsets added to a
 * widget's resting position, rotation and scale. Update runs setup once per owner: it records the
 * resting values and hooks watcher animators for any Position, Rotation or Scale animation. When
 * such an animation applies, its watcher raises a flag, and LateUpdate then takes the animated
 * value as the new resting value before adding offsets. Each axis has separate offsets for
 * negative and positive force, and the inspector edits each pair as a single value.
 */
using System.Linq;
using Lime;
using Lime.Toolbox;
using Yuzu;

namespace SpaceRanger.Components
{
	[TangerineRegisterComponent]
	[AllowedComponentOwnerTypes(typeof(Widget))]
	public class ParallaxLayerComponent : NodeBehavior
	{
		[YuzuMember]
		[TangerineIgnore]
		public float LeftPositionOffset { get; set; } = 100;
		
		[YuzuMember]
		[TangerineIgnore]
		public float RightPositionOffset { get; set; } = 100;

		/// <summary>
		/// The getter shows only the left value, and setting it writes both sides. The five paired
		/// properties below follow the same pattern.
		/// </summary>
		[TangerineInspect]
		public float HorizontalPositionOffset
		{
			get => LeftPositionOffset;
			set => LeftPositionOffset = RightPositionOffset = value;
		}

		[YuzuMember]
		[TangerineIgnore]
		public float UpPositionOffset { get; set; }

		[YuzuMember]
		[TangerineIgnore]
		public float BottomPositionOffset { get; set; }

		[TangerineInspect]
		public float VerticalPositionOffset
		{
			get => UpPositionOffset;
			set => UpPositionOffset = BottomPositionOffset = value;
		}
		
		[YuzuMember]
		[TangerineIgnore]
		public float LeftRotationOffset { get; set; }
		
		[YuzuMember]
		[TangerineIgnore]
		public float RightRotationOffset { get; set; }

		[TangerineInspect]
		public float HorizontalRotationOffset
		{
			get => LeftRotationOffset;
			set => LeftRotationOffset = RightRotationOffset = value;
		}

		[YuzuMember]
		[TangerineIgnore]
		public float UpRotationOffset { get; set; }

		[YuzuMember]
		[TangerineIgnore]
		public float BottomRotationOffset { get; set; }

		[TangerineInspect]
		public float VerticalRotationOffset
		{
			get => UpRotationOffset;
			set => UpRotationOffset = BottomRotationOffset = value;
		}
		
		[YuzuMember]
		[TangerineIgnore]
		public float LeftScaleOffset { get; set; }
		
		[YuzuMember]
		[TangerineIgnore]
		public float RightScaleOffset { get; set; }

		[TangerineInspect]
		public float HorizontalScaleOffset
		{
			get => LeftScaleOffset;
			set => LeftScaleOffset = RightScaleOffset = value;
		}

		[YuzuMember]
		[TangerineIgnore]
		public float UpScaleOffset { get; set; }
		
		[YuzuMember]
		[TangerineIgnore]
		public float BottomScaleOffset { get; set; }
		
		[TangerineInspect]
		public float VerticalScaleOffset
		{
			get => UpScaleOffset;
			set => UpScaleOffset = BottomScaleOffset = value;
		}

		private AccelerometerComponent accelerometer;
		public float ForceMultiplier => 2.35f;

		public bool IsAwoken { get; private set; }

		private bool wasPositionChanged;
		private bool wasRotationChanged;
		private bool wasScaleChanged;
		
		private Vector2 defaultPosition;
		private float defaultRotation;
		private Vector2 defaultScale;
		
		public override void Update(float delta)
		{
			// Setup runs once per owner. OnOwnerChanged and Clone clear IsAwoken so that it runs
			// again.
			if (IsAwoken)
			{
				return;
			}

			accelerometer = WidgetContext.Current.Root.Components.GetOrAdd<AccelerometerComponent>();
			var widget = Owner.AsWidget;
			var parent = widget.ParentWidget;
			// The current transform becomes the resting base that LateUpdate adds its offsets to.
			defaultPosition = widget.Position;
			defaultRotation = widget.Rotation;
			defaultScale = widget.Scale;
			if (parent != null)
			{
				// For each ordinary animator, a watcher found through TryFind for its AnimationId
				// is removed, so that running setup again does not stack watchers.
				foreach (var animator in widget.Animators)
				{
					if (!(animator is PropertyOverwriteWatcher)
						&& widget.Animators.TryFind(nameof(ParallaxLayerComponent), out var animatorToRemove, animator.AnimationId))
					{
						widget.Animators.Remove(animatorToRemove);
					}
				}

				// ToList takes a snapshot because FindOrCreateOver adds animators during the loop.
				// Animators for other properties are skipped, and each watcher's Applied handler
				// only sets a flag.
				foreach (var animator in widget.Animators.ToList())
				{
					switch (animator.TargetPropertyPath)
					{
						case nameof(Widget.Position):
							PropertyOverwriteWatcher watcher = FindOrCreateOver(animator.AnimationId);
							watcher.Applied += () =>
							{
								wasPositionChanged = true;
							};
							break;
						case nameof(Widget.Rotation):
							PropertyOverwriteWatcher watcher1 =  FindOrCreateOver(animator.AnimationId);
							watcher1.Applied += () =>
							{
								wasRotationChanged = true;
							};
							break;
						case nameof(Widget.Scale):
							PropertyOverwriteWatcher watcher2 = FindOrCreateOver(animator.AnimationId);
							watcher2.Applied += () =>
							{
								wasScaleChanged = true;
							};
							break;
						default:
							continue;
					}
				}
			}

			IsAwoken = true;

			PropertyOverwriteWatcher FindOrCreateOver(string animationId)
			{
				if (!widget.Animators.TryFind(nameof(ParallaxLayerComponent), out var watcher, animationId))
				{
					watcher = new PropertyOverwriteWatcher();
					widget.Animators.Add(watcher);
				}
				return (PropertyOverwriteWatcher)watcher;
			}
		}

		public override void LateUpdate(float delta)
		{
			// The accelerometer is null until Update has run, so nothing moves before setup.
			if (accelerometer == null)
			{
				return;
			}
			
			Widget widget = Owner.AsWidget;
			Vector2 force = accelerometer.Force;
			// Y is shifted by 0.4 and capped at 1, then scaled; both axes are clamped to [-1, 1]
			// and X is negated. For example, a force of (0.2, 0) becomes (0.2, 0.4), times 2.35
			// gives (0.47, 0.94), so clampedForce is (-0.47, 0.94).
			force.Y = Mathf.Min(force.Y + 0.4f, 1);
			force *= ForceMultiplier;
			Vector2 clampedForce = new Vector2(Mathf.Clamp(force.X, -1, 1) * -1, Mathf.Clamp(force.Y, -1, 1));

			// A raised flag means an animation applied the property, so its current value becomes
			// the resting value and the flag is cleared.
			if (wasPositionChanged)
			{
				defaultPosition = widget.Position;
				wasPositionChanged = false;
			}

			if (wasRotationChanged)
			{
				defaultRotation = widget.Rotation;
				wasRotationChanged = false;
			}

			if (wasScaleChanged)
			{
				defaultScale = widget.Scale;
				wasScaleChanged = false;
			}
			
			// Negative force uses the Left or Up offset and positive force uses the Right or
			// Bottom offset. With (-0.47, 0.94) and the default offsets, X is 100 × -0.47 = -47
			// and Y is 0 × 0.94 = 0.
			float newPositionX = (clampedForce.X < 0 ? LeftPositionOffset : RightPositionOffset) * clampedForce.X;
			float newPositionY = (clampedForce.Y < 0 ? UpPositionOffset : BottomPositionOffset) * clampedForce.Y;

			widget.Position = defaultPosition + new Vector2(newPositionX, newPositionY);

			float newRotationX = (clampedForce.X < 0 ? LeftRotationOffset : RightRotationOffset) * clampedForce.X;
			float newRotationY = (clampedForce.Y < 0 ? UpRotationOffset : BottomRotationOffset) * clampedForce.Y;
			
			// Both axes add to the single rotation angle.
			widget.Rotation = defaultRotation + newRotationX + newRotationY;

			float newScaleX = (clampedForce.X < 0 ? LeftScaleOffset : RightScaleOffset) * clampedForce.X;
			float newScaleY = (clampedForce.Y < 0 ? UpScaleOffset : BottomScaleOffset) * clampedForce.Y;

			widget.Scale = defaultScale + new Vector2(newScaleX, newScaleY);
		}

		protected override void OnOwnerChanged(Node oldOwner)
		{
			base.OnOwnerChanged(oldOwner);
			IsAwoken = false;
		}

		public override NodeComponent Clone()
		{
			var result = (ParallaxLayerComponent)base.Clone();
			result.IsAwoken = false;
			return result;
		}

		/// <summary>
		/// An animator with no keys and no value. Update finds it through its property path, which
		/// is the component's name, and calling Apply raises Applied.
		/// </summary>
		public class PropertyOverwriteWatcher : IAnimator
		{
			public IAnimationHost Owner { get; set; }
			public IAnimator Next { get; set; }
			public bool IsZombie { get; private set; }
			public bool IsTriggerable { get; set; }
			public IAnimable Animable { get; set; }
			public string TargetPropertyPath { get; set; } = nameof(ParallaxLayerComponent);
			public int TargetPropertyPathComparisonCode { get; } = StringUniqueCodeGenerator.Generate(nameof(ParallaxLayerComponent));
			public string AnimationId { get; set; }
			public int Duration => 0;
			public bool Enabled { get; set; } = true;
			public IKeyframeList ReadonlyKeys => null;
			public IKeyframeList Keys => null;

			public object UserData { get; set; }

			public event System.Action Applied;

			public void InvokeTrigger(int frame, double animationTimeCorrection = 0) { }

			public void Apply(double time)
			{
				// It stays silent once Unbind has marked it as a zombie.
				if (Enabled && !IsZombie)
				{
					Applied?.Invoke();
				}
			}

			public void ExecuteTriggersInRange(double minTime, double maxTime, bool executeTriggerAtMaxTime) { }

			public System.Type ValueType => typeof(object);

			public object CalcValue(double time)
			{
				return null;
			}

			public void ExecuteTrigger(int frame, double animationTimeCorrection) { }

			public void Unbind()
			{
				IsZombie = true;
			}

			public void ResetCache() { }

			public IAnimator Clone()
			{
				// MemberwiseClone keeps the Applied subscribers, so the copy is detached and
				// marked as a zombie to stop it from ever raising them.
				var clone = (PropertyOverwriteWatcher)MemberwiseClone();
				clone.IsZombie = true;
				clone.Owner = null;
				clone.Next = null;
				return clone;
			}

			public void Dispose() { }
		}
	}
}
