/*
 * Provides coroutine helpers that tween a UI Graphic's alpha or color, a CanvasGroup's alpha, a
 * SpriteRenderer's alpha, or a Transform's scale and position over time. The tween methods return
 * an IEnumerator that does nothing until the caller runs it, typically with StartCoroutine, and
 * then advance one step per frame using Time.deltaTime. The eased variants ask Ease.GetEase for a
 * curve and feed it elapsed time, the start value and the change toward the target. The Visible
 * and Invisible helpers only fix the start and end alpha and delegate to the matching Alpha
 * method.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GraphicUtils
{

    /// <summary>
    /// Caps alpha at 1 but leaves values below 0 unchanged; the color is copied, edited and written
    /// back because Color is a struct returned by value.
    /// </summary>
    public static void SetGraphicAlpha(Graphic image, float alpha)
    {
        Color graphicColor = image.color;
        if (alpha > 1.0f)
        {
            alpha = 1.0f;
        }
        graphicColor.a = alpha;
        image.color = graphicColor;
    }

    /// <summary>
    /// The start alpha of 0 is never written directly; the first visible value is the curve sampled
    /// one frame in, after the delay.
    /// </summary>
    public static IEnumerator MakeGraphicVisibleInTime(Graphic image, Ease.Type easeType = Ease.Type.LINEAR, float duration = 1.0f, float delay = 0.0f)
    {
        return MakeGraphicAlphaInTime(image, 0.0f, 1.0f, easeType, duration, delay);
    }

    public static IEnumerator MakeGraphicInvisibleInTime(Graphic image, Ease.Type easeType = Ease.Type.LINEAR, float duration = 1.0f, float delay = 0.0f)
    {
        return MakeGraphicAlphaInTime(image, 1.0f, 0.0f, easeType, duration, delay);
    }

    public static IEnumerator MakeGraphicAlphaInTime(Graphic image, float initialAlpha = 0.0f, float targetAlpha = 1.0f, Ease.Type easeType = Ease.Type.LINEAR, float duration = 1.0f, float delay = 0.0f)
    {
        // The delay is waited before the duration check, so even an instant change lands only
        // after it, and the graphic keeps its current alpha while waiting.
        yield return new WaitForSeconds(delay);

        if (duration == 0)
        {
            SetGraphicAlpha(image, targetAlpha);

        }
        else
        {
            Ease.EaseFunction easeFunction = Ease.GetEase(easeType);
            float time = 0.0f;
            // Time is advanced before sampling, so the first frame already shows the curve at one
            // frame's delta and the last pass can overshoot duration. For example, duration 1 with
            // 0.4-second frames samples 0.4, 0.8 and 1.2; the linear fade-in value 1.2 is capped
            // by SetGraphicAlpha, and the line after the loop writes the exact target.
            while (time < duration)
            {
                time += Time.deltaTime;
                SetGraphicAlpha(image, easeFunction(time, initialAlpha, targetAlpha - initialAlpha, duration));
                yield return new WaitForEndOfFrame();
            }
            SetGraphicAlpha(image, targetAlpha);

        }
    }

    public static IEnumerator MakeTransformScaleInTime(Transform transform, float initialScale = 0.0f, float targetScale = 1.0f, Ease.Type easeType = Ease.Type.LINEAR, float duration = 1.0f, float delay = 0.0f)
    {
        // A zero duration sets the scale at once without waiting for the delay, unlike the alpha
        // helpers. The Z scale is 1 in every branch.
        if (duration == 0)
        {
            transform.localScale = new Vector3(targetScale, targetScale, 1);

        }
        else
        {
            Ease.EaseFunction easeFunction = Ease.GetEase(easeType);
            float scale = 0;
            // The start scale is applied before the delay, so the object shows it while waiting.
            transform.localScale = new Vector3(initialScale, initialScale, 1);
            yield return new WaitForSeconds(delay);
            float time = 0.0f;
            while (time < duration)
            {
                time += Time.deltaTime;
                scale = easeFunction(time, initialScale, targetScale - initialScale, duration);
                // Past the end the curve may overshoot, so the final frame snaps to the target
                // instead.
                if (time > duration)
                {
                    scale = targetScale;
                }
                transform.localScale = new Vector3(scale, scale, 1);
                yield return new WaitForEndOfFrame();
            }
            transform.localScale = new Vector3(targetScale, targetScale, 1);
        }
    }

    public static IEnumerator MakeTransformPositionInTime(Transform transform, Vector3 initialPosition, Vector3 targetPosition, Ease.Type easeType = Ease.Type.LINEAR, float duration = 1.0f, float delay = 0.0f, Action callback = null)
    {
        if (duration == 0)
        {
            transform.position = targetPosition;

        }
        else
        {
            Ease.EaseFunction easeFunction = Ease.GetEase(easeType);
            transform.position = initialPosition;
            yield return new WaitForSeconds(delay);
            float time = 0.0f;
            while (time < duration)
            {
                time += Time.deltaTime;
                if (time > duration)
                {
                    transform.position = targetPosition;
                }
                else
                {
                    // Each axis is eased separately with the same curve and time, so all three
                    // arrive together.
                    float x = easeFunction(time, initialPosition.x, targetPosition.x - initialPosition.x, duration);
                    float y = easeFunction(time, initialPosition.y, targetPosition.y - initialPosition.y, duration);
                    float z = easeFunction(time, initialPosition.z, targetPosition.z - initialPosition.z, duration);

                    transform.position = new Vector3(x, y, z);
                }

                yield return new WaitForEndOfFrame();
            }

        }

        // The callback runs after the move ends; with a zero duration it runs on the first step,
        // right after the position is set.
        if (callback != null) callback();
    }

    public static IEnumerator MakeTransformPositionInTime(Transform transform, Vector3 initialPosition, Vector3 targetPosition, AnimationCurve animationcurve, float duration = 1.0f, float delay = 0.0f)
    {
        if (duration == 0)
        {
            transform.position = targetPosition;

        }
        else
        {
            transform.position = initialPosition;
            yield return new WaitForSeconds(delay);
            float time = 0.0f;
            while (time < duration)
            {
                time += Time.deltaTime;
                if (time > duration)
                {
                    transform.position = targetPosition;
                }
                else
                {
                    // Elapsed time is normalized to (0, 1] and the curve's output is the blend
                    // factor; e.g. time 0.5 of duration 1 with a curve value of 0.25 puts each
                    // axis a quarter of the way from start to target. Mathf.Lerp clamps the factor
                    // to [0, 1], so curve values outside that range cannot push past either end.
                    float mt = time / duration;
                    float space = animationcurve.Evaluate(mt);
                    float x = Mathf.Lerp(initialPosition.x, targetPosition.x, space);
                    float y = Mathf.Lerp(initialPosition.y, targetPosition.y, space);
                    float z = Mathf.Lerp(initialPosition.z, targetPosition.z, space);

                    transform.position = new Vector3(x, y, z);
                }

                yield return new WaitForEndOfFrame();
            }

        }

    }
    /// <summary>
    /// Same as the eased world-position overload, but it works in the parent's local space and
    /// takes no callback.
    /// </summary>
    public static IEnumerator MakeTransformLocalPositionInTime(Transform transform, Vector3 initialPosition, Vector3 targetPosition, Ease.Type easeType = Ease.Type.LINEAR, float duration = 1.0f, float delay = 0.0f)
    {
        if (duration == 0)
        {
            transform.localPosition = targetPosition;

        }
        else
        {
            Ease.EaseFunction easeFunction = Ease.GetEase(easeType);
            transform.localPosition = initialPosition;
            yield return new WaitForSeconds(delay);
            float time = 0.0f;
            while (time < duration)
            {
                time += Time.deltaTime;
                if (time > duration)
                {
                    transform.localPosition = targetPosition;
                }
                else
                {
                    float x = easeFunction(time, initialPosition.x, targetPosition.x - initialPosition.x, duration);
                    float y = easeFunction(time, initialPosition.y, targetPosition.y - initialPosition.y, duration);
                    float z = easeFunction(time, initialPosition.z, targetPosition.z - initialPosition.z, duration);

                    transform.localPosition = new Vector3(x, y, z);
                }

                yield return new WaitForEndOfFrame();
            }

        }
    }

    public static IEnumerator ChangeColorInTime(Graphic graphic, Color initialColor, Color targetColor, Ease.Type easeType = Ease.Type.LINEAR, float duration = 1.0f, float delay = 0.0f)
    {
        if (duration == 0)
        {
            graphic.color = targetColor;
        }
        else
        {
            Ease.EaseFunction easeFunction = Ease.GetEase(easeType);
            // The start color is shown during the delay.
            graphic.color = initialColor;

            yield return new WaitForSeconds(delay);

            float time = 0.0f;

            while (time < duration)
            {
                time += Time.deltaTime;
                // Every channel, alpha included, is eased on its own; once time passes duration,
                // the exact target color is written instead of an overshooting sample.
                if (time <= duration)
                {
                    float r = easeFunction(time, initialColor.r, targetColor.r - initialColor.r, duration);
                    float g = easeFunction(time, initialColor.g, targetColor.g - initialColor.g, duration);
                    float b = easeFunction(time, initialColor.b, targetColor.b - initialColor.b, duration);
                    float a = easeFunction(time, initialColor.a, targetColor.a - initialColor.a, duration);

                    graphic.color = new Color(r, g, b, a);
                }
                else
                {
                    graphic.color = targetColor;
                }
                yield return new WaitForEndOfFrame();
            }
        }
    }

    /// <summary>
    /// Fade helpers for a CanvasGroup, whose alpha applies to all of its children at once.
    /// </summary>
    public static IEnumerator MakeCanvasGroupVisibleInTime(CanvasGroup canvasG, Ease.Type easeType = Ease.Type.LINEAR, float duration = 1.0f, float delay = 0.0f)
    {
        return MakeCanvasGroupAlphaInTime(canvasG, 0.0f, 1.0f, easeType, duration, delay);
    }

    public static IEnumerator MakeCanvasGroupInvisibleInTime(CanvasGroup canvasG, Ease.Type easeType = Ease.Type.LINEAR, float duration = 1.0f, float delay = 0.0f)
    {
        return MakeCanvasGroupAlphaInTime(canvasG, 1.0f, 0.0f, easeType, duration, delay);
    }

    public static IEnumerator MakeCanvasGroupAlphaInTime(CanvasGroup canvasG, float initialAlpha = 0.0f, float targetAlpha = 1.0f, Ease.Type easeType = Ease.Type.LINEAR, float duration = 1.0f, float delay = 0.0f, Action callback = null)
    {
        // As with the Graphic fade, the delay comes before the zero-duration check, and the
        // callback runs only after the final alpha is written.
        yield return new WaitForSeconds(delay);

        if (duration == 0)
        {
            canvasG.alpha = targetAlpha;
        }
        else
        {
            Ease.EaseFunction easeFunction = Ease.GetEase(easeType);

            float time = 0.0f;
            while (time < duration)
            {
                time += Time.deltaTime;
                canvasG.alpha = easeFunction(time, initialAlpha, targetAlpha - initialAlpha, duration);
                yield return new WaitForEndOfFrame();
            }
            canvasG.alpha = targetAlpha;

        }
        if (callback != null) callback();
    }

    public static IEnumerator MakeSpriteVisibleInTime(SpriteRenderer image, Ease.Type easeType = Ease.Type.LINEAR, float duration = 1.0f, float delay = 0.0f)
    {
        return MakeSpriteAlphaInTime(image, 0.0f, 1.0f, easeType, duration, delay);
    }

    public static IEnumerator MakeSpriteInvisibleInTime(SpriteRenderer image, Ease.Type easeType = Ease.Type.LINEAR, float duration = 1.0f, float delay = 0.0f)
    {
        return MakeSpriteAlphaInTime(image, 1.0f, 0.0f, easeType, duration, delay);
    }

    /// <summary>
    /// Mirrors MakeGraphicAlphaInTime for a SpriteRenderer, writing each sample through
    /// SetSpriteAlpha.
    /// </summary>
    public static IEnumerator MakeSpriteAlphaInTime(SpriteRenderer image, float initialAlpha = 0.0f, float targetAlpha = 1.0f, Ease.Type easeType = Ease.Type.LINEAR, float duration = 1.0f, float delay = 0.0f)
    {
        yield return new WaitForSeconds(delay);

        if (duration == 0)
        {
            SetSpriteAlpha(image, targetAlpha);

        }
        else
        {
            Ease.EaseFunction easeFunction = Ease.GetEase(easeType);
            float time = 0.0f;
            while (time < duration)
            {
                time += Time.deltaTime;
                SetSpriteAlpha(image, easeFunction(time, initialAlpha, targetAlpha - initialAlpha, duration));
                yield return new WaitForEndOfFrame();
            }
            SetSpriteAlpha(image, targetAlpha);

        }
    }

    /// <summary>
    /// Same cap as SetGraphicAlpha: values above 1 become 1, and others are written as given.
    /// </summary>
    public static void SetSpriteAlpha(SpriteRenderer image, float alpha)
    {
        Color graphicColor = image.color;
        if (alpha > 1.0f)
        {
            alpha = 1.0f;
        }
        graphicColor.a = alpha;
        image.color = graphicColor;
    }
}
