/*
 * Hides the tree in NOEL mode; otherwise it loops the tree sprite frames, one pass every aniTime
 * seconds.
 */
using UnityEngine;

public class TreeControl : MonoBehaviour
{
    public float aniTime = 1f;
    void Start()
    {
      if(Gameplay.SceneControl.Instance.gameplayMode == GAMEMODE.NOEL)
      {
        gameObject.SetActive(false);
        return;
      }
      Master.PlayAnimation(GetComponent<UnityEngine.UI.Image>(), Master.gameAsset.treeSprite, aniTime, true);
    }
}
