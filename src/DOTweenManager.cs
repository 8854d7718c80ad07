/*
 * Registers one instance on Master.doTween and offers static DOTween helpers. Most helpers first
 * snap the target to a start value, then tween it to the end value with an ease and an optional
 * completion callback, and return the tween so callers can kill it. ScalePanel and ScaleButton
 * build on TweenScale and read their duration and ease from Master.general. ScalePanel also plays
 * a sound and, in the Menu scene, toggles the menu cover and requests a banner. TweenTextNumb is a
 * separate coroutine that counts a number in a text label.
 */
using DG.Tweening;
using DG.Tweening.Core;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DOTweenManager : MonoBehaviour
{
    private void Awake()
    {
        // A later copy schedules its whole GameObject for destruction, yet DOTween.Init below
        // still runs in the same Awake call.
        if (Master.doTween == null) Master.doTween = this;
        else Destroy(this.gameObject);

        DOTween.Init();
    }

    #region Tween method
    public static Tweener TweenFillImage(Image image, float start, float to, float duration, TweenCallback onDone = null, Ease easeType = Ease.Linear)
    {
        // Setting the start value first makes the tween run from a known point rather than from
        // whatever the image currently holds; the helpers below follow the same pattern.
        image.fillAmount = start;
        return image.DOFillAmount(to, duration).SetEase(easeType).OnComplete(onDone);
    }
    public static Tweener TweenScale(GameObject gameObj, Vector3 start,Vector3 to, float duration, TweenCallback onDone = null, Ease easeType = Ease.Linear)
    {
        gameObj.transform.localScale = start;
        return gameObj.transform.DOScale(to, duration).SetEase(easeType).OnComplete(onDone);
    }
    public static Tweener TweenMove(GameObject gameObj, Vector3 start, Vector3 to, float duration, TweenCallback onDone = null, Ease easeType = Ease.Linear)
    {
        gameObj.transform.position = start;
        return gameObj.transform.DOMove(to, duration).SetEase(easeType).OnComplete(onDone);
    }
    public static Tweener TweenMoveAxis(GameObject gameObj, Axis axis, float start, float to, float duration, TweenCallback onDone = null, Ease easeType = Ease.Linear)
    {
        // Only the chosen axis is reset to start, and the other two keep their current values; an
        // Axis value outside X, Y and Z matches no case and returns null.
        var currentPosition = gameObj.transform.position;
        switch (axis)
        {
            case Axis.X:
                gameObj.transform.position = new Vector3(start, currentPosition.y, currentPosition.z);
                return gameObj.transform.DOMoveX(to, duration).SetEase(easeType).OnComplete(onDone);
            case Axis.Y:
                gameObj.transform.position = new Vector3(currentPosition.x, start, currentPosition.z);
                return gameObj.transform.DOMoveY(to, duration).SetEase(easeType).OnComplete(onDone);
            case Axis.Z:
                gameObj.transform.position = new Vector3(currentPosition.x, currentPosition.y, start);
                return gameObj.transform.DOMoveZ(to, duration).SetEase(easeType).OnComplete(onDone);
        }
        return null;
    }
    public static Tweener TweenRotation(GameObject gameObj, Vector3 start, Vector3 to, float duration, TweenCallback onDone = null, RotateMode rotateType = RotateMode.FastBeyond360)
    {
        // Unlike the other helpers, start is applied with Rotate, which turns the object by start
        // in world space on top of its current rotation instead of assigning it; the ease is fixed
        // to Linear whatever the caller wants.
        gameObj.transform.Rotate(start, Space.World);
        return gameObj.transform.DORotate(to, duration, rotateType).SetEase(Ease.Linear).OnComplete(onDone);
    }
    public static Sequence TweenJump(GameObject gameObj, Vector3 start, Vector3 to, float jumpPower, int numJump, float duration, TweenCallback onDone = null, Ease easeType = Ease.Linear)
    {
        gameObj.transform.position = start;
        // DOJump returns a Sequence rather than a Tweener, hence the different return type.
        return gameObj.transform.DOJump(to, jumpPower, numJump, duration).SetEase(easeType).OnComplete(onDone);
    }
    public static Tweener TweenFadeImage(GameObject gameObj, float start, float to, float duration, TweenCallback onDone = null, Ease easeType = Ease.Linear)
    {
        // Needs an Image on the object; only the alpha channel is reset to start, and the RGB
        // values stay as the image has them.
        Image image = gameObj.GetComponent<Image>();
        var color = image.color;
        color.a = start;
        image.color = color;

        return image.DOFade(to, duration).SetEase(easeType).OnComplete(onDone);
    }
    public static Tweener TweenColor(GameObject gameObj, Color start, Color to, float duration, TweenCallback onDone = null, Ease easeType = Ease.Linear)
    {
        Image image = gameObj.GetComponent<Image>();
        image.color = start;

        return image.DOColor(to, duration).SetEase(easeType).OnComplete(onDone);
    }
    public static Tweener TweenFadeText(GameObject gameObj, float start, float to, float duration, TweenCallback onDone = null, Ease easeType = Ease.Linear)
    {
        // Same as TweenFadeImage but for a TextMeshProUGUI component, again changing alpha only.
        TextMeshProUGUI text = gameObj.GetComponent<TextMeshProUGUI>();
        var color = text.color;
        color.a = start;
        text.color = color;

        return text.DOFade(to, duration).SetEase(easeType).OnComplete(onDone);
    }
    /// <summary>
    /// Here onDone comes last, after ease, vibrato and randomNess, so callers must name it or fill
    /// the earlier arguments; an unknown shakeType returns null.
    /// </summary>
    public static Tweener TweenShake(GameObject gameObj, float duration, Vector3 strength, ShakeType shakeType, Ease easeType = Ease.Linear, int vibrato = 10, float randomNess = 90, TweenCallback onDone = null)
    {
        switch (shakeType)
        {
            case ShakeType.ShakeTypePosition:
                return gameObj.transform.DOShakePosition(duration, strength, vibrato, randomNess).SetEase(easeType).OnComplete(onDone);
            case ShakeType.ShakeTypeRotate:
                return gameObj.transform.DOShakeRotation(duration, strength, vibrato, randomNess).SetEase(easeType).OnComplete(onDone);
            case ShakeType.ShakeTypeScale:
                return gameObj.transform.DOShakeScale(duration, strength, vibrato, randomNess).SetEase(easeType).OnComplete(onDone);
        }
        return null;
    }
    public static void KillTween(Tween tweener)
    {
        // A null tween is ignored, so callers can pass a field that never held a tween.
        if (tweener == null) return;
        tweener.Pause();
        DOTween.Kill(tweener);
    }
    #endregion
    public static IEnumerator TweenTextNumb(TextMeshProUGUI text, float start, float to, float time)
    {
        // t grows by deltaTime/time each frame; with time 2 at 60 fps it adds about 0.0083, so the
        // count takes about 120 frames. Lerp clamps t, so the last frame shows to truncated by the
        // int cast, for example 9.7 shows as 9. A time of 0 makes t infinite after one frame,
        // which shows to at once.
        float t = 0;
        while(t < 1 ) 
        {
            t += Time.deltaTime / time;
            text.text = ((int)Mathf.Lerp(start, to, t)).ToString();
            yield return null;
        }
    }
    //Panel open/close to&from
    public static void ScalePanel(GameObject panel, bool open, System.Action onDone = null)
    {
        // Opening in the Menu scene first shows the menu cover and requests a banner ad.
        if (open)
        {
            if (Master.loadSceneManager.nameCurrentScene == "Menu")
            {
                MenuController.Instance.panelCover.SetActive(true);
                Master.googleAdmobView.RequestBanner();
            }
            Master.musicManager.PlaySound("open_dialog", false, false, null);
            // The panel is activated before its scale tween so it is visible while it grows from
            // zero.
            panel.SetActive(true);
            TweenScale(panel, Vector3.zero, Vector3.one, Master.general.timeScalePanel, ()=>
            {
                onDone?.Invoke();
            }, Master.general.easeTypeUIPanel);
        }
        else
        {
            if (Master.loadSceneManager.nameCurrentScene == "Menu")
            {
                MenuController.Instance.panelCover.SetActive(false);
            }
            Master.musicManager.PlaySound("main_scene", false, false, null);
            // Closing shrinks the panel from one to zero and deactivates it only in the completion
            // callback, so it stays visible until fully shrunk, and onDone runs after that.
            TweenScale(panel, Vector3.one, Vector3.zero, Master.general.timeScalePanel, ()=>
            {
                panel.SetActive(false);
                onDone?.Invoke();
            }, Master.general.easeTypeUIPanel);
        }

    }
    //Button open/close to&from
    public static void ScaleButton(GameObject btn, bool open, System.Action onDone = null)
    {
        // Unlike ScalePanel, this plays no sound and never changes the button's active state; it
        // uses timeScaleButton but the panel ease setting.
        if(open)
        {
            TweenScale(btn, Vector3.zero, Vector3.one, Master.general.timeScaleButton, ()=> {
                onDone?.Invoke();
            }, Master.general.easeTypeUIPanel);
        }
        else
        {
            TweenScale(btn, Vector3.one, Vector3.zero, Master.general.timeScaleButton, ()=>
            {
                onDone?.Invoke();
            }, Master.general.easeTypeUIPanel);
        }
    }
}
