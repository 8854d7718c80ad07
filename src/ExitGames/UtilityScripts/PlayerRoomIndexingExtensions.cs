/*
 * Extension that gets a PhotonPlayer's room index from the scene's PlayerRoomIndexing instance, or
 * logs an error and returns -1 when there is none.
 */
namespace ExitGames.UtilityScripts
{
    using UnityEngine;

    public static class PlayerRoomIndexingExtensions
    {
        public static int GetRoomIndex(this PhotonPlayer player)
        {
            if (PlayerRoomIndexing.instance == null)
            {
                Debug.LogError("Missing PlayerRoomIndexing Component in Scene");
                return -1;
            }
            return PlayerRoomIndexing.instance.GetRoomIndex(player);
        }
    }
}
