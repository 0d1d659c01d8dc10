// Stand-in for Jotunn, the Valheim mod library: its configs, entities and managers as the plug-in uses them.
// The managers do their work on the game stand-in (clones, pieces, console commands); RenderManager is a
// renderer, so it gives a blank sprite of the asked size.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel
    {
        NotEnforced,
        VersionCheckOnly,
        EveryoneMustHaveMod
    }

    public enum VersionStrictness
    {
        None,
        Major,
        Minor,
        Patch
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class NetworkCompatibilityAttribute : Attribute
    {
        /// <summary>
        /// Both arguments are ignored in this stub; Jotunn uses them to check the mod and its
        /// version with peers when they connect.
        /// </summary>
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceMod, VersionStrictness enforceVersion)
        {
        }
    }
}

namespace Jotunn.Configs
{
    public static class PieceTables
    {
        public const string Hammer = "_HammerPieceTable";
    }

    public static class PieceCategories
    {
        public const string Misc = "Misc";
    }

    public static class CraftingStations
    {
        public const string Workbench = "piece_workbench";
    }

    public sealed class RequirementConfig
    {
        public string Item;
        public int Amount;
        public int AmountPerLevel;
        public bool Recover;

        public RequirementConfig(string item, int amount, int amountPerLevel, bool recover)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }
    }

    public sealed class PieceConfig
    {
        public string Name;
        public string Description;
        public string PieceTable;
        public string Category;
        public string CraftingStation;
        public RequirementConfig[] Requirements = new RequirementConfig[0];
    }
}

namespace Jotunn.Entities
{
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        public abstract void Run(string[] args);
    }

    public sealed class CustomPiece
    {
        public GameObject PiecePrefab { get; }
        public PieceConfig Config { get; }

        /// <summary>
        /// fixReference is ignored here; in Jotunn, true makes it swap mock references on the
        /// prefab for the vanilla objects they name.
        /// </summary>
        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            PiecePrefab = piecePrefab;
            Config = pieceConfig;
        }
    }
}

namespace Jotunn.Managers
{
    public sealed class CommandManager
    {
        public static CommandManager Instance { get; } = new CommandManager();

        public void AddConsoleCommand(ConsoleCommand cmd) => global::Console.commands[cmd.Name] = (cmd.Help, cmd.Run);
    }

    public sealed class PrefabManager
    {
        private readonly Dictionary<string, GameObject> klonen = new Dictionary<string, GameObject>();
        private GameObject houder;

        public static PrefabManager Instance { get; } = new PrefabManager();
        public static event Action OnVanillaPrefabsAvailable;

        // The game stand-in says that its prefabs are there
        internal static void MeldVanillaPrefabs() => OnVanillaPrefabsAvailable?.Invoke();

        public GameObject GetPrefab(string name) =>
            klonen.TryGetValue(name, out var kloon) && kloon != null ? kloon : ZNetScene.instance?.GetPrefab(name);

        // A copy of a vanilla prefab under an inactive holder, so it never wakes
        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            var basis = GetPrefab(baseName);
            if (basis == null) return null;
            if (houder == null)
            {
                houder = new GameObject("Jotunn cloned prefabs");
                houder.SetActive(false);
            }
            var kloon = UnityEngine.Object.Instantiate(basis, houder.transform, false);
            kloon.name = name;
            return klonen[name] = kloon;
        }
    }

    public sealed class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();

        // Puts the config on the prefab's Piece and registers it with the game and in its piece table
        public void AddPiece(CustomPiece customPiece)
        {
            var prefabs = PrefabManager.Instance;
            var config = customPiece.Config;
            var stuk = customPiece.PiecePrefab.GetComponent<Piece>();
            stuk.m_name = config.Name;
            stuk.m_description = config.Description;
            stuk.m_resources = config.Requirements.Select(r => new Piece.Requirement
            {
                m_resItem = prefabs.GetPrefab(r.Item)?.GetComponent<ItemDrop>(),
                m_amount = r.Amount,
                m_amountPerLevel = r.AmountPerLevel,
                m_recover = r.Recover
            }).ToArray();
            stuk.m_craftingStation = prefabs.GetPrefab(config.CraftingStation)?.GetComponent<CraftingStation>();
            // Config.Category is never applied in this stub, unlike Jotunn, which sets the piece's
            // category from it.
            ZNetScene.instance.m_prefabs.Add(customPiece.PiecePrefab);
            prefabs.GetPrefab(config.PieceTable).GetComponent<PieceTable>().m_pieces.Add(customPiece.PiecePrefab);
        }
    }

    public sealed class RenderManager
    {
        public static RenderManager Instance { get; } = new RenderManager();

        public sealed class RenderRequest
        {
            public GameObject Target;
            public Quaternion Rotation = Quaternion.identity;
            public int Width = 128;
            public int Height = 128;
            public bool UseCache = true;

            public RenderRequest(GameObject target) => Target = target;
        }

        /// <summary>
        /// Rotation and UseCache are ignored in this stub; Jotunn renders the target at that
        /// rotation and can reuse a cached icon.
        /// </summary>
        public Sprite Render(RenderRequest renderRequest) =>
            new Sprite(new Texture2D(renderRequest.Width, renderRequest.Height) { name = renderRequest.Target.name + "_icon" });
    }
}
