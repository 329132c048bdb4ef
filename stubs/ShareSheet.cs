// Stand-in for the device share sheet: prints each share and keeps the last one.
using UnityEngine;

public static class ShareSheet
{
    public static Texture2D LastImage { get; private set; }
    public static string LastText { get; private set; }

    public static void Share(Texture2D image, string text)
    {
        LastImage = image;
        LastText = text;
        Debug.Log("ShareSheet: shared " + (image != null ? "an image" : "no image") + " with text " + text);
    }
}
