/*
 * Keeps items in a binary heap ordered by the caller's before predicate: Push adds an item at the
 * end and swaps it upward, and Pop takes the root and sifts the last item down.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The solvers' open list: a binary heap whose Pop gives the item that comes before all others.
/// </summary>
public class SolverHeap<T> {
	readonly List<T> items = new List<T>();
	readonly Func<T, T, bool> before;

	public SolverHeap(Func<T, T, bool> before) {
		this.before = before;
	}

	public int Count {
		get { return items.Count; }
	}

	public void Clear() {
		items.Clear();
	}

	public void Push(T item) {
		items.Add(item);
		// The parent of index i is (i - 1) / 2, so an item added at index 4 rises to 1, then to 0,
		// while before holds.
		for (int i = items.Count - 1; i > 0 && before(items[i], items[(i - 1) / 2]); i = (i - 1) / 2) {
			Swap(i, (i - 1) / 2);
		}
	}

	public T Pop() {
		T first = items[0];
		// With a single item, the root is overwritten by itself and then removed, so the loop
		// starts on an empty list.
		items[0] = items[items.Count - 1];
		items.RemoveAt(items.Count - 1);
		for (int i = 0; ; ) {
			int best = i;
			// Picks whichever of i and its children 2i + 1 and 2i + 2 comes first.
			for (int child = 2 * i + 1; child <= 2 * i + 2 && child < items.Count; child++) {
				if (before(items[child], items[best])) {
					best = child;
				}
			}
			if (best == i) {
				return first;
			}
			Swap(i, best);
			i = best;
		}
	}

	void Swap(int i, int j) {
		T item = items[i];
		items[i] = items[j];
		items[j] = item;
	}
}
