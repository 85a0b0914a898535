// Stand-in for the game's menus that take the keyboard: Menu (Escape menu, toggled by Escape),
// TextInput (a text prompt), InventoryGui (the inventory), Minimap (the large map). A host or test
// opens them with Show/Hide (SetLargeOpen); the game reads IsVisible/IsOpen before handling keys.
using UnityEngine;

// The Escape menu: its dialog (m_menuDialog, under the GUI canvas) is shown while it is open.
public partial class Menu : MonoBehaviour
{
    public static Menu m_instance;
    public static Menu instance => m_instance;
    public Transform m_menuDialog;

    public void Awake()
    {
        m_instance = this;
        if (m_menuDialog == null)
        {
            GameObject dialog = new GameObject("MenuDialog", typeof(RectTransform));
            dialog.transform.SetParent(transform, false);
            dialog.SetActive(false);
            m_menuDialog = dialog.transform;
        }
    }

    public void OnDestroy() { if (m_instance == this) m_instance = null; }

    public void Update()
    {
        if (ZInput.GetButtonDown("Escape") && !global::Console.IsVisible() && !(Chat.instance != null && Chat.instance.HasFocus()))
        {
            if (IsVisible()) Hide(); else Show();
        }
    }

    public void Show() { m_menuDialog.gameObject.SetActive(true); }
    public void Hide() { m_menuDialog.gameObject.SetActive(false); }
    public static bool IsVisible() => m_instance != null && m_instance.m_menuDialog != null && m_instance.m_menuDialog.gameObject.activeSelf;
}

public partial class TextInput : MonoBehaviour
{
    public static TextInput m_instance;
    public static TextInput instance => m_instance;
    public bool m_visible;

    public void Awake() { m_instance = this; }
    public void OnDestroy() { if (m_instance == this) m_instance = null; }
    public void Show() { m_visible = true; }
    public void Hide() { m_visible = false; }
    public static bool IsVisible() => m_instance != null && m_instance.m_visible;
}

public partial class InventoryGui : MonoBehaviour
{
    public static InventoryGui m_instance;
    public static InventoryGui instance => m_instance;
    public bool m_visible;

    public void Awake() { m_instance = this; }
    public void OnDestroy() { if (m_instance == this) m_instance = null; }
    public void Show() { m_visible = true; }
    public void Hide() { m_visible = false; }
    public static bool IsVisible() => m_instance != null && m_instance.m_visible;
}

public partial class Minimap : MonoBehaviour
{
    public static Minimap m_instance;
    public static Minimap instance => m_instance;
    public bool m_largeOpen;

    public void Awake() { m_instance = this; }
    public void OnDestroy() { if (m_instance == this) m_instance = null; }
    public void SetLargeOpen(bool open) { m_largeOpen = open; }
    public static bool IsOpen() => m_instance != null && m_instance.m_largeOpen;
}
