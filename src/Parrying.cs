/*
 * When a Sword-tagged object hits this collider while the swordHolder's PlayerControl is
 * mid-attack, it replays the parry particles and sound. It then stamps that PlayerControl as
 * parried at the current time.
 */
using UnityEngine;

public class Parrying : MonoBehaviour
{
    [SerializeField]
    private GameObject parryParticles;
    
    [SerializeField]
    private GameObject swordHolder;

    private AudioSource parrySource;
    
    private void Start() {
        parrySource = GetComponent<AudioSource>();
    }

    private void OnCollisionEnter(Collision collision) {
        if (collision.gameObject.tag == "Sword" && swordHolder.GetComponent<PlayerControl>().attacking == true) {
            // Switching off before on lets the effect start again even while a previous one is
            // still active.
            parryParticles.SetActive(false);
            parryParticles.SetActive(true);
            parrySource.enabled = false;
            parrySource.enabled = true;
            swordHolder.GetComponent<PlayerControl>().ifParried = true;
            swordHolder.GetComponent<PlayerControl>().parriedTime = Time.time;
        }
    }
}
