using System;
using System.Collections;
using Core.Utils;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// Plays named UI animations. Every clip lasts m_clipLength seconds; the animation's name is the
	/// current one until it ends, then its callback runs. Playing a new animation cuts the previous one
	/// short without its callback.
	/// </summary>
	public class UIAnimator : BaseBehaviour
	{
		[SerializeField] private float m_clipLength = 0.25f;
		[SerializeField] private string m_startAnimation;

		private string m_currentAnim = string.Empty;
		private Coroutine m_playing;

		protected override void Start()
		{
			base.Start();

			if (!string.IsNullOrEmpty(m_startAnimation))
			{
				PlayAnimation(m_startAnimation);
			}
		}

		/// <summary>
		/// Plays the animation after the delay, then calls the callback. With ignoreTimeScale the wait
		/// runs on unscaled time, so it goes on while the game is paused.
		/// </summary>
		public void PlayAnimation(string animName, Action callback = null, float delay = 0, bool ignoreTimeScale = false)
		{
			if (m_playing != null)
			{
				StopCoroutine(m_playing);
				m_playing = null;
			}

			m_currentAnim = animName;

			// An inactive object plays nothing, so the animation ends at once.
			if (!gameObject.activeInHierarchy)
			{
				Finish(callback);
				return;
			}

			m_playing = StartCoroutine(Play(callback, delay + m_clipLength, ignoreTimeScale));
		}

		/// <summary>
		/// The animation playing now, or an empty string when none is.
		/// </summary>
		public string GetCurrentAnim()
		{
			return m_currentAnim;
		}

		private IEnumerator Play(Action callback, float duration, bool ignoreTimeScale)
		{
			if (ignoreTimeScale)
			{
				float elapsed = 0;
				while (elapsed < duration)
				{
					yield return null;
					elapsed += Time.unscaledDeltaTime;
				}
			}
			else
			{
				yield return new WaitForSeconds(duration);
			}

			m_playing = null;
			Finish(callback);
		}

		private void Finish(Action callback)
		{
			m_currentAnim = string.Empty;

			if (callback != null)
			{
				callback();
			}
		}
	}
}
