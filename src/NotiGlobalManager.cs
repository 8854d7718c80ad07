/*
 * Registers itself as the shared notice manager and finds the global panel and its text by child
 * name. Displaying sets the text and scales the panel in. The close handler plays the button sound
 * and scales the panel out.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class NotiGlobalManager : MonoBehaviour
{
    [HideInInspector]
    public TextMeshProUGUI textNoti;
    [HideInInspector]
    public GameObject notiPanelGlobal;

    void Awake()
    {
        if(Master.notiGlobalManager == null)
        {
            Master.notiGlobalManager = this;
        }
        else
        {
            // Only the first instance registers, but AssignObject still runs for a duplicate.
            Destroy(gameObject);
        }
        AssignObject();
    }

    private void AssignObject()
    {
      notiPanelGlobal = Master.GetChildByName(gameObject, "noti panel global");
      // The text is looked up under the panel, so the panel must be found first.
      textNoti = Master.GetChildByName(notiPanelGlobal, "noti text global").GetComponent<TextMeshProUGUI>();
    }

    public void DisplayNotiGlobalPanel(string noti)
    {
      textNoti.text = noti;
      DOTweenManager.ScalePanel(notiPanelGlobal, true);
    }

    public void OnClickCloseNotiGlobalPanel()
    {
      Master.musicManager.PlaySoundBtn();
      DOTweenManager.ScalePanel(notiPanelGlobal, false);
    }
}
