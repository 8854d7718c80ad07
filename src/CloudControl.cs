/*
 * Moves a UI cloud to the right every frame at a speed that keeps easing toward new random
 * targets. After a random 0–3 s delay, setup picks a random sprite, moves the cloud to x 0 of its
 * parent at a random height, and starts the easing. Touching an "end cloud" trigger stops the
 * easing, halts the cloud, and sets it up again 1–3 s later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CloudControl : MonoBehaviour
{
    public Sprite[] sprite = new Sprite[3];
    public float speed;
    private Coroutine lerpSpeedCorou;

    private void SetupClould()
    {
      var rd = UnityEngine.Random.Range(0, sprite.Length);
      GetComponent<UnityEngine.UI.Image>().sprite = sprite[rd];
      // The parent's height bounds the spawn height: a height of 400 gives a y between -200 and
      // 200.
      var rectUp = transform.parent.GetComponent<RectTransform>().sizeDelta.y;
      transform.localPosition = new Vector3(0, UnityEngine.Random.Range(-rectUp / 2, rectUp / 2), transform.localPosition.z);
      GetComponent<Animator>().enabled = true;
      RandomSpeed();
    }

    void Start()
    {
      StartCoroutine(Master.WaitAndDoIE(UnityEngine.Random.Range(0, 3f), SetupClould));
    }

    void Update()
    {
      transform.position += new Vector3(1, 0, 0) * speed * Time.deltaTime;
    }

    private void RandomSpeed()
    {
      // Each finished ease starts the next one from the current speed, so the field only holds the
      // latest coroutine.
      lerpSpeedCorou = StartCoroutine(LerpSpeed(speed, UnityEngine.Random.Range(0, 1.2f), () => 
      {
        RandomSpeed();
      }));
    }

    private IEnumerator LerpSpeed(float start, float to, System.Action onDone)
    {
      // The int overload excludes its upper bound, so each ease lasts 1 or 2 seconds.
      int randomLerpTime = UnityEngine.Random.Range(1, 3);
      float t = 0f;
      while (t < 1)
      {
        // Lerp clamps t, so overshooting 1 on the last frame still ends exactly at the target.
        t += Time.deltaTime / randomLerpTime;
        speed = Mathf.Lerp(start, to, t);
        yield return null;
      }
      onDone?.Invoke();
    }

    private void OnTriggerEnter2D(Collider2D collision) 
    {
      if (collision.CompareTag("end cloud"))
      {
        StopCoroutine(lerpSpeedCorou);
        GetComponent<Animator>().enabled = false;
        speed = 0;
        StartCoroutine(Master.WaitAndDoIE(UnityEngine.Random.Range(1, 3f), SetupClould));
      }
    }
}
