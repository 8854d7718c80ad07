/*
 * Logs the player in through the Facebook SDK and fills shared profile state from Graph API
 * requests. Awake registers the instance in Master.fbManager and initialises the SDK.
 * FacebookLogin then starts three independent requests that write idUser and userName, avatar and
 * listFriend. Friend entries join their lists before their own name and picture requests return,
 * so those fields fill in later. PullUserProfile hands one user's name and picture straight to
 * callbacks instead of storing them.
 */
using System.Collections.Generic;
using Facebook.MiniJSON;
using Facebook.Unity;
using UnityEngine;

public class FBManager : MonoBehaviour
{
    public string userName;
    public string idUser;
    public Sprite avatar;
    private void Awake()
    {
        // The first instance becomes the shared Master.fbManager; a later copy destroys its own
        // GameObject.
        if (Master.fbManager == null)
        {
            Master.fbManager = this;
        }
        else
        {
            Destroy(gameObject);
        }

        if (!FB.IsInitialized)
        {
            // The second callback reports whether the game is visible while the SDK shows its own
            // UI; a timeScale of 0 halts time-scaled updates until it reports true again.
            FB.Init(() =>
            {
                if (FB.IsInitialized)
                {

                    FB.ActivateApp();
                }
                else
                {
                    print("cannot Initialize");
                }
            }, isGameShown =>
            {
                if (!isGameShown)
                {
                    Time.timeScale = 0;
                    print("game is pause");
                }
                else
                {
                    Time.timeScale = 1;
                    print("game is normal");
                }
            });
        }
        else
        {
            // When the SDK is already initialised, only the app activation is sent again.
            FB.ActivateApp();
        }
    }
    /// <summary>
    /// The three callbacks fire independently as each Graph request completes, so their order is
    /// not fixed. None of them fires if the login result carries an error or no session (the
    /// dialog was cancelled).
    /// </summary>
    public void FacebookLogin(System.Action onDoneGetName, System.Action onDoneGetAvatar, System.Action onDoneGetFriend)
    {
        // These are the read permissions requested in the login dialog; user_friends is what the
        // /me/friends request below relies on.
        var permissions = new List<string>();
        permissions.Add("public_profile");
        permissions.Add("email");
        permissions.Add("user_friends");

        FB.LogInWithReadPermissions(permissions, result =>
        {
            if (result.Error != null)
            {
                print(result.Error);
                return;
            }
            else
            {
                if (FB.IsLoggedIn)
                {
                    print("fb is logged in");

                }
                else
                {
                    print("fb isn't logged in");
                    return;
                }
            }

            // The login mode is set only after a successful login, before any profile data has
            // arrived.
            Master.general.loginMode = LOGINMODE.FACEBOOK;
            GetEmailAndName(onDoneGetName);
            GetAvatar(onDoneGetAvatar);
            GetFriendsFb(onDoneGetFriend);
        });
    }

    private void GetEmailAndName(System.Action onDone)
    {
        FB.API("me?fields=id,name", HttpMethod.GET, result =>
        {
            if (result.Error == null)
            {
                // Concatenating with "" turns the boxed JSON value into a string.
                idUser = result.ResultDictionary["id"] + "";

                userName = result.ResultDictionary["name"] + "";
                onDone?.Invoke();
            }
            else
            {
                print(result.Error);
            }
        });
    }
    private void GetAvatar(System.Action onDone = null)
    {
        FB.API("/me/picture?type=square&height=128&width=128", HttpMethod.GET, result =>
        {
            if (result.Error == null)
            {
                // The rect matches the 128×128 size asked for in the query, and a zero pivot puts
                // the sprite's origin at its bottom-left corner.
                avatar = Sprite.Create(result.Texture, new Rect(0, 0, 128, 128), Vector2.zero);
                onDone?.Invoke();

            }
            else
            {
                print(result.Error);
            }
        });
    }

    private void GetFriendsFb(System.Action onDone = null)
    {
        FB.API("/me/friends/", HttpMethod.GET, result =>
        {
            if (result.Error == null)
            {
                // The raw result is parsed here so that "data" can be read as a list of per-friend
                // dictionaries, each holding "name" and "id".
                var dict = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
                var friends = dict["data"] as List<object>;
                listFriend.Clear();
                for (int i = 0; i < friends.Count; i++)
                {
                    FriendData friend = new FriendData();

                    friend.name = (friends[i] as Dictionary<string, object>)["name"].ToString();
                    friend.id = (friends[i] as Dictionary<string, object>)["id"].ToString();

                    // The lambda captures this friend object, so the picture lands on the entry
                    // already in listFriend, possibly after onDone has run.
                    FB.API("/" + friend.id + "/picture?type=square&height=128&width=128", HttpMethod.GET, result1 =>
                    {
                        if (result1.Error == null)
                        {
                            friend.avatar = Sprite.Create(result1.Texture, new Rect(0, 0, 128, 128), Vector2.zero);
                        }
                        else
                        {
                            print(result1.Error);
                        }
                    });

                    Master.databaseManager.SynceRegion(true, friend.id);

                    // Every change to this friend's numbCurrentServer value in the database is
                    // parsed as an int and written onto the entry.
                    Master.databaseManager.reference.Child("UsersData").Child(friend.id).Child("numbCurrentServer").ValueChanged += (sender, args) =>
                    {
                        friend.numbCurrentServer = int.Parse(args.Snapshot.Value.ToString());
                    };

                    // The list was cleared above, so each call leaves one entry per friend.
                    listFriend.Add(friend);
                }
                // This runs once the list is built, whether or not the per-friend pictures and
                // server values have arrived yet.
                onDone?.Invoke();
            }
            else
            {
                print(result.Error);
            }
        });
    }

    public List<FriendData> listFriend = new List<FriendData>();

    public void PullFriendData()
    {
        // The database manager's friend list is rebuilt from the stored friend ids. Each entry
        // starts with only its id, and its name and avatar are filled in later by two separate
        // requests.
        Master.databaseManager.listFriend.Clear();
        var list = Master.databaseManager.userData.listIdFriend;
        for (int i = 0; i < list.Count; i++)
        {
            FriendData friend = new FriendData();
            friend.id = list[i];
            FB.API(friend.id + "?fields=name", HttpMethod.GET, result =>
            {
                if (result.Error == null)
                {
                    friend.name = result.ResultDictionary["name"] + "";
                }
                else
                {
                    print(result.Error);
                }
            });



            FB.API("/" + friend.id + "/picture?type=square&height=128&width=128", HttpMethod.GET, result =>
            {
                if (result.Error == null)
                {
                    friend.avatar = Sprite.Create(result.Texture, new Rect(0, 0, 128, 128), Vector2.zero);
                }
                else
                {
                    print(result.Error);
                }
            });
            Master.databaseManager.listFriend.Add(friend);
        }
    }

    /// <summary>
    /// The name and the 128×128 sprite reach their callbacks in whichever order the two requests
    /// finish. A failed request only prints its error, so its callback never runs.
    /// </summary>
    public void PullUserProfile(string id, System.Action<string> onDoneName, System.Action<Sprite> onDoneAva)
    {
        FB.API(id + "?fields=name", HttpMethod.GET, result =>
        {
            if (result.Error == null)
            {
                onDoneName?.Invoke(result.ResultDictionary["name"].ToString());
            }
            else
            {
                print(result.Error);
            }
        });



        FB.API("/" + id + "/picture?type=square&height=128&width=128", HttpMethod.GET, result =>
        {
            if (result.Error == null)
            {
                onDoneAva?.Invoke(Sprite.Create(result.Texture, new Rect(0, 0, 128, 128), Vector2.zero));
            }
            else
            {
                print(result.Error);
            }
        });
    }
}

[System.Serializable]
public class FriendData
{
    public string name, id;
    public Sprite avatar;
    /// <summary>
    /// This stays 0 until the database listener set up in GetFriendsFb fires for this friend.
    /// </summary>
    public int numbCurrentServer;
}
