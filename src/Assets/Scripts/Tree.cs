// The game's binary tree of chat texts, as ExcelReader builds it and ChatManager walks it.
using System.Collections.Generic;

namespace Tree
{
    public class Node<T>
    {
        public T Data;
        public Node<T> LeftChild;
        public Node<T> RightChild;

        public Node()
        {
        }

        public Node(T data)
        {
            Data = data;
        }
    }

    public class LinkBiTree<T>
    {
        /// <summary>
        /// Stays null until a caller sets it; Root returns it as it is.
        /// </summary>
        public Node<T> Head;
        public Node<T> SearchResult;

        public Node<T> Root()
        {
            return Head;
        }

        //前序查找，结果放在SearchResult
        public void Search(Node<T> from, T value)
        {
            SearchResult = Find(from, value);
        }

        /// <summary>
        /// Checks the node, then its whole left subtree, then the right, so the first match in
        /// preorder wins; values compare by default equality, which compares strings by content.
        /// </summary>
        Node<T> Find(Node<T> node, T value)
        {
            if (node == null)
                return null;
            if (EqualityComparer<T>.Default.Equals(node.Data, value))
                return node;
            return Find(node.LeftChild, value) ?? Find(node.RightChild, value);
        }

        /// <summary>
        /// Replaces any existing left child, and that child's subtree is dropped.
        /// </summary>
        public void InsertLeft(T data, Node<T> parent)
        {
            parent.LeftChild = new Node<T>(data);
        }

        public void InsertRight(T data, Node<T> parent)
        {
            parent.RightChild = new Node<T>(data);
        }
    }
}
