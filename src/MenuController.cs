using UnityEngine;

/// <summary>
/// The Menu scene's root; DOTweenManager.ScalePanel shows its cover behind every open panel.
/// </summary>
public class MenuController : MonoBehaviour
{
    public static MenuController Instance { get; private set; }

    [HideInInspector]
    public GameObject panelCover;

    private void Awake()
    {
        Instance = this;
        panelCover = Master.GetChildByName(gameObject, "panel cover");
    }
}
