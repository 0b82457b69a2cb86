// Stand-in for the game's Netcode library: plain fields and collections with the members the mod
// reads; nothing is synchronised.
namespace Netcode
{
    public class NetField<T>
    {
        public T Value { get; set; } = default!;
    }

    public class NetDictionary<TKey, TValue> : Dictionary<TKey, TValue> where TKey : notnull
    {
        public IEnumerable<KeyValuePair<TKey, TValue>> Pairs => this;
    }
}
