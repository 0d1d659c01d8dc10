// Stand-in for Valheim, the host game: the classes and members that the plug-in uses (global namespace, the
// game's own names). They hold the game's values; the few behaviours that the plug-in leans on are real:
// a Container opens and closes, ShipControlls puts its user at the helm, the console runs commands.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public class Humanoid : MonoBehaviour
{
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public Transform m_attachPoint;
    public string m_attachAnimation = "";

    // Sits or stands at that point until the player gets up
    public void AttachStart(Transform attachPoint, string attachAnimation)
    {
        m_attachPoint = attachPoint;
        m_attachAnimation = attachAnimation;
        transform.position = attachPoint.position;
        transform.rotation = attachPoint.rotation;
    }
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
    }
}

public class Ship : MonoBehaviour
{
    public enum Speed
    {
        Stop,
        Back,
        Slow,
        Half,
        Full
    }

    public float m_sailForceFactor = 0.1f;
    public BoxCollider m_floatCollider;
    public GameObject m_sailObject;
    public GameObject m_mastObject;
    public GameObject m_rudderObject;
    private Speed m_speed = Speed.Stop;

    /// <summary>
    /// Always Stop, since nothing here changes m_speed; in Valheim the setting follows the
    /// helmsman's input.
    /// </summary>
    public Speed GetSpeedSetting() => m_speed;
}

public class ShipControlls : MonoBehaviour, Hoverable, Interactable
{
    public string m_hoverText = "Rudder";
    public Transform m_attachPoint;
    public string m_attachAnimation = "attach_ship";

    public string GetHoverText() => m_hoverText + "\n[E] Use";
    public string GetHoverName() => m_hoverText;

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        // Only a hold and a user who is not a Player are refused; Valheim also checks the use
        // distance and whether someone else is at the helm.
        if (hold || !(user is Player speler)) return false;
        speler.AttachStart(m_attachPoint, m_attachAnimation);
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}

public class Container : MonoBehaviour, Hoverable, Interactable
{
    public string m_name = "Container";
    public int m_width = 3;
    public int m_height = 2;
    private bool m_inUse;

    public string GetHoverText() => m_name + "\n[E] Open";
    public string GetHoverName() => m_name;
    public bool IsInUse() => m_inUse;

    // The first use opens the hold, the next closes it
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold) return false;
        m_inUse = !m_inUse;
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}

public class WearNTear : MonoBehaviour
{
    public float m_health = 100f;
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class Piece : MonoBehaviour
{
    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public Requirement[] m_resources = new Requirement[0];
    public CraftingStation m_craftingStation;

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
    }
}

public class Chair : MonoBehaviour
{
    public string m_name = "Chair";
    public float m_useDistance = 2f;
    public Transform m_attachPoint;
    public Vector3 m_detachOffset = new Vector3(0f, 0.5f, 0f);
    public string m_attachAnimation = "attach_chair";
    public bool m_inShip;
}

public class Ladder : MonoBehaviour
{
    public Transform m_targetPos;
    public string m_name = "Ladder";
    public float m_useDistance = 2f;
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;

#pragma warning disable CS0169, CS0414 // read and written through reflection, as the plug-in does
    private bool m_debugTimeOfDay;
    private float m_debugTime = 0.5f;
    private string m_debugEnv = "";
#pragma warning restore CS0169, CS0414
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;

    public float m_waterLevel = 30f;

    // The ground falls away from the shore (x = 5) towards +x: dry land on the one side, the sea on the other
    public float GetGroundHeight(Vector3 p) => Mathf.Max(m_waterLevel + 1f - 0.2f * p.x, m_waterLevel - 20f);
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();

    public GameObject GetPrefab(string name) => m_prefabs.FirstOrDefault(p => p != null && p.name == name);
    /// <summary>
    /// Destroys the object directly; Valheim's version also removes its networked record through
    /// the object's ZNetView.
    /// </summary>
    public void Destroy(GameObject go) => UnityEngine.Object.Destroy(go);
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
}

public class Hud : MonoBehaviour
{
    public static Hud instance;

    public GameObject m_rootObject;
}

// The game's console: a typed line runs the registered command of that name with the rest as its arguments
public class Console : MonoBehaviour
{
    public static Console instance;
    public static readonly Dictionary<string, (string Help, Action<string[]> Run)> commands =
        new Dictionary<string, (string, Action<string[]>)>();

    public List<string> m_chatBuffer = new List<string>();

    public void Print(string text)
    {
        m_chatBuffer.Add(text);
        System.Console.WriteLine(text);
    }

    public void TryRunCommand(string text)
    {
        Print("> " + text);
        var woorden = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (woorden.Length == 0) return;
        if (woorden[0] == "help")
            foreach (var opdracht in commands.OrderBy(o => o.Key))
                Print(opdracht.Key + " - " + opdracht.Value.Help);
        else if (commands.TryGetValue(woorden[0], out var gevonden))
            gevonden.Run(woorden.Skip(1).ToArray());
        else
            Print("Unknown command " + woorden[0]);
    }
}
