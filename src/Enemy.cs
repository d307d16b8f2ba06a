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
        
        Vector3 target = new Vector3(path[0].x, 0, path[0].y);
        transform.LookAt(target);
        transform.Translate(Vector3.forward * Time.deltaTime * speed);
        if (Vector3.Distance(transform.position, target) < 0.1f)
        {
            currentnode = path[0];
            path.RemoveAt(0);
        }
    }

    public void DealDamage(float amount)
    {
        // A dead enemy stays until the end of the frame; a later hit in that frame must not pay again.
        if (health <= 0) return;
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
        // Destroy only takes effect at the end of the frame, so the enemies killed in this frame,
        // this one included, drop their tag at once: a length of 0 means none is left alive.
        gameObject.tag = "Untagged";
        GameObject[] e = GameObject.FindGameObjectsWithTag("Enemy");
        if (e.Length == 0 && ValberixGames.currentwave == 100)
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
