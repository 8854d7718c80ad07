/*
 * On start, runs the shared internet check coroutine and shows the "check connection" child only
 * when the check reports no connection.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasLoadGame : MonoBehaviour
{
    void Start()
    {
        var isConnectImage = Master.GetChildByName(this.gameObject, "check connection");
        StartCoroutine(Master.Instance.CheckInternetConnection(isConnect => {
            if(isConnect) isConnectImage.SetActive(false);
            else isConnectImage.SetActive(true);
        }));
    }
}
