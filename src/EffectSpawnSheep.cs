/*
 * Plays the "visibly" sound, shows the visibly object and runs its sprite frames once over the
 * scene's spawn time, then hides it and calls onDone.
 */
using UnityEngine;

public class EffectSpawnSheep : MonoBehaviour
{
    public GameObject visibly;
    public bool isPlayer1 = true;

    public void PlayEffect(System.Action onDone = null)
    {
      Master.musicManager.PlaySound("visibly");
      visibly.SetActive(true);
      Master.PlayAnimation(visibly.GetComponent<UnityEngine.UI.Image>(), Master.gameAsset.visiblySprite, Gameplay.SceneControl.Instance.timeAniSpawn, false, () => 
      {
          visibly.SetActive(false);
          onDone?.Invoke();
      });
    }
}
