/*
 * Sends the Photon RPCs that pass rematch requests, scene reloads and emoji between the two
 * clients in a match. The first instance registers as SceneControl.sceneViewNetwork, and any later
 * one destroys itself.
 */
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Gameplay
{
    public class SceneViewNetwork : Photon.PunBehaviour
    {
        /// <summary>
        /// Cleared after the first play-again request from the other side is shown. Any further
        /// requests are ignored for the life of this object.
        /// </summary>
        bool ableReques = true;

        [SerializeField]
        PhotonView _photonView;

        void Awake()
        {
            if(SceneControl.sceneViewNetwork == null)
            {
                SceneControl.sceneViewNetwork = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public void OnClickPlayAgainBtn()
        {
            _photonView.RPC(nameof(RPC_OnClickPlayAgainBtn), PhotonTargets.Others);
            SceneControl.menuGameplayManager.DisplayRequestPlayAgainPanel(false);
        }

        [PunRPC]
        void RPC_OnClickPlayAgainBtn()
        {
            if(!ableReques)
            {
                return;
            }
            SceneControl.menuGameplayManager.DisplayRequestPlayAgainPanel(true);
            ableReques = false;
        }

        public void LoadGame()
        {
            // Only the master client performs the reload, on behalf of whichever client called
            // this.
            _photonView.RPC(nameof(RPC_LoadGame), PhotonTargets.MasterClient);
        }

        [PunRPC]
        void RPC_LoadGame()
        {
            Master.loadSceneManager.LoadScene("Gameplay", true);
        }
        public void ShowEmojiForCompetitor()
        {
            // Nothing is sent in AI mode.
            if(Master.general.playMode == PLAYMODE.AI)
            {
                return;
            }
            _photonView.RPC(nameof(RPC_ShowEmoji), PhotonTargets.Others);
        }
        [PunRPC]
        void RPC_ShowEmoji()
        {
            SceneControl.sceneView.ShowEmoji(false);
        }
    }
}
