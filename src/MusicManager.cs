/*
 * Keeps named sound and music entries and tracks which ones are currently playing. PlaySound and
 * PlayMusic find an entry by name, optionally stop every tracked entry, and play it. Each returns
 * a coroutine that waits one clip length in scaled time, untracks non-looping entries, and then
 * calls onDone. The stop and pause methods act only on tracked entries. The able flags block new
 * playback but leave running clips alone.
 */
using System.Collections.Generic;
using UnityEngine;

public class MusicManager : MonoBehaviour
{
  public List<Audio> soundList = new List<Audio>();
  public List<Audio> musicList = new List<Audio>();

  public List<Audio> listCurrentSound = new List<Audio>();
  public List<Audio> listCurrentMusic = new List<Audio>();
  [HideInInspector]
  public GameObject musicAudio;
  [HideInInspector]
  public GameObject soundAudio;

  public bool ableMusicAudio = true;
  public bool ableSoundAudio = true;

  void Awake()
  {
    // Only the first instance registers; a later duplicate is destroyed.
    if(Master.musicManager == null)
    {
      Master.musicManager = this;
    }
    else
    {
      Destroy(gameObject);
    }
    AssignObject();
  }

  public void AssignObject()
  {
    musicAudio = Master.GetChildByName(gameObject, "Background music");
    soundAudio = Master.GetChildByName(gameObject, "Sound");    
  }

  public Coroutine PlaySound(string name, bool loop = false, bool stopOther = false, System.Action onDone = null)
  {
    // When sound is disabled or the name is unknown, this returns null and onDone is never called.
    if (!ableSoundAudio) return null;
    var sound = soundList.Find(item => item.name == name);
    if(sound == null)
    {
      Debug.Log("cannot find ui audio " + name);
      return null;
    }
    // Stopping happens before adding, so the new entry stays tracked.
    if(stopOther) StopCurrentSound();
    // Replaying an entry that is already tracked does not add a duplicate.
    if(!listCurrentSound.Contains(sound)) listCurrentSound.Add(sound);
    sound.source.loop = loop;
    sound.source.Play();
    // Looping entries stay tracked until stopped, but onDone still fires after the first clip
    // length.
    return StartCoroutine(Master.WaitAndDoIE(sound.source.clip.length, () =>
    {
      if (!loop && listCurrentSound.Contains(sound)) listCurrentSound.Remove(sound);
      onDone?.Invoke();
    }));
  }

  public Coroutine PlayMusic(string name, bool loop = false, bool stopOther = false, System.Action onDone = null)
  {
    if (!ableMusicAudio) return null;
    var sound = musicList.Find(item => item.name == name);
    if(sound == null)
    {
      Debug.Log("cannot find ui audio " + name);
      return null;
    }
    if(stopOther) StopCurrentMusic();
    if(!listCurrentMusic.Contains(sound)) listCurrentMusic.Add(sound);
    sound.source.loop = loop;
    sound.source.Play();
    return StartCoroutine(Master.WaitAndDoIE(sound.source.clip.length, () =>
    {
      if (!loop && listCurrentMusic.Contains(sound)) listCurrentMusic.Remove(sound);
      onDone?.Invoke();
    }));
  }

  public void StopCurrentSound()
  {
    // Walking backward lets entries be removed without skipping any. Every tracked entry is
    // removed, whether it is playing or not.
    for (int i = listCurrentSound.Count - 1; i >= 0; i--)
    {
      if (listCurrentSound[i].source.isPlaying)
      {
        listCurrentSound[i].source.Stop();
      }
      listCurrentSound.Remove(listCurrentSound[i]);
    } 
  }

  public void StopCurrentMusic()
  {
    for (int i = listCurrentMusic.Count - 1; i >= 0; i--)
    {
      if (listCurrentMusic[i].source.isPlaying)
      {
        listCurrentMusic[i].source.Stop();
      }
      listCurrentMusic.Remove(listCurrentMusic[i]);
    } 
  }

  public void PauseCurrentMusic(bool pause)
  {
    if(pause)
    {
      // Pausing touches only entries that are playing, while unpausing applies to every tracked
      // entry.
      for (int i = 0; i < listCurrentMusic.Count; i++)
      {
        if (listCurrentMusic[i].source.isPlaying)
        {
          listCurrentMusic[i].source.Pause();
        }
      } 
    }
    else
    {
      for (int i = 0; i < listCurrentMusic.Count; i++)
      {
          listCurrentMusic[i].source.UnPause();
      } 
    }
  }

  public void PlaySoundBtn()
  {
    PlaySound("btn_touch");
  }

  public void PlayGameplayMusic()
  {
    // Range(0,3) gives 0–2, so one of music1 to music3 plays looping and replaces the current
    // music.
    var rd = UnityEngine.Random.Range(0, 3) + 1;
    var name = "music" + rd;
    PlayMusic(name, true, true);
  }

  public void PlayEmojiSound()
  {
    // Picks one of hihi1 to hihi4.
    var rd = UnityEngine.Random.Range(0, 4) + 1;
    var name = "hihi" + rd;
    PlaySound(name);
  }
}
