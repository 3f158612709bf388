using System.Collections.Generic;

namespace ObleRix
{
    /// <summary>
    /// The designer's undo stack. Each undo record pushes itself when it is made; Pop undoes the
    /// last one.
    /// </summary>
    public class UndoManager
    {
        private static readonly UndoManager instance = new UndoManager();

        private readonly Stack<UndoAction> actions = new Stack<UndoAction>();

        public static UndoManager Instance
        {
            get { return instance; }
        }

        internal void Push(UndoAction action)
        {
            actions.Push(action);
        }

        /// <summary>
        /// The text of the last action, or "Nothing to Undo" when there is none.
        /// </summary>
        public string Peek()
        {
            if (actions.Count == 0)
                return "Nothing to Undo";
            return actions.Peek().Description;
        }

        /// <summary>
        /// Takes the last action off the stack and undoes it, unless discard is set; null when the
        /// stack is empty.
        /// </summary>
        public UndoAction Pop(bool discard)
        {
            if (actions.Count == 0)
                return null;
            UndoAction action = actions.Pop();
            if (!discard)
                action.Undo();
            return action;
        }

        public void Clear()
        {
            actions.Clear();
        }
    }
}
