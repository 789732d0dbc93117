/*
 * One quick bar slot at a fixed index, visible by default, holding a slot type and an object id.
 */
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Utils;

namespace Fenmevan.WorldContent
{
    public class QuickSlot
    {
        public bool Visible { get; set; } = true;
        public QuickSlot(int index)
        {
            Index = index;
        }

        public int SlotType { get; set; }
        public int ObjId { get; set; }
        public int Index { get; }
    }
}
