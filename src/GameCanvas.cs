/*
 * Mirrors the static game state into the HUD texts every frame, and handles the speed, pause and
 * unpause buttons. All three buttons drive Time.timeScale. Start must find the four texts by
 * object name before Update uses them.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameCanvas : MonoBehaviour
{
    Text diamondstext, moneytext, levelwavetext, livestext;

    public AudioClip audiomenu;

    /// <summary>
    /// Holds the chosen speed apart from Time.timeScale, so pausing (scale 0) does not lose it.
    /// </summary>
    private float currenttimescale = 1;

    void Start()
    {
        diamondstext = GameObject.Find("DiamondsText").GetComponent<Text>();
        moneytext = GameObject.Find("MoneyText").GetComponent<Text>();
        levelwavetext = GameObject.Find("LevelWaveText").GetComponent<Text>();
        livestext = GameObject.Find("LivesText").GetComponent<Text>();
    }

    void Update()
    {
        // Pads with leading zeros, so 42 shows as "00042"; values with more digits than the width
        // show in full.
        diamondstext.text = ValberixGames.diamonds.ToString().PadLeft(5, '0');
        moneytext.text = ValberixGames.money.ToString().PadLeft(5, '0');
        livestext.text = ValberixGames.lives.ToString().PadLeft(2, '0');
        levelwavetext.text = "Level " + ValberixGames.currentlevel.ToString().PadLeft(2, '0') +
            "\nWave " + ValberixGames.currentwave.ToString().PadLeft(3, '0') + "/100";
    }

    /// <summary>
    /// Toggles between normal and triple speed. The button is drawn fully opaque at 3x and half
    /// transparent at 1x.
    /// </summary>
    public void SpeedHandler()
    {
        AudioSource.PlayClipAtPoint(audiomenu, Camera.main.transform.position);
        if (currenttimescale == 1)
        {
            currenttimescale = 3;
            ValberixGames.FindInActiveObjectByName("SpeedButton").GetComponent<Image>().color = new Color(1, 1, 1, 1);
        }
        else
        {
            currenttimescale = 1;
            ValberixGames.FindInActiveObjectByName("SpeedButton").GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);
        }
        Time.timeScale = currenttimescale;
    }

    public void Pause()
    {
        AudioSource.PlayClipAtPoint(audiomenu, Camera.main.transform.position);
        Time.timeScale = 0;
        ValberixGames.FindInActiveObjectByName("UnpauseButton").SetActive(true);
    }

    public void Unpause()
    {
        AudioSource.PlayClipAtPoint(audiomenu, Camera.main.transform.position);
        // Restores the speed that was chosen before the pause, not always 1.
        Time.timeScale = currenttimescale;
        ValberixGames.FindInActiveObjectByName("UnpauseButton").SetActive(false);
    }
}
