// Stand-in for the Unity ad service: no ads are fetched or played; each ad shown is counted for the
// player to print.
namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        public static int shown;
        public static void Show() => shown++;
    }
}
