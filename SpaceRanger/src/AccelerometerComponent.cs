/*
 * Turns raw device acceleration into a smoothed force aligned with the screen. Update remaps each
 * reading by device orientation and stores it in an 11-slot ring buffer. It then publishes a
 * trimmed mean, clamped to [-1, 1], as ActualForce. Force is the value consumers read: it equals
 * ManualForce while that is set, and ActualForce otherwise. The coroutines ease ManualForce toward
 * a target, and the automatic variant hands control back to the sensor by clearing it.
 */
using System;
using System.Collections.Generic;
using Lime;

namespace SpaceRanger
{
	public class AccelerometerComponent : NodeBehavior
	{
		private const int HistoryLength = 11;
		private const int CuttingExtremeValuesCount = 2;
		
		/// <summary>
		/// Ring buffer of the last HistoryLength remapped samples. Slots start at zero, so the
		/// first ten updates average zeros in with real readings.
		/// </summary>
		private readonly Vector2[] accelerometerHistory = new Vector2[HistoryLength];
		private readonly float[] accelerometerXHistory = new float[HistoryLength];
		private readonly float[] accelerometerYHistory = new float[HistoryLength];
		private int accelerationHistoryIndex;

		public Vector2 Force { get; private set; }
		public Vector2 ActualForce { get; private set; }
		public Vector2? ManualForce { get; set; }
		
		public override void Update(float delta)
		{
			float x = Application.Input.Acceleration.X;
			float y = Application.Input.Acceleration.Y;
			var acceleration = Vector2.Zero;

			// Orientations not listed here push a zero sample into the history.
			switch (Application.CurrentDeviceOrientation)
			{
				case DeviceOrientation.LandscapeLeft:
					acceleration = new Vector2(-y, -x);
					break;
				case DeviceOrientation.LandscapeRight:
					acceleration = new Vector2(y, x);
					break;
				case DeviceOrientation.Portrait:
					acceleration = new Vector2(x, y);
					break;
				case DeviceOrientation.PortraitUpsideDown:
					acceleration = new Vector2(-x, -y);
					break;
				default:
					break;
			}
			
			accelerometerHistory[accelerationHistoryIndex++] = acceleration;
			if (accelerationHistoryIndex >= accelerometerHistory.Length)
			{
				accelerationHistoryIndex = 0;
			}
			
			// X and Y are copied and sorted separately, so the values trimmed on each axis may
			// come from different samples.
			for (int i = 0; i < accelerometerHistory.Length; i++)
			{
				var value = accelerometerHistory[i];
				accelerometerXHistory[i] = value.X;
				accelerometerYHistory[i] = value.Y;
			}
			Array.Sort(accelerometerXHistory);
			Array.Sort(accelerometerYHistory);

			var accelerationResult = Vector2.Zero;
			// Example: sorted X values of -1, -0.5, seven values of 0.1, 0.9 and 2 keep indexes 2
			// to 8 and divide by 11 - 4 = 7, giving 0.1.
			for (int i = CuttingExtremeValuesCount; i < accelerometerHistory.Length - CuttingExtremeValuesCount; i++)
			{
				accelerationResult.X += accelerometerXHistory[i];
				accelerationResult.Y += accelerometerYHistory[i];
			}

			ActualForce = accelerationResult / (accelerometerHistory.Length - CuttingExtremeValuesCount * 2);
			ActualForce = new Vector2(
				Mathf.Clamp(ActualForce.X, -1f, 1f),
				Mathf.Clamp(ActualForce.Y, -1f, 1f)
			);
			// While ManualForce is set it overrides the sensor, but the history and ActualForce
			// still update every frame.
			Force = ManualForce ?? ActualForce;
		}

		public IEnumerator<object> ToManualForceControl(Vector2 value, float time)
		{
			return AdjustForceToValue(value, time);
		}

		public IEnumerator<object> ToAutoForceControl(float time)
		{
			return AdjustForceToValue(null, time);
		}
		
		/// <summary>
		/// Nothing runs until a task iterates the enumerator. The automatic target is re-read from
		/// ActualForce at each step, so the blend follows a moving sensor value. Manual control
		/// leaves ManualForce at the target afterward.
		/// </summary>
		private IEnumerator<object> AdjustForceToValue(Vector2? value, float time)
		{
			var initial = Force;
			foreach (var progress in Task.LinearMotion(time, 0.0f, 1.0f))
			{
				if (value.HasValue)
				{
					ManualForce = Vector2.Lerp(progress, initial, value.Value);
				}
				else
				{
					ManualForce = Vector2.Lerp(progress, initial, ActualForce);
				}
				yield return null;
			}
			if (value == null) ManualForce = null;
		}
	}
}
