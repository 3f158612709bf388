namespace ObleRix
{
    /// <summary>
    /// One undoable change; making one puts it on the UndoManager's stack.
    /// </summary>
    public abstract class UndoAction
    {
        protected UndoAction()
        {
            UndoManager.Instance.Push(this);
        }

        public abstract string Description { get; }

        public abstract void Undo();
    }
}
