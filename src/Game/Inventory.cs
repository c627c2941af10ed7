/*
 * Tracks how many of each item the player holds, keyed by item id, and converts that state to and
 * from JSON with LitJson. Adding an id creates its entry on first use, and removing deletes the
 * entry once its count reaches zero. Every public query goes through GetItem, so an unknown id
 * behaves as a count of zero.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using TBE.LitJson;

namespace Game {
    [Serializable]
    public class Inventory {
        /// <summary>
        /// Each Item also stores its own id, and TryRemoveItem uses that id as the key when
        /// deleting. JsonInclude puts this private field into the ToJson and FromJson output.
        /// </summary>
        [JsonInclude] private Dictionary<string, Item> items = new Dictionary<string, Item>();

        [CanBeNull]
        private Item GetItem(string id)
        {
            Item item;
            // A missing id yields null rather than throwing.
            return items.TryGetValue(id, out item) ? item : null;
        }

        public int GetItemQuantity(string id)
        {
            var item = GetItem(id);

            // An unknown id gives 0, the same as an entry that was used up and removed.
            return item != null ? item.quantity : 0;
        }
        
        public bool HasItem(string id, int quantity = 1) {
            var item = GetItem(id);

            // Holding 3, HasItem(id, 3) is true and HasItem(id, 4) is false. An unknown id is
            // false even when quantity is 0.
            return item != null && item.quantity >= quantity;
        }
        
        public void AddItem(string id, int quantity = 1) {
            var item = GetItem(id);

            if (item == null) { // We have to add it as new if we dont have any of that type
                item = new Item();
                item.id = id;
                items[id] = item;
            }

            // A new entry starts at 0, so two default AddItem calls on a fresh id leave quantity
            // 2.
            item.quantity += quantity;
        }

        public bool TryRemoveItem(string id, int quantity = 1) {
            var item = GetItem(id);
            
            // We dont have enough of the item available
            if (item == null || item.quantity < quantity) {
                // A refused removal changes nothing, so a false result leaves the count as it was.
                return false;
            }
            
            item.quantity -= quantity;
            
            // if we are down to 0 or negative remove the item from the dictionary
            if (item.quantity <= 0)
            {
                // Holding 2 and removing 2 leaves 0, so the entry is deleted and GetItemQuantity
                // then reports 0.
                items.Remove(item.id);
            }

            return true;
        }
        
        public Item[] GetItems() {
            // Builds a new array on each call, but the Item objects in it are the ones the
            // dictionary holds.
            return new List<Item>(items.Values).ToArray();
        }
        
        public Item[] GetItems(Predicate<Item> filter) {
            return new List<Item>(items.Values).FindAll(filter).ToArray();
        }

        public void Clear() {
            items.Clear();
        }
        
        public string ToJson() {
            return JsonMapper.ToJson(this);
        }

        public static Inventory FromJson(string saveString) {
            // A null or empty save string yields an empty inventory.
            if (string.IsNullOrEmpty(saveString)) {
                return new Inventory();
            }

            try {
                return JsonMapper.ToObject<Inventory>(saveString);
            }
            catch (JsonException) {
                // Malformed JSON gives null rather than an empty inventory, so callers must check
                // the result.
                return null;
            }
        }
        
        // Logging
        
        static string GetTag() {
            return "[Inventory] ";
        }
    }

    [Serializable]
    public class Item
    {
        // Item id
        [JsonAlias("i")] public string id;
        /// <summary>
        /// Saved JSON uses the short keys "i" and "q" for these fields.
        /// </summary>
        [JsonAlias("q")]
        public int quantity;

        public Item() {}
        
        public Item(string id, int quantity) {
            this.id = id;
            this.quantity = quantity;
        }

        public override string ToString() {
            return string.Format("Item Id: {0}, Quantity: {1}", id, quantity);
        }
    }
}
