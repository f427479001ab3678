/*
 * A delegate reporting an XP change together with a level change, both as ints.
 */
using Pegasus.Model;
using UnityEngine;

namespace Pegasus.Model
{
    public delegate void XPChanged(int xpChange, int levelChange);
}
