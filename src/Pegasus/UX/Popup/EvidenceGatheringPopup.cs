/*
 * Runs an evidence-gathering moment. Init enables the cameras and opens an additive dialogue for
 * the narrative. Only when that dialogue ends are evidence items spawned and the collect prompt
 * shown. SpawnEvidences loads the content entries for the scene id and places each item prefab on
 * the scene node with the matching NodeID. It sorts items into regular evidence and a final item
 * (ItemType 1), which stays hidden while other items exist. Each item reports back through
 * OnEvidenceCollected and OnDialogDone. Finishing the final item closes the popup, and Close
 * invokes the caller's callback and disables the camera controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Location;
using Pegasus.Model;
using UnityEngine;

namespace Pegasus.UX.Popup
{
    public class EvidenceGatheringPopup : PopupBase
    {
        [SerializeField]
        private GameObject _collectEvidenceText;

        /// <summary>
        /// Holds the regular items not yet finished. OnDialogDone removes from this list, and an
        /// empty list is the cue to reveal the final item.
        /// </summary>
        private readonly List<SpecialEvidenceItem> _evidences = new List<SpecialEvidenceItem>();
        /// <summary>
        /// Holds the ItemType 1 item. If several entries have that type, the last one spawned is
        /// kept here.
        /// </summary>
        private SpecialEvidenceItem        _lastEvidence;
        private Action                     _onClose;
        private CameraController           _cameraController;

        public void Init(int narrativeId, string evidenceGatheringId, CameraController cameraController,
            CameraEntryController cameraEntryController, Action onClose)
        {
            if(cameraController != null)
                cameraController.enabled = true;
            if(cameraEntryController != null)
                cameraEntryController.enabled = true;

            _cameraController = cameraController;
            _onClose = onClose;

            SingletonMonoBehaviour<PopupManager>.Instance.Open<DialoguePopup>(PopupManager.OpenFlags.Additive, popup =>
            {
                popup.Init(narrativeId, () =>
                {
                    SpawnEvidences(evidenceGatheringId);
                    UXHelpers.GameObjectSetActive(_collectEvidenceText, true);
                }, 0, true);
            });
            // Hides the prompt while the dialogue plays. The dialogue's completion callback turns
            // it back on after spawning.
            UXHelpers.GameObjectSetActive(_collectEvidenceText, false);
        }

        private void SpawnEvidences(string evidenceGatheringId)
        {
            EvidenceGatheringList evidenceGatheringList =
                SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<EvidenceGatheringList>(
                    "BinaryGed/EvidenceGatheringList");
            List<EvidenceGathering> itemList = evidenceGatheringList.FindAll(
                x => x.EvidenceSceneId == evidenceGatheringId);

            List<SpecialEvidenceNode> nodes =
                new List<SpecialEvidenceNode>(FindObjectsOfType<SpecialEvidenceNode>());

            // With no entries for this scene id the moment ends at once, and Close still invokes
            // _onClose.
            if (itemList.Count == 0)
            {
                Debug.LogError("No special evidence items to spawn, aborting");
                Close();
                return;
            }

            for (int i = 0; i < itemList.Count; i++)
            {
                SpecialEvidenceNode workNode =
                    nodes.FirstOrDefault(x => x.NodeId == itemList[i].NodeID);

                SpecialEvidenceItem workItem =
                    AssetHolder<SpecialEvidenceHolder>.Instance.GetItemById(itemList[i].Item);

                // A missing node or prefab skips that entry, except for the final item, whose loss
                // ends the moment. The break leaves any later entries unspawned.
                if (workNode == null || workItem == null)
                {
                    if (itemList[i].ItemType == 1)
                    {
                        Debug.LogErrorFormat("Couldn't spawn EvidenceItem {0} and this was final item, canceling evidence gathering moment", 
                            itemList[i].Item);
                        Close();
                        break;
                    }
                    Debug.LogErrorFormat("Couldn't spawn EvidenceItem {0}", itemList[i].Item);
                    continue;
                }
                SpecialEvidenceItem instance =
                    Instantiate(workItem, workNode.transform);
                // Zeroing the local transform places the item exactly on its node.
                instance.transform.localPosition = Vector3.zero;
                instance.transform.localRotation = Quaternion.identity;
                instance.Init(itemList[i].NarrativeID, workItem.gameObject, OnDialogDone, OnEvidenceCollected);

                if (itemList[i].ItemType == 1)
                {
                    // The final item is hidden only when other entries exist. A list holding just
                    // one final item shows it straight away.
                    if (itemList.Count > 1)
                    {
                        instance.gameObject.SetActive(false);
                    }

                    _lastEvidence = instance;
                }
                else
                {
                    _evidences.Add(instance);
                }
            }

            // With no regular evidence spawned, the final item is shown right away.
            if (_evidences.Count == 0 && _lastEvidence != null)
            {
                _lastEvidence.gameObject.SetActive(true);
            }
        }

        private void OnEvidenceCollected()
        {
            UXHelpers.GameObjectSetActive(_collectEvidenceText, false);
        }

        private void OnDialogDone(SpecialEvidenceItem evidence)
        {
            UXHelpers.GameObjectSetActive(_collectEvidenceText, true);

            // Remove does nothing for the final item, since it was never added to the list.
            _evidences.Remove(evidence);
            evidence.gameObject.SetActive(false);

            // The final item ends the moment. Otherwise, finishing the last regular item either
            // reveals the final item or closes the popup when none exists.
            if (evidence == _lastEvidence)
            {
                Close();
            }
            else if (_evidences.Count == 0)
            {
                // If no final item was spawned, _lastEvidence is null and the popup closes here.
                if (_lastEvidence == null)
                    Close();
                else
                    _lastEvidence.gameObject.SetActive(true);
            }
        }

        private void Close()
        {
            SingletonMonoBehaviour<PopupManager>.Instance.Close<EvidenceGatheringPopup>();
            _onClose?.Invoke();
            // The camera controller is disabled after the callback runs. The entry controller
            // enabled in Init is left as it is.
            if (_cameraController != null)
                _cameraController.enabled = false;
        }
    }
}
