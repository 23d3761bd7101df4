/*
 * Keeps a count per item name, plus an owner name that can be changed at any time; Put adds to the
 * count, and TryFind or Get read it back.
 */
using System;
using System.Collections.Generic;

namespace Example
{
    public class Inventory
    {
        private Dictionary<string, int> stock = new Dictionary<string, int>();
        private string owner;

        public Inventory(string who)
        {
            owner = who;
        }

        public string Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        /// <summary>
        /// Amounts add up per item: Put("a", 3) then Put("a", 2) leaves 5. A zero amount is
        /// accepted and still creates the entry.
        /// </summary>
        public void Put(string item, int amount)
        {
            if (amount < 0)
            {
                throw new Exception("negative amount for " + item);
            }
            if (stock.ContainsKey(item))
            {
                stock[item] = stock[item] + amount;
            }
            else
            {
                stock[item] = amount;
            }
        }

        public bool TryFind(string item, out int amount)
        {
            return stock.TryGetValue(item, out amount);
        }

        /// <summary>
        /// A missing item throws KeyNotFoundException here, whereas TryFind returns false and sets
        /// amount to 0.
        /// </summary>
        public int Get(string item)
        {
            return stock[item];
        }

        public static void AddBonus(ref int total, int bonus)
        {
            total = total + bonus;
        }
    }
}
