/*
 * Drives the computer opponent in AI play mode. It picks a difficulty once in Start, then installs
 * the BeforeStart and BeforeSpawn hooks on SceneControl to feed the opponent's sheep types and
 * choose its lane before each spawn. Sheep types move through a one-ahead buffer: sheepRandomSpawn
 * holds the next draw, and CreateNextSheep shifts it into listRandomSheep2[1]. Lane choice writes
 * laneChoosing[1] by comparing both sides' strength and damage per lane; laneChoosing[0] is the
 * player's lane. It also answers the player's hp changes with emojis and the game's end with a
 * delayed replay request or leave.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gameplay
{
	public class AIControl : MonoBehaviour
	{
		/// <summary>
		/// Single live instance; a second copy destroys its own GameObject in Awake.
		/// </summary>
		public static AIControl Instance { get; private set; }

		public LEVELAI levelAI;
		/// <summary>
		/// Next sheep type for the AI, drawn one spawn ahead of listRandomSheep2[1].
		/// </summary>
		public int sheepRandomSpawn;

		[HideInInspector]
		public int turn = 0;

		[HideInInspector]
		public bool isRequestAble = true; // request play again

		private void Awake()
		{
			if (Instance == null) { Instance = this; } else { Destroy(gameObject); }

			// Deactivating the object in Awake keeps Start from running, so outside AI mode none
			// of the hooks below are installed.
			if (Master.general.playMode != PLAYMODE.AI)
				gameObject.SetActive(false);
		}

		private void Start()
		{
			SceneControl.Instance.OnEndGame += OnEndGame;
			SceneControl.Instance.OnChangeHp[0] += RandomEmoji;
			// This class only ever sets the flag to true, here and at each SendNextSheepChoice.
			SceneControl.Instance.isCompetitorSendDone = true;
			// Guests get a level scaled to their game count and win rate; other logins get one of
			// the five levels from five equal weights of 20.
			if (Master.general.loginMode == LOGINMODE.GUEST)
			{
				RandomLevelAI();
			}
			else
			{
				var randomProb = new List<int>() { 20, 20, 20, 20, 20 };
				var rand = Master.RandomRate(randomProb);
				if (rand == 0) levelAI = LEVELAI.LV1;
				else if (rand == 1) levelAI = LEVELAI.LV2;
				else if (rand == 2) levelAI = LEVELAI.LV3;
				else if (rand == 3) levelAI = LEVELAI.LV4;
				else if (rand == 4) levelAI = LEVELAI.LV5;
			}

			// Both hooks are plain assignments that replace any earlier handler. The BeforeSpawn
			// lambda reads levelAI on each call, so a later change to the field takes effect at
			// the next spawn.
			SceneControl.Instance.BeforeStart = SendFirstSheep;
			SceneControl.Instance.BeforeSpawn = () => { SendNextSheepChoice(levelAI); };
		}

		/// <summary>
		/// Chooses levelAI from the user's total games and win rate, which is compared against 50
		/// and 70. Under 5 games the choice is LV1 or LV2, 5–11 games use LV1–LV3, 12–19 games open
		/// LV4 and LV5 to a rate of at least 50, and 20 or more games lean toward LV5 at a rate of
		/// 70 or more.
		/// </summary>
		public void RandomLevelAI()
		{
			int total = Master.databaseManager.userData.totalGame;
			float winRate = Master.databaseManager.WinRate;
			if (total < 5)
			{
				if (Master.RandomRate(70))
				{
					levelAI = LEVELAI.LV1;
				}
				else
				{
					levelAI = LEVELAI.LV2;
				}
			}
			else if (total >= 5 && total < 12)
			{
				if (winRate >= 50)
				{
					// Indexes 0, 1 and 2 map to LV2, LV3 and LV1, so LV2 carries weight 50 and LV1
					// only 20.
					var AIprob = new List<int>() { 50, 30, 20 };
					var index = Master.RandomRate(AIprob);
					if (index == 0) levelAI = LEVELAI.LV2;
					else if (index == 1) levelAI = LEVELAI.LV3;
					else if (index == 2) levelAI = LEVELAI.LV1;
				}
				else
				{
					if (Master.RandomRate(50))
						levelAI = LEVELAI.LV1;
					else
						levelAI = LEVELAI.LV2;
				}
			}
			else if (total >= 12 && total < 20)
			{
				if (winRate >= 50)
				{
					var AIprob = new List<int>() { 25, 25, 25, 25 };
					var index = Master.RandomRate(AIprob);
					if (index == 0) levelAI = LEVELAI.LV2;
					else if (index == 1) levelAI = LEVELAI.LV3;
					else if (index == 2) levelAI = LEVELAI.LV4;
					else if (index == 3) levelAI = LEVELAI.LV5;
				}
				else
				{
					if (Master.RandomRate(50))
						levelAI = LEVELAI.LV2;
					else
						levelAI = LEVELAI.LV3;
				}
			}
			else
			{
				if (winRate >= 70)
				{
					// The order runs downward here: LV5 has weight 50, LV4 30 and LV3 20.
					var AIprob = new List<int>() { 50, 30, 20 };
					var index = Master.RandomRate(AIprob);
					if (index == 0) levelAI = LEVELAI.LV5;
					else if (index == 1) levelAI = LEVELAI.LV4;
					else if (index == 2) levelAI = LEVELAI.LV3;
				}
				else if (winRate >= 50 && winRate < 70)
				{
					var AIprob = new List<int>() { 25, 25, 25, 25 };
					var index = Master.RandomRate(AIprob);
					if (index == 0) levelAI = LEVELAI.LV2;
					else if (index == 1) levelAI = LEVELAI.LV3;
					else if (index == 2) levelAI = LEVELAI.LV4;
					else if (index == 3) levelAI = LEVELAI.LV5;
				}
				else
				{
					if (Master.RandomRate(50))
						levelAI = LEVELAI.LV2;
					else
						levelAI = LEVELAI.LV3;
				}
			}
		}

		/// <summary>
		/// Draws the AI's opening sheep into listRandomSheep2[0] and shows it beside the player's
		/// list. It then draws the following sheep into sheepRandomSpawn for CreateNextSheep to
		/// pick up.
		/// </summary>
		public void SendFirstSheep()
		{
			sheepRandomSpawn = SceneControl.Instance.RandomListSheep(false);
			SceneControl.Instance.listRandomSheep2[0] = sheepRandomSpawn;
			SceneControl.sceneView.Display3FirstSheep(SceneControl.Instance.listRandomSheep1, SceneControl.Instance.listRandomSheep2[0]);
			sheepRandomSpawn = SceneControl.Instance.RandomListSheep(false);
		}

		/// <summary>
		/// Advances the AI's sheep buffer, then writes the AI's lane into laneChoosing[1] according
		/// to the level. LV1 and LV2 read the player's lane, LV3 keeps its previous lane, and LV4
		/// weighs its current lane against both sides' next sheep. LV5 either plays as LV4 or looks
		/// for a lane where the player deals the most damage.
		/// </summary>
		public void SendNextSheepChoice(LEVELAI level)
		{
			SceneControl.Instance.isCompetitorSendDone = true;
			CreateNextSheep();
			switch (level)
			{
				case LEVELAI.LV1:
					int bestLane = SceneControl.Instance.laneChoosing[0];
					// When RandomRate(70) is true, the AI mirrors the player's lane if its own
					// strength there, counting its current sheep, is at most the player's. The
					// random fallbacks here do not consult CheckAbleInLane.
					if (Master.RandomRate(70))
					{
						if (StrengthOnLane(bestLane, false) <= StrengthOnLane(bestLane, true))
							SceneControl.Instance.laneChoosing[1] = SceneControl.Instance.laneChoosing[0];
						else
							SceneControl.Instance.laneChoosing[1] = Random.Range(0, 4);
					}
					else
					{
						SceneControl.Instance.laneChoosing[1] = Random.Range(0, 4);
					}
					break;

				case LEVELAI.LV2:
					int bestLane2 = SceneControl.Instance.laneChoosing[0];
					if (Master.RandomRate(70))
					{
						// Works as LV1, but the mirrored lane must also pass CheckAbleInLane, and
						// every fallback draws only from spawnable lanes.
						if (StrengthOnLane(bestLane2, false) <= StrengthOnLane(bestLane2, true) &&
							SceneControl.Instance.CheckAbleInLane(false, bestLane2))
							SceneControl.Instance.laneChoosing[1] = SceneControl.Instance.laneChoosing[0];
						else
							SceneControl.Instance.laneChoosing[1] = Master.RandomInList(ListLaneCanSpawnAble());
					}
					else
					{
						SceneControl.Instance.laneChoosing[1] = Master.RandomInList(ListLaneCanSpawnAble());
					}
					break;

				case LEVELAI.LV3:
					// LV3 stays on its previous lane and moves only when that lane stops being
					// spawnable.
					if (turn == 0)
					{
						SceneControl.Instance.laneChoosing[1] = Random.Range(0, 4);
					}
					else if (!SceneControl.Instance.CheckAbleInLane(false, SceneControl.Instance.laneChoosing[1]))
					{
						SceneControl.Instance.laneChoosing[1] = Master.RandomInList(ListLaneCanSpawnAble());
					}
					break;

				case LEVELAI.LV4:
					if (turn == 0)
					{
						SceneControl.Instance.laneChoosing[1] = Random.Range(0, 4);
					}
					else
					{
						int laneAI = SceneControl.Instance.laneChoosing[1];
						// Compares the AI's lane with the current and next sheep of both sides
						// counted. Example: AI 30 plus next 20 makes 50, against player 40 plus
						// next 20 making 60, so the AI looks elsewhere; otherwise it keeps its
						// lane.
						if (StrengthOnLane(laneAI, false) + Master.gameAsset.StrengthSheep(SceneControl.Instance.listRandomSheep2[1]) <
						StrengthOnLane(laneAI, true) + Master.gameAsset.StrengthSheep(SceneControl.Instance.listRandomSheep1[1]))
						{
							var listLane = new List<int> { 0, 1, 2, 3 };
							listLane.Remove(laneAI);
							// When ahead on hp, the AI moves to the lane where the player is
							// weakest. Otherwise it takes the player's highest-damage lane only if
							// that lane is spawnable and the AI is stronger there; failing that,
							// it picks a random spawnable lane other than that one.
							if (SceneControl.Instance.CurrentHp2 > SceneControl.Instance.CurrentHp1)
							{
								var minStrengthLane = MinStrengthOfListLane(listLane); // find min strength lane
								if (SceneControl.Instance.CheckAbleInLane(false, minStrengthLane))
								{
									SceneControl.Instance.laneChoosing[1] = minStrengthLane;
								}
								else
									SceneControl.Instance.laneChoosing[1] = Master.RandomInList(ListLaneCanSpawnAble());
							}
							else
							{
								var maxDameLane = MaxDameOfListLane(listLane); // find max dame lane
								if (SceneControl.Instance.CheckAbleInLane(false, maxDameLane) &&
									StrengthOnLane(maxDameLane, false) > StrengthOnLane(maxDameLane, true))
								{
									SceneControl.Instance.laneChoosing[1] = maxDameLane;
								}
								else
								{
									var newList = ListLaneCanSpawnAble();
									newList.Remove(maxDameLane);
									SceneControl.Instance.laneChoosing[1] = Master.RandomInList(newList);
								}
							}
						}
					}

					// Final guard for every LV4 path, including turn 0 and a kept lane.
					if (!SceneControl.Instance.CheckAbleInLane(false, SceneControl.Instance.laneChoosing[1]))
						SceneControl.Instance.laneChoosing[1] = Master.RandomInList(ListLaneCanSpawnAble());

					break;

				case LEVELAI.LV5:
					int bestLane3 = SceneControl.Instance.laneChoosing[1];
					// While the player has less hp and the AI's current sheep type is not 3, LV5
					// plays exactly as LV4. The nested call runs this whole method again,
					// including CreateNextSheep and turn++.
					if (SceneControl.Instance.CurrentHp1 < SceneControl.Instance.CurrentHp2 && SceneControl.Instance.listRandomSheep2[0] != 3)
					{
						SendNextSheepChoice(LEVELAI.LV4);
					}
					else
					{
						// It searches for a second lane only when its previous lane is already
						// stronger than the player's without its own current sheep, and the
						// player's current and next sheep total under 100 strength.
						if (StrengthOnLane(bestLane3, false, false) > StrengthOnLane(bestLane3, true)
							&& Master.gameAsset.StrengthSheep(SceneControl.Instance.listRandomSheep1[0]) +
							Master.gameAsset.StrengthSheep(SceneControl.Instance.listRandomSheep1[1]) < 100)
						{
							var listLane = new List<int> { 0, 1, 2, 3 };
							listLane.Remove(bestLane3);
							var maxDameLane = MaxDameOfListLane(listLane); // find max dame lane
							var listOnlane = SceneControl.Instance.ListSheepOnLane(maxDameLane, true);
							// If the player has no sheep on that lane, the AI takes it when it
							// would be stronger there and can spawn. Otherwise it stays, unless
							// its old lane is blocked.
							if (listOnlane.Count == 0)
							{
								if (StrengthOnLane(maxDameLane, false) > StrengthOnLane(maxDameLane, true) &&
									SceneControl.Instance.CheckAbleInLane(false, maxDameLane))
									SceneControl.Instance.laneChoosing[1] = maxDameLane;
								else if (!SceneControl.Instance.CheckAbleInLane(false, bestLane3))
									SceneControl.Instance.laneChoosing[1] = Master.RandomInList(ListLaneCanSpawnAble());
								// This return and the one below skip the turn++ at the end of the
								// method.
								return;
							}
							// Only the first one or two player sheep returned by ListSheepOnLane
							// count toward the strength the AI must beat.
							var enStr = listOnlane[0].GetComponent<SheepControl>().strength;
							if (listOnlane.Count >= 2) enStr += listOnlane[1].GetComponent<SheepControl>().strength;
							if (StrengthOnLane(maxDameLane, false) > enStr &&
								SceneControl.Instance.CheckAbleInLane(false, maxDameLane))
							{
								SceneControl.Instance.laneChoosing[1] = maxDameLane;
							}
							// If the AI is not stronger there, laneChoosing[1] keeps its previous
							// lane with no CheckAbleInLane test.
							return;
						}
						else
						{
							SendNextSheepChoice(LEVELAI.LV4);
						}
					}
					break;
			}

			turn++;
		}

		public void CreateNextSheep()
		{
			// Each call advances the buffer by one: the drawn-ahead type becomes
			// listRandomSheep2[1], and a fresh type is drawn.
			SceneControl.Instance.listRandomSheep2[1] = sheepRandomSpawn;
			sheepRandomSpawn = SceneControl.Instance.RandomListSheep(false);
		}

		public List<int> ListLaneCanSpawnAble()
		{
			// Returns lanes 0–3 that pass CheckAbleInLane for the AI side, in ascending order; the
			// list is empty when none do.
			List<int> listLaneCanSpawn = new List<int>();
			for (int i = 0; i < 4; i++)
			{
				if (SceneControl.Instance.CheckAbleInLane(false, i))
				{
					listLaneCanSpawn.Add(i);
				}
			}
			return listLaneCanSpawn;
		}

		// ai thinking
		private int StrengthOnLane(int lane, bool isPlayer1, bool ifAIChooseThisLane = true)
		{
			// Sums the strength of one side's sheep already on the lane, then adds that side's
			// pending sheep. The player's sheep is added only when the lane is the player's chosen
			// lane; the AI's is added whenever ifAIChooseThisLane is true, whatever the lane.
			// Example: player sheep of 10 and 20 on lane 2, with the player choosing lane 2 and a
			// 15 sheep, give 45.
			var listSheepOnlane = SceneControl.Instance.ListSheepOnLane(lane, isPlayer1);
			var strength = 0;
			for (int i = 0; i < listSheepOnlane.Count; i++)
			{
				strength += listSheepOnlane[i].GetComponent<SheepControl>().strength;
			}

			if (isPlayer1)
			{
				if (lane == SceneControl.Instance.laneChoosing[0])
					strength += Master.gameAsset.StrengthSheep(SceneControl.Instance.listRandomSheep1[0]);
			}
			else
			{
				if (ifAIChooseThisLane)
					strength += Master.gameAsset.StrengthSheep(SceneControl.Instance.listRandomSheep2[0]);
			}

			return strength;
		}

		private int DameOnLane(int lane, bool isPlayer1, bool ifAIChooseThisLane = true)
		{
			// Uses the same summing rules as StrengthOnLane, but over dame values and DameSheep.
			var listSheepOnlane = SceneControl.Instance.ListSheepOnLane(lane, isPlayer1);
			var dame = 0;
			for (int i = 0; i < listSheepOnlane.Count; i++)
			{
				dame += listSheepOnlane[i].GetComponent<SheepControl>().dame;
			}

			if (isPlayer1)
			{
				if (lane == SceneControl.Instance.laneChoosing[0])
					dame += Master.gameAsset.DameSheep(SceneControl.Instance.listRandomSheep1[0]);
			}
			else
			{
				if (ifAIChooseThisLane)
					dame += Master.gameAsset.DameSheep(SceneControl.Instance.listRandomSheep2[0]);
			}

			return dame;
		}

		// _List = lane from 0 to 3
		private int MinStrengthOfListLane(List<int> listLane)
		{
			// Measures strength on the player's side of each lane. Ties go to whichever matching
			// entry FirstOrDefault meets first. An empty list makes Min throw, and a repeated lane
			// makes Dictionary.Add throw.
			var listStrength = new Dictionary<int, int>();
			var strengthValues = new List<int>();
			for (int i = 0; i < listLane.Count; i++)
			{ // create list strength
				listStrength.Add(listLane[i], StrengthOnLane(listLane[i], true));
				strengthValues.Add(StrengthOnLane(listLane[i], true));
			}

			var min = strengthValues.Min(); // find min
			return listStrength.FirstOrDefault(x => x.Value == min).Key; // return min strength lane
		}

		private int MaxStrengthOfListLane(List<int> listLane)
		{
			// Mirrors MinStrengthOfListLane, using Max instead of Min.
			Dictionary<int, int> listStrength = new Dictionary<int, int>();
			var strengthValues = new List<int>();
			for (int i = 0; i < listLane.Count; i++)
			{ // create list strength
				listStrength.Add(listLane[i], StrengthOnLane(listLane[i], true));
				strengthValues.Add(StrengthOnLane(listLane[i], true));
			}

			var max = strengthValues.Max(); // find max
			return listStrength.FirstOrDefault(x => x.Value == max).Key; // return max strength lane
		}

		private int MaxDameOfListLane(List<int> listLane)
		{
			// Finds the lane where the player's side deals the most damage, pending player sheep
			// included; the tie and empty-list rules match MinStrengthOfListLane.
			Dictionary<int, int> listDame = new Dictionary<int, int>();
			var dameValues = new List<int>();
			for (int i = 0; i < listLane.Count; i++)
			{ // create list dame
				listDame.Add(listLane[i], DameOnLane(listLane[i], true));
				dameValues.Add(DameOnLane(listLane[i], true));
			}

			var max = dameValues.Max(); // find max
			return listDame.FirstOrDefault(x => x.Value == max).Key; // return max dame lane
		}

		private void RandomEmoji()
		{
			// Hooked to OnChangeHp[0] in Start; a RandomRate(33) roll decides whether the AI side
			// shows an emoji.
			if (Master.RandomRate(33))
			{
				SceneControl.sceneView.ShowEmoji(false);
			}
		}

		private void OnEndGame(bool isPlay1Win)
		{
			// Waits a random 3 to 5 seconds. It then either shows the play-again request panel or
			// fires the other-left event, with RandomRate(90) favouring the panel.
			StartCoroutine(Master.WaitAndDoIE(Random.Range(3f, 5f), () =>
			{
				if (!isRequestAble) return;
				if (Master.RandomRate(90))
				{
					SceneControl.menuGameplayManager.DisplayRequestPlayAgainPanel(true, true);
				}
				else
				{
					Master.playerNetwork.onOtherLeft.Invoke();
				}
			}, false));
		}
	}
}
