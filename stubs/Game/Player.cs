// Stand-in for the game's Player: the local player's building. Update reads the move/run input
// and calls UpdatePlacement, which updates the hover and the placement ghost (UpdatePlacementGhost)
// and handles the clicks: a place click (ZInput "Attack", Mouse0) calls TryPlacePiece, which calls
// PlacePiece (instantiate, Piece.SetCreator, IPlaced.OnPlaced, place effect, resources); a remove
// click ("Remove", Mouse1) calls RemovePiece. The equipped item's piece table is m_buildPieces.
// Host-facing: SetAimPoint / ClearAimPoint aim the camera (and so the placement and removal rays)
// at a world point; SelectPiece(prefabName) selects a piece as the build menu would.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Player : Humanoid
{
    public enum PlacementStatus
    {
        Valid, Invalid, BlockedbyPlayer, NoBuildZone, PrivateZone, MoreSpace, NoTeleportArea,
        ExtensionMissingStation, WrongBiome, NeedCultivated, NeedDirt, NotInDungeon, NoRayHits
    }

    public enum RequirementMode { CanBuild, IsKnown, CanAlmostBuild }

    public static Player m_localPlayer;
    public static List<Player> s_players = new List<Player>();

    public long m_playerID;
    public string m_playerName = "Stand-in";
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public HashSet<string> m_knownRecipes = new HashSet<string>();
    public Skills m_skills;

    public PieceTable m_buildPieces;
    public bool m_noPlacementCost;
    public GameObject m_placementGhost;
    public PlacementStatus m_placementStatus = PlacementStatus.Invalid;
    public Piece m_hoveringPiece;
    public int m_placeRotation;
    public float m_placeRotationDegrees = 22.5f;
    public float m_maxPlaceDistance = 8f;
    public float m_placeDelay = 0.25f;
    public float m_removeDelay = 0.25f;
    public float m_placePressedTime = -1000f;
    public float m_removePressedTime = -1000f;
    public float m_lastToolUseTime = -1000f;
    public int m_placeRayMask;
    public int m_removeRayMask;
    public EffectList m_removeEffects = new EffectList();

    public float m_stamina = 50f;
    public float m_maxStamina = 50f;
    public float m_staminaRegen = 6f;
    public float m_staminaRegenDelay = 1f;
    public float m_staminaRegenTimer;
    public float m_runStaminaDrain = 10f;

    // Host-facing aim: where the camera looks (see SetAimPoint).
    public bool m_hasAimPoint;
    public Vector3 m_aimPoint;

    public override void Awake()
    {
        base.Awake();
        s_players.Add(this);
        m_skills = GetComponent<Skills>() ?? gameObject.AddComponent<Skills>();
        m_skills.m_player = this;
        m_placeRayMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid", "terrain", "vehicle");
        m_removeRayMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid", "terrain", "vehicle");
        if (m_playerID == 0) { m_playerID = System.Environment.TickCount64 ^ GetInstanceID() * 7919L; }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
        if (m_placementGhost != null) { UnityEngine.Object.Destroy(m_placementGhost); }
        if (m_localPlayer == this) { m_localPlayer = null; }
    }

    public void SetLocalPlayer()
    {
        m_localPlayer = this;
        GameCamera.instance?.UpdateCamera();
    }

    public long GetPlayerID() => m_playerID;
    public string GetPlayerName() => m_playerName;

    public override void Update()
    {
        if (this != m_localPlayer) { return; }
        bool takeInput = TakeInput();
        ReadMoveInput(takeInput);
        base.Update();
        UpdateStamina(Time.deltaTime);
        UpdatePlacement(takeInput, Time.deltaTime);
    }

    public static bool TakeInput()
    {
        return !global::Console.IsVisible() && !(Chat.instance != null && Chat.instance.HasFocus())
            && !Menu.IsVisible() && !TextInput.IsVisible() && !InventoryGui.IsVisible() && !Minimap.IsOpen();
    }

    public void ReadMoveInput(bool takeInput)
    {
        Vector3 move = Vector3.zero;
        if (takeInput)
        {
            Vector3 forward = transform.forward; forward.y = 0f;
            Vector3 right = transform.right; right.y = 0f;
            if (ZInput.GetButton("Forward")) move += forward;
            if (ZInput.GetButton("Backward")) move -= forward;
            if (ZInput.GetButton("Right")) move += right;
            if (ZInput.GetButton("Left")) move -= right;
        }
        m_moveDir = move.sqrMagnitude > 0f ? move.normalized : Vector3.zero;
        m_run = takeInput && ZInput.GetButton("Run");
    }

    // ---- stamina and running ----
    public override void UseStamina(float stamina)
    {
        if (stamina <= 0f) return;
        m_stamina = Mathf.Max(0f, m_stamina - stamina);
        m_staminaRegenTimer = m_staminaRegenDelay;
    }

    public override bool HaveStamina(float amount = 0f) => m_stamina > amount;
    public float GetStamina() => m_stamina;
    public float GetMaxStamina() => m_maxStamina;

    public void UpdateStamina(float dt)
    {
        if (m_staminaRegenTimer > 0f) { m_staminaRegenTimer -= dt; return; }
        float regen = m_staminaRegen;
        m_seman.ModifyStaminaRegen(ref regen);
        m_stamina = Mathf.Min(m_maxStamina, m_stamina + regen * dt);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool CheckRun(Vector3 moveDir, float dt)
    {
        if (!base.CheckRun(moveDir, dt)) return false;
        bool hadStamina = HaveStamina();
        float drain = m_runStaminaDrain * Mathf.Lerp(1f, 0.5f, m_skills.GetSkillFactor(Skills.SkillType.Run));
        m_seman.ModifyRunStaminaDrain(drain, ref drain);
        UseStamina(dt * drain);
        if (HaveStamina())
        {
            m_skills.RaiseSkill(Skills.SkillType.Run, dt * 0.1f);
            return true;
        }
        return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override float GetRunSpeedFactor()
    {
        return 1f + m_skills.GetSkillFactor(Skills.SkillType.Run) * 0.25f;
    }

    public override void RaiseSkill(Skills.SkillType skill, float value = 1f)
    {
        m_skills.RaiseSkill(skill, value);
    }

    public Skills GetSkills() => m_skills;

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool alwaysShow = false)
    {
        if (this == m_localPlayer && MessageHud.instance != null)
        {
            MessageHud.instance.ShowMessage(type, msg, amount, icon);
        }
    }

    // ---- equipment: a tool with build pieces puts the player in place mode ----
    public override void SetupEquipment()
    {
        base.SetupEquipment();
        PieceTable table = m_rightItem != null ? m_rightItem.m_shared.m_buildPieces : null;
        if (table != m_buildPieces) { SetPlaceMode(table); }
    }

    public void SetPlaceMode(PieceTable buildPieces)
    {
        m_buildPieces = buildPieces;
        if (m_buildPieces == null)
        {
            if (m_placementGhost != null) { UnityEngine.Object.Destroy(m_placementGhost); m_placementGhost = null; }
            Hud.instance?.HidePieceSelection();
            return;
        }
        UpdateAvailablePiecesList();
    }

    public bool InPlaceMode() => m_buildPieces != null;

    public void UpdateAvailablePiecesList()
    {
        if (m_buildPieces != null)
        {
            m_buildPieces.UpdateAvailable(m_knownRecipes, this, false, m_noPlacementCost);
        }
        SetupPlacementGhost();
    }

    public Piece GetSelectedPiece() => m_buildPieces != null ? m_buildPieces.GetSelectedPiece() : null;

    public PlacementStatus GetPlacementStatus() => m_placementStatus;

    public void SetSelectedPiece(Vector2Int p)
    {
        if (m_buildPieces == null) return;
        m_buildPieces.SetSelected(p);
        SetupPlacementGhost();
    }

    // Host-facing: selects a piece of the current table by prefab name, as a click in the build
    // menu would (category first, then the piece). False when the table has no such piece.
    public bool SelectPiece(string prefabName)
    {
        if (m_buildPieces == null) return false;
        m_buildPieces.UpdateAvailable(m_knownRecipes, this, false, m_noPlacementCost);
        foreach (GameObject prefab in m_buildPieces.m_pieces)
        {
            if (prefab == null || prefab.name != prefabName) continue;
            Piece piece = prefab.GetComponent<Piece>();
            if (piece == null || !m_buildPieces.GetPieceIndex(piece, out Vector2Int index, out Piece.PieceCategory category)) return false;
            m_buildPieces.SetCategory(category);
            SetSelectedPiece(index);
            return true;
        }
        return false;
    }

    // Host-facing: the camera looks straight down at this point, so the placement ray and the
    // removal ray hit there (within m_maxPlaceDistance of the player's eye).
    public void SetAimPoint(Vector3 point)
    {
        m_hasAimPoint = true;
        m_aimPoint = point;
        GameCamera.instance?.UpdateCamera();
    }

    public void ClearAimPoint()
    {
        m_hasAimPoint = false;
        GameCamera.instance?.UpdateCamera();
    }

    // ---- placement ----
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupPlacementGhost()
    {
        if (m_placementGhost != null)
        {
            UnityEngine.Object.Destroy(m_placementGhost);
            m_placementGhost = null;
        }
        if (m_buildPieces == null) return;
        GameObject prefab = m_buildPieces.GetSelectedPrefab();
        if (prefab == null) return;

        // The ghost gets no ZDO and does no terrain work (TerrainOp checks the same flag).
        ZNetView.m_forceDisableInit = true;
        try
        {
            m_placementGhost = UnityEngine.Object.Instantiate(prefab);
        }
        finally
        {
            ZNetView.m_forceDisableInit = false;
        }
        m_placementGhost.name = prefab.name;
        m_placementGhost.transform.position = transform.position;

        foreach (Collider collider in m_placementGhost.GetComponentsInChildren<Collider>(true))
        {
            collider.enabled = false;
        }
        Transform ghostOnly = m_placementGhost.transform.Find("_GhostOnly");
        if (ghostOnly != null) { ghostOnly.gameObject.SetActive(true); }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdatePlacement(bool takeInput, float dt)
    {
        UpdateWearNTearHover();
        if (!InPlaceMode())
        {
            if (m_placementGhost != null) { m_placementGhost.SetActive(false); }
            return;
        }
        if (m_placementGhost == null && m_buildPieces.GetSelectedPiece() != null) { SetupPlacementGhost(); }

        bool menuOpen = Hud.IsPieceSelectionVisible();
        if (takeInput && !menuOpen)
        {
            float scroll = ZInput.GetMouseScrollWheel();
            if (scroll > 0f) m_placeRotation++;
            else if (scroll < 0f) m_placeRotation--;
        }

        UpdatePlacementGhost(false);
        if (!takeInput || menuOpen) return;

        if (ZInput.GetButtonDown("Attack") || ZInput.GetButton("Attack") || ZInput.GetButtonDown("JoyPlace"))
        {
            m_placePressedTime = Time.time;
        }
        if (ZInput.GetButtonDown("Remove") || ZInput.GetButtonDown("JoyRemove"))
        {
            m_removePressedTime = Time.time;
        }

        Piece selected = m_buildPieces.GetSelectedPiece();
        if (selected != null && Time.time - m_placePressedTime < 0.2f && Time.time - m_lastToolUseTime > m_placeDelay)
        {
            ItemDrop.ItemData tool = m_rightItem;
            float stamina = tool != null ? tool.m_shared.m_attack.m_attackStamina : 0f;
            m_seman.ModifyHomeItemStaminaUsage(stamina, ref stamina);
            if (!HaveStamina(stamina))
            {
                Hud.instance?.StaminaBarEmptyFlash();
            }
            else if (tool != null && tool.m_shared.m_useDurability && tool.m_durability <= 0f)
            {
                Message(MessageHud.MessageType.Center, "$msg_broken");
            }
            else if (TryPlacePiece(selected))
            {
                m_placePressedTime = -1000f;
                m_lastToolUseTime = Time.time;
                UseStamina(stamina);
                if (tool != null && tool.m_shared.m_useDurability)
                {
                    tool.m_durability = Mathf.Max(0f, tool.m_durability - tool.m_shared.m_useDurabilityDrain);
                }
                if (m_buildPieces != null && m_buildPieces.m_skill != Skills.SkillType.None)
                {
                    RaiseSkill(m_buildPieces.m_skill, 1f);
                }
            }
        }

        if (Time.time - m_removePressedTime < 0.2f && Time.time - m_lastToolUseTime > m_removeDelay
            && m_buildPieces != null && m_buildPieces.m_canRemovePieces)
        {
            m_removePressedTime = -1000f;
            if (RemovePiece())
            {
                m_lastToolUseTime = Time.time;
                ItemDrop.ItemData tool = m_rightItem;
                if (tool != null) { UseStamina(tool.m_shared.m_attack.m_attackStamina); }
            }
        }
    }

    // The ray the player aims with: from the game camera along its view.
    public bool AimRay(out Vector3 origin, out Vector3 direction)
    {
        GameCamera cam = GameCamera.instance;
        if (cam == null) { origin = direction = Vector3.zero; return false; }
        origin = cam.transform.position;
        direction = cam.transform.forward;
        return true;
    }

    // First hit of the placement ray that is not the player or the ghost, within reach.
    public bool PieceRayTest(out Vector3 point, out Vector3 normal, out Piece piece, out Heightmap heightmap, out Collider collider)
    {
        point = normal = Vector3.zero;
        piece = null;
        heightmap = null;
        collider = null;
        if (!AimRay(out Vector3 origin, out Vector3 direction)) return false;

        RaycastHit[] hits = Physics.RaycastAll(origin, direction, 50f, m_placeRayMask);
        System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
        foreach (RaycastHit hit in hits)
        {
            if (hit.collider == null) continue;
            Transform t = hit.collider.transform;
            if (t.IsChildOf(transform) || (m_placementGhost != null && t.IsChildOf(m_placementGhost.transform))) continue;
            if (Vector3.Distance(hit.point, m_eye.position) >= m_maxPlaceDistance) return false;
            point = hit.point;
            normal = hit.normal;
            collider = hit.collider;
            piece = hit.collider.GetComponentInParent<Piece>();
            heightmap = hit.collider.GetComponentInParent<Heightmap>();
            return true;
        }
        return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdatePlacementGhost(bool flashGuardStone)
    {
        if (m_placementGhost == null)
        {
            m_placementStatus = PlacementStatus.Invalid;
            return;
        }
        Piece ghostPiece = m_placementGhost.GetComponent<Piece>();
        if (!PieceRayTest(out Vector3 point, out Vector3 normal, out Piece hitPiece, out Heightmap heightmap, out Collider hitCollider))
        {
            m_placementGhost.SetActive(false);
            m_placementStatus = PlacementStatus.NoRayHits;
            return;
        }

        m_placementGhost.SetActive(true);
        m_placementStatus = PlacementStatus.Valid;
        // This stub puts the ghost at the ray hit and turns it only about the vertical axis; the
        // game also snaps pieces to snap points and can align them to the surface.
        m_placementGhost.transform.position = point;
        // A levelling tool levels to the height the player stands at.
        TerrainOp op = m_placementGhost.GetComponent<TerrainOp>();
        if (op != null && op.m_settings.m_level) m_placementGhost.transform.position = new Vector3(point.x, transform.position.y, point.z);
        m_placementGhost.transform.rotation = Quaternion.Euler(0f, m_placeRotationDegrees * m_placeRotation, 0f);

        // This stub checks only three things: ground-only pieces off terrain, no-build locations,
        // and private areas. The game also tests free space, biome, cultivated ground, water and
        // extension stations, so statuses such as MoreSpace or NeedCultivated are never set here.
        if (ghostPiece != null && ghostPiece.m_groundOnly && heightmap == null)
        {
            m_placementStatus = PlacementStatus.Invalid;
        }
        else if (Location.IsInsideNoBuildLocation(point))
        {
            m_placementStatus = PlacementStatus.NoBuildZone;
        }
        else if (!PrivateArea.CheckAccess(point, 0f, flashGuardStone, false))
        {
            m_placementStatus = PlacementStatus.PrivateZone;
        }

        if (ghostPiece != null)
        {
            ghostPiece.SetInvalidPlacementHeightlight(m_placementStatus != PlacementStatus.Valid);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryPlacePiece(Piece piece)
    {
        UpdatePlacementGhost(true);
        switch (m_placementStatus)
        {
            case PlacementStatus.Valid:
                break;
            case PlacementStatus.NoBuildZone:
                Message(MessageHud.MessageType.Center, "$msg_nobuildzone");
                return false;
            case PlacementStatus.PrivateZone:
                Message(MessageHud.MessageType.Center, "$msg_privatezone");
                return false;
            // Nothing in this stub sets MoreSpace, so this message appears only once the game's
            // fuller placement checks run.
            case PlacementStatus.MoreSpace:
                Message(MessageHud.MessageType.Center, "$msg_needspace");
                return false;
            default:
                Message(MessageHud.MessageType.Center, "$msg_invalidplacement");
                return false;
        }
        if (!m_noPlacementCost && piece.m_craftingStation != null
            && CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, m_placementGhost.transform.position) == null)
        {
            Message(MessageHud.MessageType.Center, "$msg_missingstation");
            return false;
        }
        if (!m_noPlacementCost && !HaveRequirements(piece, RequirementMode.CanBuild))
        {
            Message(MessageHud.MessageType.Center, "$msg_missingrequirement");
            return false;
        }

        Transform ghost = m_placementGhost.transform;
        PlacePiece(piece, ghost.position, ghost.rotation, true, true);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlacePiece(Piece piece, Vector3 pos, Quaternion rot, bool doAttack, bool doPlaceEffect)
    {
        GameObject placed = UnityEngine.Object.Instantiate(piece.gameObject, pos, rot);
        Piece placedPiece = placed.GetComponent<Piece>();
        if (placedPiece != null) { placedPiece.SetCreator(GetPlayerID()); }
        foreach (IPlaced onPlaced in placed.GetComponentsInChildren<IPlaced>())
        {
            onPlaced.OnPlaced();
        }
        if (doPlaceEffect && piece.m_placeEffect != null)
        {
            piece.m_placeEffect.Create(pos, rot, placed.transform, 1f, -1, GetZDOID());
        }
        if (!m_noPlacementCost) { ConsumeResources(piece.m_resources, 0); }
    }

    public bool HaveRequirements(Piece piece, RequirementMode mode)
    {
        if (piece == null) return false;
        // This stub treats every piece as known; the game returns false for IsKnown unless the
        // player has already seen each resource item.
        if (mode == RequirementMode.IsKnown) return true;
        foreach (Piece.Requirement req in piece.m_resources)
        {
            if (req == null || req.m_resItem == null) continue;
            int amount = req.GetAmount(0);
            int have = m_inventory.CountItems(req.m_resItem.m_itemData.m_shared.m_name);
            if (mode == RequirementMode.CanAlmostBuild ? have <= 0 && amount > 0 : have < amount) return false;
        }
        return true;
    }

    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality = -1)
    {
        if (requirements == null) return;
        foreach (Piece.Requirement req in requirements)
        {
            if (req == null || req.m_resItem == null) continue;
            int amount = req.GetAmount(qualityLevel);
            // This stub ignores itemQuality and removes items of any quality; the game passes it
            // on so that only items of that quality are taken.
            if (amount > 0) { m_inventory.RemoveItem(req.m_resItem.m_itemData.m_shared.m_name, amount); }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool RemovePiece()
    {
        if (!AimRay(out Vector3 origin, out Vector3 direction)) return false;
        if (!Physics.Raycast(origin, direction, out RaycastHit hit, 50f, m_removeRayMask)) return false;
        if (Vector3.Distance(hit.point, m_eye.position) >= m_maxPlaceDistance) return false;

        Piece piece = hit.collider.GetComponentInParent<Piece>();
        if (piece == null || !piece.m_canBeRemoved) return false;
        // This stub does not check the piece's crafting station when removing; the game refuses
        // removal with the missing-station message unless that station is in range or building is
        // free.
        if (Location.IsInsideNoBuildLocation(piece.transform.position))
        {
            Message(MessageHud.MessageType.Center, "$msg_nobuildzone");
            return false;
        }
        if (!PrivateArea.CheckAccess(piece.transform.position, 0f, true, false))
        {
            Message(MessageHud.MessageType.Center, "$msg_privatezone");
            return false;
        }
        ZNetView nview = piece.GetComponent<ZNetView>();
        if (nview == null) return false;

        Vector3 point = piece.transform.position;
        foreach (IRemoved removed in piece.GetComponents<IRemoved>()) { removed.OnRemoved(); }
        WearNTear wnt = piece.GetComponent<WearNTear>();
        if (wnt != null)
        {
            wnt.Remove(false);
        }
        else
        {
            nview.ClaimOwnership();
            piece.DropResources(null);
            piece.m_placeEffect.Create(piece.transform.position, piece.transform.rotation, piece.transform, 1f, -1, GetZDOID());
            ZNetScene.instance.Destroy(piece.gameObject);
        }
        m_removeEffects.Create(point, Quaternion.identity, null, 1f, -1, GetZDOID());
        return true;
    }

    // The piece under the crosshair that can wear and tear (shown by the hover marker).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateWearNTearHover()
    {
        m_hoveringPiece = null;
        if (!InPlaceMode() || !AimRay(out Vector3 origin, out Vector3 direction)) return;
        if (Physics.Raycast(origin, direction, out RaycastHit hit, 50f, m_removeRayMask)
            && Vector3.Distance(hit.point, m_eye.position) < m_maxPlaceDistance)
        {
            Piece piece = hit.collider.GetComponentInParent<Piece>();
            if (piece != null && piece.GetComponent<WearNTear>() != null) { m_hoveringPiece = piece; }
        }
    }

    public Piece GetHoveringPiece() => m_hoveringPiece;
}
