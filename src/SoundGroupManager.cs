/*
 * Tracks sound groups and holds one volume per category. The effective volume of a category is its
 * raw volume times its base volume, and it is pushed to every tracked group of that category
 * unless sound is muted. OnActivate starts tracking, sets each base volume to 1 and applies a raw
 * volume of 1 to all four categories. Groups found later get the manager and the current effective
 * volume, or 0 while muted. Muting sets every group to 0 but keeps the stored volumes, so unmuting
 * restores them.
 */
using Magic.Gui.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SoundGroupManager : State
{
	public enum SoundGroup
	{
		MUSIC,
		AMBIENCE,
		PLAYER,
		STARTBEEP
	}

	public const string VOLUME = "VOLUME";

	private bool mMuted;

	private int mGlobalPriority = 1;

	private List<ScriptSoundGroup> mSoundGroups;

	/// <summary>
	/// The three arrays are indexed by the SoundGroup value: the base multiplier, the last raw
	/// volume applied, and the product of the two.
	/// </summary>
	private float[] mBaseVolumes = new float[Enum.GetNames(typeof(SoundGroup)).Length];

	private float[] mVolumes = new float[Enum.GetNames(typeof(SoundGroup)).Length];

	private float[] mRawVolumes = new float[Enum.GetNames(typeof(SoundGroup)).Length];

	public bool mInitialized;

	public int GlobalPriority
	{
		get
		{
			return mGlobalPriority;
		}
		set
		{
			mGlobalPriority = value;
		}
	}

	public override void OnActivate()
	{
		base.OnActivate();
		mSoundGroups = new List<ScriptSoundGroup>();
		TrackObjects<ScriptSoundGroup>(mSoundGroups, OnSoundGroupAdded, null);
		// Base volumes start at 1, so raw volumes pass through unchanged until SetBaseVolume
		// changes them.
		for (int i = 0; i < mBaseVolumes.Length; i++)
		{
			mBaseVolumes[i] = 1f;
		}
		ApplyVolume(SoundGroup.AMBIENCE, 1f);
		ApplyVolume(SoundGroup.MUSIC, 1f);
		ApplyVolume(SoundGroup.PLAYER, 1f);
		ApplyVolume(SoundGroup.STARTBEEP, 1f);
		mInitialized = true;
	}

	public bool IsMuted()
	{
		return mMuted;
	}

	public void SetMuted(bool muted)
	{
		mMuted = muted;
		// Before OnActivate there is no list; the flag is still stored and applies to groups added
		// later.
		if (mSoundGroups == null)
		{
			return;
		}
		if (muted)
		{
			foreach (ScriptSoundGroup soundGroup in mSoundGroups)
			{
				soundGroup.GroupVolume = 0f;
			}
			return;
		}
		foreach (ScriptSoundGroup soundGroup in mSoundGroups)
		{
			soundGroup.GroupVolume = mVolumes[(int)soundGroup.SoundGroup];
		}
	}

	public void StopGroup(SoundGroup group)
	{
		if (mSoundGroups == null)
		{
			return;
		}
		foreach (ScriptSoundGroup item in mSoundGroups.Where((ScriptSoundGroup soundGroup) => soundGroup.SoundGroup == group))
		{
			item.AudioSource.Stop();
		}
	}

	public void SetBaseVolume(SoundGroup group, float volume)
	{
		mBaseVolumes[(int)group] = volume;
		// Re-applies the last raw volume so the new base takes effect at once. For example, raw
		// 0.5 with base 0.8 gives 0.4.
		ApplyVolume(group, mRawVolumes[(int)group]);
	}

	public void ApplyVolume(SoundGroup group, float volume)
	{
		mRawVolumes[(int)group] = volume;
		volume *= mBaseVolumes[(int)group];
		mVolumes[(int)group] = volume;
		// While muted, the stored volumes still update but the groups stay at 0 until
		// SetMuted(false) pushes the stored values.
		if (mMuted)
		{
			return;
		}
		foreach (ScriptSoundGroup item in mSoundGroups.Where((ScriptSoundGroup soundGroup) => soundGroup.SoundGroup == group))
		{
			item.GroupVolume = volume;
		}
	}

	public float GetVolume(SoundGroup group)
	{
		// Returns 0 while muted, even though the stored volume is kept.
		if (mMuted)
		{
			return 0f;
		}
		return mVolumes[(int)group];
	}

	private void OnSoundGroupAdded(ScriptSoundGroup soundGroup)
	{
		soundGroup.SetManager(this);
		soundGroup.GroupVolume = ((!mMuted) ? mVolumes[(int)soundGroup.SoundGroup] : 0f);
	}
}
