// Stand-in for the Unity engine: events, UI controls, TextMesh Pro text, Animator and audio.
// Nothing is drawn and nothing is heard.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() => listeners.ForEach(listener => listener());
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) => listeners.ForEach(listener => listener(arg0));
    }
}

namespace UnityEngine.UI
{
    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        private bool isOnValue;
        public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();

        public bool isOn
        {
            get => isOnValue;
            set
            {
                if (isOnValue == value) return;
                isOnValue = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    /// <summary>The value is kept within minValue..maxValue, rounded with wholeNumbers; onValueChanged runs on a change.</summary>
    public class Slider : Selectable
    {
        private float valueStored;
        /// <summary>
        /// Changing minValue or maxValue here leaves the stored value untouched and fires nothing,
        /// whereas Unity's Slider re-clamps its value when a bound changes.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1;
        public bool wholeNumbers { get; set; }
        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        public float value
        {
            get => valueStored;
            set
            {
                float clamped = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) clamped = (float)Math.Round(clamped);
                if (clamped == valueStored) return;
                valueStored = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }

    public class Image : Behaviour
    {
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class CanvasScaler : Behaviour
    {
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScreenMatchMode screenMatchMode { get; set; }
        public Vector2 referenceResolution { get; set; }
        public float matchWidthOrHeight { get; set; }
    }
}

namespace TMPro
{
    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        public string text { get; set; } = "";
    }

    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text { get; set; } = "";
    }
}

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;
        /// <summary>
        /// SetTrigger does nothing in this stub; Unity's Animator sets the trigger parameter for
        /// its state machine to consume.
        /// </summary>
        public void SetTrigger(string name) { }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    /// <summary>isPlaying lasts from Play until Stop, or until the clip's length at this pitch has passed in real time.</summary>
    public class AudioSource : Behaviour
    {
        private float volumeValue = 1;
        private float playStarted = float.NegativeInfinity;
        private float playLength;

        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1;
        public bool mute { get; set; }

        public float volume
        {
            get => volumeValue;
            set => volumeValue = Mathf.Clamp(value, 0, 1);
        }

        public bool isPlaying => Time.unscaledTime - playStarted < playLength;

        public void Play()
        {
            playStarted = Time.unscaledTime;
            playLength = clip == null ? 0 : pitch == 0 ? float.PositiveInfinity : clip.length / Math.Abs(pitch);
        }

        public void Stop() => playLength = 0;
    }
}
