namespace MyDirtyHoe;

using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using static PieceTable;

internal static class LandscapeScale
{
  // The landscape pieces that can be scaled: every "mm_place_" piece except the pond pieces.
  internal static bool IsScalable(string prefabName) =>
    prefabName is not null &&
    prefabName.StartsWith("mm_place_", System.StringComparison.Ordinal) &&
    !prefabName.StartsWith(PondWater.PiecePrefix, System.StringComparison.Ordinal);

  // Lets ZNetView sync the initial scale of the spawned piece.
  internal static void EnableScaleSync(GameObject prefab)
  {
    ZNetView nview = prefab == null ? null : prefab.GetComponent<ZNetView>();
    if (nview != null)
      nview.m_syncInitialScale = true;
  }

  // Key repeat while a scale key is held: the first repeat waits longer than the rest.
  private const float RepeatDelay = 0.35f;
  private const float RepeatInterval = 0.07f;

  // The chosen scale, remembered per prefab name.
  private static readonly Dictionary<string, Vector3> Scales = new(System.StringComparer.Ordinal);

  private static string _pieceName;
  private static KeyCode _heldKey;
  private static float _nextHoldStep;

  // Called every frame: reads the scale keys and keeps the selected piece's cost in step.
  internal static void Update()
  {
    Player player = Player.m_localPlayer;
    Piece piece = SelectedScalablePiece(player);

    // Switching pieces drops whatever key was held.
    string pieceName = piece != null ? piece.name : null;
    // Comparing names rather than Piece references also resets the hold when the selection goes to
    // null, so a key held across a menu toggle does not keep stepping.
    if (pieceName != _pieceName)
    {
      _pieceName = pieceName;
      _heldKey = KeyCode.None;
    }

    // Input is read only while a scalable piece is selected, so the scale keys do nothing with
    // other pieces or while the build menu is open.
    if (pieceName is not null && !TerrainReset_Patches.IgnoreKeyPresses()) HandleInput(player, pieceName);

    // The resource check and the price come from the selected prefab, so it carries
    // the cost of the scale the next piece will be made at.
    int adjust = pieceName is not null ? CostAdjust(CurrentScale(pieceName)) : 0;
    // Runs even when nothing is selected: a null piece restores the last adjusted prefab to its
    // authored cost.
    ApplyCost(piece, adjust);
  }

  private static void HandleInput(Player player, string pieceName)
  {
    if (MainConfig.scaleResetKey.Value != KeyCode.None && Input.GetKeyDown(MainConfig.scaleResetKey.Value))
    {
      Scales.Remove(pieceName);
      player.Message(MessageHud.MessageType.Center, RampText.Get("hoe_scale_reset"));
      return;
    }

    int direction = PollDirection();
    if (direction != 0)
    {
      Vector3 scale = Adjust(CurrentScale(pieceName), direction);
      Scales[pieceName] = scale;
      player.Message(MessageHud.MessageType.Center,
        RampText.Get("hoe_scale_changed", scale.x.ToString("0.##"), scale.y.ToString("0.##"), scale.z.ToString("0.##")));
    }
  }

  // The scalable piece selected with the hoe right now, or null while the build menu is open.
  private static Piece SelectedScalablePiece(Player player)
  {
    if (!MainConfig.modEnabled.Value || !MainConfig.enableScaling.Value) return null;
    if (!Selection_Patches.IsUsingHoe(player) || Hud.IsPieceSelectionVisible()) return null;
    Piece piece = player.GetSelectedPiece();
    return piece != null && IsScalable(piece.name) ? piece : null;
  }

  // The cost change for a scale: the number of scale steps averaged over the three
  // axes, rounded, times the configured cost per step.
  private static int CostAdjust(Vector3 scale) =>
    Mathf.RoundToInt((Mathf.Log(scale.x) + Mathf.Log(scale.y) + Mathf.Log(scale.z)) /
      (3f * Mathf.Log(1f + MainConfig.scaleStep.Value))) * MainConfig.scaleCostPerStep.Value;

  /// <summary>
  /// Free requirements (zero or less) stay as they are; paid ones never drop below 1. Example: base
  /// 3 with adjust -5 gives 1, base 0 stays 0.
  /// </summary>
  private static int Adjusted(int baseAmount, int costAdjust) =>
    baseAmount > 0 ? Mathf.Max(1, baseAmount + costAdjust) : baseAmount;

  // The authored amounts of the prefab whose cost is currently adjusted.
  private static int[] _baseAmounts;
  private static Piece _costPiece;
  private static int _appliedAdjust;

  // The authored amount, also while the prefab's cost is adjusted.
  private static int BaseAmount(Piece prefabPiece, int index) =>
    prefabPiece == _costPiece && _baseAmounts is not null && index < _baseAmounts.Length
      ? _baseAmounts[index]
      : prefabPiece.m_resources[index].m_amount;

  // Adjusts the selected prefab's requirements, restoring the previous prefab first.
  private static void ApplyCost(Piece piece, int costAdjust)
  {
    // Only one prefab is adjusted at a time: the old one is restored before the new one's amounts
    // are snapshotted.
    if (piece != _costPiece)
    {
      RestoreCost();
      if (piece == null) return;
      _costPiece = piece;
      // The snapshot is taken before any change, so it holds the authored amounts.
      _baseAmounts = System.Array.ConvertAll(piece.m_resources, r => r.m_amount);
    }

    // Skips rewriting the amounts when nothing changed; after RestoreCost this is 0, matching an
    // unscaled piece.
    if (costAdjust == _appliedAdjust) return;
    _appliedAdjust = costAdjust;
    int n = Mathf.Min(piece.m_resources.Length, _baseAmounts.Length);
    for (int i = 0; i < n; i++)
      piece.m_resources[i].m_amount = Adjusted(_baseAmounts[i], costAdjust);
  }

  private static void RestoreCost()
  {
    if (_costPiece != null && _baseAmounts is not null)
    {
      int n = Mathf.Min(_costPiece.m_resources.Length, _baseAmounts.Length);
      for (int i = 0; i < n; i++)
        _costPiece.m_resources[i].m_amount = _baseAmounts[i];
    }

    _costPiece = null;
    _baseAmounts = null;
    // Reset to 0 so the next prefab with a zero adjustment needs no write.
    _appliedAdjust = 0;
  }

  private static bool IsActive(PieceTable table, string prefabName) =>
    MainConfig.modEnabled.Value && IsScalable(prefabName) && Selection_Patches.IsHoeTable(table);

  // The scale the ghost is shown at, and the one the next placement is made at.
  private static Vector3 CurrentScale(string pieceName)
  {
    // With scaling off every piece is treated as unscaled, even if a scale is still stored.
    if (!MainConfig.enableScaling.Value || !Scales.TryGetValue(pieceName, out Vector3 scale))
      return Vector3.one;
    // Clamping again on read applies a changed min or max to stored scales.
    return new Vector3(Clamp(scale.x), Clamp(scale.y), Clamp(scale.z));
  }

  private static int PollDirection()
  {
    KeyCode up = MainConfig.scaleUpKey.Value;
    KeyCode down = MainConfig.scaleDownKey.Value;
    // Up wins when both keys are held.
    KeyCode held = up is not KeyCode.None && Input.GetKey(up) ? up
                 : down is not KeyCode.None && Input.GetKey(down) ? down
                 : KeyCode.None;

    // Released: the next press counts from scratch, with its own delay.
    if (held is KeyCode.None) { _heldKey = KeyCode.None; return 0; }

    // A new key counts its first step at once; only a repeat of the held one waits.
    if (held != _heldKey)
    {
      _heldKey = held;
      _nextHoldStep = Time.time + RepeatDelay;
    }
    else if (Time.time < _nextHoldStep)
    {
      return 0;
    }
    else
    {
      _nextHoldStep = Time.time + RepeatInterval;
    }

    // Example: a new press returns 1 at once, then nothing for 0.35 s, then 1 every 0.07 s while
    // held.
    return held == up ? 1 : -1;
  }

  private static Vector3 Adjust(Vector3 scale, int direction)
  {
    // Down divides by the same factor, so one step up then one down returns to the start. Example:
    // step 0.1 gives 1.1 and 1/1.1.
    float factor = direction > 0 ? 1f + MainConfig.scaleStep.Value : 1f / (1f + MainConfig.scaleStep.Value);
    bool xModifierHeld = IsHeld(MainConfig.scaleXModifier.Value);
    bool yModifierHeld = IsHeld(MainConfig.scaleYModifier.Value);

    // Both modifiers change only Z, one modifier only its own axis, none all three.
    if (xModifierHeld && yModifierHeld) scale.z = Clamp(scale.z * factor);
    else if (xModifierHeld) scale.x = Clamp(scale.x * factor);
    else if (yModifierHeld) scale.y = Clamp(scale.y * factor);
    else scale = new Vector3(Clamp(scale.x * factor), Clamp(scale.y * factor), Clamp(scale.z * factor));
    return scale;
  }

  private static float Clamp(float value)
  {
    // Taking the larger of min and max keeps the range valid when max is configured below min.
    float clamped = Mathf.Clamp(value, MainConfig.minScale.Value, Mathf.Max(MainConfig.minScale.Value, MainConfig.maxScale.Value));
    // Snaps values within 0.001 of 1 to exactly 1, so float drift from repeated steps still counts
    // as unscaled for the cost and the placement check.
    return Mathf.Abs(clamped - 1f) < 0.001f ? 1f : clamped;
  }

  // A modifier key counts on either side of the keyboard.
  private static bool IsHeld(KeyCode key)
  {
    if (key == KeyCode.None) return false;
    return Input.GetKey(key) || Input.GetKey(OtherSide(key));
  }

  /// <summary>
  /// Keys without a left or right pair map to themselves.
  /// </summary>
  private static KeyCode OtherSide(KeyCode key) => key switch
  {
    KeyCode.LeftShift => KeyCode.RightShift,
    KeyCode.RightShift => KeyCode.LeftShift,
    KeyCode.LeftControl => KeyCode.RightControl,
    KeyCode.RightControl => KeyCode.LeftControl,
    KeyCode.LeftAlt => KeyCode.RightAlt,
    KeyCode.RightAlt => KeyCode.LeftAlt,
    _ => key,
  };

  [HarmonyPatch(typeof(Player), nameof(Player.UpdatePlacementGhost))]
  private static class Player_UpdatePlacementGhost_Patch
  {
    private static void Prefix(Player __instance, GameObject ___m_placementGhost, PieceTable ___m_buildPieces)
    {
      if (__instance != Player.m_localPlayer || ___m_placementGhost == null) return;
      if (!IsActive(___m_buildPieces, ___m_placementGhost.name)) return;
      GameObject prefab = ___m_buildPieces.GetSelectedPrefab();
      // The ghost may lag a selection change; only a ghost of the selected prefab is scaled.
      if (prefab == null || prefab.name != ___m_placementGhost.name) return;
      // Multiplies the prefab's own scale rather than replacing it.
      ___m_placementGhost.transform.localScale = Vector3.Scale(prefab.transform.localScale, CurrentScale(prefab.name));
    }
  }

  // The scale and cost adjustment of the piece Player.PlacePiece is creating; set only
  // for the duration of that call.
  private static (Vector3, int)? _placing;
  private static readonly int CostAdjustHash = "mdh_cost_adjust".GetStableHashCode();

  [HarmonyPatch(typeof(Player), nameof(Player.PlacePiece))]
  private static class Player_PlacePiece_Patch
  {
    private static void Prefix(Player __instance, Piece piece, PieceTable ___m_buildPieces)
    {
      // Cleared first so a value left by an earlier call cannot carry over.
      _placing = null;
      if (__instance != Player.m_localPlayer || piece == null) return;
      if (!IsActive(___m_buildPieces, piece.name)) return;

      Vector3 scale = CurrentScale(piece.name);
      // Unscaled placements leave _placing null, so SetCreator changes nothing and no cost is
      // stored.
      if (scale != Vector3.one)
        _placing = (Vector3.Scale(piece.transform.localScale, scale), CostAdjust(scale));
    }

    /// <summary>
    /// Cleared after the call too, so a SetCreator outside PlacePiece never picks up a scale.
    /// </summary>
    private static void Postfix() => _placing = null;
  }

  [HarmonyPatch(typeof(Piece), nameof(Piece.SetCreator))]
  private static class Piece_SetCreator_Patch
  {
    // SetCreator runs on the newly placed piece; give it the pending scale and
    // record its cost adjustment on the ZDO.
    private static void Postfix(Piece __instance)
    {
      if (_placing is null) return;
      (Vector3 scale, int cost) = _placing.Value;
      // Cleared on first use so only the one piece created gets the scale.
      _placing = null;

      ZNetView nview = __instance.GetComponent<ZNetView>();
      if (nview != null && nview.IsValid())
      {
        nview.SetLocalScale(scale);
        // Only a non-zero adjust is written; DropResources reads a missing key as 0.
        if (cost != 0) nview.GetZDO().Set(CostAdjustHash, cost);
      }
    }
  }

  [HarmonyPatch(typeof(Piece), nameof(Piece.DropResources))]
  private static class Piece_DropResources_Patch
  {
    // Recompute this piece's drop from the authored amounts and its stored cost adjustment.
    private static void Prefix(Piece __instance)
    {
      // The in-world object's name may carry a clone suffix, so the prefab name is taken from it.
      string prefabName = Utils.GetPrefabName(__instance.gameObject.name);
      if (!IsScalable(prefabName) || ZNetScene.instance == null) return;
      GameObject prefab = ZNetScene.instance.GetPrefab(prefabName);
      Piece prefabPiece = prefab == null ? null : prefab.GetComponent<Piece>();
      if (prefabPiece == null) return;

      ZNetView nview = __instance.GetComponent<ZNetView>();
      // Pieces with no stored adjustment, or an invalid view, refund their authored amounts.
      int adjust = nview != null && nview.IsValid() ? nview.GetZDO().GetInt(CostAdjustHash, 0) : 0;
      int n = Mathf.Min(__instance.m_resources.Length, prefabPiece.m_resources.Length);
      for (int i = 0; i < n; i++)
        __instance.m_resources[i].m_amount = Adjusted(BaseAmount(prefabPiece, i), adjust);
    }
  }
}
