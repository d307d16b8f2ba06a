using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Walks its path list node by node. path[0] is always the next target, and GameManager replaces
/// the whole list whenever the board changes.
/// </summary>
public class Enemy : MonoBehaviour
{
    public float health;
    public float speed;
    public int money;
    public Node currentnode;

    [HideInInspector] public float waittime;

    public List<Node> path = new List<Node>();
    public List<Node> pathtemp = new List<Node>();

    void Start()
    {
        // Each level adds 2 health, so at level 3 a prefab with 10 health starts with 16.
        health += ValberixGames.currentlevel * 2;
    }

    void Update()
    {
        // waittime staggers spawns: the i-th enemy of a wave waits i seconds at the entrance
        // before moving.
        waittime -= Time.deltaTime;
        if (waittime > 0) return;

        if (path.Count == 0) return;
        
        Vector3 temp = new Vector3(path[0].x, 0, path[0].y);
        transform.LookAt(temp);
        transform.Translate(Vector3.forward * Time.deltaTime * speed);
        if (Vector3.Distance(transform.position, temp) < 0.1f)
        {
            currentnode = path[0];
            path.RemoveAt(0);
        }
    }

    public void DealDamage(float amount)
    {
        // Every hit adds extradamage * extradamagedelta on top of the bullet's own damage.
        health -= amount + ValberixGames.extradamage * ValberixGames.extradamagedelta;
        if (health <= 0)
        {
            Die();
        }
    }

    void Die()
    {
        ValberixGames.money += money;
        GameObject[] e = GameObject.FindGameObjectsWithTag("Enemy");
        // A length of 1 means this is the last enemy alive, because Destroy only takes effect at
        // the end of the frame.
        if (e.Length == 1 && ValberixGames.currentwave == 100)
        {
            GameObject.Find("GameManager").GetComponent<GameManager>().FinishLevel();
        }
        Destroy(gameObject);
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Bullet"))
        {
            DealDamage(other.GetComponent<Bullet>().damage);
            Destroy(other.gameObject);
        }
    }

    private void OnTriggerStay(Collider other)
    {
        // While a tower is being placed, hide the node highlight under an enemy so occupied cells
        // do not look free.
        if (other.CompareTag("Node") && ValberixGames.placingtower)
        {
            other.GetComponentInChildren<MeshRenderer>().enabled = false;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Node") && ValberixGames.placingtower)
        {
            other.GetComponentInChildren<MeshRenderer>().enabled = true;
        }
    }
}
