// Stand-in for the Lime engine: sound. Nothing is heard; volumes, pauses and channel states are kept. A sound has no length, so a played sound ends at once unless it loops.
using System;
using System.Collections.Generic;
using Yuzu;

namespace Lime
{
	public enum AudioChannelGroup
	{
		Effects,
		Music,
		Voice,
		SoundEffect = Effects,
	}

	public enum AudioChannelState
	{
		Initial,
		Playing,
		Stopped,
		Paused,
	}

	public class Sound
	{
		public string Path { get; }
		public AudioChannelGroup Group { get; }
		public bool Looping { get; }
		public float Volume { get; set; } = 1;
		public float Pitch { get; set; } = 1;
		public float Pan { get; set; }
		public AudioChannelState State { get; private set; }

		public bool IsStopped => State == AudioChannelState.Stopped || State == AudioChannelState.Initial;
		public bool IsPaused => State == AudioChannelState.Paused;

		internal Sound(string path, AudioChannelGroup group, bool looping)
		{
			Path = path;
			Group = group;
			Looping = looping;
		}

		internal void Start(bool paused)
		{
			State = paused ? AudioChannelState.Paused : Looping ? AudioChannelState.Playing : AudioChannelState.Stopped;
		}

		/// <summary>
		/// The fade time is ignored here, as in Pause and Stop, so the state changes at once; Lime
		/// ramps the volume over the given time instead.
		/// </summary>
		public void Resume(float fadeinTime = 0)
		{
			if (State == AudioChannelState.Paused) {
				State = Looping ? AudioChannelState.Playing : AudioChannelState.Stopped;
			}
		}

		public void Pause(float fadeoutTime = 0)
		{
			if (State == AudioChannelState.Playing) {
				State = AudioChannelState.Paused;
			}
		}

		public void Stop(float fadeoutTime = 0)
		{
			State = AudioChannelState.Stopped;
		}
	}

	public static class AudioSystem
	{
		private static readonly Dictionary<AudioChannelGroup, float> groupVolumes = new Dictionary<AudioChannelGroup, float>();
		private static readonly List<Sound> sounds = new List<Sound>();
		private static readonly List<Sound> pausedByPauseAll = new List<Sound>();

		public static event Action<string> AudioMissing;

		public static float GetGroupVolume(AudioChannelGroup group)
		{
			return groupVolumes.TryGetValue(group, out var v) ? v : 1;
		}

		public static float SetGroupVolume(AudioChannelGroup group, float value)
		{
			var old = GetGroupVolume(group);
			groupVolumes[group] = Math.Clamp(value, 0, 1);
			return old;
		}

		/// <summary>
		/// Priority and fadeinTime are ignored by this stub, whereas Lime uses priority to choose a
		/// channel when all are busy and fades the sound in over fadeinTime.
		/// </summary>
		public static Sound Play(string path, AudioChannelGroup group = AudioChannelGroup.Effects, bool looping = false, float priority = 0.5f, float fadeinTime = 0, bool paused = false, float volume = 1, float pan = 0, float pitch = 1)
		{
			var sound = new Sound(path, group, looping) { Volume = volume, Pan = pan, Pitch = pitch };
			sound.Start(paused);
			lock (sounds) {
				sounds.RemoveAll(s => s.IsStopped);
				if (!sound.IsStopped) {
					sounds.Add(sound);
				}
			}
			return sound;
		}

		public static void PauseAll()
		{
			lock (sounds) {
				foreach (var s in sounds) {
					if (s.State == AudioChannelState.Playing) {
						s.Pause();
						pausedByPauseAll.Add(s);
					}
				}
			}
		}

		public static void ResumeAll()
		{
			lock (sounds) {
				foreach (var s in pausedByPauseAll) {
					s.Resume();
				}
				pausedByPauseAll.Clear();
			}
		}
	}

	public class Audio : Node
	{
		private Sound sound = new Sound(null, AudioChannelGroup.Effects, false);

		[YuzuMember]
		public string File { get; set; }

		[YuzuMember]
		public bool Looping { get; set; }

		[YuzuMember]
		public float FadeTime { get; set; }

		[YuzuMember]
		public float Volume
		{
			get => volume;
			set {
				volume = value;
				sound.Volume = value;
			}
		}
		private float volume = 0.5f;

		[YuzuMember]
		public float Pitch
		{
			get => pitch;
			set {
				pitch = value;
				sound.Pitch = value;
			}
		}
		private float pitch = 1;

		[YuzuMember]
		public float Pan { get; set; }

		[YuzuMember]
		public AudioChannelGroup Group { get; set; }

		[YuzuMember]
		public float Priority { get; set; } = 0.5f;

		public void Play()
		{
			sound = AudioSystem.Play(File, Group, Looping, Priority, FadeTime, false, Volume, Pan, Pitch);
		}

		public void Stop()
		{
			sound.Stop(FadeTime);
		}
	}
}
