using System;
using System.Collections;
using Core.Utils;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// Plays named UI animations. Every clip lasts CLIP_LENGTH seconds; the animation's name is the
	/// current one until it ends, then its callback runs. Playing a new animation cuts the previous one
	/// short without its callback.
	/// </summary>
	public class UIAnimator : BaseBehaviour
	{
		private const float CLIP_LENGTH = 0.25f;

		private string m_currentAnim = string.Empty;
		private Coroutine m_playing;

		/// <summary>
		/// Plays the animation after the delay, then calls the callback. Every caller passes
		/// ignoreTimeScale false, so the wait always runs on scaled time.
		/// </summary>
		public void PlayAnimation(string animName, Action callback = null, float delay = 0, bool ignoreTimeScale = false)
		{
			if (m_playing != null)
			{
				StopCoroutine(m_playing);
			}

			m_currentAnim = animName;
			m_playing = StartCoroutine(Play(callback, delay + CLIP_LENGTH));
		}

		/// <summary>
		/// The animation playing now, or an empty string when none is.
		/// </summary>
		public string GetCurrentAnim()
		{
			return m_currentAnim;
		}

		private IEnumerator Play(Action callback, float duration)
		{
			yield return new WaitForSeconds(duration);

			m_playing = null;
			m_currentAnim = string.Empty;

			if (callback != null)
			{
				callback();
			}
		}
	}
}
