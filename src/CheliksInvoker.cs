/*
 * Enables a chelik's CheliksAI and Animator when its collider enters this object's trigger.
 */
using UnityEngine;

public class CheliksInvoker : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.TryGetComponent<CheliksAI>(out var cheliks))
        {
            cheliks.enabled = true;
            cheliks.GetComponent<Animator>().enabled = true;
        }
    }
}
