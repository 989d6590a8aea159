using System;
using System.Collections.Generic;
using System.Linq;

namespace TitleBlock.Utility
{
    /// <summary>
    /// A class in which to place <see cref="Action"/>s to be performed when <see cref="System.IDisposable.Dispose"/> is called.
    /// </summary>
    public class ActionsOnDispose : IDisposable
    {
        private List<Action> actions;

        /// <summary>
        /// A constructor for <see cref="ActionsOnDispose"/>.
        /// </summary>
        /// <param name="actions">The <see cref="Action"/>s to be than when <see cref="ActionsOnDispose.Dispose"/> is called.</param>
        public ActionsOnDispose(params Action[] actions)
        {
            // Passing a null array throws here.
            this.actions = actions.ToList();
        }

        /// <summary>
        /// Performs the <see cref="Action"/>s assigned to this object.
        /// </summary>
        public void Dispose()
        {
            // Actions run in the order given; an exception in one stops the rest from running.
            foreach (Action action in this.actions)
            {
                action();
            }
        }

        /// <summary>
        /// Create an instance of the <see cref="ActionsOnDispose"/> class. Utility function for convenience.
        /// </summary>
        /// <param name="actions">The <see cref="Action"/>s to be than when <see cref="ActionsOnDispose.Dispose"/> is called.</param>
        /// <returns>An instance of <see cref="ActionsOnDispose"/>.</returns>
        public static ActionsOnDispose Create(params Action[] actions)
        {
            return new ActionsOnDispose(actions);
        }
    }

    /// <summary>
    /// Runs the predicates in order and calls none after the first false, so each may rely on side
    /// effects of earlier ones. An empty list returns true.
    /// </summary>
    public class SuccessChain
    {
        /// <summary>
        /// Apply all <paramref name="predicates"/> and break upon first false result.
        /// </summary>
        /// <param name="predicates">The <see cref="Func{TResult}"/>'s to apply to <see cref="bool"/> predicate.</param>
        /// <returns>If all <paramref name="predicates"/> pass.</returns>
        public static bool BreakOnFirst(params Func<bool>[] predicates)
        {
            foreach (Func<bool> predicate in predicates)
            {
                if (!predicate()) return false;
            }
            return true;
        }
    }
}
