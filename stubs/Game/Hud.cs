// Stand-in for the game's Hud and MessageHud. Hud: the build HUD (selected piece name and
// description in "SelectedInfo", with its background "Bkg2") and the piece selection window;
// SetupPieceInfo (patched by the plug-in) fills the piece info each frame in place mode; the
// "BuildMenu" button toggles the selection window. MessageHud shows messages and keeps every
// message shown (localized) in m_shown, for a host to read.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class Hud : MonoBehaviour
{
    public static Hud m_instance;
    public static Hud instance => m_instance;

    public GameObject m_rootObject;
    public GameObject m_buildHud;
    public GameObject m_pieceSelectionWindow;
    public TMP_Text m_buildSelection;
    public TMP_Text m_pieceDescription;
    public Image m_buildIcon;
    public float m_staminaBarFlashTime = -1000f;

    public void Awake()
    {
        m_instance = this;
        // With no layout assigned, this stub builds its own object tree. In the game these objects
        // come from the Hud prefab's serialized references.
        if (m_buildHud == null) BuildLayout();
        m_pieceSelectionWindow.SetActive(false);
        m_buildHud.SetActive(false);
    }

    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

    // hud_root / BuildHud / SelectedInfo / {Bkg2, selected_piece, piece_description}, and the
    // selection window beside it.
    public void BuildLayout()
    {
        m_rootObject = NewUi("hud_root", transform);
        m_buildHud = NewUi("BuildHud", m_rootObject.transform);
        GameObject info = NewUi("SelectedInfo", m_buildHud.transform);
        GameObject bkg = NewUi("Bkg2", info.transform);
        bkg.AddComponent<Image>();
        GameObject icon = NewUi("piece_icon", info.transform);
        m_buildIcon = icon.AddComponent<Image>();
        m_buildSelection = NewUi("selected_piece", info.transform).AddComponent<TextMeshProUGUI>();
        m_pieceDescription = NewUi("piece_description", info.transform).AddComponent<TextMeshProUGUI>();
        m_pieceDescription.fontSizeMax = 24f;
        m_pieceSelectionWindow = NewUi("PieceSelection", m_buildHud.transform);
    }

    public static GameObject NewUi(string name, Transform parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    public void Update()
    {
        Player player = Player.m_localPlayer;
        if (player == null || !player.InPlaceMode())
        {
            m_buildHud.SetActive(false);
            m_pieceSelectionWindow.SetActive(false);
            return;
        }
        m_buildHud.SetActive(true);
        if (ZInput.GetButtonDown("BuildMenu") && Player.TakeInput()) TogglePieceSelection();
        SetupPieceInfo(player.GetSelectedPiece());
    }

    public static bool IsPieceSelectionVisible()
    {
        return m_instance != null && m_instance.m_buildHud != null && m_instance.m_buildHud.activeSelf
            && m_instance.m_pieceSelectionWindow.activeSelf;
    }

    public void TogglePieceSelection()
    {
        if (m_pieceSelectionWindow.activeSelf) HidePieceSelection();
        else ShowPieceSelection();
    }

    public void ShowPieceSelection()
    {
        Player player = Player.m_localPlayer;
        if (player == null || !player.InPlaceMode()) return;
        m_buildHud.SetActive(true);
        m_pieceSelectionWindow.SetActive(true);
        player.UpdateAvailablePiecesList();
    }

    public void HidePieceSelection()
    {
        m_pieceSelectionWindow.SetActive(false);
    }

    /// <summary>
    /// This stub fills only the name, description and icon. The game's SetupPieceInfo also fills
    /// the piece's resource requirement slots.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupPieceInfo(Piece piece)
    {
        Localization loc = Localization.instance;
        if (piece == null)
        {
            m_buildSelection.text = loc.Localize("$hud_nothingtobuild");
            m_pieceDescription.text = "";
            m_buildIcon.enabled = false;
            return;
        }
        m_buildSelection.text = loc.Localize(piece.m_name);
        m_pieceDescription.text = loc.Localize(piece.m_description);
        m_buildIcon.enabled = true;
        m_buildIcon.sprite = piece.m_icon;
    }

    public void StaminaBarEmptyFlash()
    {
        m_staminaBarFlashTime = Time.time;
    }
}

public partial class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public partial class Shown
    {
        public MessageType m_type;
        public string m_text;
        public int m_amount;
        public Sprite m_icon;
        public float m_time;
        public override string ToString() => "[" + m_type + "] " + m_text + (m_amount > 0 ? " x" + m_amount : "");
    }

    public static MessageHud m_instance;
    public static MessageHud instance => m_instance;

    public List<Shown> m_shown = new List<Shown>();
    public string m_centerText = "";
    public List<string> m_topLeft = new List<string>();

    public void Awake()
    {
        m_instance = this;
    }

    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        if (string.IsNullOrEmpty(text)) return;
        string shown = Localization.instance.Localize(text);
        m_shown.Add(new Shown { m_type = type, m_text = shown, m_amount = amount, m_icon = icon, m_time = Time.time });
        if (type == MessageType.Center) m_centerText = shown;
        else m_topLeft.Add(shown);
    }

    // Host-facing: the last message shown, or null.
    public Shown LastMessage() => m_shown.Count > 0 ? m_shown[m_shown.Count - 1] : null;
}
