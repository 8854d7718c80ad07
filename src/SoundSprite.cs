/*
 * Inspector-editable pair of two-slot sprite arrays, one for sound and one for music.
 */
using UnityEngine;

[System.Serializable]
public class SoundSprite
{
    public Sprite[] sound = new Sprite[2];
    public Sprite[] music = new Sprite[2];
}
