/*
 * Maps a CurrencyType to the icon key string for that currency and passes the target Image and
 * that key to AsyncSetIcon. Most currencies use a key named after them, but Diamonds uses the
 * "Gold" key and Gas uses the "Energy" key. Any currency without its own case uses its enum name
 * as the key, so its icon must be stored under exactly that name.
 */
using Pegasus.Utils;
using Pegasus.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX
{
    
    [System.Serializable]
    [CreateAssetMenu(fileName = "CurrencyIconHolder")]
    public class GenericIconHolder : IconHolderAssetBundle<GenericIconHolder, BaseIconData>
    {
        public GenericIconHolder() { }

        public const string CurrencyIconGold = "Gold";
        public const string CurrencyIconCash = "Cash";
        public const string CurrencyIconEnergy = "Energy";
        public const string CurrencyIconIntel = "Intel";
        public const string CurrencyGachaA = "GachaA";
        public const string CurrencyGachaB = "GachaB";
        public const string CurrencyGachaC = "GachaC";
        public const string CurrencyGachaD = "GachaD";
        public const string CurrencyIconEvidence = "Evidence";
        
        /// <summary>
        /// For example, CurrencyType.Gas goes to AsyncSetIcon(image, "Energy"), while a value with
        /// no case goes to AsyncSetIcon(image, type.ToString()).
        /// </summary>
        public static void AsyncSetCurrencyIcon(Image image, CurrencyType type)
        {
            switch (type)
            {
                case CurrencyType.Cash:
                    AsyncSetIcon(image, CurrencyIconCash);
                    break;
                case CurrencyType.Diamonds:
                    AsyncSetIcon(image, CurrencyIconGold);
                    break;
                case CurrencyType.GachaTokenA:
                    AsyncSetIcon(image, CurrencyGachaA);
                    break;
                case CurrencyType.GachaTokenB:
                    AsyncSetIcon(image, CurrencyGachaB);
                    break;
                case CurrencyType.GachaTokenC:
                    AsyncSetIcon(image, CurrencyGachaC);
                    break;
                case CurrencyType.GachaTokenD:
                    AsyncSetIcon(image, CurrencyGachaD);
                    break;
                case CurrencyType.Gas:
                    AsyncSetIcon(image, CurrencyIconEnergy);
                    break;
                case CurrencyType.Evidence:
                    AsyncSetIcon(image, CurrencyIconEvidence);
                    break;
                // This branch depends on the icon entry being named exactly like the enum member.
                default:
                    AsyncSetIcon(image, type.ToString());
                    break;
            }
        }
    }
}
