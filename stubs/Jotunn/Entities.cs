// Stand-in for Jotunn.Entities: what a mod gives Jotunn to add to the game. A CustomItem is an item
// prefab (with an optional ItemConfig for its recipe), a CustomPiece a piece prefab for a piece
// table, a CustomPieceTable a tool's piece table, a CustomStatusEffect a status effect, and a
// ConsoleCommand a command for the game's console. Each remembers which mod added it.
using System;
using BepInEx;
using Jotunn.Configs;
using UnityEngine;

namespace Jotunn.Entities
{
    public abstract partial class CustomEntity
    {
        public BepInPlugin SourceMod { get; }

        protected CustomEntity()
        {
            SourceMod = BepInExUtils.GetSourceModMetadata();
        }
    }

    public partial class CustomItem : CustomEntity
    {
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public bool FixReference { get; set; }
        public ItemConfig ItemConfig { get; }
        // The game recipe Jotunn built from the ItemConfig, once the game's ObjectDB was there.
        public Recipe Recipe { get; internal set; }

        public CustomItem(GameObject itemPrefab, bool fixReference) : this(itemPrefab, fixReference, null) { }

        public CustomItem(GameObject itemPrefab, bool fixReference, ItemConfig itemConfig)
        {
            ItemPrefab = itemPrefab;
            ItemDrop = itemPrefab != null ? itemPrefab.GetComponent<ItemDrop>() : null;
            FixReference = fixReference;
            ItemConfig = itemConfig;
        }

        public CustomItem(AssetBundle assetBundle, string assetName, bool fixReference, ItemConfig itemConfig = null)
            : this(assetBundle != null ? assetBundle.LoadAsset<GameObject>(assetName) : null, fixReference, itemConfig) { }

        public bool IsValid() => ItemPrefab != null && ItemDrop != null;

        public override string ToString() => ItemPrefab != null ? ItemPrefab.name : "(no prefab)";
    }

    public partial class CustomPiece : CustomEntity
    {
        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        public bool FixReference { get; set; }
        public PieceConfig PieceConfig { get; }
        public string PieceTable => PieceConfig?.PieceTable;
        public string Category => PieceConfig?.Category;

        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            PiecePrefab = piecePrefab;
            Piece = piecePrefab != null ? piecePrefab.GetComponent<Piece>() : null;
            FixReference = fixReference;
            PieceConfig = pieceConfig ?? new PieceConfig();
        }

        public CustomPiece(AssetBundle assetBundle, string assetName, bool fixReference, PieceConfig pieceConfig)
            : this(assetBundle != null ? assetBundle.LoadAsset<GameObject>(assetName) : null, fixReference, pieceConfig) { }

        public bool IsValid() => PiecePrefab != null && Piece != null && !string.IsNullOrEmpty(PieceTable);

        public override string ToString() => PiecePrefab != null ? PiecePrefab.name : "(no prefab)";
    }

    public partial class CustomPieceTable : CustomEntity
    {
        public GameObject PieceTablePrefab { get; }
        public PieceTable PieceTable { get; }
        public PieceTableConfig Config { get; }
        public string[] Categories => Config?.CustomCategories ?? Array.Empty<string>();

        public CustomPieceTable(GameObject pieceTablePrefab, PieceTableConfig config)
        {
            PieceTablePrefab = pieceTablePrefab;
            PieceTable = pieceTablePrefab != null ? pieceTablePrefab.GetComponent<PieceTable>() : null;
            Config = config ?? new PieceTableConfig();
        }

        public CustomPieceTable(AssetBundle assetBundle, string assetName, PieceTableConfig config)
            : this(assetBundle != null ? assetBundle.LoadAsset<GameObject>(assetName) : null, config) { }

        public CustomPieceTable(string name, PieceTableConfig config) : this(NewTablePrefab(name), config) { }

        private static GameObject NewTablePrefab(string name)
        {
            var prefab = new GameObject(name);
            prefab.SetActive(false);
            prefab.AddComponent<PieceTable>();
            return prefab;
        }

        public bool IsValid() => PieceTablePrefab != null && PieceTable != null;

        public override string ToString() => PieceTablePrefab != null ? PieceTablePrefab.name : "(no prefab)";
    }

    public partial class CustomStatusEffect : CustomEntity
    {
        public StatusEffect StatusEffect { get; }
        public bool FixReference { get; set; }

        public CustomStatusEffect(StatusEffect statusEffect, bool fixReference)
        {
            StatusEffect = statusEffect;
            FixReference = fixReference;
        }

        public bool IsValid() => StatusEffect != null;

        public override string ToString() => StatusEffect != null ? StatusEffect.name : "(no status effect)";
    }

    // A console command: Run gets the words typed after the command's name.
    public abstract partial class ConsoleCommand : CustomEntity
    {
        public abstract string Name { get; }
        public virtual string Help => "";
        public virtual bool IsCheat => false;
        public virtual bool IsNetwork => false;
        public virtual bool OnlyServer => false;
        public virtual bool IsSecret => false;

        public abstract void Run(string[] args);

        public virtual System.Collections.Generic.List<string> CommandOptionList() => null;
    }
}
