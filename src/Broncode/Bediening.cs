/*
 * Two handles on ship parts pass hover and interaction on to components of the enclosing Ship:
 * StuurGreep forwards to its ShipControlls, KistGreep to its Container. Each handle finds its
 * target once in Awake by going up to the parent Ship and then searching that ship's children. If
 * there is no Ship or no matching child, the reference stays null and every method returns an
 * empty string or false instead of throwing.
 */
using UnityEngine;

namespace Drakenschip
{
    /// Het stuurrad geeft hover en interactie door aan de ShipControlls van het schip.
    internal class StuurGreep : MonoBehaviour, Hoverable, Interactable
    {
        private ShipControlls stuur;

        private void Awake()
        {
            Ship schip = GetComponentInParent<Ship>();
            // The search includes inactive children, so the controls are found even if their
            // object is disabled when this Awake runs.
            stuur = schip != null ? schip.GetComponentInChildren<ShipControlls>(true) : null;
        }

        public string GetHoverText()
        {
            return stuur != null ? stuur.GetHoverText() : "";
        }

        public string GetHoverName()
        {
            return stuur != null ? stuur.GetHoverName() : "";
        }

        /// <summary>
        /// Both handles report a hover offset of zero.
        /// </summary>
        public float GetHoverOffset()
        {
            return 0f;
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            return stuur != null && stuur.Interact(user, hold, alt);
        }

        /// <summary>
        /// The steering wheel turns down every item, whereas KistGreep below passes items on to the
        /// chest.
        /// </summary>
        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }
    }

    /// De greep op het kistendeksel opent de kist van het schip.
    internal class KistGreep : MonoBehaviour, Hoverable, Interactable
    {
        private Container kist;

        private void Awake()
        {
            Ship schip = GetComponentInParent<Ship>();
            kist = schip != null ? schip.GetComponentInChildren<Container>(true) : null;
        }

        public string GetHoverText()
        {
            return kist != null ? kist.GetHoverText() : "";
        }

        public string GetHoverName()
        {
            return kist != null ? kist.GetHoverName() : "";
        }

        public float GetHoverOffset()
        {
            return 0f;
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Returns false without a chest, so the interaction counts as not handled.
            return kist != null && kist.Interact(user, hold, alt);
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return kist != null && kist.UseItem(user, item);
        }
    }
}
