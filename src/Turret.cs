using UnityEngine;

/// <summary>
/// A tower. It turns to the nearest enemy in range and fires a bullet at it every 1 / firerate
/// seconds. GameManager reads the upgrade and sale fields when the tower is selected.
/// </summary>
public class Turret : MonoBehaviour
{
    public GameObject upgradePrefab;
    public bool requiresdiamondtoupgrade;
    public int costtoupgrade, costtosell;

    public float range = 3;
    public float firerate = 1;
    // Laser towers fire GameManager's laser bullet, the others its gun bullet.
    public bool laser;

    private float reloadtime;

    void Update()
    {
        reloadtime -= Time.deltaTime;

        GameObject target = null;
        float nearest = range;
        GameObject[] e = GameObject.FindGameObjectsWithTag("Enemy");
        for (int i = 0; i < e.Length; i++)
        {
            float d = Vector3.Distance(transform.position, e[i].transform.position);
            if (d <= nearest)
            {
                nearest = d;
                target = e[i];
            }
        }
        if (target == null) return;

        transform.LookAt(target.transform.position);
        if (reloadtime <= 0)
        {
            reloadtime = 1 / firerate;
            GameManager gm = GameObject.Find("GameManager").GetComponent<GameManager>();
            GameObject b = Instantiate(laser ? gm.laserbulletPrefab : gm.gunbulletPrefab, transform.position, transform.rotation);
            b.GetComponent<Bullet>().target = target.transform;
        }
    }
}
