/*
 * Builds a 20 by 12 board of nodes from a level layout and scatters random obstacles. It spawns a
 * wave once the board has had no enemies for five seconds, and turns clicks into tower placement
 * or tower selection. Both nodes arrays are indexed by world x and z, because each node object
 * sits at (i, 0, j). Placing a tower or obstacle first marks the node unwalkable.
 * CheckEnemiesPaths then runs A* for every enemy and from the start; the node is kept only if all
 * routes to the exit survive, and in that case the new paths are committed. Sell and upgrade
 * buttons act on selectednode, which CancelSelectTower clears.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Layers to skip in the click raycast; Update passes the inverted mask.
    /// </summary>
    public LayerMask lmignore;

    public GameObject node, exit;
    public GameObject t1_1, t1_2, t1_3, t2_1, t2_2, t2_3, t3_1, t3_2, t4_1, t4_2, t4_3;
    public GameObject[] enemiesPrefabs;
    public GameObject[] obsPrefabs;
    public GameObject storePrefab, diamondcanvasPrefab;

    public GameObject laserbulletPrefab, gunbulletPrefab;

    public AudioClip audioerror, audioupgrade, audiomenu;

    /// <summary>
    /// The object grid and the logical grid are parallel arrays; cell [x, z] of one matches cell
    /// [x, z] of the other.
    /// </summary>
    private GameObject[,] nodesGOs;
    private Node[,] nodes;

    /// <summary>
    /// Set from the layout's '&gt;' and 'E' cells. If a character appears more than once, the last
    /// one scanned wins.
    /// </summary>
    private Node startnode, endnode;

    private Level level;

    /// <summary>
    /// Counts seconds with no enemies on the board; it is reset when a wave starts.
    /// </summary>
    private float nextwavetime;
    private bool waveexecuting;

    private bool levelended;

    /// <summary>
    /// Null while no tower is selected. Update selects a new tower only when this is null.
    /// </summary>
    private Node selectednode;

    /// <summary>
    /// Stops NextWave from spawning; SaveMe clears it.
    /// </summary>
    private bool gameover;

    private void Start()
    {
        ValberixGames.InitLevel();

        // One-time bonus of 100 diamonds, saved at once so it is not granted again.
        if (ValberixGames.firsttime)
        {
            GameObject dc = Instantiate(diamondcanvasPrefab);
            ValberixGames.FindDeepChild(dc.transform, "DiamondsAmountText").GetComponent<Text>().text = "+100";
            ValberixGames.diamonds += 100;
            ValberixGames.firsttime = false;
            ValberixGames.Save();
        }

        nodesGOs = new GameObject[20, 12];
        nodes = new Node[20, 12];
        level = new Level(ValberixGames.currentlevel);

        // c walks the layout row by row with x changing fastest, so c = j * 20 + i; cell (3, 1)
        // reads layout[23].
        int c = 0;
        for (int j = 0; j < nodesGOs.GetLength(1); j++)
        {
            for (int i = 0; i < nodesGOs.GetLength(0); i++)
            {
                Vector3 temppos = new Vector3(i, 0, j);
                nodesGOs[i, j] = Instantiate(node, temppos, Quaternion.identity);
                nodesGOs[i, j].name = "Node " + i + "-" + j;
                nodes[i, j] = new Node(i, j);
                // Characters without a case, such as '.' and '*', leave the node as Node(i, j)
                // built it.
                switch (level.layout[c])
                {
                    case '#':
                        nodes[i, j].canwalk = false;
                        break;
                    case '>':
                        startnode = nodes[i, j];
                        break;
                    case 'E':
                        Instantiate(exit, temppos, Quaternion.identity);
                        endnode = nodes[i, j];
                        break;
                }
                c++;
            }
        }

        // Must run after the loop, because path checks need startnode and endnode.
        PlaceObstacles();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ToMainMenu();
        }

        if (levelended) return;

        // A wave counts as running while any object tagged Enemy exists.
        waveexecuting = true;
        if (GameObject.FindGameObjectsWithTag("Enemy").Length == 0)
        {
            waveexecuting = false;
        }

        if (!waveexecuting)
        {
            // Scaled time, so at triple speed the five-second gap passes three times faster, and
            // it stops while paused.
            nextwavetime += Time.deltaTime;
            if (nextwavetime >= 5)
            {
                nextwavetime = 0;
                waveexecuting = true;
                NextWave();
            }
        }

        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 20, ~lmignore))
            {
                GameObject go = hit.transform.gameObject;
                if (go.CompareTag("Node"))
                {
                    // Node objects sit at integer positions, so rounding the hit object's position
                    // gives its grid index.
                    Node n = nodes[(int) Mathf.Round(go.transform.position.x), (int) Mathf.Round(go.transform.position.z)];
                    if (ValberixGames.placingtower)
                    {
                        if (n.canwalk)
                        {
                            // Blocks the node tentatively so both checks see the tower in place;
                            // the block is undone if either check fails.
                            n.canwalk = false;
                            if (CheckEnemiesInside(n) || CheckEnemiesPaths(n))
                            {
                                n.canwalk = true;
                                AudioSource.PlayClipAtPoint(audioerror, Camera.main.transform.position);
                                ToNormal();
                            }
                            else
                            {
                                // Only tower ids 0, 3, 6 and 8 are priced; any other id keeps cost
                                // 0 and the t1_1 prefab.
                                GameObject towerprefab = t1_1;
                                int cost = 0;
                                switch (ValberixGames.towerid)
                                {
                                    case 0:
                                        cost = 5;
                                        towerprefab = t1_1;
                                        break;
                                    case 3:
                                        cost = 20;
                                        towerprefab = t2_1;
                                        break;
                                    case 6:
                                        cost = 50;
                                        towerprefab = t3_1;
                                        break;
                                    case 8:
                                        cost = 100;
                                        towerprefab = t4_1;
                                        break;
                                }
                                if (ValberixGames.money >= cost)
                                {
                                    ValberixGames.money -= cost;
                                    n.placedobject = Instantiate(towerprefab, new Vector3(n.x, 0, n.y), Quaternion.identity);
                                    AudioSource.PlayClipAtPoint(audioupgrade, Camera.main.transform.position);
                                }
                                else
                                {
                                    n.canwalk = true;
                                    AudioSource.PlayClipAtPoint(audioerror, Camera.main.transform.position);
                                }
                                // Placement mode ends after every click on a free node, whether
                                // the purchase went through or not.
                                ToNormal();
                            }
                        }
                        else
                        {
                            AudioSource.PlayClipAtPoint(audioerror, Camera.main.transform.position);
                            ToNormal();
                        }
                    }
                    else
                    {
                        // Only a turret can be selected, and only when nothing is selected
                        // already.
                        if (n.placedobject != null && n.placedobject.CompareTag("Turret") && selectednode == null)
                        {
                            selectednode = n;

                            // The upgrade button is enabled only when the turret has a next tier.
                            if (n.placedobject.GetComponent<Turret>().upgradePrefab != null)
                            {
                                GameObject.Find("UpgradeButton").GetComponent<Button>().interactable = true;
                            }
                            else
                            {
                                GameObject.Find("UpgradeButton").GetComponent<Button>().interactable = false;
                            }

                            if (n.placedobject.GetComponent<Turret>().requiresdiamondtoupgrade)
                            {
                                ValberixGames.FindInActiveObjectByName("DiamondUpgrade").SetActive(true);
                            }
                            else
                            {
                                ValberixGames.FindInActiveObjectByName("DiamondUpgrade").SetActive(false);
                            }
                            

                            // Moves the tower menu above the selected node; CancelSelectTower
                            // parks it far off the board.
                            GameObject.Find("TowerCanvas").transform.position = new Vector3(n.x, 0.7f, n.y);
                            GameObject.Find("UpgradeText").GetComponent<Text>().text = "-$" + n.placedobject.GetComponent<Turret>().costtoupgrade.ToString();
                            GameObject.Find("SellText").GetComponent<Text>().text = "+$" + n.placedobject.GetComponent<Turret>().costtosell.ToString();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Places 10 to 19 obstacles, since the integer Random.Range excludes its upper bound.
    /// Positions are drawn from the interior cells x 1..18 and y 1..10. An obstacle is kept only if
    /// the start can still reach the exit; otherwise its cell is freed and another draw is made.
    /// </summary>
    private void PlaceObstacles()
    {
        int numberofobs = 0;
        int max = Random.Range(10, 20);
        while (numberofobs < max)
        {
            int x = Random.Range(1, 19);
            int y = Random.Range(1, 11);
            Node n = nodes[x, y];
            // A cell that already holds an obstacle is drawn again, so each obstacle has a cell of its own.
            if (!n.canwalk) continue;
            n.canwalk = false;
            if (CheckEnemiesPaths(n))
            {
                n.canwalk = true;
            }
            else
            {
                n.placedobject = Instantiate(obsPrefabs[Random.Range(0, obsPrefabs.Length)], new Vector3(x, 0, y), Quaternion.identity);
                // Picks 0, 1 or 2 quarter turns for variety.
                int turns = Random.Range(0, 3);
                for (int i = 0; i < turns; i++)
                {
                    n.placedobject.transform.Rotate(0, 90, 0);
                }
                numberofobs++;
            }
        }
    }

    /// <summary>
    /// Entered from a tower button with the tower id. It shows the placement marker on every empty
    /// interior cell; border cells are skipped by the loop bounds. Enemy trigger callbacks then
    /// hide the markers under enemies while placingtower is set.
    /// </summary>
    public void ToPlaceTurret(int towerid)
    {
        AudioSource.PlayClipAtPoint(audiomenu, Camera.main.transform.position);
        ValberixGames.towerid = towerid;
        ValberixGames.placingtower = true;
        CancelSelectTower();
        // GameObject.Find only sees active objects, so the buttons are found here while still
        // visible. ToNormal has to use the inactive-object helper to show them again.
        GameObject.Find("TowerButtons").SetActive(false);
        for (int j = 1; j < nodesGOs.GetLength(0) - 1; j++)
        {
            for (int k = 1; k < nodesGOs.GetLength(1) - 1; k++)
            {
                if (nodes[j, k].placedobject == null)
                {
                    nodesGOs[j, k].GetComponentInChildren<MeshRenderer>().enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Leaves placement mode and hides every interior marker, occupied cells included.
    /// </summary>
    public void ToNormal()
    {
        ValberixGames.placingtower = false;
        ValberixGames.FindInActiveObjectByName("TowerButtons").SetActive(true);
        for (int j = 1; j < nodesGOs.GetLength(0) - 1; j++)
        {
            for (int k = 1; k < nodesGOs.GetLength(1) - 1; k++)
            {
                nodesGOs[j, k].GetComponentInChildren<MeshRenderer>().enabled = false;
            }
        }
    }

    public void CancelSelectTower()
    {
        GameObject.Find("TowerCanvas").transform.position = new Vector3(1000, 0.7f, 1000);
        selectednode = null;
    }

    /// <summary>
    /// Called by Exit when lives reach zero. It destroys the remaining enemies, so Update keeps
    /// ticking the wave timer, but NextWave returns early until SaveMe clears gameover.
    /// </summary>
    public void GameOver()
    {
        ValberixGames.ShowAd();

        gameover = true;
        ValberixGames.FindInActiveObjectByName("Running").SetActive(false);
        ValberixGames.FindInActiveObjectByName("GameOver").SetActive(true);
        GameObject[] e = GameObject.FindGameObjectsWithTag("Enemy");
        for (int i = 0; i < e.Length; i++)
        {
            Destroy(e[i]);
        }
    }

    /// <summary>
    /// Called from Enemy.Die when the last enemy dies during wave 100. Setting levelended stops all
    /// Update work except the Escape key. The level reward is 10 diamonds.
    /// </summary>
    public void FinishLevel()
    {
        levelended = true;
        ValberixGames.FindInActiveObjectByName("Running").SetActive(false);
        ValberixGames.FindInActiveObjectByName("LevelEnd").SetActive(true);
        if (ValberixGames.currentlevel > ValberixGames.highestlevelcompleted)
        {
            ValberixGames.highestlevelcompleted = ValberixGames.currentlevel;
        }
        ValberixGames.diamonds += 10;
        ValberixGames.Save();
    }

    /// <summary>
    /// Spends 100 diamonds to continue with 5 lives, and the next wave comes after the usual idle
    /// gap. With fewer diamonds it opens the store.
    /// </summary>
    public void SaveMe()
    {
        AudioSource.PlayClipAtPoint(audiomenu, Camera.main.transform.position);

        if (ValberixGames.diamonds >= 100)
        {
            ValberixGames.diamonds -= 100;

            gameover = false;
            ValberixGames.lives = 5;
            ValberixGames.FindInActiveObjectByName("Running").SetActive(true);
            ValberixGames.FindInActiveObjectByName("GameOver").SetActive(false);
        }
        else
        {
            ShowStore();
        }
    }

    public void RestartLevel()
    {
        AudioSource.PlayClipAtPoint(audiomenu, Camera.main.transform.position);
        // Leaves scenetoload unchanged, so the loading scene loads whatever scene name it already
        // holds.
        SceneManager.LoadScene("LoadingScene");
    }

    public void ToMainMenu()
    {
        AudioSource.PlayClipAtPoint(audiomenu, Camera.main.transform.position);
        ValberixGames.scenetoload = "MainMenuScene";
        SceneManager.LoadScene("LoadingScene");
    }

    public void ShowStore()
    {
        Instantiate(storePrefab);
    }

    /// <summary>
    /// Needs a selected turret. It refunds costtosell and frees the node. Enemy paths are not
    /// recomputed here, so they keep their routes until the next CheckEnemiesPaths.
    /// </summary>
    public void SellTower()
    {
        AudioSource.PlayClipAtPoint(audiomenu, Camera.main.transform.position);
        ValberixGames.money += selectednode.placedobject.GetComponent<Turret>().costtosell;
        Destroy(selectednode.placedobject);
        selectednode.placedobject = null;
        selectednode.canwalk = true;
        CancelSelectTower();
    }

    /// <summary>
    /// Needs a selected turret and money of at least costtoupgrade; for example, 30 money and a
    /// cost of 25 leaves 5. Diamond tiers also spend one diamond and save at once. The turret is
    /// swapped for upgradePrefab with the same rotation, and the node stays blocked.
    /// </summary>
    public void UpgradeTower()
    {
        Turret t = selectednode.placedobject.GetComponent<Turret>();
        if (ValberixGames.money >= t.costtoupgrade)
        {
            if (t.requiresdiamondtoupgrade)
            {
                if (ValberixGames.diamonds > 0)
                {
                    ValberixGames.diamonds -= 1;
                    ValberixGames.Save();

                    ValberixGames.money -= t.costtoupgrade;
                    Destroy(selectednode.placedobject);
                    selectednode.placedobject = Instantiate(t.upgradePrefab, new Vector3(selectednode.x, 0, selectednode.y), t.transform.rotation);

                    AudioSource.PlayClipAtPoint(audioupgrade, Camera.main.transform.position);

                }
                else
                {
                    ShowStore();
                    AudioSource.PlayClipAtPoint(audioerror, Camera.main.transform.position);
                }
            }
            else
            {
                ValberixGames.money -= t.costtoupgrade;
                Destroy(selectednode.placedobject);
                selectednode.placedobject = Instantiate(t.upgradePrefab, new Vector3(selectednode.x, 0, selectednode.y), t.transform.rotation);

                AudioSource.PlayClipAtPoint(audioupgrade, Camera.main.transform.position);
            }
        }
        else
        {
            AudioSource.PlayClipAtPoint(audioerror, Camera.main.transform.position);
        }
        CancelSelectTower();
    }

    /// <summary>
    /// Advances the wave and shows an ad on every 20th wave. Past wave 100 it clamps to 100 and
    /// spawns nothing.
    /// </summary>
    private void NextWave()
    {
        if (gameover) return;

        ValberixGames.currentwave++;

        if (ValberixGames.currentwave % 20 == 0)
        {
            ValberixGames.ShowAd();
        }

        if (ValberixGames.currentwave > 100)
        {
            ValberixGames.currentwave = 100;
            return;
        }

        // Enemy count is drawn from [1 + floor(w - w/4), w). At wave 20 that gives 16..19 enemies.
        // At wave 1 both bounds equal 1, and Unity then returns 1.
        int number = Random.Range(1 + Mathf.FloorToInt(ValberixGames.currentwave - ValberixGames.currentwave / 4.0f), ValberixGames.currentwave);

        for (int i = 0; i < number; i++)
        {
            // The first enemy is always prefab 0. Later spawn indices draw from higher prefab
            // ranges, with exclusive upper bounds: index 1..9 uses 0..3, and index 90 and above
            // uses 14 onward. Waves that reach index 90 need at least 15 prefabs.
            GameObject e = enemiesPrefabs[0];
            if (i == 0)
            {
                e = enemiesPrefabs[0];
            }
            else if (i < 10)
            {
                e = enemiesPrefabs[Random.Range(0, 4)];
            }
            else if (i < 30)
            {
                e = enemiesPrefabs[Random.Range(3, 8)];
            }
            else if (i < 50)
            {
                e = enemiesPrefabs[Random.Range(5, 10)];
            }
            else if (i < 70)
            {
                e = enemiesPrefabs[Random.Range(9, 12)];
            }
            else if (i < 90)
            {
                e = enemiesPrefabs[Random.Range(11, 14)];
            }
            else
            {
                e = enemiesPrefabs[Random.Range(14, enemiesPrefabs.Length)];
            }
            GameObject go = Instantiate(e, new Vector3(startnode.x, 0, startnode.y), Quaternion.identity);
            Enemy en = go.GetComponent<Enemy>();
            // Staggers spawning: enemy i waits i seconds at the start node before Enemy.Update
            // lets it move.
            en.waittime = i;
            en.currentnode = startnode;
        }

        // Gives the new enemies, whose paths are still empty, a route to the exit. Their
        // currentnode was just set to the start.
        CheckEnemiesPaths(endnode);
    }

    /// <summary>
    /// Returns true when the current blocking leaves any enemy, or the start node, without a route
    /// to the exit. Routes are built into pathtemp first and copied to path only when every check
    /// passes. A failed check therefore leaves every enemy's path untouched.
    /// </summary>
    private bool CheckEnemiesPaths(Node n)
    {
        GameObject[] e = GameObject.FindGameObjectsWithTag("Enemy");
        for (int i = 0; i < e.Length; i++)
        {
            Enemy en = e[i].GetComponent<Enemy>();
            // An enemy already walking toward another node replans from that node, so it finishes
            // its current step. If the node it is heading for is the one being blocked, it replans
            // from the node it left.
            if (en.path.Count > 0 && en.path[0] != n)
            {
                en.currentnode = en.path[0];
            }
            List<Node> tmp = AStar(en.currentnode, endnode);
            if (tmp != null)
            {
                // ReconstructPath lists the goal first, so reversing it puts the enemy's own node
                // at index 0.
                tmp.Reverse();
                en.pathtemp = tmp;
            }
            else
            {
                return true;
            }
        }

        if (AStar(startnode, endnode) == null)
        {
            return true;
        }

        for (int i = 0; i < e.Length; i++)
        {
            Enemy en = e[i].GetComponent<Enemy>();
            en.path = en.pathtemp;
        }
        return false;
    }

    /// <summary>
    /// Refuses to build on a cell whose collider bounds overlap any enemy's collider bounds.
    /// </summary>
    private bool CheckEnemiesInside(Node n)
    {
        GameObject[] e = GameObject.FindGameObjectsWithTag("Enemy");
        for (int i = 0; i < e.Length; i++)
        {
            if (e[i].GetComponent<Collider>().bounds.Intersects(nodesGOs[n.x, n.y].GetComponentInChildren<Collider>().bounds))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A* on the four-neighbour grid, where each step costs 1 and the estimate is straight-line
    /// distance. Returns start-to-goal nodes with the goal first, or null when the goal cannot be
    /// reached. Only neighbours are tested for canwalk, so the start may be blocked but the goal
    /// must be walkable.
    /// </summary>
    private List<Node> AStar(Node start, Node goal)
    {
        List<Node> closedSet = new List<Node>();
        List<Node> openSet = new List<Node>();
        openSet.Add(start);

        Dictionary<Node, Node> cameFrom = new Dictionary<Node, Node>();
        Dictionary<Node, float> gScore = new Dictionary<Node, float>();
        Dictionary<Node, float> fScore = new Dictionary<Node, float>();

        for (int i = 0; i < nodes.GetLength(0); i++)
        {
            for (int j = 0; j < nodes.GetLength(1); j++)
            {
                // 10000 marks a node as not yet reached; it is larger than any route on a 240-cell
                // board.
                gScore.Add(nodes[i, j], 10000);
                fScore.Add(nodes[i, j], 10000);
            }
        }

        gScore[start] = 0;
        // Straight-line distance never exceeds the step count on this grid; from (0, 5) to (19, 5)
        // both are 19.
        fScore[start] = HeuristicCostEstimate(start, goal);

        while (openSet.Count > 0)
        {
            Node current = openSet[0];
            // Linear scan of the open set for the lowest fScore; ties keep the earliest entry.
            for (int i = 0; i < openSet.Count; i++)
            {
                if (fScore[openSet[i]] < fScore[current])
                {
                    current = openSet[i];
                }
            }

            if (current == goal)
            {
                return ReconstructPath(cameFrom, current);
            }

            openSet.Remove(current);
            closedSet.Add(current);

            List<Node> neighbors = new List<Node>();
            // Each bounds test keeps the neighbour index inside the array before the walkable
            // check.
            if (current.x >= 1)
            {
                if (nodes[current.x - 1, current.y].canwalk)
                {
                    neighbors.Add(nodes[current.x - 1, current.y]);
                }
            }
            if (current.x <= nodes.GetLength(0) - 2)
            {
                if (nodes[current.x + 1, current.y].canwalk)
                {
                    neighbors.Add(nodes[current.x + 1, current.y]);
                }
            }
            if (current.y >= 1)
            {
                if (nodes[current.x, current.y - 1].canwalk)
                {
                    neighbors.Add(nodes[current.x, current.y - 1]);
                }
            }
            if (current.y <= nodes.GetLength(1) - 2)
            {
                if (nodes[current.x, current.y + 1].canwalk)
                {
                    neighbors.Add(nodes[current.x, current.y + 1]);
                }
            }

            for (int i = 0; i < neighbors.Count; i++)
            {
                Node neighbor = neighbors[i];
                if (closedSet.Contains(neighbor))
                {
                    continue;
                }

                if (!openSet.Contains(neighbor))
                {
                    openSet.Add(neighbor);
                }

                float tentativeGScore = gScore[current] + 1;
                if (tentativeGScore < gScore[neighbor])
                {
                    cameFrom[neighbor] = current;
                    gScore[neighbor] = tentativeGScore;
                    fScore[neighbor] = gScore[neighbor] + HeuristicCostEstimate(neighbor, goal);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Euclidean distance between cells; (0, 0) to (3, 4) gives 5.
    /// </summary>
    private float HeuristicCostEstimate(Node start, Node end)
    {
        return Vector2.Distance(new Vector2(start.x, start.y), new Vector2(end.x, end.y));
    }

    /// <summary>
    /// Follows cameFrom back from the goal until it reaches the start, which has no entry. The
    /// route (0,5)→(1,5)→(2,5) comes out as [(2,5), (1,5), (0,5)].
    /// </summary>
    private List<Node> ReconstructPath(Dictionary<Node, Node> cameFrom, Node current)
    {
        List<Node> totalpath = new List<Node>();
        totalpath.Add(current);
        while (cameFrom.ContainsKey(current))
        {
            current = cameFrom[current];
            totalpath.Add(current);
        }
        return totalpath;
    }
}
