/*
 * Runs one falling background effect. PlayEffect kills its earlier tweens, picks the sprite for
 * the mode, places the effect at a random x within the controller's spawn range, starts an endless
 * spin, and eases y from the controller's top to its bottom over 13–15 s. When it arrives, it
 * calls itself again.
 */
using UnityEngine;
using DG.Tweening;

public class EffectBG : MonoBehaviour
{
    private Tweener tweenMove;
    private Tweener tweenRotate;

    public void PlayEffect(GAMEMODE mode)
    {
      // Killing first keeps a second move or spin tween from running alongside when the effect is
      // replayed.
      StopTween();
      this.GetComponent<UnityEngine.UI.Image>().sprite = Master.gameAsset.effectBg[(int)mode];
      var rd = UnityEngine.Random.Range(-Master.effectBgControl.rangeSpawn, Master.effectBgControl.rangeSpawn);
      GetComponent<RectTransform>().anchoredPosition = new Vector2(rd, 0f);
      var rotateTime = UnityEngine.Random.Range(3, 6f);
      Rotation(rotateTime);

      var randomMoveTime = UnityEngine.Random.Range(13, 15f);
      tweenMove = DOTweenManager.TweenMoveAxis(gameObject, Axis.Y, Master.effectBgControl.up.position.y, Master.effectBgControl.down.y, randomMoveTime, () => 
      {
        PlayEffect(mode);
      }, Ease.InCubic);
    }

    public void StopTween()
    {
      DOTweenManager.KillTween(tweenMove);
      DOTweenManager.KillTween(tweenRotate);
    }

    private void Rotation(float duration)
    {
      tweenRotate = DOTweenManager.TweenRotation(gameObject, Vector3.zero, new Vector3(0f, 0f, 360f), duration, () => 
      {
        // Each spin restarts from zero, so rotation continues until StopTween kills it.
        Rotation(duration);
      }, RotateMode.FastBeyond360);
    }
}
