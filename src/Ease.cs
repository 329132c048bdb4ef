/*
 * Supplies easing curves that map elapsed time to a value between a start and start plus a change,
 * and a lookup from the Type enum to the matching curve. Each curve divides time by duration to
 * get t and returns startValue + increasedValue * f(t), where f goes from 0 to 1 as t goes from 0
 * to 1. GetEase is how the tweening coroutines pick a curve.
 */
using UnityEngine;

public class Ease
{

	public delegate float EaseFunction(float time, float startValue, float increasedValue, float duration);

	public enum Type {
		CUBIC_IN,
		CUBIC_OUT,
		QUINT_IN,
		QUINT_OUT,
		CIRC_OUT,
		LINEAR
	}

	private static EaseFunction s_cubicIn;
	private static EaseFunction s_cubicOut;
	private static EaseFunction s_quintIn;
	private static EaseFunction s_quintOut;
	private static EaseFunction s_circOut;
	private static EaseFunction s_linear;
	private static EaseFunction s_default;

	public static float EaseInCubic(float time, float startValue, float increasedValue, float duration)
	{
		// A zero duration would divide by zero, so the end value, start plus increase, is returned
		// at once.
		if (duration == 0)
		{
			return increasedValue + startValue;
		}
		time /= duration;
		return (increasedValue * (time * time * time)) + startValue;
	}

	public static float EaseOutCubic(float time, float startValue, float increasedValue, float duration)
	{
		if (duration == 0)
		{
			return increasedValue + startValue;
		}
		// Shifting t into [-1, 0] makes the curve start fast and flatten at the end; e.g. time 1,
		// duration 2, increase 10 gives t = -0.5 and -0.125 + 1 = 0.875, so 8.75, where the
		// cubic-in curve gives 1.25.
		time = time / duration - 1;
		return (increasedValue * (time * time * time + 1)) + startValue;
	}

	public static float EaseLinear(float time, float startValue, float increasedValue, float duration)
	{
		if (duration == 0)
		{
			return increasedValue + startValue;
		}
		time = time / duration;
		return increasedValue * time + startValue;
	}

	public static float EaseInQuint(float time, float startValue, float increasedValue, float duration)
	{
		if (duration == 0)
		{
			return increasedValue + startValue;
		}
		time /= duration;
		return (increasedValue * (time * time * time * time * time)) + startValue;
	}

	public static float EaseOutQuint(float time, float startValue, float increasedValue, float duration)
	{
		if (duration == 0)
		{
			return increasedValue + startValue;
		}
		time = time / duration - 1;
		return (increasedValue * (time * time * time * time * time + 1)) + startValue;
	}

	public static float EaseOutCirc(float time, float startValue, float increasedValue, float duration)
	{
		if (duration == 0)
		{
			return increasedValue + startValue;
		}
		time = time / duration - 1;
		return (increasedValue * Mathf.Sqrt(1 - time * time)) + startValue;
	}


	public static EaseFunction GetEase(Type type)
	{
		switch (type)
		{
		case Type.CUBIC_IN:
			{
				return EaseInCubic;
			}
		case Type.CUBIC_OUT:
			{
				return EaseOutCubic;
			}
		case Type.QUINT_IN:
			{
				return EaseInQuint;
			}
		case Type.QUINT_OUT:
			{
				return EaseOutQuint;
			}
		case Type.CIRC_OUT:
			{
				return EaseOutCirc;
			}
		case Type.LINEAR:
			{
				return EaseLinear;
			}
		// Reached only for values outside the listed members, such as cast integers, which fall
		// back to linear.
		default:
			{
				return EaseLinear;
			}
		}
	}
}
