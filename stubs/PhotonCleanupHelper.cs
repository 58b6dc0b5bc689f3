// Stand-in for the game's Photon clean-up component: the plug-in only adds it.
using UnityEngine;

namespace Peak;

public class PhotonCleanupHelper : MonoBehaviour { }
