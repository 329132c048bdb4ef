/*
 * Sets a UI Text's alpha while keeping its RGB, capping values above 1.
 */
using UnityEngine;

namespace Core.Utils
{
    static class TextExtensions
    {
        public static void SetTextAlpha(this UnityEngine.UI.Text txt, float alpha)
        {
            Color c = txt.color;
            if (alpha > 1f)
            {
                alpha = 1;
            }
            c.a = alpha;
            txt.color = c;
        }
    }
}
