using UnityEngine;

/// <summary>
/// One cell of the board at (x, y). canwalk stays true until a wall, an obstacle or a tower blocks it,
/// and placedobject is the obstacle or tower that stands on it.
/// </summary>
public class Node
{
    public int x, y;
    public bool canwalk = true;
    public GameObject placedobject;

    public Node(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}
