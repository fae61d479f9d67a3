/*
 * When a CheliksAI collider enters, calls Rocket.AddChelik and destroys that collider's
 * GameObject.
 */
using UnityEngine;

public class AddChelikTrigger : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.TryGetComponent<CheliksAI>(out CheliksAI chelik))
        {
            Rocket.AddChelik();
            Destroy(collision.gameObject);
        }
    }
}
