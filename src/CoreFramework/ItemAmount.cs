namespace CoreFramework
{

    //Specifies an item by ID and an amount
    public sealed class ItemAmount
    {
        public int m_amount;
        /// <summary>
        /// Amount for the given ID. Storages treat negative values without special handling.
        /// </summary>
        public string m_itemID = string.Empty;

        public ItemAmount(string itemID, int amount)
        {
            m_itemID = itemID;
            m_amount = amount;
        }
    }
}
