using System;
using System.Collections.Generic;
using MisaZo;
using MisaZo.Interfaces;
using MisaZo.Types;

/// <summary>
/// Extension methods for <see cref="ITransaction"/>.
/// </summary>
public static class _ITransaction_Extensions
{
    /// <summary>
    /// A <see cref="Transaction"/> derived class that commits and rollback by executing commit/rollback delegates.
    /// </summary>
    private class WrapperTransaction : Transaction
    {
        /// <summary>
        /// The commit delegate.
        /// </summary>
        private readonly Action _commit;

        /// <summary>
        /// The rollback delegate.
        /// </summary>
        private readonly Action _rollback;

        /// <summary>
        /// Initializes a new instance of the <see cref="WrapperTransaction"/> class.
        /// </summary>
        /// <param name="commit">The commit delegate.</param>
        /// <param name="rollback">The rollback delegate.</param>
        public WrapperTransaction(Action commit, Action rollback)
        {
            _commit = commit;
            _rollback = rollback;
        }

        /// <summary>
        /// Implements <see cref="ITransaction.Commit"/>.
        /// </summary>
        public override void Commit()
        {
            // Base bookkeeping runs first; if it throws, the commit delegate is not invoked.
            base.Commit();
            _commit();
        }

        /// <summary>
        /// Implements <see cref="ITransaction.Rollback"/>.
        /// </summary>
        public override void Rollback()
        {
            // As with Commit, the rollback delegate runs only after the base rollback returns.
            base.Rollback();
            _rollback();
        }
    }
    
    /// <summary>
    /// Adds a child transaction using delegates to commit and rollback the child transaction. 
    /// </summary>
    /// <param name="This">The <see cref="ITransaction"/> instance that this method extends.</param>
    /// <param name="commit">The delegate to commit the child transaction.</param>
    /// <param name="rollback">The delegate to rollback the child transaction.</param>
    public static void AddChild(this ITransaction This, Action commit, Action rollback)
    {
        // The delegates run only when the wrapper's Commit or Rollback is called.
        This.AddChild(new WrapperTransaction(commit, rollback));
    }

    /// <summary>
    /// Enumerates (recursively, depth-first) this <see cref="ITransaction"/> transaction and all its children.
    /// </summary>
    /// <param name="This">The <see cref="ITransaction"/> instance that this method extends.</param>
    /// <returns>An enumeration of this transaction and its children.</returns>
    public static IEnumerable<ITransaction> SelectRecursive(this ITransaction This)
    {
        // Pre-order: each transaction is yielded before any of its children.
        yield return This;

        foreach (ITransaction child in This.Children)
        {
            // Lazy nested iterators read Children during enumeration, and recursion depth equals
            // the depth of the tree.
            foreach (ITransaction x in child.SelectRecursive())
                yield return x;
        }
    }
}
