/*
 * Plays the sound whose velocity threshold is the highest one still below a hit's relative speed.
 * Sounds and VelocityTriggerValue are read as parallel lists matched by index. OnCollisionEnter
 * chooses and starts the sound, and OnCollisionStay marks that contact is continuing. isPlaying
 * decides whether a new hit must beat the current sound's threshold, using either the sound group
 * or the clip-length timer that playSound sets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
[ObfuscatorSkipMonoBehaviour]
public class CollisionSound : MonoBehaviour
{
	public List<ScriptSoundGroup> Sounds = new List<ScriptSoundGroup>();
	public List<float> VelocityTriggerValue = new List<float>();
	public bool OnlyTriggerOncePerCollision;
	public bool PlayOneShotOnCollisionPosition;
	private int soundIdx = -1;
	/// <summary>
	/// Set by OnCollisionStay and cleared after each OnCollisionEnter; while it is false,
	/// hardCollision is reset on the next hit.
	/// </summary>
	private bool firstCollision;
	private bool hardCollision;
	private float timeTrigger;
	public void OnCollisionEnter(Collision collision)
	{
		if (this.Sounds.Count <= 0 || this.VelocityTriggerValue.Count != this.Sounds.Count)
		{
			return;
		}
		float magnitude = collision.relativeVelocity.magnitude;
		if (!this.firstCollision)
		{
			this.hardCollision = false;
		}
		float num = -1f;
		// Raising the floor to the current sound's threshold lets only a higher tier interrupt:
		// with thresholds 1, 5, 10 and index 1 playing, speed 7 plays nothing while 12 switches to
		// index 2.
		if (this.isPlaying() || (this.OnlyTriggerOncePerCollision && this.firstCollision && this.hardCollision))
		{
			num = this.VelocityTriggerValue[this.soundIdx];
		}
		int num2 = -1;
		for (int i = 0; i < this.VelocityTriggerValue.Count; i++)
		{
			if (this.VelocityTriggerValue[i] < magnitude && this.VelocityTriggerValue[i] > num)
			{
				num = this.VelocityTriggerValue[i];
				num2 = i;
			}
		}
		if (num2 >= 0)
		{
			if (this.soundIdx >= 0)
			{
				this.Sounds[this.soundIdx].StopPlayback();
			}
			this.playSound(num2, collision);
			this.soundIdx = num2;
			this.hardCollision = true;
		}
		this.firstCollision = false;
	}
	public void OnCollisionStay()
	{
		this.firstCollision = true;
	}
	private bool isPlaying()
	{
		bool result = false;
		if (this.PlayOneShotOnCollisionPosition)
		{
			if (Time.time > this.timeTrigger)
			{
				this.timeTrigger = 0f;
			}
			else
			{
				result = true;
			}
		}
		else if (this.soundIdx >= 0)
		{
			result = this.Sounds[this.soundIdx].IsPlaying;
		}
		return result;
	}
	private void playSound(int index, Collision collision)
	{
		if (this.Sounds.Count > index && this.Sounds[index] != null)
		{
			if (this.PlayOneShotOnCollisionPosition)
			{
				this.timeTrigger = Time.time + this.Sounds[index].AudioSource.clip.length;
				this.Sounds[index].PlayAt(collision.contacts[0].point);
			}
			else
			{
				this.Sounds[index].PlayInternal();
			}
		}
	}
}
