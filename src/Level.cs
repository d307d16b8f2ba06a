/// <summary>
/// A level layout as one string, read left to right in rows of 20 by GameManager, with 240
/// characters used. '#' is a wall, '&gt;' the entrance and 'E' the exit. Every other character is
/// walkable.
/// </summary>
public class Level
{
    public string s;

    public Level(int id)
    {
        switch (id)
        {
            case 0: s = "#####################" +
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
                s = "#####################" +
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
                break;
            case 3:
                break;
            case 4:
                break;
            case 5:
                break;
            case 6:
                break;
            case 7:
                break;
            case 8:
                break;
            case 9:
                break;
            case 10:
                break;
        }
    }
}
