using UnityEngine;

/// <summary>
/// Flies to its target. The hit is Enemy.OnTriggerEnter, which deals damage and destroys the bullet.
/// A bullet whose target is gone is destroyed too.
/// </summary>
public class Bullet : MonoBehaviour
{
    public float damage;
    public float speed = 8;

    [HideInInspector] public Transform target;

    void Update()
    {
        if (target == null)
        {
            Destroy(gameObject);
            return;
        }
        transform.LookAt(target.position);
        transform.Translate(Vector3.forward * Time.deltaTime * speed);
    }
}
