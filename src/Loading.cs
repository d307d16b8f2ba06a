/*
 * Drives the loading screen between scenes. It loads saved data, resets time scale, and loads
 * ValberixGames.scenetoload in the background without activating it. Update fills the slider, then
 * blinks "Tap" until StartScene allows activation.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Loading : MonoBehaviour
{
    private Slider loadingslider;
    private AsyncOperation asynco;
    private Text loadingtext;
    private bool alphaup = false;

    void Start()
    {
        ValberixGames.Load();
        // A paused or sped-up game leaves timeScale at 0 or 3. Resetting it to 1 keeps the blink
        // running at normal speed.
        Time.timeScale = 1;

        loadingslider = GetComponent<Slider>();
        loadingtext = GameObject.Find("LoadingText").GetComponent<Text>();
        asynco = SceneManager.LoadSceneAsync(ValberixGames.scenetoload);
        // With activation off, progress stops at 0.9 until StartScene sets it true.
        asynco.allowSceneActivation = false;
    }

    void Update()
    {
        if (asynco.progress < 0.9f)
        {
            loadingslider.value = asynco.progress;
        }
        else
        {
            loadingtext.text = "Tap";
            loadingslider.value = 1;

            // Alpha moves one unit per second and turns at 0 and 1, so one fade out and back in
            // takes two seconds.
            float alpha = loadingtext.color.a;
            if (alphaup)
            {
                alpha += 1 * Time.deltaTime;
                if (alpha > 1)
                {
                    alpha = 1;
                    alphaup = false;
                }
            }
            else
            {
                alpha -= 1 * Time.deltaTime;
                if (alpha < 0)
                {
                    alpha = 0;
                    alphaup = true;
                }
            }

            loadingtext.color = new Color(loadingtext.color.r, loadingtext.color.g, loadingtext.color.b, alpha);
        }
    }

    public void StartScene()
    {
        asynco.allowSceneActivation = true;
    }
}
