/*
 * Shows an on-screen frames-per-second box. Update collects per-frame samples and turns them into
 * text once per UpdateInterval seconds, and OnGUI draws that text each GUI pass. Only the first
 * instance is kept.
 */
using UnityEngine;

namespace Pegasus.UX
{
    public class HUDFPS : MonoBehaviour
    {
        public float UpdateInterval = 1.0f;

        /// <summary>
        /// This is computed when the component is constructed, from the screen width at that
        /// moment; it does not follow later resolution changes.
        /// </summary>
        private Rect _fpsRect = new Rect(Screen.width * 0.5f - 25f, 2f, 70f, 20f);

        private float _accum;
        private int _frames;
        private float _timeleft;

        private string _fpsString = "--";

        private static HUDFPS s_instance = null;

        public static HUDFPS Instance
        {
            get { return s_instance; }
        }

        void Awake()
        {
            // A later copy destroys its own GameObject, so the first instance stays registered.
            if (s_instance != null)
            {
                Destroy(gameObject);
                return;
            }
            s_instance = this;
            // DontDestroyOnLoad is only called when this object is a root object.
            if (transform == transform.root)
                DontDestroyOnLoad(gameObject);
        }

        void Start()
        {
            _timeleft = UpdateInterval;
        }

        void Update()
        {
            _timeleft -= Time.deltaTime;
            // Each sample is timeScale / deltaTime. For example, 50 frames of 0.02 s at timeScale
            // 1 add up to 2500, and 2500 / 50 shows "50.0 fps".
            _accum += Time.timeScale / Time.deltaTime;
            ++_frames;

            // Interval ended - update GUI text and start new interval
            if (_timeleft <= 0.0f)
            {
                // display one fractional digit (F1 format)
                _fpsString = string.Format("{0:F1} fps", _accum / _frames);
                // Clearing the timer, sum and count starts a fresh interval, so each shown value
                // covers only the last interval.
                _timeleft = UpdateInterval;
                _accum = 0.0f;
                _frames = 0;
            }
        }

        void OnGUI()
        {
            GUI.Box(_fpsRect, _fpsString);
        }
    }
}
