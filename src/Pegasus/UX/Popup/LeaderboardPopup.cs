/*
 * Popup that, on opening, sorts the shared leaderboard and clones one row per entry under
 * _container. OnDestroyed removes every child of _container; it runs from the Destroyed event and
 * also directly from CloseClicked before the popup manager closes the popup.
 */
namespace Pegasus.UX.Popup
{
    using Model;

    using QuareTor.Sdk.Core;
    using QuareTor.Sdk.UX.Popup;

    using UnityEngine;

    public class LeaderboardPopup : PopupBase
    {
        [SerializeField]
        private Transform _container;

        [SerializeField]
        private GameObject _rowPrototype;

        public override void OnOpen()
        {
            this.Destroyed += this.OnDestroyed;
            base.OnOpen();

            SharedLeaderboardModel leaderboard = SingletonMonoBehaviour<GameManager>.Instance.
                LeaderboardController.Leaderboard;

            leaderboard.SortList();
            int numberOfEntries = leaderboard.Entries.Count;
            for(int i = 0; i < numberOfEntries; i++)
            {
                // Each clone gets rank i + 1, so the first sorted entry is rank 1. It is activated
                // afterwards because a clone copies the prototype's active state.
                GameObject row = GameObject.Instantiate(this._rowPrototype, this._container);
                row.GetComponent<LeaderboardRowItem>().
                    Init(i + 1, leaderboard.Entries[i].PlayerName, 
                    leaderboard.Entries[i].Score);
                row.SetActive(true);
            }
        }

        public void CloseClicked()
        {
            this.OnDestroyed();
            SingletonMonoBehaviour<PopupManager>.Instance.Close<LeaderboardPopup>(null);
        }

        private void OnDestroyed()
        {
            foreach(Transform child in this._container)
            {
                Destroy(child.gameObject);
            }
        }
    }
}
