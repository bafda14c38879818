/*
 * Keeps key/value pairs in insertion order with hash lookup: slotByKey maps each live key to its
 * index in the slots list, where removals leave tombstones rather than shifting entries. Every
 * mutating path (indexer set, Add, Insert, Remove, Clear) edits slots and bumps version, so any
 * running enumerator throws, including those behind the Keys and Values views, which enumerate
 * through the owner. Insert shifts later slots and ReindexFrom repairs their stored indexes, while
 * Remove may call CompactIfSparse, which rebuilds both structures. The enumerable constructor and
 * the static Create builder both go through the indexer, so a repeated key keeps its first slot
 * and takes its last value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace DaldaTia.Infrastructure.Classes;

/// <summary>
/// Mutable dictionary backed by a <see cref="Dictionary{TKey,TValue}"/>
/// for key lookup and a slot list for insertion order and positional insertion.
/// </summary>
/// <remarks>
/// Removed entries are kept as tombstones in the slot list; the list is compacted
/// once tombstones outnumber live entries.
/// Collection expressions build it through
/// <see cref="DaldaTiaOrderedDictionary.Create{TKey,TValue}"/>, where a repeated key
/// keeps its first position and takes its last value.
/// </remarks>
[CollectionBuilder(typeof(DaldaTiaOrderedDictionary), nameof(DaldaTiaOrderedDictionary.Create))]
public class DaldaTiaOrderedDictionary<TKey, TValue> :
    IDictionary<TKey, TValue>,
    IReadOnlyDictionary<TKey, TValue>
    where TKey : notnull
{
    /// <summary>
    /// Holds a key exactly while its slot is live: Remove deletes the entry here, and Insert and
    /// compaction rewrite the indexes of any slots they move.
    /// </summary>
    private readonly Dictionary<TKey, int> slotByKey;
    /// <summary>
    /// Slots in order, live and tombstoned alike. Positions shift on Insert and on compaction, so
    /// slotByKey must be refreshed after either.
    /// </summary>
    private readonly List<Slot> slots;
    /// <summary>
    /// Number of live slots; Count reports it, and slots.Count exceeds it by the number of
    /// tombstones.
    /// </summary>
    private int liveCount;
    // Bumped on every mutation that can invalidate an enumeration (add, remove,
    // in-place update, insert, clear). GetEnumerator snapshots it and
    // re-checks each step so it fails even when the mutation leaves the live
    // count unchanged (for example an add followed by a remove).
    private int version;
    /// <summary>
    /// Created on first access to Keys or Values and then reused; they hold only the owner
    /// reference, so they reflect later changes.
    /// </summary>
    private KeyCollection? keys;
    private ValueCollection? values;

    public DaldaTiaOrderedDictionary() {
        slotByKey = [];
        slots = [];
    }

    public DaldaTiaOrderedDictionary(int capacity) {
        slotByKey = new Dictionary<TKey, int>(capacity);
        slots = new List<Slot>(capacity);
    }

    /// <summary>
    /// The comparer goes only to slotByKey, which is where every key equality check is made, and
    /// compaction clears that dictionary without replacing it, so the comparer survives.
    /// </summary>
    public DaldaTiaOrderedDictionary(IEqualityComparer<TKey> comparer) {
        slotByKey = new Dictionary<TKey, int>(comparer);
        slots = [];
    }

    /// <summary>
    /// Uses the indexer rather than Add, so duplicate keys in source overwrite the value instead of
    /// throwing.
    /// </summary>
    public DaldaTiaOrderedDictionary(IEnumerable<KeyValuePair<TKey, TValue>> source) : this() {
        ArgumentNullException.ThrowIfNull(source);

        foreach (KeyValuePair<TKey, TValue> item in source)
            this[item.Key] = item.Value; // de-dupe: last write wins
    }

    public TValue this[TKey key]
    {
        // A missing key throws KeyNotFoundException; a null key is rejected by TryGetValue first.
        get => TryGetValue(key, out TValue? value)
            ? value!
            : throw new KeyNotFoundException($"The key '{key}' is not present in the dictionary.");
        set {
            ArgumentNullException.ThrowIfNull(key);

            // Slot is a struct, so the element is copied out, changed and written back; changing
            // only the copy would leave the list untouched.
            if (slotByKey.TryGetValue(key, out int index)) {
                Slot slot = slots[index];
                slot.Value = value; // key unchanged, order preserved
                slots[index] = slot;
                // Bumped although order and Count stay the same, so an enumeration in progress
                // throws on its next step.
                version++;
            }
            else {
                Append(key, value);
            }
        }
    }

    public int Count => liveCount;

    public bool IsReadOnly => false;

    public ICollection<TKey> Keys => keys ??= new KeyCollection(this);

    public ICollection<TValue> Values => values ??= new ValueCollection(this);

    IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => Keys;

    IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values => Values;

    public void Add(TKey key, TValue value) {
        ArgumentNullException.ThrowIfNull(key);

        if (slotByKey.ContainsKey(key))
            throw new ArgumentException($"An item with the key '{key}' has already been added.", nameof(key));

        Append(key, value);
    }

    public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

    // Inserts before the live item currently at index; an index equal to
    // Count appends.
    public void Insert(int index, TKey key, TValue value) {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentOutOfRangeException.ThrowIfNegative(index);
        // index may equal Count, which appends, but not exceed it; with 3 live entries, 0 to 3 are
        // valid.
        ArgumentOutOfRangeException.ThrowIfGreaterThan(index, liveCount);

        if (slotByKey.ContainsKey(key))
            throw new ArgumentException($"An item with the key '{key}' has already been added.", nameof(key));

        if (index == liveCount) {
            Append(key, value);
            return;
        }

        // The slot index counts tombstones: with slots [A, removed, B] and index 1,
        // SlotIndexOfLive returns 2, so the new entry lands just before B.
        int slotIndex = SlotIndexOfLive(index);
        slots.Insert(slotIndex, new Slot { Key = key, Value = value, IsLive = true });
        liveCount++;
        version++;
        // List.Insert moved every slot from slotIndex onward up by one, so their indexes in
        // slotByKey are rewritten here, which also records the new key.
        ReindexFrom(slotIndex);
    }

    public bool ContainsKey(TKey key) {
        ArgumentNullException.ThrowIfNull(key);

        return slotByKey.ContainsKey(key);
    }

    public bool TryGetValue(TKey key, [MaybeNullWhen(false)] out TValue value) {
        ArgumentNullException.ThrowIfNull(key);

        if (slotByKey.TryGetValue(key, out int index)) {
            value = slots[index].Value;
            return true;
        }

        value = default;
        return false;
    }

    public bool Remove(TKey key) {
        ArgumentNullException.ThrowIfNull(key);

        // Removing with the out index yields the slot in the same lookup, and the slot is
        // tombstoned in place so later indexes stay valid.
        if (!slotByKey.Remove(key, out int index))
            return false;

        Slot slot = slots[index];
        slot.IsLive = false;
        // Clearing Key and Value drops the references the tombstone would otherwise keep alive.
        slot.Key = default!;
        slot.Value = default!;
        slots[index] = slot;
        liveCount--;
        version++;
        // Runs after version is bumped; it may move every live slot.
        CompactIfSparse();
        return true;
    }

    /// <summary>
    /// Removes only when the stored value also matches under the default comparer for TValue.
    /// </summary>
    public bool Remove(KeyValuePair<TKey, TValue> item) {
        if (!TryGetValue(item.Key, out TValue? value) ||
            !EqualityComparer<TValue>.Default.Equals(value, item.Value))
            return false;

        return Remove(item.Key);
    }

    public void Clear() {
        slotByKey.Clear();
        slots.Clear();
        liveCount = 0;
        version++;
    }

    public bool Contains(KeyValuePair<TKey, TValue> item) =>
        TryGetValue(item.Key, out TValue? value) &&
        EqualityComparer<TValue>.Default.Equals(value, item.Value);

    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) {
        ArgumentNullException.ThrowIfNull(array);
        ArgumentOutOfRangeException.ThrowIfNegative(arrayIndex);

        // Room for all live entries is checked up front, so a too-small array throws before any
        // element is written.
        if (array.Length - arrayIndex < liveCount)
            throw new ArgumentException("The destination array is too small for the entries to be copied.",
                nameof(array));

        foreach (KeyValuePair<TKey, TValue> item in this)
            array[arrayIndex++] = item;
    }

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
        // The version check runs before each slot is read and once after the loop, so a mutation
        // made between yields throws when the enumerator resumes, even after the last item.
        int expectedVersion = version;
        for (int slotsIndex = 0; slotsIndex < slots.Count; slotsIndex++) {
            if (version != expectedVersion)
                throw new InvalidOperationException("Collection was modified; enumeration operation may not execute.");

            Slot slot = slots[slotsIndex];
            // Tombstones are skipped, so items come out in slot order: insertion order with Insert
            // positions applied.
            if (slot.IsLive)
                yield return new KeyValuePair<TKey, TValue>(slot.Key, slot.Value);
        }

        if (version != expectedVersion)
            throw new InvalidOperationException("Collection was modified; enumeration operation may not execute.");
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    private void Append(TKey key, TValue value) {
        // The new slot's index is the list's end, tombstones included, taken before the add.
        slotByKey[key] = slots.Count;
        slots.Add(new Slot { Key = key, Value = value, IsLive = true });
        liveCount++;
        version++;
    }

    // Maps the nth live entry (insertion order) to its slot index, skipping removed tombstones.
    private int SlotIndexOfLive(int liveIndex) {
        int live = 0;
        for (int slotsIndex = 0; slotsIndex < slots.Count; slotsIndex++) {
            if (!slots[slotsIndex].IsLive)
                continue;

            if (live == liveIndex)
                return slotsIndex;

            live++;
        }

        // Reached when liveIndex is not below the live count; Insert appends directly in that
        // case, so its calls end inside the loop.
        return slots.Count;
    }

    private void ReindexFrom(int slotIndex) {
        // Slots before slotIndex did not move, so only the tail is rewritten; tombstones in it
        // have no key and are skipped.
        for (int slotsIndex = slotIndex; slotsIndex < slots.Count; slotsIndex++) {
            if (slots[slotsIndex].IsLive)
                slotByKey[slots[slotsIndex].Key] = slotsIndex;
        }
    }

    // Reclaims slots once tombstones dominate, keeping iteration linear in
    // live entries rather than letting heavy remove/insert churn grow the
    // slot list without bound.
    private void CompactIfSparse() {
        // Compacts only with more than 4 slots and more than twice as many slots as live entries:
        // 6 slots with 2 live compacts, 6 with 3 live does not.
        if (slots.Count <= 4 || slots.Count <= liveCount * 2)
            return;

        var compacted = new List<Slot>(liveCount);
        foreach (Slot slot in slots) {
            if (slot.IsLive)
                compacted.Add(slot);
        }

        slots.Clear();
        slots.AddRange(compacted);
        // Every surviving slot may have moved, so the key map is rebuilt from scratch; version is
        // not bumped here because Remove already bumped it.
        slotByKey.Clear();
        for (int slotsIndex = 0; slotsIndex < slots.Count; slotsIndex++)
            slotByKey[slots[slotsIndex].Key] = slotsIndex;
    }

    /// <summary>
    /// A tombstone has IsLive false and default Key and Value.
    /// </summary>
    private struct Slot
    {
        public TKey Key;
        public TValue Value;
        public bool IsLive;
    }

    // Read-only live views over the owner's keys and values.
    private sealed class KeyCollection(DaldaTiaOrderedDictionary<TKey, TValue> owner) : ICollection<TKey>
    {
        /// <summary>
        /// Count and Contains read the owner directly; enumeration goes through the owner's
        /// enumerator and inherits its modification checks.
        /// </summary>
        public int Count => owner.liveCount;

        public bool IsReadOnly => true;

        public bool Contains(TKey item) => owner.ContainsKey(item);

        public IEnumerator<TKey> GetEnumerator() {
            foreach (KeyValuePair<TKey, TValue> item in owner)
                yield return item.Key;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void CopyTo(TKey[] array, int arrayIndex) {
            ArgumentNullException.ThrowIfNull(array);

            foreach (TKey key in this)
                array[arrayIndex++] = key;
        }

        /// <summary>
        /// The views only read; changes must be made through the dictionary itself.
        /// </summary>
        public void Add(TKey item) => throw new NotSupportedException("The key collection is read-only.");

        public void Clear() => throw new NotSupportedException("The key collection is read-only.");

        public bool Remove(TKey item) => throw new NotSupportedException("The key collection is read-only.");
    }

    private sealed class ValueCollection(DaldaTiaOrderedDictionary<TKey, TValue> owner) : ICollection<TValue>
    {
        public int Count => owner.liveCount;

        public bool IsReadOnly => true;

        /// <summary>
        /// Values have no index, so Contains scans live entries in order under the default
        /// comparer.
        /// </summary>
        public bool Contains(TValue item) {
            foreach (TValue value in this) {
                if (EqualityComparer<TValue>.Default.Equals(value, item))
                    return true;
            }

            return false;
        }

        public IEnumerator<TValue> GetEnumerator() {
            foreach (KeyValuePair<TKey, TValue> item in owner)
                yield return item.Value;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void CopyTo(TValue[] array, int arrayIndex) {
            ArgumentNullException.ThrowIfNull(array);

            foreach (TValue value in this)
                array[arrayIndex++] = value;
        }

        public void Add(TValue item) => throw new NotSupportedException("The value collection is read-only.");

        public void Clear() => throw new NotSupportedException("The value collection is read-only.");

        public bool Remove(TValue item) => throw new NotSupportedException("The value collection is read-only.");
    }
}

public static class DaldaTiaOrderedDictionary
{
    /// <summary>
    /// Collection-expression builder target. A repeated key keeps its first
    /// position and takes its last value.
    /// </summary>
    public static DaldaTiaOrderedDictionary<TKey, TValue> Create<TKey, TValue>(
            ReadOnlySpan<KeyValuePair<TKey, TValue>> items)
        where TKey : notnull
    {
        // Capacity is taken from the span length, so repeated keys leave some of it unused.
        var dictionary = new DaldaTiaOrderedDictionary<TKey, TValue>(items.Length);
        foreach (KeyValuePair<TKey, TValue> item in items)
            dictionary[item.Key] = item.Value; // de-dupe: last write wins
        return dictionary;
    }
}
