using UnityEngine;

namespace IllOmen
{
    /// <summary>Makes a candle's light flicker around the intensity that it was given.</summary>
    public class CandleFlicker : MonoBehaviour
    {
        public float amount = 0.25f;
        public float speed = 9f;
        Light flame;
        float baseIntensity;

        protected void Start()
        {
            flame = GetComponent<Light>();
            baseIntensity = flame.intensity;
        }

        protected void Update()
        {
            // Two waves of unrelated frequency, so the flicker shows no steady rhythm.
            var t = Time.time * speed;
            var wave = Mathf.Sin(t) * 0.6f + Mathf.Sin(t * 2.7f + 1.3f) * 0.4f;
            flame.intensity = Mathf.Max(0, baseIntensity * (1 + amount * wave));
        }
    }
}
