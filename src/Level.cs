/// <summary>
/// Holds a level's board as one string that GameManager reads one character per cell, row by row,
/// with x changing fastest. '#' blocks a cell, '&gt;' marks the enemy start, 'E' marks the exit,
/// and any other character leaves the cell open. Level 0 adds scattered '*' cells. Levels 2 to 10
/// reuse level 1's board, and any other id leaves layout null.
/// </summary>
public class Level
{
    public string layout;

    public Level(int id)
    {
        switch (id)
        {
            case 0: layout = "#####################" +
                        ".....*........*...#" +
                        "#...........*......#" +
                        "#......*...........#" +
                        "#...*..........*...#" +
                        ">.*................E" +
                        "#..................#" +
                        "#..............*...#" +
                        "#.*................#" +
                        "#...............*..#" +
                        "#.....**.....*.....#" +
                        "#####################";
                break;
            case 1: 
                layout = "#####################" +
                    "..................#" +
                    "#..................#" +
                    "#..................#" +
                    "#..................#" +
                    ">..................E" +
                    "#..................#" +
                    "#..................#" +
                    "#..................#" +
                    "#..................#" +
                    "#..................#" +
                    "#####################";
                break;
            case 2:
            case 3:
            case 4:
            case 5:
            case 6:
            case 7:
            case 8:
            case 9:
            case 10:
                // Levels 2 to 10 have no layout of their own yet and use level 1's open board.
                goto case 1;
        }
    }
}
