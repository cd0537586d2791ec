// Stand-in for the Unity engine: the UI package's image and slider, as plain values.
namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
        public float fillAmount = 1f;
    }

    public class Slider : Behaviour
    {
        public float value;
    }
}
