/*
 * One row in the room's player list: UpdatePlayerListing stores the player and shows its nickname,
 * and the kick button closes that player's connection.
 */
namespace PUNPackage
{
    using UnityEngine;
    using UnityEngine.UI;

    public class PlayerListing : Photon.PunBehaviour
    {
        public Button kickBtn;
        public Text namePlayer;
        public PhotonPlayer photonPlayer;

        void Start()
        {
            kickBtn.onClick.AddListener(OnClickKickPlayerBtn);
        }

        public void UpdatePlayerListing(PhotonPlayer player)
        {
            photonPlayer = player;
            namePlayer.text = player.NickName;
        }

        void OnClickKickPlayerBtn()
        {
            PhotonNetwork.CloseConnection(photonPlayer);
        }

    }
}
