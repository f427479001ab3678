using Pegasus.Model;
using QuareTor.Sdk.Audio;
using UnityEngine;

namespace Pegasus.Location
{
    /// <summary>
    /// A piece of evidence lying in the location. A tap collects it: the evidence is taken off the
    /// map, its reward is given, and the collected effect plays where it lay.
    /// </summary>
    public class EvidenceItem : MonoBehaviour
    {
        private const string c_collectSoundEvent = "Common/UI/UI_CollectObject";

        [SerializeField]
        private string _spot;

        private LocationController _controller;
        private EvidenceModel _evidenceModel;
        private EvidenceItemModel _evidence;
        private LocationModel _locationModel;
        private GameObject _collectedPrefab;

        /// <summary>
        /// The kind of spot this item is made for, matched against EvidenceSpot.Spot.
        /// </summary>
        public string Spot
        {
            get { return _spot; }
        }

        public void Initialize(LocationController controller, EvidenceModel evidenceModel, EvidenceItemModel evidence, LocationModel locationModel, GameObject collectedPrefab)
        {
            _controller = controller;
            _evidenceModel = evidenceModel;
            _evidence = evidence;
            _locationModel = locationModel;
            _collectedPrefab = collectedPrefab;
        }

        public void OnMouseUp()
        {
            Collect();
        }

        /// <summary>
        /// Runs the collect command, plays the effect under the location and removes this item.
        /// </summary>
        public void Collect()
        {
            GameManager.Instance.Pipeline.ExecuteCommand(new CollectEvidenceCommand(_evidenceModel, _evidence, GameManager.Instance.PegasusModel.Cashier, _locationModel));
            GameManager.Instance.ConsumeReward(_evidence.RewardEntryId);

            AudioEventManager.Instance.PlayEvent(c_collectSoundEvent);

            GameObject effect = Instantiate(_collectedPrefab, _controller.transform);
            effect.transform.position = transform.position;

            Destroy(gameObject);
        }
    }
}
