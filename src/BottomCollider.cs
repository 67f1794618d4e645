/*
 * Looks up the Player object's PlayerControl once on start and keeps it.
 */
using UnityEngine;

public class BottomCollider : MonoBehaviour
{
    private PlayerControl playerControl;

    private void Start() {
        playerControl = GameObject.Find("Player").GetComponent<PlayerControl>();
    }
}
