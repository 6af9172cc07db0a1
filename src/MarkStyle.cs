namespace TruckEnergyInShop
{
    // Which crystal limit marks are drawn: lines across the bar, arrows above and below it, or both.
    public enum MarkStyle { Lines, Arrows, Both }
}
