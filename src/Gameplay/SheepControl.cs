/*
 * Moves one sheep along its lane and settles pushing contests between the two sides. Update moves
 * the sheep by its speed, upward for player 1 and downward otherwise. When a sheep first collides,
 * it either joins the queue behind an ally or becomes the front sheep facing an enemy. The
 * strength of each side's queue, found by following the behindHero links, is then summed. The
 * stronger total advances at lowSpeed and the weaker one is pushed back. The links behindHero,
 * leadHero and leadEnemy are state shared between sheep objects, and the handlers rely on them
 * already being set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Gameplay
{
    public class SheepControl : MonoBehaviour
    {
        public bool isPlayer1 = true;
        Action onSheepDie;

        public int id;
        public float speed;
        public float lowSpeed;
        public float timeAniRun = 0.6f;
        public float timeAniEffect = 0.3f;
        public int strength;
        public int dame;
        /// <summary>
        /// Stays FREE until the first collision with another sheep, then becomes FIRST or NOTFIRST.
        /// Only a FREE sheep reacts to collisions.
        /// </summary>
        public STATESHEEP state;
        /// <summary>
        /// The next ally behind this sheep in its queue. It is null for the last sheep.
        /// </summary>
        public SheepControl behindHero;
        public SheepControl leadHero;
        public SheepControl leadEnemy;
        public int lane;
        public List<SheepControl> listSheepEnemy;
        public List<SheepControl> listHeroAlly;

        [SerializeField]
        Text[] strengthText = new Text[2];

        [SerializeField]
        Image image;

        [SerializeField]
        Image aniImpactImage;

        [SerializeField]
        Transform[] posAni = new Transform[2];

        Coroutine[] aniSheep = new Coroutine[2];

        Coroutine[] aniEffectCorou = new Coroutine[2];


        /// <summary>
        /// Moves 100 × speed anchored units per second along the sheep's own direction. For
        /// example, speed 1.5 gives 150 units per second. A negative speed, as set for a losing
        /// queue, moves the sheep backwards.
        /// </summary>
        void Update()
        {
            if (isPlayer1)
            {
                GetComponent<RectTransform>().anchoredPosition += new Vector2(0, 100) * speed * Time.deltaTime;
            }
            else
            {
                GetComponent<RectTransform>().anchoredPosition += new Vector2(0, -100) * speed * Time.deltaTime;
            }
        }

        /// <summary>
        /// Stats come from gameAsset.sheepDetail[_id], so _id must index that array. The strength
        /// label stays hidden until the sheep becomes a front sheep. Strength 80, 60, 30 or 1 picks
        /// a spawn sound, and any other value plays none.
        /// </summary>
        public void SetupSheep(int _id, bool _isPlayer1, int _lane)
        {
            id = _id;
            isPlayer1 = _isPlayer1;
            lane = _lane;
            SheepDetail sheep = Master.gameAsset.sheepDetail[id];
            strength = sheep.strength;
            dame = sheep.dame;
            state = STATESHEEP.FREE;
            if (isPlayer1)
            {
                aniSheep = Master.PlayAnimation(image, sheep.listGoUp, timeAniRun, true);
            }
            else
            {
                aniSheep = Master.PlayAnimation(image, sheep.listGoDown, timeAniRun, true);
            }
            strengthText[0].transform.parent.gameObject.SetActive(false);
            if (strength == 80)
            {
                Master.musicManager.PlaySound("sheep1");
            }
            else if (strength == 60)
            {
                Master.musicManager.PlaySound("sheep2");
            }
            else if (strength == 30)
            {
                Master.musicManager.PlaySound("dog");
            }
            else if (strength == 1)
            {
                Master.musicManager.PlaySound("mouse");
            }
        }

        void OnCollisionEnter2D(Collision2D collision)
        {
            var otherSheep = collision.gameObject.GetComponent<SheepControl>();
            if (otherSheep == null)
            {
                return;
            }
            if (state == STATESHEEP.FREE)
            {
                // An ally ahead: this sheep links itself behind it and takes its leadHero. This
                // relies on that ally already having a leadHero engaged with an enemy. Both
                // leaders' lists are refreshed so that each front sheep sees the longer queue.
                if (otherSheep.isPlayer1 == isPlayer1)
                {
                    state = STATESHEEP.NOTFIRST;
                    otherSheep.behindHero = this;
                    leadHero = otherSheep.leadHero;
                    leadHero.listHeroAlly = leadHero.ListSheepInArray();
                    leadHero.leadEnemy.listSheepEnemy = leadHero.ListSheepInArray();
                    var _listHeroAlly = leadHero.ListSheepInArray();
                    UpdateSpeedOfList(ref _listHeroAlly, ref leadHero.listSheepEnemy);
                    PlayAniEffect();
                }
                else if (otherSheep.isPlayer1 != isPlayer1)
                {
                    // Each of the two colliding front sheep runs this branch for itself. The label
                    // is shown and the impact effect played only on the player 1 side, so they
                    // appear once per meeting.
                    state = STATESHEEP.FIRST;
                    if (isPlayer1)
                    {
                        strengthText[0].transform.parent.gameObject.SetActive(true);
                    }
                    leadHero = this;
                    leadEnemy = otherSheep;
                    listHeroAlly = ListSheepInArray();
                    listSheepEnemy = otherSheep.ListSheepInArray();
                    var _listHeroAlly = ListSheepInArray();
                    UpdateSpeedOfList(ref _listHeroAlly, ref listSheepEnemy);
                    if (isPlayer1)
                    {
                        PlayAniEffect();
                    }
                }
            }
        }

        /// <summary>
        /// Walks the behindHero chain recursively, starting with this sheep. For example, if A is
        /// followed by B and B by C, the list is [A, B, C].
        /// </summary>
        public List<SheepControl> ListSheepInArray()
        {
            List<SheepControl> list = new List<SheepControl>();
            if (behindHero == null)
            {
                list.Add(this);
            }
            else
            {
                list.Add(this);
                list.AddRange(behindHero.ListSheepInArray());
            }
            return list;

        }

        /// <summary>
        /// Sums the strength of each list. For example, listA with 80 and 30 gives 110, and listB
        /// with 60 gives 60. listA then gets +lowSpeed and advances, while listB gets -lowSpeed and
        /// retreats. Equal totals stop both. Both lists use this sheep's lowSpeed. The labels
        /// always sit on the player 1 front sheep, with index 0 showing player 1's total, so the
        /// values are swapped when this is called from the other side.
        /// </summary>
        public void UpdateSpeedOfList(ref List<SheepControl> listA, ref List<SheepControl> listB)
        {
            int strentA = 0;
            int strentB = 0;
            for (int i = 0; i < listA.Count; i++)
            {
                strentA += listA[i].strength;
            }
            for (int i = 0; i < listB.Count; i++)
            {
                strentB += listB[i].strength;
            }
            if (isPlayer1 && leadHero != null)
            {
                leadHero.strengthText[0].text = $"{strentA}";

                leadHero.strengthText[1].text = $"{strentB}";
            }
            else if (!isPlayer1 && leadHero != null && leadHero.leadEnemy != null)
            {
                leadHero.leadEnemy.strengthText[0].text = $"{strentB}";
                leadHero.leadEnemy.strengthText[1].text = $"{strentA}";
            }

            if (strentA == strentB)
            {
                SetSpeedOfList(ref listA, 0);
                SetSpeedOfList(ref listB, 0);
            }
            else if (strentA > strentB)
            {
                SetSpeedOfList(ref listA, lowSpeed);
                SetSpeedOfList(ref listB, -lowSpeed);
            }
            else
            {
                SetSpeedOfList(ref listA, -lowSpeed);
                SetSpeedOfList(ref listB, lowSpeed);
            }
        }

        void SetSpeedOfList(ref List<SheepControl> list, float speed)
        {
            for (int i = 0; i < list.Count; i++)
            {
                list[i].speed = speed;
            }

        }

        /// <summary>
        /// Stops any running impact animation, so a new hit restarts it. The impact point is
        /// mirrored for player 2, whose sheep faces the other way. onDone runs after the impact
        /// frames finish and the image is hidden.
        /// </summary>
        public void PlayAniEffect(bool isUpPos = true, Action onDone = null)
        {
            Master.musicManager.PlaySound("headbutt");
            Master.StopAnimation(aniEffectCorou);
            if (isPlayer1)
            {
                aniImpactImage.transform.position = isUpPos ? posAni[0].position : posAni[1].position;
            }
            else
            {
                aniImpactImage.transform.position = isUpPos ? posAni[1].position : posAni[0].position;
            }
            aniImpactImage.gameObject.SetActive(true);
            aniEffectCorou = Master.PlayAnimation(aniImpactImage, Master.gameAsset.impactSprite, timeAniEffect, false, () =>
            {
                aniImpactImage.gameObject.SetActive(false);
                onDone?.Invoke();
            });
        }

        /// <summary>
        /// Stops this sheep's animations. The last sheep of a queue also stops the collision effect
        /// on its lane in healthControl. The index used is the opposite side's, so a player 1 sheep
        /// uses index 1.
        /// </summary>
        void OnDisable()
        {
            Master.StopAnimation(aniSheep);
            Master.StopAnimation(aniEffectCorou);
            if (behindHero == null)
            {
                int player = isPlayer1 ? 1 : 0;
                SceneControl.sceneView.healthControl[player].StopEffectColliSheep(lane);
            }
        }
    }
}
