/*
 * Animates a sheep image using the sprites for its id. Idle is an endless squash-and-restore scale
 * loop. A jump plays the jump frames over 0.5 s and then returns to idle. DefaultAni starts idle
 * and, after a delay, tries a random jump every 5 s. SheepJumpPos arcs the sheep to a target and
 * reparents it there.
 */
using UnityEngine;
using DG.Tweening;

public class SheepAni : MonoBehaviour
{
    public int id;

    [HideInInspector]
    public UnityEngine.UI.Image image;
    public bool playInAwake = true;

    private Coroutine[] jumpCorou = new Coroutine[2];
    private Tweener Scale;

    void Awake()
    {
        image = GetComponent<UnityEngine.UI.Image>();
    }

    void Start()
    {
        if(!playInAwake) return;
        DefaultAni();
    }

    public void DefaultAni(bool fastJump = false)
    {
      // Clears earlier delay and repeat timers so repeated calls do not stack jump loops. Jump
      // frames run on Master and are not stopped here.
      StopAllCoroutines();
      transform.DOKill();
      // fastJump shortens the first delay from 3–6 s to 1–3 s.
      var waittingTime = fastJump == true ? UnityEngine.Random.Range(1, 3f) : UnityEngine.Random.Range(3, 6f);

      SheepAnimation(SHEEPANITYPE.IDLE);
      StartCoroutine(Master.WaitAndDoIE(waittingTime, () => 
      {
          // RandomJump runs at once and then every 5 s, and each call schedules a jump 0–3 s
          // later.
          StartCoroutine(Master.RepeatCall(5, RandomJump));
      }));
    }

    public void SheepAnimation(SHEEPANITYPE aniType)
    {
      switch (aniType)
      {
          case SHEEPANITYPE.IDLE:
            image.sprite = Master.gameAsset.sheepDetail[id].idleSprite;
            Scale = DOTweenManager.TweenScale(gameObject, Vector3.one, new Vector3(0.98f, 0.96f, 1), 0.4f
            ,()=>
            {
              // Scales from the current size back to one and then restarts idle, so the loop lasts
              // until Scale is killed.
              Scale = DOTweenManager.TweenScale(gameObject, gameObject.transform.localScale, Vector3.one, 0.4f, 
              () => {
                SheepAnimation(SHEEPANITYPE.IDLE);
              }, Ease.InOutQuad);
            }, Ease.InOutQuad);
            break;
          case SHEEPANITYPE.JUMP:
            // Stops the idle tween and any running jump frames and resets the scale, so each jump
            // starts from normal size.
            DOTweenManager.KillTween(Scale);
            Master.StopAnimation(jumpCorou);
            gameObject.transform.localScale = Vector3.one;
            jumpCorou = Master.PlayAnimation(image, Master.gameAsset.sheepDetail[id].listJump, 0.5f, false, () => 
            {
              SheepAnimation(SHEEPANITYPE.IDLE);
            });
            break;
      }
    }

    public void SheepJumpPos(Transform to, System.Action onDone = null)
    {
      Master.musicManager.PlaySound("next_turn");
      DOTweenManager.TweenJump(gameObject, transform.position, to.position, 0.6f, 1, .5f, () => 
      {
        // Reparenting waits until the arc ends, so the sheep does not jump while moving between
        // parents.
        transform.SetParent(to);
        onDone?.Invoke();
      }, Ease.InQuad);
      SheepAnimation(SHEEPANITYPE.JUMP);
    }

    public void RandomJump()
    {
      float randomAniTime = UnityEngine.Random.Range(0, 3f);
      StartCoroutine(Master.WaitAndDoIE(randomAniTime, () => 
      {
          SheepAnimation(SHEEPANITYPE.JUMP);
      }));
    }

    /// <summary>
    /// Jump frames run on Master.Instance and the idle loop is a tween, so neither stops with this
    /// object unless killed here.
    /// </summary>
    private void OnDisable() 
    {
      DOTweenManager.KillTween(Scale);
      Master.StopAnimation(jumpCorou);
    }
}
