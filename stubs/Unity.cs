/*
 * A stand-in of the Unity engine types that the mod calls, not Unity: plain values, and a GUI
 * that draws textures as lines of the text screen (see TextScreen).
 */
using Verse;

namespace UnityEngine
{
    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => default;
    }

    public record struct Vector3(float x, float y, float z);

    public record struct Rect(float x, float y, float width, float height)
    {
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 position => new Vector2(x, y);
    }

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color grey => new Color(0.5f, 0.5f, 0.5f, 1f);
        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public class Texture
    {
        public string name;
    }

    public class Texture2D : Texture
    {
    }

    public static class GUI
    {
        public static Color color = Color.white;

        public static void DrawTexture(Rect position, Texture image)
        {
            TextScreen.Draw("texture " + image?.name);
        }
    }
}
