using System;
using System.Windows;
using System.Windows.Controls;
using Composite.ViewModels;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace Composite.Controls
{
    public partial class Undo : UserControl
    {
		// animation-busy flag.
		private bool isTransitioning;

		/// <summary>
		/// Returns null if the DataContext has been replaced with something other than an
		/// UndoViewModel, so callers that use ViewModel directly would throw.
		/// </summary>
		public UndoViewModel ViewModel
		{
			get { return this.DataContext as UndoViewModel; }
		}
        
        public Undo()
		{
			InitializeComponent();

			// Both completion handlers clear isTransitioning; without them Show and Hide would
			// ignore every call after the first.
			this.AnimateIn.Completed += AnimateIn_Completed;
			this.AnimateOut.Completed += AnimateOut_Completed;
		}

		#region StateTransitions

		// Handle "on screen" animation complete.
		private void AnimateIn_Completed(object sender, EventArgs e)
		{
			this.isTransitioning = false;
		}

		// Handle "off screen" animation complete. 
		private void AnimateOut_Completed(object sender, EventArgs e)
		{
			// Clear animation-busy.
			this.isTransitioning = false;

			// Take us out of the UI system once we've animated away.
			MainPage.HideAndDisableTouch(this);

            if (HideCompleted != null)
                HideCompleted();
		}

		#endregion

		#region External Interface

		/// <summary>
		/// Ignored while either animation is running, so a Show during a Hide is dropped rather
		/// than queued.
		/// </summary>
		internal void Show()
		{
			// If we're in-progress on an animation, ignore the command.
			if (this.isTransitioning)
				return;

			// Set animation-busy.
			this.isTransitioning = true;
                        
            // Refreshes CanUndo and CanRedo from the shared Undo model before the control becomes
            // visible.
            ViewModel.Load();

			// Start animating us onto the screen.
			MainPage.ShowAndEnableTouch(this);
			this.AnimateIn.Begin();
		}

		/// <summary>
		/// Removal from the UI and HideCompleted happen only in AnimateOut_Completed, not here.
		/// </summary>
		internal void Hide()
		{
            // If we're in-progress on an animation, ignore the command.
			if (this.isTransitioning)
				return;

			// Set animation-busy.
			this.isTransitioning = true;

			// Start animating us off the screen.
			this.AnimateOut.Begin();
		}

		#region Hide Event

		// When we finish animating off the screen, we need to clean up our removal from the UI tree, so we use this event to inform our 
		// parents of that clean up.
		public event Action HideCompleted;

		#endregion

        #region Undo/Redo events
        
        public event Action UndoClicked;
        public event Action RedoClicked;
        
        /// <summary>
        /// Listeners run first so the undo has changed the model's flags before Load copies them
        /// into the buttons' bindings.
        /// </summary>
        private void ButtonUndo_Click(object sender, RoutedEventArgs e)
        {
            if (UndoClicked != null)
                UndoClicked();
            
            ViewModel.Load();
        }
        
        private void ButtonRedo_Click(object sender, RoutedEventArgs e)
        {
            if (RedoClicked != null)
                RedoClicked();
            
            ViewModel.Load();
        }
        
        #endregion
		#endregion
    }
}
