using System.Collections.Generic;
using UnityEngine;

// The front-to-back order of a node's children: a list of their orderers, index 0 at the back.
// Each frame the topmost orderer writes z through the owners' IZWritable.SetZ: a node at local z 0,
// its children in front of it (smaller z), one unit per node, each child's subtree kept together.
// GetForcedZ overrides a child's z; inactive owners (SetZ returns false) are skipped.
public class ZOrderer : MonoBehaviour {

    [SerializeField]
    private List<ZOrderer> children = new List<ZOrderer>();

    [SerializeField]
    private ZOrderer parent;

    private IZWritable owner;
    private IZWritable Owner {
        get {
            if (owner == null) {
                foreach (var component in GetComponents<MonoBehaviour>()) {
                    owner = component as IZWritable;
                    if (owner != null) break;
                }
            }
            return owner;
        }
    }

    public int IndexOf(ZOrderer child) {
        return child == null ? -1 : children.IndexOf(child);
    }

    // Adds child in front of the others, at an index of at least lowBound.
    public void AddStartingAt(int lowBound, ZOrderer child) {
        Detach(child);
        Pad(lowBound);
        children.Add(child);
        child.parent = this;
    }

    public void Insert(int index, ZOrderer child) {
        Detach(child);
        Pad(index);
        children.Insert(index, child);
        child.parent = this;
    }

    // Puts child into slot, in place of what was there; null empties the slot.
    public void Set(int slot, ZOrderer child) {
        Pad(slot + 1);
        if (children[slot] == child) return;
        if (children[slot] != null && children[slot].parent == this) children[slot].parent = null;
        if (child != null) {
            int index = IndexOf(child);
            if (index >= 0) children[index] = null; // the other slots stay where they are
            else Detach(child);
            child.parent = this;
        }
        children[slot] = child;
    }

    public void Remove(ZOrderer child) {
        int index = IndexOf(child);
        if (index >= 0) children.RemoveAt(index);
        if (child != null && child.parent == this) child.parent = null;
    }

    private void Detach(ZOrderer child) {
        if (child.parent != null) child.parent.Remove(child);
    }

    private void Pad(int count) {
        while (children.Count < count) children.Add(null);
    }

    // Writes the z of the children's owners and returns the units this subtree takes.
    private int Apply() {
        int used = 1;
        foreach (var child in children) {
            if (child == null || child.Owner == null) continue;
            var forcedZ = child.Owner.GetForcedZ();
            if (!child.Owner.SetZ(forcedZ.HasValue ? forcedZ.Value : -used)) continue;
            used += child.Apply();
        }
        return used;
    }

    public void LateUpdate() {
        if (parent == null) Apply();
    }
}
