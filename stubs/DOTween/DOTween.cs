// Stand-in for DOTween (not available here): linear transform tweens stepped each frame, with OnComplete.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public class Tween
	{
		internal Transform target;
		internal float duration, elapsed;
		internal Action<float> apply;
		internal TweenCallback onComplete;

		internal bool Step(float dt)
		{
			if (target == null)
				return false;
			elapsed += dt;
			// In this stub, progress k reaches the target linearly, whereas DOTween eases with
			// OutQuad by default unless SetEase is used.
			float k = duration > 0 ? Mathf.Clamp01(elapsed / duration) : 1f;
			apply(k);
			if (k < 1f)
				return true;
			if (onComplete != null)
				onComplete();
			return false;
		}
	}

	public class Tweener : Tween
	{
	}

	class TweenRunner : MonoBehaviour
	{
		static TweenRunner instance;
		List<Tween> live = new List<Tween>();

		internal static Tweener Add(Transform target, float duration, Action<float> apply)
		{
			if (instance == null)
			{
				GameObject go = new GameObject("DOTween");
				UnityEngine.Object.DontDestroyOnLoad(go);
				instance = go.AddComponent<TweenRunner>();
			}
			Tweener t = new Tweener { target = target, duration = duration, apply = apply };
			instance.live.Add(t);
			return t;
		}

		void Update()
		{
			foreach (Tween t in live.ToArray())
				if (!t.Step(Time.deltaTime))
					live.Remove(t);
		}
	}

	public static class ShortcutExtensions
	{
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			Vector3 from = target.localScale;
			return TweenRunner.Add(target, duration, k => target.localScale = k < 1f ? Vector3.Lerp(from, endValue, k) : endValue);
		}

		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
		{
			float from = target.localPosition.x;
			return TweenRunner.Add(target, duration, k =>
			{
				Vector3 p = target.localPosition;
				p.x = k < 1f ? from + (endValue - from) * k : endValue;
				target.localPosition = p;
			});
		}
	}
}
