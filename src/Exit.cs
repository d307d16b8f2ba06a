/*
 * Handles an enemy that reaches the exit trigger. It takes one life, and at zero lives it calls
 * GameOver before destroying the enemy.
 */
using UnityEngine;

public class Exit : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Enemy"))
        {
            ValberixGames.lives--;
            if (ValberixGames.lives <= 0)
            {
                ValberixGames.lives = 0;
                GameObject.Find("GameManager").GetComponent<GameManager>().GameOver();
            }
            Destroy(other.gameObject);
        }
    }
}
