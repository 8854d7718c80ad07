using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Gameplay
{
    /// <summary>
    /// Marks the lane the player selected, and flashes warningColor before each spawn.
    /// </summary>
    public class SelectLaneEffect : MonoBehaviour
    {
        public Color warningColor = Color.red;

        Image image;
        Color normalColor;
        Tweener tweenWarning;

        void Awake()
        {
            image = GetComponent<Image>();
            normalColor = image.color;
            image.enabled = false;
        }

        public void PlayEffect(bool able = true)
        {
            image.enabled = able;
        }

        /// <summary>
        /// Fades from warningColor back to the normal colour over time seconds, then calls onDone.
        /// </summary>
        public void PlayWarningEffect(float time, System.Action onDone)
        {
            DOTweenManager.KillTween(tweenWarning);
            tweenWarning = DOTweenManager.TweenColor(gameObject, warningColor, normalColor, time, () =>
            {
                onDone?.Invoke();
            });
        }
    }
}
