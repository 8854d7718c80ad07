/*
 * Keeps one player's game record and friend list in a Firebase Realtime Database and mirrors parts
 * of it in memory. ConnectFireBase checks Firebase dependencies, sets the root reference, loads
 * the random-name pool and reads the General node for game mode and ad ids. SetupDataUser then
 * attaches listeners on the player's totalGame and listIdFriend nodes and creates or loads the
 * player's UsersData record. Reads and writes are asynchronous and report back through callbacks,
 * and several of them return at once for guest logins. The shared state is reference,
 * friendReference and userData, so ConnectFireBase has to finish before any method that uses
 * reference runs.
 */
using Firebase;
using Firebase.Database;
using Firebase.Unity.Editor;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Firebase
{
/// <summary>
/// Per-player record written whole as JSON by JsonUtility, so its public field names become the
/// keys under the player's UsersData node. The parameterless constructor leaves listIdFriend null;
/// the two-argument one starts it empty.
/// </summary>
[Serializable]
public class UserData
{
    /// <summary>
    /// Wins counted toward the win rate; ChangeGameNumber only raises it while below 20 and only
    /// lowers it while above 0.
    /// </summary>
    public int gameWinIn20;
    public int totalGame;
    public List<string> listIdFriend;
    /// <summary>
    /// Region number taken from Master.lobbyNetwork.NumbRegion; SynceRegion writes it for this
    /// player and copies it for friends.
    /// </summary>
    public int numbCurrentServer;

    public UserData() { }
    public UserData(int gameWinIn20, int totalGame)
    {
        this.gameWinIn20 = gameWinIn20;
        this.totalGame = totalGame;
        listIdFriend = new List<string>();
    }
}
public class DatabaseManager : MonoBehaviour
{
    public List<FriendData> listFriend = new List<FriendData>();
    /// <summary>
    /// Raised with the friend id, which is the child key, when Firebase reports a child added under
    /// this player's listIdFriend.
    /// </summary>
    public Action<string> onAddFriend;
    /// <summary>
    /// Raised with the friend id when Firebase reports a child removed under this player's
    /// listIdFriend.
    /// </summary>
    public Action<string> onRemoveFriend;
    /// <summary>
    /// Set true once the General read has answered, even when it failed and gave no values.
    /// </summary>
    public bool isDatabaseReadly = false;
    public GAMEMODE gameMode;
    private DependencyStatus dependencyStatus = DependencyStatus.UnavailableOther;
    public UserData userData;
    public Ads adsInfor;
    public DatabaseReference reference;
    private DatabaseReference friendReference;
    /// <summary>
    /// Handlers attached by SetupDataUser, kept so RemoveEventFirebase can detach them; the lists
    /// are never cleared, so each setup adds one more entry.
    /// </summary>
    private List<EventHandler<ValueChangedEventArgs>> listEventNumberGameChange = new List<EventHandler<ValueChangedEventArgs>>();
    private List<EventHandler<ChildChangedEventArgs>> listEventRemoveFriend = new List<EventHandler<ChildChangedEventArgs>>();
    private List<EventHandler<ChildChangedEventArgs>> listEventAddFriend = new List<EventHandler<ChildChangedEventArgs>>();
    /// <summary>
    /// Filled from the keys of RandomName; RemoveFriendOnListRandom later drops friends and the
    /// player, so it can end shorter than listNameRandom.
    /// </summary>
    public List<string> listIDRandom ;
    public List<string> listNameRandom;
    public string iDRandom;
    public string nameRandom;
    /// <summary>
    /// Percent rounded to one decimal. From 20 games on, the divisor is fixed at 20, e.g. 13 wins
    /// gives 65; below 20 games it is wins over games, e.g. 3 of 7 gives 42.9, and 0 games gives 0.
    /// </summary>
    public float WinRate { get {
            if (userData.totalGame >= 20)
            {
                return (float)(Math.Round((userData.gameWinIn20 / 20.0f) * 100.0f, 1));
            }
            else
            {
                if (userData.totalGame == 0) return 0;
                else return (float)(Math.Round(((float)userData.gameWinIn20 / userData.totalGame) * 100.0f, 1));
            }
        } }

    public void RandomUser()
    {
        // With ints, Random.Range excludes the upper bound, so any index of the list can be drawn.
        // The id and the name use separate draws, so the pair need not come from one RandomName
        // entry.
        iDRandom = listIDRandom[UnityEngine.Random.Range(0, listIDRandom.Count)];
        nameRandom = listNameRandom[UnityEngine.Random.Range(0, listNameRandom.Count)];
    }
    private void Awake()
    {
        // Keeps a single instance in Master.databaseManager; any later copy destroys its own
        // GameObject.
        if (Master.databaseManager != null) Destroy(gameObject);
        else
        {
            Master.databaseManager = this;
        }
    }
    public void ConnectFireBase(System.Action onDone = null)
    {
        // Everything below runs in the continuation after the dependency check, and onDone is
        // reached only when dependencies are available.
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
        {
            dependencyStatus = task.Result;
            if (dependencyStatus == DependencyStatus.Available)
            {
                // Runs before PullGeneral because it sets reference, which PullGeneral reads from.
                InitializeFirebase();
                PullGeneral(dictionany =>
                {
                    isDatabaseReadly = true;
                    // A failed read hands on no values: gameMode and the ad ids keep what they
                    // hold.
                    if (dictionany.Count == 0)
                    {
                        onDone?.Invoke();
                        return;
                    }

                    // A GameMode other than normal or noel leaves gameMode as it was.
                    if (dictionany["GameMode"] == "normal")
                    {
                        gameMode = GAMEMODE.NORMAL;
                    }
                    else if (dictionany["GameMode"] == "noel")
                    {
                        gameMode = GAMEMODE.NOEL;
                    }
                    // These keys are present here because PullGeneral adds all five whenever its
                    // read succeeds.
                    adsInfor.idBannerA = dictionany["IdBannerA"];
                    adsInfor.idInterstitialA = dictionany["IdInterstitialA"];
                    adsInfor.idBannerI = dictionany["IdBannerI"];
                    adsInfor.idInterstitialI = dictionany["IdInterstitialI"];
                    onDone?.Invoke();
                });
            }
            else
            {
                Debug.LogError(
                  "Could not resolve all Firebase dependencies: " + dependencyStatus);
            }
        });
    }
    /// <summary>
    /// The listeners and all writes use Master.fbManager.idUser; idUser only picks the record that
    /// AddOrGetDataUser checks for existence.
    /// </summary>
    public void SetupDataUser(string idUser = "", System.Action onDone = null)
    {
        // Detaches handlers from any earlier call first, so repeated setup does not stack
        // duplicate listeners. friendReference still points at the earlier user here.
        RemoveEventFirebase();
        friendReference = reference.Child("UsersData").Child(Master.fbManager.idUser).Child("listIdFriend");
        // Firebase calls a ValueChanged handler once with the current value when it is attached,
        // then on each change, so the counters are pulled right away and again after every game.
        reference.Child("UsersData").Child(Master.fbManager.idUser).Child("totalGame").ValueChanged += HandleNumberGameChanged;
        listEventNumberGameChange.Add(HandleNumberGameChanged);
        // ChildAdded also fires once for each friend already stored, so onAddFriend sees the
        // existing list at setup.
        friendReference.ChildAdded += OnAddFriend;
        listEventAddFriend.Add(OnAddFriend);
        friendReference.ChildRemoved += OnRemoveFriend;
        listEventRemoveFriend.Add(OnRemoveFriend);
        AddOrGetDataUser(idUser, onDone);
    }
    public void RemoveEventFirebase()
    {
        // Detaches at the totalGame path of the current Master.fbManager.idUser and from whatever
        // friendReference holds now.
        foreach (var item in listEventNumberGameChange)
        {
            reference.Child("UsersData").Child(Master.fbManager.idUser).Child("totalGame").ValueChanged -= item;
        }
        foreach (var item in listEventRemoveFriend)
        {
            friendReference.ChildRemoved -= item;
        }
        foreach (var item in listEventAddFriend)
        {
            friendReference.ChildAdded -= item;
        }
    }
    private void InitializeFirebase()
    {
        FirebaseApp app = FirebaseApp.DefaultInstance;

        // NOTE: You'll need to replace this url with your Firebase App's database
        // path in order for the database connection to work correctly in editor.
        app.SetEditorDatabaseUrl("https://match-stats-db.example");
        // The configured database URL, when present, replaces the placeholder set just above.
        if (app.Options.DatabaseUrl != null)
            app.SetEditorDatabaseUrl(app.Options.DatabaseUrl);

        reference = FirebaseDatabase.DefaultInstance.RootReference;
        // Needs reference, so it comes after RootReference is taken.
        RandomPlayerInDataBase();
    }
    /// <summary>
    /// Reads the General node and hands back GameMode plus the four ad ids under Ads, all as
    /// strings.
    /// </summary>
    public void PullGeneral(System.Action<Dictionary<string, string>> onDone)
    {
        Dictionary<string, string> dictionany = new Dictionary<string, string>();
        reference
            .Child("General")
            .GetValueAsync().ContinueWith(task =>
            {
                // On failure onDone gets the empty dictionary, so callers waiting on it continue.
                if (task.IsFaulted)
                {
                    print("pull game detail fail");
                    onDone?.Invoke(dictionany);
                }
                else if (task.IsCompleted)
                {
                    DataSnapshot snapshot = task.Result;
                    dictionany.Add("GameMode", snapshot.Child("GameMode").Value.ToString());
                    dictionany.Add("IdBannerA", snapshot.Child("Ads").Child("IdBannerA").Value.ToString());
                    dictionany.Add("IdInterstitialA", snapshot.Child("Ads").Child("IdInterstitialA").Value.ToString());
                    dictionany.Add("IdBannerI", snapshot.Child("Ads").Child("IdBannerI").Value.ToString());
                    dictionany.Add("IdInterstitialI", snapshot.Child("Ads").Child("IdInterstitialI").Value.ToString());
                    onDone?.Invoke(dictionany);
                }
            });
    }

    /// <summary>
    /// Looks for idUser among the children of a full UsersData read. A new player gets a zeroed
    /// record with the current region, written whole; an existing player has the region pushed and
    /// the two counters pulled, then friends and self dropped from the random pool. On a failed
    /// read onDone is not called.
    /// </summary>
    public void AddOrGetDataUser(string idUser, System.Action onDone = null)
    {
        reference
            .Child("UsersData")
            .GetValueAsync().ContinueWith(task =>
            {
                if (task.IsFaulted)
                {

                    print("false");
                }
                else if (task.IsCompleted)
                {
                    if (task.Result.Child(idUser).Value == null)
                    {
                        userData = new UserData(0, 0);
                        userData.numbCurrentServer = Master.lobbyNetwork.NumbRegion;
                        // For guests SynceUserDataBase returns without calling back, so onDone is
                        // not reached on either branch.
                        SynceUserDataBase(false, () =>
                        {
                            onDone?.Invoke();
                        });
                    }
                    else
                    {
                        SynceRegion(false);
                        SynceUserDataBase(true, () =>
                        {
                            RemoveFriendOnListRandom();
                            onDone?.Invoke();
                        });
                    }
                }
            });
    }
    /// <summary>
    /// isPullData false overwrites the whole user node with userData as JSON; true reads only
    /// totalGame and gameWinIn20 back into userData and leaves its other fields as they are.
    /// onDoneSynce runs only on success.
    /// </summary>
    public void SynceUserDataBase(bool isPullData, System.Action onDoneSynce)
    {
        if (Master.general.loginMode == LOGINMODE.GUEST)
        {
            return;
        }
        if (isPullData == false)
        {
            string json = JsonUtility.ToJson(userData);
            reference.Child("UsersData").Child(Master.fbManager.idUser).SetRawJsonValueAsync(json).ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    print("create new user fail");
                }
                else if (task.IsCompleted)
                {
                    onDoneSynce?.Invoke();
                }
            });
        }
        else
        {
            reference
          .Child("UsersData")
          .GetValueAsync().ContinueWith(task =>
          {
              if (task.IsFaulted)
              {

                  print("false");
              }
              else if (task.IsCompleted)
              {
                  // Reads the whole UsersData node, then picks this player's child out of it.
                  DataSnapshot snapshot = task.Result.Child(Master.fbManager.idUser);
                  userData.totalGame = int.Parse(snapshot.Child("totalGame").Value.ToString());
                  userData.gameWinIn20 = int.Parse(snapshot.Child("gameWinIn20").Value.ToString());
                  onDoneSynce?.Invoke();
              }
          });
        }
    }
    /// <summary>
    /// isPull false writes the result of one game, worked out from the local counters; isPull true
    /// reloads both counters from the database.
    /// </summary>
    public void ChangeGameNumber(bool isPull, bool isWin = true)
    {
        if (Master.general.loginMode == LOGINMODE.GUEST)
        {
            return;
        }
        if (!isPull)
        {

            // A win raises gameWinIn20 up to 20; a loss lowers it only after more than 20 games
            // and while it is above 0. Example: with 20 wins and 25 games, a further win leaves 20
            // and a loss makes 19.
            if (isWin && userData.gameWinIn20 < 20)
            {
                reference.Child("UsersData").Child(Master.fbManager.idUser).Child("gameWinIn20").SetValueAsync(userData.gameWinIn20 + 1);

            }
            else if (!isWin && userData.gameWinIn20 > 0 && userData.totalGame > 20)
            {
                reference.Child("UsersData").Child(Master.fbManager.idUser).Child("gameWinIn20").SetValueAsync(userData.gameWinIn20 - 1);
            }
            // userData is not changed here; this totalGame write triggers HandleNumberGameChanged,
            // which pulls both counters back.
            reference.Child("UsersData").Child(Master.fbManager.idUser).Child("totalGame").SetValueAsync(userData.totalGame + 1);
        }
        else
        {
            reference
                .Child("UsersData")
                .GetValueAsync().ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {

                        print("false");
                    }
                    else if (task.IsCompleted)
                    {
                        DataSnapshot snapshot = task.Result.Child(Master.fbManager.idUser);
                        userData.totalGame = int.Parse(snapshot.Child("totalGame").Value.ToString());
                        userData.gameWinIn20 = int.Parse(snapshot.Child("gameWinIn20").Value.ToString());
                    }
                });
        }
    }
    /// <summary>
    /// isPull true copies a friend's numbCurrentServer into the matching entry of
    /// Master.fbManager.listFriend; false writes this player's current region.
    /// </summary>
    public void SynceRegion(bool isPull, string idUser = "")
    {
        if (Master.general.loginMode == LOGINMODE.GUEST)
        {
            return;
        }
        if (isPull == true)
        {
            reference.Child("UsersData").Child(idUser)
                .GetValueAsync().ContinueWith(task =>
                    {
                        if (task.IsFaulted)
                        {
                            print("pull game detail fail");
                        }
                        else if (task.IsCompleted)
                        {
                            DataSnapshot snapshot = task.Result;
                            int index = Master.fbManager.listFriend.FindIndex(x => x.id == idUser);
                            Master.fbManager.listFriend[index].numbCurrentServer = int.Parse(snapshot.Child("numbCurrentServer").Value.ToString());
                        }

                    });
        }
        else
        {
            reference.Child("UsersData").Child(Master.fbManager.idUser).Child("numbCurrentServer").SetValueAsync(Master.lobbyNetwork.NumbRegion);
        }
    }
    /// <summary>
    /// Builds its own reference from the current Master.fbManager.idUser rather than using the
    /// friendReference field.
    /// </summary>
    public void SynceFriendList(bool isPullData, System.Action onDoneSynce = null)
    {
        var friendReference = reference.Child("UsersData").Child(Master.fbManager.idUser).Child("listIdFriend");
        if (isPullData == true)
        {
            friendReference.GetValueAsync().ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    print("synce user data fail");
                }
                else if (task.IsCompleted)
                {
                    DataSnapshot snapshot = task.Result;
                    // Rebuilt from the stored values only, so local ids that are not in the
                    // database are dropped.
                    userData.listIdFriend.Clear();
                    foreach (DataSnapshot item in snapshot.Children)
                    {
                        userData.listIdFriend.Add(item.Value.ToString());
                    }
                    onDoneSynce?.Invoke();
                }
            });
        }
        else
        {

            Dictionary<string, object> friendDictionary = new Dictionary<string, object>();
            // Keys are the ids, as AddFriendInDataBase stores them. UpdateChildrenAsync merges
            // them, so stored friends missing from the list are left in place.
            for (int j = 0; j < userData.listIdFriend.Count; j++)
            {
                friendDictionary[userData.listIdFriend[j]] = userData.listIdFriend[j];
            }
            friendReference.UpdateChildrenAsync(friendDictionary).ContinueWith(task => {
                if (task.IsFaulted)
                {
                    print("synce user data fail");
                }
                else if (task.IsCompleted)
                {
                    onDoneSynce?.Invoke();
                }
            });
        }
    }
    /// <summary>
    /// Hands back the given user's totalGame and gameWinIn20 as strings; onDone is not called if
    /// the read fails.
    /// </summary>
    public void PullGameDetail(string idUser, System.Action<Dictionary<string, string>> onDone)
    {
        Dictionary<string, string> userDataDictionary = new Dictionary<string, string>();
        reference.Child("UsersData").Child(idUser)
              .GetValueAsync().ContinueWith(task =>
                    {
                        if (task.IsFaulted)
                        {
                            print("pull game detail fail");
                        }
                        else if (task.IsCompleted)
                        {
                            DataSnapshot snapshot = task.Result;
                            userDataDictionary.Add("totalGame", snapshot.Child("totalGame").Value.ToString());
                            userDataDictionary.Add("gameWinIn20", snapshot.Child("gameWinIn20").Value.ToString());
                            onDone?.Invoke(userDataDictionary);
                        }

                    });
    }
    /// <summary>
    /// Reports true when a child with key id exists under UsersData; there is no callback on
    /// failure.
    /// </summary>
    public void CheckIdUserInFirebase(string id, System.Action<bool> OnCheckDone = null)
    {
        reference
                .Child("UsersData")
                .GetValueAsync().ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {

                        print("fail check ID");
                    }
                    else if (task.IsCompleted)
                    {
                        OnCheckDone?.Invoke(task.Result.Child(id).Value != null);
                    }
                });

    }
    /// <summary>
    /// Matches children on their stored value, then removes the child keyed by id, which relies on
    /// key and value being equal, as AddFriendInDataBase writes them. onRemoveDone runs once for
    /// each match and not at all when nothing matches.
    /// </summary>
    public void RemoveFriendInDataBase(string id, System.Action onRemoveDone = null)
    {
        if (Master.general.loginMode == LOGINMODE.GUEST)
        {
            return;
        }
        friendReference.GetValueAsync().ContinueWith(task =>
        {
            if (task.IsFaulted)
            {
                print("synce user data fail");
            }
            else if (task.IsCompleted)
            {
                foreach (DataSnapshot item in task.Result.Children)
                {
                    if (item.Value.ToString() == id)
                    {
                        friendReference.Child(id)
                            .RemoveValueAsync()
                            .ContinueWith(taskRemove =>
                            {
                                if (taskRemove.IsFaulted)
                                {
                                    print("remove data fail");
                                }
                                else if (taskRemove.IsCompleted)
                                {
                                    onRemoveDone?.Invoke();
                                }
                            });

                    }
                }
            }
        });
    }
    public void AddFriendInDataBase(string id, System.Action onAddDone = null)
    {
        // Key and value are both the id, so adding the same friend twice still leaves one entry.
        friendReference.Child(id).SetValueAsync(id).ContinueWith(task => {
            if (task.IsFaulted)
            {
                print("add friend fail");
            }
            else if (task.IsCompleted)
            {
                onAddDone?.Invoke();
            }
        });

    }
    public void RandomPlayerInDataBase()
    {
        // The lists are emptied at once and filled only when the read completes, so RandomUser
        // called in between sees them empty.
        listIDRandom.Clear();
        listNameRandom.Clear();
        reference
          .Child("RandomName")
          .GetValueAsync().ContinueWith(task =>
          {
              if (task.IsFaulted)
              {

                  print("fail get random name and id");
              }
              else if (task.IsCompleted)
              {
                  foreach (DataSnapshot item in task.Result.Children)
                  {
                      // Each RandomName child gives its key as an id and its value as a name.
                      listIDRandom.Add(item.Key);
                      listNameRandom.Add(item.Value.ToString());
                  }
                  RemoveFriendOnListRandom();
              }
          });
    }
    /// <summary>
    /// Only for Facebook logins: removes friend ids and the player's own id from the id pool, while
    /// the names stay.
    /// </summary>
    void RemoveFriendOnListRandom()
    {
        if (Master.general.loginMode == LOGINMODE.FACEBOOK)
        {
            for (int i = 0; i < userData.listIdFriend.Count; i++)
            {
                if (listIDRandom.Contains(userData.listIdFriend[i]))
                {
                    listIDRandom.Remove(userData.listIdFriend[i]);
                }
            }

            if (listIDRandom.Contains(Master.fbManager.idUser))
            {
                listIDRandom.Remove(Master.fbManager.idUser);
            }
        }
    }
    /// <summary>
    /// Passes back the keys of all UsersData children; guests and failed reads get no callback.
    /// </summary>
    public void ListUserInDatabase(System.Action<List<string>> onDone)
    {
        if (Master.general.loginMode == LOGINMODE.GUEST)
        {
            return;
        }
        List<string> listUser = new List<string>();
        reference
                .Child("UsersData")
                .GetValueAsync().ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {

                        print("fail check ID");
                    }
                    else if (task.IsCompleted)
                    {
                        foreach (var item in task.Result.Children)
                        {
                            listUser.Add(item.Key);
                        }
                        onDone?.Invoke(listUser);
                    }
                });

    }

    /// <summary>
    /// Ignores the changed value itself and re-reads both counters through ChangeGameNumber(true).
    /// </summary>
    private void HandleNumberGameChanged(object sender, ValueChangedEventArgs args)
    {
        if (args.DatabaseError != null)
        {
            Debug.LogError(args.DatabaseError.Message);
            return;
        }
        ChangeGameNumber(true);
    }
    void OnRemoveFriend(object sender, ChildChangedEventArgs args)
    {
        if (args.DatabaseError != null)
        {
            Debug.LogError(args.DatabaseError.Message);
            return;
        }
        // The snapshot key is the friend id, as AddFriendInDataBase stores it.
        print(args.Snapshot.Key);
        onRemoveFriend?.Invoke(args.Snapshot.Key);
    }
    void OnAddFriend(object sender, ChildChangedEventArgs args)
    {
        print("add");
        if (args.DatabaseError != null)
        {
            Debug.LogError(args.DatabaseError.Message);
            return;
        }
        print(args.Snapshot.Key);
        onAddFriend?.Invoke(args.Snapshot.Key);
    }
}
}
