// Stand-in for the game's ZSyncTransform: the component that syncs an object's transform over
// the network. src only strips it from prefabs, so it carries nothing.
using UnityEngine;

public partial class ZSyncTransform : MonoBehaviour
{
}
