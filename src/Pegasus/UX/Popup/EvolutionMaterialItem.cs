/*
 * Fills one evolution-material row. It looks the material up by id in the content list, then shows
 * its localized alignment, its id as the type text, the amount prefixed with "x", and a count of
 * rarity objects.
 */
using QuareTor.Sdk.Core;
using Pegasus.Model;
using TMPro;
using UnityEngine;

namespace Pegasus.UX.Popup
{
    public class EvolutionMaterialItem : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _alignment;
        [SerializeField] private TextMeshProUGUI _type;
        [SerializeField] private TextMeshProUGUI _amount;
        [SerializeField] private GameObject[] _rarity;


        public void Init(string id, int amount, int rarity)
        {
            EvolutionMaterials evolutionMaterials =
                SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager
                    .GetContent<EvolutionMaterialsList>(
                        "BinaryGed/EvolutionMaterialsList").Find(a => a.Id == id);
            _alignment.text = Localization.Instance.GetCharacterAlignment(evolutionMaterials.AlignmentId.ToString());
            _type.text = evolutionMaterials.Id;
            _amount.text = "x" + amount;
            for (int i = 0; i < _rarity.Length; i++)
            {
                // With rarity 3 and five objects, indices 0 to 2 are active. A rarity of zero or
                // below shows none, and values past the array length show all.
                _rarity[i].SetActive(i < rarity);
            }
        }
    }
}
