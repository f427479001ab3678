/*
 * Fills a container with one case item per case. Init stores the case container model and the case
 * currently shown, and resets FirstLockedCase. UpdateVisualisation executes a
 * CheckAvailableCasesCommand, then creates unlocked items for CurrentCases followed by locked
 * items for AvailableCaseIds. It does not remove earlier items, so Clear has to run before it is
 * called again. Clicking an unlocked item looks its id up again and opens the progression popup
 * for that case.
 */
using System.Collections.Generic;
using Pegasus.Model.Missions;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using UnityEngine;

namespace Pegasus.UX.Popup
{
    public class CaseFileSelectionPanel : MonoBehaviour
    {
        [SerializeField] private GameObject _container;
        [SerializeField] private GameObject _casePrefab;

        public CaseContainerModel _caseContainerModel { get; set; }
        /// <summary>
        /// Holds the first locked item created since the last Init; Clear does not reset it.
        /// </summary>
        public CaseFileSelectionItem FirstLockedCase { get; private set; }

        private readonly List<CaseFileSelectionItem> _caseItems = new List<CaseFileSelectionItem>();
        private CaseProgressionModel _caseShown;

        public void Init(CaseContainerModel caseContainerModel, CaseProgressionModel caseShown)
        {
            _caseContainerModel = caseContainerModel;
            _caseShown = caseShown;
            FirstLockedCase = null;
        }

        public void UpdateVisualisation()
        {
            // The command is executed before either list is read.
            GameManager.Instance.Pipeline.ExecuteCommand
                (new CheckAvailableCasesCommand(_caseContainerModel));

            // Instantiating with a parent appends each item as its last child, so all unlocked
            // items come before the locked ones.
            for (int i = 0; i < _caseContainerModel.CurrentCases.Count; i++)
            {
                CreateCaseItemUnlocked(_caseContainerModel.CurrentCases[i]);
            }
            for (int i = 0; i < _caseContainerModel.AvailableCaseIds.Count; i++)
            {
                CreateCaseItemLocked(_caseContainerModel.AvailableCaseIds[i]);
            }
        }

        private void CreateCaseItemUnlocked(CaseProgressionModel caseProgressionModel)
        {
            var caseItem = CreateCaseItem();
            // _caseShown must have been set by Init; an item is marked selected when its case id
            // equals that case's id.
            caseItem.InitUnlocked(caseProgressionModel, caseProgressionModel.CaseId == _caseShown.CaseId, OnCaseSelected);
        }

        private void CreateCaseItemLocked(int caseId)
        {
            var caseItem = CreateCaseItem();
            caseItem.InitLocked(caseId);

            if (FirstLockedCase == null)
            {
                FirstLockedCase = caseItem;
            }
        }

        private CaseFileSelectionItem CreateCaseItem()
        {
            var newItem = Instantiate(_casePrefab, _container.transform);
            var caseItem = newItem.GetComponent<CaseFileSelectionItem>();
            _caseItems.Add(caseItem);
            return caseItem;
        }

        private void OnCaseSelected(int caseId)
        {
            // The case is looked up by id at click time. If the lookup fails, an error is logged
            // and no popup opens.
            var caseProgressionModel = _caseContainerModel.GetCurrentCaseById(GameManager.Instance.Pipeline.ContentManager , caseId);
            if (caseProgressionModel == null)
            {
                Debug.LogError("No case found with id: " + caseId);
                return;
            }
            PopupManager.Instance.Get<CaseProgressionPopup>(
                popup => popup.SetCase(caseProgressionModel)
            );
        }

        public void Clear()
        {
            for (int i = 0; i < _caseItems.Count; ++i)
            {
                if (_caseItems[i].gameObject != null)
                    Destroy(_caseItems[i].gameObject);
            }
            _caseItems.Clear();
        }
    }
}
