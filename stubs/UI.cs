// Stand-in for the Unity engine's UI: only the members that src/ and the player call.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
        public Color color = new Color(1, 1, 1, 1);
    }

    public class Image : Behaviour
    {
        public Color color = new Color(1, 1, 1, 1);
    }

    public class Slider : Behaviour
    {
        public float value;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            private readonly List<Action> calls = new List<Action>();
            public void AddListener(Action call) => calls.Add(call);

            // As in Unity, an exception in a listener is printed and the others still run.
            public void Invoke()
            {
                foreach (Action call in calls)
                {
                    try
                    {
                        call();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("exception in onClick: " + e);
                    }
                }
            }
        }
    }
}
