/*
 * Test harness for a Firebase Realtime Database: Start checks Firebase dependencies and, when they
 * are available, sets the editor database URL, while Update maps key presses to test calls. Space
 * writes a User record under users/_name, S files a leaderboard entry under both scores and
 * user-scores, and G reads users/_name back and logs its age and level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Firebase;
using Firebase.Database;
using Firebase.Unity.Editor;
namespace Firebase
{
    public class UIHandler : MonoBehaviour
    {
        [Header("adds core")]
        public int level;
        [Header("write new score")]
        public string userID;
        public int score;
        public string age = "";
        public string _name = "";
        private DependencyStatus dependencyStatus = DependencyStatus.UnavailableOther;

        /// <summary>
        /// Protected and virtual, so a subclass can replace the startup and the initialization it
        /// leads to.
        /// </summary>
        protected virtual void Start()
        {
            FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => {
                dependencyStatus = task.Result;
                if (dependencyStatus == DependencyStatus.Available)
                {
                    InitializeFirebase();
                }
                else
                {
                    Debug.LogError(
                        "Could not resolve all Firebase dependencies: " + dependencyStatus);
                }
            });
        }
        /// <summary>
        /// Checks the keys every frame; each press starts one asynchronous database call whose
        /// result is not awaited.
        /// </summary>
        void Update()
        {
            //Temporary UI handling by Pressing Space to Add Score
            if (Input.GetKeyDown(KeyCode.Space))
            {
                AddScore();
            }

            //TEsting the new Score Methods by pressing s
            if (Input.GetKeyDown(KeyCode.S))
            {
                WriteNewScore(userID, score);
            }

            //Test the take data 
            if (Input.GetKeyDown(KeyCode.G))
            {
                TakeData();
            }
        }
        /// <summary>
        /// Only sets the editor database URL; the configured URL, when present, overrides the
        /// placeholder.
        /// </summary>
        protected virtual void InitializeFirebase()
        {
            FirebaseApp app = FirebaseApp.DefaultInstance;

            // NOTE: You'll need to replace this url with your Firebase App's database
            // path in order for the database connection to work correctly in editor.
            app.SetEditorDatabaseUrl("https://score-test-db.example/");
            if (app.Options.DatabaseUrl != null)
                app.SetEditorDatabaseUrl(app.Options.DatabaseUrl);
        }
        /// <summary>
        /// Attaches a handler to users that logs on each value change, and nothing here detaches
        /// it.
        /// </summary>
        protected void StartListener()
        {

            FirebaseDatabase.DefaultInstance
                .GetReference("users")
                .ValueChanged += (object sender2, ValueChangedEventArgs e2) => {

                    print("change");

                };
        }
        public void AddScore()
        {
            DatabaseReference reference = FirebaseDatabase.DefaultInstance.RootReference;
            // Serializes a new User built from level and age with JsonUtility.
            string json = JsonUtility.ToJson(new User(level, age));
            // Overwrites the whole node under "users"/_name. An empty _name would make Child target
            // "users" itself and replace every user, so nothing is written then.
            if (string.IsNullOrEmpty(_name)) return;
            reference.Child("users").Child(_name).SetRawJsonValueAsync(json);
        }

        public void TakeData()
        {
            FirebaseDatabase.DefaultInstance
                .RootReference
                .Child("users")
                .Child(_name)
                .GetValueAsync().ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {

                        print("false");
                    }
                    else if (task.IsCompleted)
                    {
                        DataSnapshot snapshot = task.Result;
                        // Both values are joined by string concatenation, so a missing child
                        // prints as empty text.
                        print("age: " + snapshot.Child("age").Value + "\nlevel: " + snapshot.Child("level").Value);
                        
                    }
                });
        }

        public void WriteNewScore(string userId, int score)
        {
            DatabaseReference reference = FirebaseDatabase.DefaultInstance.RootReference;
            // Create new entry at /user-scores/$userid/$scoreid and at
            // /scores/$scoreid simultaneously
            var key = reference.Child("scores").Push().Key;
            LeaderBoardEntry entry = new LeaderBoardEntry(userId, score);
            Dictionary<string, System.Object> entryValues = entry.ToDictionary();

            Dictionary<string, System.Object> childUpdates = new Dictionary<string, System.Object>();
            childUpdates["/scores/" + key] = entryValues;
            childUpdates["/user-scores/" + userId + "/" + key] = entryValues;

            // Both paths go in one multi-path update, so Firebase writes them together or not at
            // all.
            reference.UpdateChildrenAsync(childUpdates);
        }
    }
}
