/*
 * Counts down in the Text on its own object: StartClockDown runs a coroutine that shows seconds,
 * then one less each second, down to 0. StopClock stops the coroutine started last.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Gameplay
{
    /// <summary>
    /// Counts its text down to 0, one step a second.
    /// </summary>
    public class ClockManager : MonoBehaviour
    {
        Coroutine clockCorou;

        public void StartClockDown(int seconds)
        {
            clockCorou = StartCoroutine(ClockDown(seconds));
        }

        public void StopClock()
        {
            if (clockCorou != null)
                StopCoroutine(clockCorou);
        }

        IEnumerator ClockDown(int seconds)
        {
            var text = GetComponent<Text>();
            for (int i = seconds; i > 0; i--)
            {
                text.text = i.ToString();
                yield return new WaitForSeconds(1);
            }
            // Reached after the loop, so 3 shows 3, 2, 1 and then 0; a count of 0 or less shows 0
            // at once.
            text.text = "0";
        }
    }
}
