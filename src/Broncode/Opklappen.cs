/*
 * Swings the chest lid open while the ship's container is in use and closed again otherwise. The
 * lid moves at Snelheid degrees per second, so opening fully to 105 degrees at 220 takes about
 * 0.48 seconds. The hinge axis is worked out once in Awake. It is the horizontal direction from
 * the pivot to the mesh's scaled and rotated bounds centre, crossed with up.
 */
using UnityEngine;

namespace Drakenschip
{
    /// Het kistendeksel klapt omhoog zolang de kist van het schip in gebruik is.
    internal class KistDeksel : MonoBehaviour
    {
        public static float OpenHoek = 105f;
        public static float Snelheid = 220f;

        private Container kist;
        /// <summary>
        /// The closed pose is taken from the rotation at Awake, and every later rotation is built
        /// on top of it.
        /// </summary>
        private Quaternion dicht;
        private Vector3 scharnier;
        private float hoek;

        private void Awake()
        {
            Ship schip = GetComponentInParent<Ship>();
            kist = schip != null ? schip.GetComponentInChildren<Container>(true) : null;
            dicht = transform.localRotation;
            // Om de kant opklappen waar de mesh naartoe wijst.
            MeshFilter filter = GetComponent<MeshFilter>();
            Vector3 uitstulp = filter != null && filter.sharedMesh != null
                ? transform.localRotation * Vector3.Scale(filter.sharedMesh.bounds.center, transform.localScale)
                : Vector3.forward;
            // Dropping y makes the hinge axis horizontal.
            uitstulp.y = 0f;
            scharnier = Vector3.Cross(uitstulp.normalized, Vector3.up);
        }

        private void Update()
        {
            if (kist == null)
            {
                return;
            }
            float doel = kist.IsInUse() ? OpenHoek : 0f;
            hoek = Mathf.MoveTowards(hoek, doel, Snelheid * Time.deltaTime);
            // Rebuilt from the closed pose every frame, so the angle never builds up.
            transform.localRotation = Quaternion.AngleAxis(hoek, scharnier) * dicht;
        }
    }
}
