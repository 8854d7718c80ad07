/*
 * Destroys sheep that touch this trigger: any sheep of the other side, and sheep of its own side
 * only while moving backward (speed below zero).
 */
using UnityEngine;

namespace Gameplay
{
	public class DestroyEnemy : MonoBehaviour
	{

		[SerializeField]
		private bool isPlayer1;

		private void OnTriggerStay2D(Collider2D collision)
		{
			var sheep = collision.GetComponent<SheepControl>();
			if (sheep == null)
				return;

			if (isPlayer1 == sheep.isPlayer1)
			{
				if (sheep.speed < 0f)
				{
					Destroy(collision.gameObject);
				}
			}
			else
			{
				Destroy(collision.gameObject);
			}
		}

	}
}
