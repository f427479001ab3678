using Pegasus.Model.Analytics;
using UnityEngine;

namespace Pegasus.UX
{
    /// <summary>
    /// Reports which street character was opened.
    /// </summary>
    public class CharacterNodeAnalytics : MonoBehaviour
    {
        public void SendCharacterNodeAnalytics(string characterName)
        {
            GameManager.Instance.Pipeline.ExecuteCommand(new CharacterNodeAnalyticsCommand(characterName));
        }
    }
}
