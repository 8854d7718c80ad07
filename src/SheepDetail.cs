/*
 * Inspector-editable sheep record: id, idle sprite, three frame lists, and the strength and dame
 * values GameAsset looks up by id.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SheepDetail
{
    public int id;
    public Sprite idleSprite;
    public List<Sprite> listGoDown = new List<Sprite>();
    public List<Sprite> listGoUp = new List<Sprite>();
    public List<Sprite> listJump = new List<Sprite>();

    public int strength;
    public int dame;
}
