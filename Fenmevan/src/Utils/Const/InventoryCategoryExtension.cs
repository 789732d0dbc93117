/*
 * Encodes category and index as category times 5000 plus index plus 1, e.g. 2,0 → 10001.
 */
namespace Fenmevan.Utils.Const
{
    public static class InventoryCategoryExtension
    {
        public static int GetIndex(this InventoryCategory cat, int index)
        {
            return (int)cat * 5000 + index + 1;
        }
    }
}
