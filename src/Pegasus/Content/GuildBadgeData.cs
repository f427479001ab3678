/*
 * An asset that holds three sprite arrays: badge icons, badge styles and badge colors.
 */
using QuareTor.Sdk;
using QuareTor.Sdk.Core;
using UnityEngine;

namespace Pegasus.Content
{
	public class GuildBadgeData : AssetHolder<GuildBadgeData>
	{
		public Sprite[] BadgeIcons;
        public Sprite[] BadgeStyles;
        public Sprite[] BadgeColors;
	}
}
