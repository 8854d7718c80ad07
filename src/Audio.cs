/*
 * Pairs a lookup name with the AudioSource that MusicManager plays.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using System;

[Serializable]
public class Audio
{
  public string name;
  public AudioSource source;
}
