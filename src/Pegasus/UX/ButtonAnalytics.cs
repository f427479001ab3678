using System.Collections.Generic;
using QuareTor.Sdk.Core;
using Pegasus.Model.Analytics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Pegasus.UX
{
    /// <summary>
    /// A button that records each click as a ButtonAnalyticsCommand before running its onClick
    /// listeners. The id defaults to the object's name; AdditionalFields are sent with it.
    /// </summary>
    [AddComponentMenu("QuareTor/UI/ButtonAnalytics", 30)]
    public class ButtonAnalytics : Button
    {
        [SerializeField] private string _analyticsId;

        public Dictionary<string, string> AdditionalFields = new Dictionary<string, string>();

        public string AnalyticsId
        {
            get { return string.IsNullOrEmpty(_analyticsId) ? gameObject.name : _analyticsId; }
            set { _analyticsId = value; }
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && interactable)
            {
                SendButtonAnalytics();
            }

            base.OnPointerClick(eventData);
        }

        /// <summary>
        /// Records the click without pressing the button, e.g. for a page opened by default.
        /// Nothing is sent before the game's pipeline exists.
        /// </summary>
        public void SendButtonAnalytics()
        {
            GameManager gameManager = SingletonMonoBehaviour<GameManager>.Instance;
            if (gameManager.Pipeline == null)
            {
                return;
            }

            gameManager.Pipeline.ExecuteCommand(new ButtonAnalyticsCommand(AnalyticsId, new Dictionary<string, string>(AdditionalFields)));
        }
    }
}
