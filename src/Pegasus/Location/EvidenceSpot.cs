using UnityEngine;

namespace Pegasus.Location
{
    /// <summary>
    /// A place in the location scene where an evidence item can be put. Spot names the kind of
    /// place, and only items made for that kind are put there.
    /// </summary>
    public class EvidenceSpot : MonoBehaviour
    {
        [SerializeField]
        private string _spot;

        public string Spot
        {
            get { return _spot; }
        }
    }
}
