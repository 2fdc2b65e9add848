using DynamicData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxneNor.CBus.Core
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Roots are the items whose parent id matches no item id in the collection. For example,
        /// A(id 1, parent 0) and B(id 2, parent 1) give A at level 1 and B at level 2.
        /// </summary>
        public static IEnumerable<TreeNode<T, TKey>> ToTree<T, TKey>(this IList<T> collection, Func<T, TKey> itemIdSelector, Func<T, TKey> parentIdSelector, IObservableCache<T, TKey> cache)
        {
            var rootNodes = new List<TreeNode<T, TKey>>(); // We'll store the root-level nodes here

            var collectionHash = collection.ToLookup(parentIdSelector); // Use a lookup to store the parentId as the key for each T

            var ids = collection.Select(parentIdSelector);
            var rootIds = collection.Select(itemIdSelector);
            // Except returns distinct values, so each outside parent id is walked only once.
            var missingIds = ids.Except(rootIds);

            int level = 1;
            foreach (var rootId in missingIds) // Always start with the root elements, because we need to build the tree from the "outside-in"
            {
                rootNodes.AddRange(GetTreeNodes(itemIdSelector, collectionHash, rootId, cache, level));
            }
            return rootNodes;
        }

        private static IEnumerable<TreeNode<T, TKey>> GetTreeNodes<T, TKey>(Func<T, TKey> itemIdSelector, ILookup<TKey, T> collectionHash, TKey parentId, IObservableCache<T, TKey> cache, int level)
        {
            // Parent comes from the cache, or default(T) when the id is absent, which is usual for
            // roots. ToList builds the whole subtree eagerly.
            return collectionHash[parentId].Select(collectionItem => new TreeNode<T, TKey>   // Recursive method which will go through the collection and return a tree
            {
                Parent = cache.Lookup(parentId).HasValue ? cache.Lookup(parentId).Value : default(T),
                ParentId = parentId,
                Item = collectionItem,
                Level = level,
                Children = GetTreeNodes(itemIdSelector, collectionHash, itemIdSelector(collectionItem),cache, level + 1).ToList(),
            });
        }



        /// <summary>
        /// Depth-first, root first. Children are pushed in order, so the last child is visited
        /// first.
        /// </summary>
        public static IEnumerable<TreeNode<T, TKey>> Descendants<T, TKey>(this TreeNode<T, TKey> root)
        {
            var nodes = new Stack<TreeNode<T, TKey>>(new[] { root });
            while (nodes.Any())
            {
                TreeNode<T, TKey> node = nodes.Pop();
                
                yield return node;
                
                foreach (var n in node.Children)
                    nodes.Push(n);
            }
        }
    }
}
