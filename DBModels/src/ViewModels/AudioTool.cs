using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;



using System.Windows.Threading;

using NorroVia.ViewModels;

namespace DBModels.ViewModels
{
    //;---
    // Class AudioTool ==================================================
    //
    /**
        Provides support for the drag-thumbs
     */
    public abstract class AudioTool : ViewModelBase
    {
        //=====Constructors===========================

        //===========================================================
        // AudioTool() =======================( CONSTRUCTOR )=====
        public AudioTool()
        {
            // The timer is only configured here, and starting or stopping it is left to users of
            // ThumbDragTimer. While running, it ticks every 250 ms, and each tick is relayed as
            // AudioToolTickEvent.
            thumbDragTimer.Tick += new EventHandler(thumbDragTimer_Tick);
            thumbDragTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
        }
        //
        //===========================================================

        //--------------------------------------------------
        // Destructor   ~AudioTool() ------------
        //                     ( DESTRUCTOR )
        //
        /// <summary>
        ///  Un-register the drag timer's tick event
        /// </summary>
        /// 

        ~AudioTool()
        {
            // A fresh delegate still removes the handler, since delegates compare equal by target
            // and method.
            thumbDragTimer.Tick -= new EventHandler(thumbDragTimer_Tick);
        }
        //
        //---  destructor   ---  end ---------------------


        //--------------------------------------------------
        // variable thumbDragTimer ----------
        // public read only
        //
        private DispatcherTimer thumbDragTimer = new DispatcherTimer();
        /// <summary>
        /// Callers get the timer instance itself and may start, stop or retune it. The field is
        /// never replaced in this class.
        /// </summary>
        public DispatcherTimer ThumbDragTimer
        {
            get
            {
                return thumbDragTimer;
            }

        }
        //---  variable   ---  end ---------------------



        //======Delegates=============================

        /// <summary>
        /// Represents the method that will handle the AudioToolDragStartedEvent Event
        /// </summary>
        /// 
        //;---
        //  public delegate AudioToolDragStartedEventHandler(object audTool, object sender, DragStartedEventArgs e) ====
        //
        public delegate void AudioToolDragStartedEventHandler(object audTool, object sender, DragStartedEventArgs e);
        //
        //---  public delegate   ---  end ------------------------	




        //;---
        //  public delegate AudioToolDragDeltaEventHandler(object audTool, object sender, DragDeltaEventArgs e) ====
        //
        /// <summary>
        /// Represents the method that will handle the AudioToolDragDeltaEvent Event
        /// </summary>
        /// 
        public delegate void AudioToolDragDeltaEventHandler(object audTool, object sender, DragDeltaEventArgs e);
        //
        //---  public delegate   ---  end ------------------------	




        //;---
        //  public delegate AudioToolDragCompletedEventHandler(object audTool, object sender, DragCompletedEventArgs e) ====
        //
        /// <summary>
        /// Represents the method that will handle the AudioToolDragCompletedEvent Event
        /// </summary>
        /// 
        public delegate void AudioToolDragCompletedEventHandler(object audTool, object sender, DragCompletedEventArgs e);
        //
        //---  public delegate   ---  end ------------------------	

        public delegate void AudioToolTickEventHandler(object audTool, object sender, EventArgs e);



        //;---
        //  event AudioToolDragStartedEventHandler AudioToolDragStartedEvent ===
        //
        /// <summary>
        /// Occurs when the user starts to drag the thumb.
        /// </summary>
        public event AudioToolDragStartedEventHandler AudioToolDragStartedEvent;
        //
        //---  event   ---  end -------
        //
        //;---
        //  event AudioToolDragDeltaEventHandler AudioToolDragDeltaEvent ===
        //

        /// <summary>
        /// Occurs repeatedly as the user drags the thumb.
        /// </summary>
        public event AudioToolDragDeltaEventHandler AudioToolDragDeltaEvent;
        //
        //---  event   ---  end -------
        //
        //;---
        //  event AudioToolDragCompletedEventHandler AudioToolDragCompletedEvent ===
        //

        /// <summary>
        /// Occurs when the user stops dragging the thumb.
        /// </summary>
        public event AudioToolDragCompletedEventHandler AudioToolDragCompletedEvent;
        //
        //---  event   ---  end -------


        public event AudioToolTickEventHandler AudioToolTickEvent;

        //;---
        //  notifyAudioToolDragStartedEvent() =============================
        //
        // Provides a mechanism for informing objects that the AudioToolDragStartedEvent event has occurred 
        //
        private void notifyAudioToolDragStartedEvent(object sender, DragStartedEventArgs e)
        {
            // if no object has registered for this event then this value is null
            if (AudioToolDragStartedEvent != null)
                AudioToolDragStartedEvent(this, sender, e);
        }
        //---  method  ---  end -------

        //;---
        //  notifyAudioToolDragDeltaEvent() =============================
        //
        // Provides a mechanism for informing objects that the notifyAudioToolDragDeltaEvent event has occurred 
        //
        private void notifyAudioToolDragDeltaEvent(object sender, DragDeltaEventArgs e)
        {
            // if no object has registered for this event then this value is null
            if (AudioToolDragDeltaEvent != null)
                AudioToolDragDeltaEvent(this, sender, e);
        }
        //---  method  ---  end -------


        //;---
        //  notifyAudioToolDragCompletedEvent() ====
        //
        // Provides a mechanism for informing objects that the notifyAudioToolDragCompletedEvent has occurred 
        //
        private void notifyAudioToolDragCompletedEvent(object sender, DragCompletedEventArgs e)
        {
            // if no object has registered for this event then this value is null
            if (AudioToolDragCompletedEvent != null)
                AudioToolDragCompletedEvent(this, sender, e);
        }
        //---  method  ---  end -------


        private void notifyAudioToolTickEvent(object sender, EventArgs e)
        {
            // if no object has registered for this event then this value is null
            if (AudioToolTickEvent != null)
                AudioToolTickEvent(this, sender, e);
        }

        //;---
        //  Thumb_DragStarted() ===
        //
        public void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Listeners receive this tool as audTool and the original thumb as sender.
            notifyAudioToolDragStartedEvent(sender, e);
        }
        //
        //---  public Thumb_DragStarted() ---  end --------------

        //;---
        //  Thumb_DragDelta() ====
        //
        public void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Raised synchronously on every drag step, so listeners run inside the thumb's own
            // drag handling.
            notifyAudioToolDragDeltaEvent(sender, e);
        }
        //
        //---  public Thumb_DragDelta() ---  end --------------

        //;---
        //  Thumb_DragCompleted() ---
        //
        public void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // WPF raises this once per drag, after the last delta.
            notifyAudioToolDragCompletedEvent(sender, e);
        }
        //
        //---  method  ---  end -------

        private void thumbDragTimer_Tick(object sender, EventArgs e)
        {
            // DispatcherTimer raises Tick on its dispatcher's thread. The sender passed on is the
            // timer.
            notifyAudioToolTickEvent(sender, e);
        }
    }
    //--- class AudioTool ( NorroVia.ViewModels.ViewModelBase )---end ----
}
