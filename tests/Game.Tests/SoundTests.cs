/*
 * Tests the static SoundManager, Storage and EffectManager on a booted engine. The checks cover
 * background music and its toggle, one-shot sounds as children of the manager's root, the saved
 * sound settings, and the crash-bound throttle. They also cover asset loading from the patched
 * data folder with a fallback, and effect placement under a parent.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class SoundTests
{
	// MainFrame makes the SoundManager in its Start; the manager's Start makes the BGM source.
	static void Begin()
	{
		CoreTests.Boot();
		Engine.Step();
		Engine.Step();
		SoundManager.soundOn = SoundManager.musicOn = true;
	}

	static SoundComponent[] OneShots()
	{
		// Each live one-shot is a SoundComponent under the manager's root, so destroyed ones drop
		// out of this list.
		return SoundManager.root.GetComponentsInChildren<SoundComponent>();
	}

	[Fact]
	public void BgmPlaysStopsAndStaysSilentWhileMusicIsOff()
	{
		Begin();
		AudioSource bgm = SoundManager.root.GetComponent<AudioSource>();
		SoundManager.PlayBGM("bgm_lobby");
		Engine.Step();
		Assert.True(bgm.isPlaying && bgm.loop);
		Assert.Equal("bgm_lobby", bgm.clip.name);
		SoundManager.StopBGM();
		Assert.False(bgm.isPlaying);

		// With music off, PlayBGM still sets the clip but does not play it; turning music on
		// starts it.
		SoundManager.MusicOn(false);
		SoundManager.PlayBGM("bgm_battle");
		Engine.Step();
		Assert.Equal("bgm_battle", bgm.clip.name);
		Assert.False(bgm.isPlaying);
		SoundManager.MusicOn(true);
		Assert.True(bgm.isPlaying);
	}

	[Fact]
	public void OneShotPlaysUnderTheManagerAndGoesAfterTheClip()
	{
		Begin();
		GameObject target = new GameObject("target");
		SoundManager.PlaySound("character_growth_1", target);
		Engine.Step();
		SoundComponent sound = Assert.Single(OneShots());
		Assert.Same(target, sound.target);
		AudioSource source = sound.GetComponent<AudioSource>();
		Assert.True(source.isPlaying);
		Assert.Equal("character_growth_1", source.lastOneShot.name);
		float start = Time.time;
		// The one-shot object is removed after its clip, about 0.5 s; Unity objects compare equal
		// to null once destroyed.
		Assert.True(Engine.Run(() => sound == null, 2f));
		Assert.InRange(Time.time - start, 0.45f, 0.55f);

		SoundManager.PlayEatSound(true);
		Engine.Step();
		// PlayEatSound(true) picks one of character_eat_4 to 6.
		Assert.Matches("^character_eat_[456]$", OneShots()[0].GetComponent<AudioSource>().lastOneShot.name);
	}

	[Fact]
	public void TogglesAreSavedAndSoundOffEndsTheOneShots()
	{
		Begin();
		SoundManager.PlaySound("character_eat_1");
		Engine.Step();
		Assert.Single(OneShots());
		SoundManager.SoundOn(false);
		SoundManager.MusicOn(false);
		Engine.Step();
		// Sound off ends the playing one-shots but keeps the music source, and later one-shots are
		// not made.
		Assert.Empty(OneShots());
		Assert.NotNull(SoundManager.root.GetComponent<AudioSource>());
		SoundManager.PlaySound("character_eat_1");
		Engine.Step();
		Assert.Empty(OneShots());

		// The toggles survive Engine.Clear through LocalInfo, which shows they were saved.
		Engine.Clear();
		Assert.False(LocalInfo.soundOn);
		Assert.False(LocalInfo.musicOn);
	}

	[Fact]
	public void BoundarySoundPlaysAtMostOnceIn3Seconds()
	{
		Begin();
		FieldInfo last = typeof(SoundManager).GetField("crashBoundTime", BindingFlags.NonPublic | BindingFlags.Static);
		// The private last-play time is set by reflection. At 4 s ago one call plays and the call
		// right after is held back; at 3.5 s ago another one plays.
		last.SetValue(null, DateTime.Now.AddSeconds(-4));
		SoundManager.PlayCrashBound();
		SoundManager.PlayCrashBound();
		Engine.Step();
		Assert.Single(OneShots());
		last.SetValue(null, DateTime.Now.AddSeconds(-3.5));
		SoundManager.PlayCrashBound();
		Engine.Step();
		Assert.Equal(2, OneShots().Length);
	}

	[Fact]
	public void StorageIndexesThePatchedFilesAndLoadsWithCustomData()
	{
		CoreTests.Boot();
		string local = Path.Combine(Application.persistentDataPath, "Data");
		Directory.CreateDirectory(Path.Combine(local, "Sound"));
		byte[] wav = new byte[44 + 8000];
		// A 44-byte WAV header with byte rate 8000 at offset 28, followed by 8000 data bytes,
		// makes a 1 s clip.
		BitConverter.GetBytes(8000).CopyTo(wav, 28);
		File.WriteAllBytes(Path.Combine(local, "Sound", "bgm_lobby.wav"), wav);
		File.WriteAllText(Path.Combine(local, "patchlist.txt"), "");

		Storage storage = Storage.Instance;
		Storage.AssetOperation init = storage.Initialize(local, string.Empty);
		// Initialize reports half progress until the engine runs it to the end.
		Assert.Equal(0.5f, storage.progress);
		Assert.False(storage.isDone);
		Assert.True(Engine.Run(() => storage.isDone, 1f));
		Assert.Equal(1f, storage.progress);
		Assert.False(init.MoveNext());

		object data = new object();
		Storage.AssetOperation patched = null, shipped = null;
		// Callbacks arrive on the next frame, carrying customData; bgm_battle is not in the data
		// folder and still loads, as a 0.5 s clip.
		storage.LoadRscAsync("Sound", "bgm_lobby", op => patched = op, data);
		storage.LoadRscAsync("Sound", "bgm_battle", op => shipped = op, null);
		Assert.Null(patched);
		Engine.Step();
		Assert.Same(data, patched.customData);
		Assert.Equal(1f, patched.GetAsset<AudioClip>().length);
		Assert.Equal(0.5f, shipped.GetAsset<AudioClip>().length);

		bool late = false;
		storage.LoadRscAsync("Sound", "bgm_battle", op => late = true, null);
		// Reset(false) drops the pending load without clearing isDone; Reset(true) clears it.
		storage.Reset(false);
		Engine.Step();
		Assert.False(late);
		Assert.True(storage.isDone);
		storage.Reset(true);
		Assert.False(storage.isDone);
	}

	[Fact]
	public void EffectIsMadeUnderItsParent()
	{
		CoreTests.Boot();
		for (var e = Tm.LoadAll(); e.MoveNext();) { }
		EffectManager.LoadEffects(true);
		EffectManager.PrepareEffect();
		GameObject parent = new GameObject("body");
		parent.transform.position = new Vector3(5, 0, 0);
		GameObject made = null;
		EffectManager.Play("eff_stealth", new Vector3(1, 2, 0), Vector3.one * 2f, parent, go => made = go);
		Assert.Same(parent.transform, made.transform.parent);
		// The position is taken relative to the parent at (5, 0, 0), giving (6, 2, 0).
		Assert.Equal(new Vector3(6, 2, 0), made.transform.position);
		Assert.Equal(Vector3.one * 2f, made.transform.localScale);
		Assert.True(made.activeInHierarchy);
	}
}
