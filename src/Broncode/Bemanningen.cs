/*
 * Animates a ship's oars from its speed setting. Awake collects every child transform whose name
 * starts with "Roeispaan" and stores its rest rotation and its side. Each Update turns the speed
 * into a direction: Slow gives 1, Back gives -1, anything else gives 0. One shared phase drives
 * all oars, so they stroke in step. The sine of that phase gives the sweep about the up axis, and
 * minus its cosine gives the lift about the forward axis.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Drakenschip
{
    /// Laat de roeispanen meebewegen zolang het schip geroeid wordt:
    /// vooruit bij langzaam varen, achteruit bij terugvaren.
    internal class Roeiers : MonoBehaviour
    {
        private Ship schip;
        private readonly List<Roeispaan> roeispanen = new List<Roeispaan>();
        /// <summary>
        /// At 0.6 strokes per second the phase grows by about 3.77 radians per second, which is one
        /// full stroke every 1.67 seconds.
        /// </summary>
        private float fase;

        public static float SlagenPerSeconde = 0.6f;
        public static float Zwaai = 28f;
        public static float Optillen = 9f;

        private void Awake()
        {
            schip = GetComponent<Ship>();
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
            {
                if (t.name.StartsWith("Roeispaan"))
                {
                    // Kant is +1 for oars at x >= 0 and -1 otherwise, so the two sides move as
                    // mirror images.
                    roeispanen.Add(new Roeispaan { T = t, Rust = t.localRotation, Kant = t.localPosition.x >= 0f ? 1f : -1f });
                }
            }
        }

        private void Update()
        {
            if (schip == null || roeispanen.Count == 0)
            {
                return;
            }
            Ship.Speed snelheid = schip.GetSpeedSetting();
            float richting = snelheid == Ship.Speed.Slow ? 1f : (snelheid == Ship.Speed.Back ? -1f : 0f);
            fase += Time.deltaTime * SlagenPerSeconde * Mathf.PI * 2f;
            float zwaai = Mathf.Sin(fase) * Zwaai;
            // Multiplying by the direction flips the lift when backing, so the blade rises on the
            // other half of the sweep.
            float optillen = -Mathf.Cos(fase) * richting * Optillen;
            foreach (Roeispaan p in roeispanen)
            {
                // Each oar's weight eases towards 1 while rowing and towards 0 otherwise, at 1.5
                // per second. Oars therefore fade in or out over about 0.67 seconds instead of
                // snapping.
                p.Gewicht = Mathf.MoveTowards(p.Gewicht, richting != 0f ? 1f : 0f, Time.deltaTime * 1.5f);
                Quaternion draai = Quaternion.AngleAxis(zwaai * p.Kant * p.Gewicht, Vector3.up)
                                 * Quaternion.AngleAxis(optillen * p.Kant * p.Gewicht, Vector3.forward);
                // The turn is applied on top of the stored rest rotation, so it never builds up
                // from frame to frame.
                p.T.localRotation = draai * p.Rust;
            }
        }

        private class Roeispaan
        {
            public Transform T;
            public Quaternion Rust;
            public float Kant;
            public float Gewicht;
        }
    }
}
