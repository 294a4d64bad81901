/*
 * Exposes the undo and redo availability flags for binding, copying them from
 * Settings.Default.Undo.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Composite.Models;

namespace Composite.ViewModels
{
	public class UndoViewModel : ViewModelBase
    {
        private bool canUndo = false;
        public bool CanUndo
        {
            get { return canUndo; }
            set { this.CheckForPropertyChanged(ref canUndo, value, "CanUndo", false); }
        }
        
        private bool canRedo = false;
        public bool CanRedo
        {
            get { return canRedo; }
            set { this.CheckForPropertyChanged(ref canRedo, value, "CanRedo", false); }
        }

        public UndoViewModel()
		{
            // In the designer, fixed false flags are used instead of reading Settings.
            if (MVVMHelper.DesignMode)
            {
                // code to use blend design data
                GetDefaults();
            }
            else
            { 
                // real code here
                Load();
            }
		}

		public void GetDefaults()
		{
			CanUndo = false;
		    CanRedo = false;
		}
        
        /// <summary>
        /// This copies the flags once and does not follow later model changes. The Undo control
        /// therefore calls it on Show and after each undo or redo click.
        /// </summary>
        public void Load()
        {
            CanUndo = Settings.Default.Undo.CanUndo;
            CanRedo = Settings.Default.Undo.CanRedo;
        }
    }
}
