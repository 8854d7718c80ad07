/*
 * Handles hits on one side's base. When an opposing sheep enters the trigger, its dame comes off
 * that side's hp in SceneControl, the heart bar and hp number tween to the new value, a floating
 * loss number plays, and an impact animation runs on the sheep's lane. Its own sheep entering
 * while moving backward only play the sound and the lane effect. UI references are found in Awake
 * under a sibling named "Heart bg", so that layout must exist before the first hit.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Gameplay
{
	public class HealthControl : MonoBehaviour
	{
		[HideInInspector]
		public Image hpImage;
		[HideInInspector]
		public TextMeshProUGUI hpText;
		[HideInInspector]
		public TextMeshProUGUI lossHpText;

		public float timeAniEffect;
		public bool isPlayer1 = true;

		/// <summary>
		/// point[0] and point[1] are the start and end of the loss number's rise.
		/// </summary>
		Transform[] point = new Transform[2];

		/// <summary>
		/// [0] holds the move tween, [1] the current fade tween.
		/// </summary>
		DG.Tweening.Tweener[] tweenHpLossText = new DG.Tweening.Tweener[2];
		Coroutine tweenHpText;
		DG.Tweening.Tweener tweenHpImage;

		[SerializeField]
		TwoCoroutine[] aniEffectCorou = new TwoCoroutine[5];

		[System.Serializable]
		public class TwoCoroutine
		{
			public int numb;
			public Coroutine[] corou = new Coroutine[2];
		};

		private void Awake()
		{
			AssignObject();

			lossHpText.gameObject.SetActive(false);
		}

		void AssignObject()
		{
			// Expects the children in this order: fill image, hp text, loss text, then the two
			// rise points.
			var loadImage = Master.GetChildByName(transform.parent.gameObject, "Heart bg").transform;
			hpImage = loadImage.GetChild(0).GetComponent<Image>();
			hpText = loadImage.GetChild(1).GetComponent<TextMeshProUGUI>();
			lossHpText = loadImage.GetChild(2).GetComponent<TextMeshProUGUI>();
			point[0] = loadImage.GetChild(3);
			point[1] = loadImage.GetChild(4);
		}

		private void OnTriggerEnter2D(Collider2D collision)
		{
			var sheepCollider = collision.GetComponent<SheepControl>();
			if (sheepCollider == null)
				return;
			// An opposing sheep always costs hp; a sheep of this side matters only when moving
			// backward.
			if (sheepCollider.isPlayer1 != isPlayer1)
			{	
				Master.musicManager.PlaySound("headbutt", false, false, null);
				if (isPlayer1)
				{
					SceneControl.Instance.CurrentHp1 -= sheepCollider.dame;
					EffectHeart(SceneControl.Instance.CurrentHp1);
					EffectLossHpText(sheepCollider.dame);
				}
				else
				{
					SceneControl.Instance.CurrentHp2 -= sheepCollider.dame;
					EffectHeart(SceneControl.Instance.CurrentHp2);
					EffectLossHpText(sheepCollider.dame);
				}
				// A FIRST sheep shows the impact only when it has no leadEnemy, a NOTFIRST sheep
				// always does, and other states show none.
				if (sheepCollider.state == STATESHEEP.FIRST && sheepCollider.leadEnemy == null)
				{
					EffectColliSheep(sheepCollider.lane);
				}
				else if (sheepCollider.state == STATESHEEP.NOTFIRST)
				{			
					EffectColliSheep(sheepCollider.lane);
				}
				SceneControl.Instance.OnChangeHealth();
			}
			else if (sheepCollider.speed < 0)
			{
				Master.musicManager.PlaySound("headbutt", false, false, null);
				if (sheepCollider.behindHero == null)
				{				
					EffectColliSheep(sheepCollider.lane);
				}
			}
		}

		public void EffectHeart(int hpChange, float time = 1f)
		{
			var maxHpIndex = SceneControl.Instance.totalHp;
			// The callers lower hp first, so the number counts from the hp that the bar shows.
			var currentHP = Mathf.RoundToInt(hpImage.fillAmount * maxHpIndex);

			// The sound follows the bar's current fill against the target. With totalHp 100, fill
			// 0.8 and hpChange 70, the target 0.7 is lower, so hp_down plays and the text counts
			// from 80 to 70.
			if (hpImage.fillAmount < (float)hpChange / maxHpIndex)
			{
				Master.musicManager.PlaySound("hp_up", false, false, null);
			}
			else
			{
				Master.musicManager.PlaySound("hp_down", false, false, null);
			}

			// Stopping the earlier tweens lets a quick second hit start from the fill the bar
			// shows now, rather than run against the old animation.
			if (tweenHpText != null)
				StopCoroutine(tweenHpText);

			DOTweenManager.KillTween(tweenHpImage);
			tweenHpText = StartCoroutine(DOTweenManager.TweenTextNumb(hpText, currentHP, hpChange, time));
			tweenHpImage = DOTweenManager.TweenFillImage(hpImage, hpImage.fillAmount, (float)hpChange / maxHpIndex, time, null, DG.Tweening.Ease.Linear);
		}

		public void EffectLossHpText(int hpChange)
		{
			// Both earlier tweens are killed before the same text object is reused.
			DOTweenManager.KillTween(tweenHpLossText[0]);
			DOTweenManager.KillTween(tweenHpLossText[1]);

			lossHpText.text = $"{hpChange}";
			lossHpText.gameObject.SetActive(true);

			// The loss number rises from point[0] to point[1] while fading in, then fades out, hides
			// and resets its position.
			tweenHpLossText[0] = DOTweenManager.TweenMove(lossHpText.gameObject, point[0].position, point[1].position, 0.75f, () =>
			{
				tweenHpLossText[1] = DOTweenManager.TweenFadeText(lossHpText.gameObject, 1f, 0f, 1f, () =>
				{
					lossHpText.gameObject.SetActive(false);
					lossHpText.gameObject.transform.position = Vector3.zero;
				}, DG.Tweening.Ease.Linear);

			}, DG.Tweening.Ease.InOutQuad);

			// This fade-in runs alongside the move; the fade-out later replaces it in
			// tweenHpLossText[1].
			tweenHpLossText[1] = DOTweenManager.TweenFadeText(lossHpText.gameObject, 0f, 1f, 0.75f, null, DG.Tweening.Ease.Linear);
		}

		public void EffectColliSheep(int lane)
		{
			StopEffectColliSheep(lane);

			transform.GetChild(lane).gameObject.SetActive(true);
			// Each time the animation reports completion, the image is hidden and the effect
			// starts again, so it keeps restarting on its own.
			aniEffectCorou[lane].corou = Master.PlayAnimation(transform.GetChild(lane).GetComponent<Image>(), Master.gameAsset.impactSprite, timeAniEffect, false, () =>
			{
				transform.GetChild(lane).gameObject.SetActive(false);
				EffectColliSheep(lane);
			}, null);
		}

		public void StopEffectColliSheep(int lane)
		{
			transform.GetChild(lane).gameObject.SetActive(false);

			// An element can be null when the serialized array holds none; the image is hidden
			// either way.
			if (aniEffectCorou[lane] == null) return;

			Master.StopAnimation(aniEffectCorou[lane].corou);
		}
	}
}
