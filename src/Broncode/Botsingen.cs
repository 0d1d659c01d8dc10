using UnityEngine;

namespace Drakenschip
{
    /// Het hoge bord van het schip is voor het spel een muur. Daarom zetten we
    /// van het model alleen de botsvormen 'Botsing_*' aan, en schakelen we elke
    /// andere vaste botsvorm uit waaraan geen functie hangt.
    /// Triggervelden en het zweefveld van het schip blijven staan.
    internal class Botsingen : MonoBehaviour
    {
        private void Awake()
        {
            Transform model = transform.Find("DrakenschipModel");
            if (model == null)
            {
                return; // Geen prefab met het model erin: dan is er niets te regelen.
            }

            // Het uitzetten van botsvormen beïnvloedt zwaartepunt en traagheidstensor;
            // de oorspronkelijke waarden zetten we daarom aan het einde weer terug.
            Rigidbody natuurkunde = GetComponent<Rigidbody>();
            // These defaults are only used when there is no Rigidbody, and are then never written
            // back.
            Vector3 zwaartepunt = Vector3.zero;
            Vector3 traagheid = Vector3.zero;
            Quaternion traagheidsrichting = Quaternion.identity;
            if (natuurkunde != null)
            {
                zwaartepunt = natuurkunde.centerOfMass;
                traagheid = natuurkunde.inertiaTensor;
                traagheidsrichting = natuurkunde.inertiaTensorRotation;
            }

            // Inactive colliders are included, so ones switched off in the prefab are handled too.
            Collider[] botsvormen = GetComponentsInChildren<Collider>(true);
            foreach (Collider col in botsvormen)
            {
                // The checks run in order: a 'Botsing_' collider under the model is switched on
                // before the trigger, float and function tests. A collider outside the model that
                // matches none of them is switched off.
                if (col.transform.IsChildOf(model) && col.name.StartsWith("Botsing_"))
                {
                    // Bordstukken: alleen de botsvormen 'Botsing_*' gaan aan.
                    col.enabled = true;
                }
                else if (col.isTrigger)
                {
                    // Triggervelden raken aan niets vast, dus die laten we met rust.
                }
                else if (GetComponent<Ship>() != null && col == GetComponent<Ship>().m_floatCollider)
                {
                    // Het zweefveld blijft staan: daarmee meet het schip de zeespiegel.
                }
                else if (!HeeftFunctie(col))
                {
                    // Elk ander werkstuk: botsvorm weghalen.
                    col.enabled = false;
                }
                // En hangt daar wél een functie aan vast, dán laten we het staan.
            }

            // Assigning these values also stops Unity from recomputing them from the colliders
            // that are left.
            if (natuurkunde != null)
            {
                natuurkunde.centerOfMass = zwaartepunt;
                natuurkunde.inertiaTensor = traagheid;
                natuurkunde.inertiaTensorRotation = traagheidsrichting;
            }
        }

        /// Vraagt of aan een botsvorm-object een functie hangt die het schip nodig heeft
        /// om te kunnen sturen, laden, klimmen of zitten.
        private bool HeeftFunctie(Collider col)
        {
            // The parent search includes the collider's own object, so a collider on a ladder or
            // chair child counts.
            return Eigen(col.GetComponentInParent<ShipControlls>())
                || Eigen(col.GetComponentInParent<StuurGreep>())
                || Eigen(col.GetComponentInParent<Container>())
                || Eigen(col.GetComponentInParent<KistGreep>())
                || Eigen(col.GetComponentInParent<Ladder>())
                || Eigen(col.GetComponentInParent<Chair>());
        }

        /// Een functie telt alleen als ze niet op het schip-object zelf zit.
        private bool Eigen(Component functie)
        {
            // The parent search always ends at the ship object, so without this check a matching
            // component there would make every collider count.
            return functie != null && functie.gameObject != gameObject;
        }
    }
}
