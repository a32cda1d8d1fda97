/*
 * Holds one bag slot's data as plain fields; the bag window lists a slot only when ItemName is
 * non-empty and ItemCount is above zero.
 */
using System;
using System.Collections.Generic;
using App;

namespace Native
{
    public class InventoryItem
    {
        public int BTDMapID;
        public int ItemCount;
        public long ItemGUID2;
        public int ItemID;
        public int ItemMapID;
        public string ItemName = "";
        public BotBase.ItemSourceKind ItemSource;
        public int ItemStars;
        public string ItemType = "";
        public List<int> LineValueArray = new List<int>();
        public int Lines;
        public int SavedCode;
    }
}
