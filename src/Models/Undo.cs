/*
 * Keeps pixel snapshots for undo and redo in two UndoStack instances sized by MaxItems, plus
 * CanUndo and CanRedo flags that UndoViewModel reads. Store records a copy before a change. DoUndo
 * and DoRedo pop a snapshot from one stack and push a copy of the current pixels onto the other.
 */
using System;

namespace Composite.Models
{
    public class Undo
    {
        private int[] tempArray;
        
        /// <summary>
        /// Only the constructor reads this, so changing it later does not resize the stacks.
        /// </summary>
        public int MaxItems { get; set; }
        public bool CanUndo { get; set; }
        public bool CanRedo { get; set; }
        
        public UndoStack<int[]> UndoStack { get; set; }
        public UndoStack<int[]> RedoStack { get; set; }

        #region Constructors

        public Undo()
        {
            MaxItems = 10;
            
            CanUndo = false;
            CanRedo = false;
            
            UndoStack = new UndoStack<int[]>(MaxItems);
            RedoStack = new UndoStack<int[]>(MaxItems);
        }
        #endregion

        public void Store(int[] pixels)
        {
            // A copy is stored so later edits to the caller's buffer leave the snapshot unchanged.
            tempArray = new int[pixels.Length];
            Array.Copy(pixels, tempArray, pixels.Length);
            
            UndoStack.Push(tempArray);
            CanUndo = true;
        }
        
        public int[] DoUndo(int[] pixels)
        {
            if (UndoStack.Count > 0)
            {
                var snapshot = UndoStack.Pop();
                
                tempArray = new int[pixels.Length];
                Array.Copy(pixels, tempArray, pixels.Length);
                
                RedoStack.Push(tempArray);
                CanRedo = true;
                
                if(UndoStack.Count == 0)
                    CanUndo = false;
                
                return snapshot;
            }
            
            // With nothing to undo, null is returned and both stacks and flags stay as they were;
            // DoRedo does the same.
            return null;
        }
        
        public int[] DoRedo(int[] pixels)
        {
            if (RedoStack.Count > 0)
            {
                var snapshot = RedoStack.Pop();
                
                tempArray = new int[pixels.Length];
                Array.Copy(pixels, tempArray, pixels.Length);
                
                UndoStack.Push(tempArray);
                CanUndo = true;
                
                if(RedoStack.Count == 0)
                    CanRedo = false;
                
                return snapshot;
            }
            
            return null;
        }
    }
}
