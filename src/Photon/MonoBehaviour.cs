/*
 * Base behaviour that finds its PhotonView on the first read of photonView and caches it; a null
 * result is looked up again on the next read.
 */
namespace Photon
{
    using UnityEngine;

    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView
        {
            get
            {
                if (pvCache == null)
                {
                    pvCache = PhotonView.Get(this);
                }

                return pvCache;
            }
        }

        private PhotonView pvCache;
    }
}
