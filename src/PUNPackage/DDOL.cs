/*
 * Keeps the first instance alive across scene loads and, in Start, loads the scene named in
 * nameScene.
 */
using UnityEngine;

namespace PUNPackage
{
    public class DDOL : MonoBehaviour
    {
        public static DDOL Instance { get; private set; }
        public string nameScene;
        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(this.gameObject);
            }
            DontDestroyOnLoad(this.gameObject);
        }

        void Start()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(nameScene);
        }
    }
}
