using System;
using System.Collections.Generic;
using System.Linq;
using Lime;

namespace Match
{
	/// <summary>
	/// Plays the game's sounds, music, jingles, ambience and voices through the engine's audio
	/// system, and keeps what it started. It lives as a component of the world, so it outlasts a
	/// world reset. A sound id keeps one sound at a time: a new sound with the same id stops the
	/// previous one.
	/// </summary>
	public class SoundManager : NodeComponent
	{
		private const string SoundsLocation = "Audio/Sounds/";
		private const string MusicLocation = "Audio/Music/";
		private const string JinglesLocation = "Audio/Jingles/";
		private const string AmbientLocation = "Audio/Ambient/";
		private const string VoiceLocation = "Audio/Voice/";
		private const float MusicFadeTime = 0.5f;

		private static SoundManager instance;
		private static readonly List<KeyValuePair<string, Sound>> playing = new List<KeyValuePair<string, Sound>>();

		private readonly Dictionary<string, Sound> soundsById = new Dictionary<string, Sound>();
		private string musicName;
		private Sound music;
		private Sound ambient;

		public static SoundManager Instance
		{
			get {
				if (instance == null) {
					instance = new SoundManager();
				}
				var world = Match.Application.Instance?.World;
				if (instance.Owner == null && world != null) {
					world.Components.Add(instance);
				}
				return instance;
			}
		}

		/// <summary>
		/// Names of the sounds now playing, one entry a sound.
		/// </summary>
		public static IEnumerable<string> GetAllPlayingSounds()
		{
			lock (playing) {
				playing.RemoveAll(p => p.Value.IsStopped);
				return playing.Select(p => p.Key).ToList();
			}
		}

		/// <summary>
		/// Bundle folder of the voice files, ending with "/".
		/// </summary>
		public static string GetVoiceLocation()
		{
			return VoiceLocation;
		}

		public Sound PlaySound(string name, string id = null, float pan = 0f, int priority = 50, float pitch = 1f, float volume = 0.5f, float gain = 1f, bool looping = false)
		{
			if (id != null && soundsById.TryGetValue(id, out var previous)) {
				previous.Stop();
			}
			var sound = Play(name, SoundsLocation + name, AudioChannelGroup.Effects, looping, priority, 0, volume * gain, pan, pitch);
			if (id != null) {
				soundsById[id] = sound;
			}
			return sound;
		}

		public Sound PlayVoice(string name, bool looping = false, float priority = 1f, float fadeinTime = 0f, bool paused = false, float volume = 1f, float pan = 0f, float pitch = 1f)
		{
			return Play(name, VoiceLocation + name, AudioChannelGroup.Voice, looping, priority, fadeinTime, volume, pan, pitch, paused);
		}

		/// <summary>
		/// Null stops the music. The music already playing goes on unless restart is set.
		/// </summary>
		public void PlayMusic(string name, bool looping = true, bool restart = false, float fadeTime = MusicFadeTime)
		{
			if (name == null) {
				StopMusic(fadeTime);
				return;
			}
			if (!restart && name == musicName && music != null && !music.IsStopped) {
				return;
			}
			music?.Stop(fadeTime);
			musicName = name;
			music = Play(name, MusicLocation + name, AudioChannelGroup.Music, looping, 100, fadeTime, 1f, 0f, 1f);
		}

		/// <summary>
		/// Returns what was playing (null if nothing), for ResumeMusic.
		/// </summary>
		public Tuple<string, Sound> StopMusic(float fadeoutTime = 0f)
		{
			if (music == null) {
				return null;
			}
			var stopped = Tuple.Create(musicName, music);
			music.Stop(fadeoutTime);
			music = null;
			musicName = null;
			return stopped;
		}

		public void ResumeMusic(Tuple<string, Sound> stoppedMusic)
		{
			if (stoppedMusic?.Item1 != null) {
				PlayMusic(stoppedMusic.Item1, stoppedMusic.Item2 == null || stoppedMusic.Item2.Looping);
			}
		}

		public Sound PlayJingle(string name)
		{
			return Play(name, JinglesLocation + name, AudioChannelGroup.Music, false, 100, 0, 1f, 0f, 1f);
		}

		/// <summary>
		/// Null stops the ambience.
		/// </summary>
		public void PlayAmbient(string name)
		{
			ambient?.Stop(MusicFadeTime);
			ambient = name == null ? null : PlayAmbientLoop(name, 1f);
		}

		internal Sound PlayAmbientLoop(string name, float volume)
		{
			return Play(name, AmbientLocation + name, AudioChannelGroup.Effects, true, 10, MusicFadeTime, volume, 0f, 1f);
		}

		private static Sound Play(string name, string path, AudioChannelGroup group, bool looping, float priority, float fadeinTime, float volume, float pan, float pitch, bool paused = false)
		{
			var sound = AudioSystem.Play(path, group, looping, priority, fadeinTime, paused, volume, pan, pitch);
			lock (playing) {
				playing.RemoveAll(p => p.Value.IsStopped);
				if (!sound.IsStopped) {
					playing.Add(new KeyValuePair<string, Sound>(name, sound));
				}
			}
			return sound;
		}
	}
}
