/*
 * Node of a generic tree holding its item, its parent item and key, its depth level and its child
 * nodes; a node without children is a leaf.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxneNor.CBus.Core
{
    public sealed class TreeNode <T,TKey>
    {
        public T Item { get; set; }

        public T Parent { get; set; }

        public TKey ParentId { get; set; }

        public List<TreeNode<T, TKey>> Children { get; set; }

        public bool IsLeaf => Children.Count() == 0;

        public int Level { get; set; }

    }
}
