namespace IxriVo
{
    // Compares a list item with a search key: negative when the item sorts before the key, 0 when
    // equal, positive after (LowerBound/UpperBound/EqualRange in LExtenstion).
    public delegate int LComparison<TItem, TKey>(TItem item, TKey key);
}
