/*
 * Registers itself as the shared effect controller and finds its "up" and "down" children. It
 * collects each EffectBG under "up" and starts them one after another, with random gaps between
 * start and to seconds. StopEffectBG cancels pending starts and running tweens and moves each
 * effect back to the top. The effect and corou lists stay index-aligned.
 */
using System.Collections.Generic;
using UnityEngine;

public class EffectBGControl : MonoBehaviour
{
    [HideInInspector]
    public Transform up;
    [HideInInspector]
    public Vector3 down;
    [HideInInspector]
    public float rangeSpawn;
    [HideInInspector]
    public List<EffectBG> effect = new List<EffectBG>();
    private List<Coroutine> corou = new List<Coroutine>();
    [Header("range random time")]
    public float start;
    public float to;

    void Awake()
    {
        // Only the first instance registers; any later one destroys itself.
        if(Master.effectBgControl == null)
        {
            Master.effectBgControl = this;
        }
        else
        {
            Destroy(gameObject);
        }
        AssignObject();
    }

    private void AssignObject()
    {
      up = Master.GetChildByName(gameObject, "up").transform;
      down = Master.GetChildByName(gameObject, "down").transform.position;
      // Half the width of "up", used as a ±x range for spawning.
      rangeSpawn = up.GetComponent<RectTransform>().sizeDelta.x / 2;
      for (int i = 0; i < up.childCount; i++)
      {
        effect.Add(up.GetChild(i).GetComponent<EffectBG>());
        // A null placeholder keeps corou the same length as effect, so StopEffectBG can index
        // both.
        corou.Add(null);
      }
    }

    public void PlayEffectBG(GAMEMODE mode)
    {
      StopEffectBG();
      var waittingTime = 0f;

      for (int i = 0; i < effect.Count; i++)
      {
        // The closure needs its own copy, otherwise every delayed start would see the final i.
        var index = i;
        corou[index] = StartCoroutine(Master.WaitAndDoIE(waittingTime, () => 
        {
          effect[index].PlayEffect(mode);
        }));
        // With start 1 and to 3, the first effect starts at 0 s and each next one 1–3 s after the
        // previous.
        waittingTime += UnityEngine.Random.Range(start, to);
      }
    }

    public void StopEffectBG()
    {
      for (int i = 0; i < effect.Count; i++)
      {
        effect[i].StopTween();
        if(corou[i] != null) StopCoroutine(corou[i]);
        effect[i].transform.position = up.position;
      }
    }

}
